/*
 * Provides SQL Server data access for user accounts: navigation and profile lookups, founder,
 * manager and member checks for studios and circles, email confirmation, user searches, image
 * updates and per-user activity counts. Each method builds one SQL string and passes it to one of
 * the static helpers on cMyDataOptBase: ExecuteDataset for row sets, ExecuteScalar for counts, and
 * ExecuteNonQuery for writes. Text values are escaped with cMyString.ToDBStr or QuotedToDBStr, and
 * numeric IDs are added as integers, often after cMyString.ToInt. The class keeps no instance
 * state, so its methods do not depend on each other and can be called in any order.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
    /// <summary>
    /// Derives from cMyDataOptBase but calls the base helpers through the class name, so an Account
    /// instance only groups these queries.
    /// </summary>
    public class Account : cMyDataOptBase
    {
        public Account()
        {
        }

        /// <summary>
        /// Wraps the int overload of ExecuteScalar. The type of the second argument picks that
        /// overload, and -1 is passed as its default value.
        /// </summary>
        public int MyExecuteScalar(string strSQL)
        {
            return cMyDataOptBase.ExecuteScalar(strSQL, -1);
        }

        public DataSet MyExecuteDataset(string strSQL)
        {
            return cMyDataOptBase.ExecuteDataset(strSQL);
        }

        /// <summary>
        /// Reports success whenever ExecuteNonQuery returns without throwing, whatever the
        /// affected-row count. On an exception, Message holds ex.ToString(), which includes the
        /// stack trace, unlike the shorter ex.Message used by the image updates.
        /// </summary>
        public cMyResult MyExecuteNonQuery(string strSQL)
        {
            cMyResult ret = new cMyResult();
            try
            {
                int rate = cMyDataOptBase.ExecuteNonQuery(strSQL);
                ret.HasError = false;
                return ret;
            }
            catch (Exception ex)
            {
                ret.HasError = true;
                ret.Message = ex.ToString();
                return ret;
            }

        }

        //实体函数开始
        /// <summary>
        /// 获取导航栏所需的用户信息
        /// </summary>
        /// <param name="regid"></param>
        /// <returns></returns>
        public DataSet GetNavInfo(int regid)
        {
            // Uses inner joins across account, registration, city and province, so an activated
            // user (status=1) with no matching city or province row gets no row at all. For regid
            // 42 the filter ends "... and r.regid=42".
            string cmdText = "";

            cmdText = "select a.regid,nickname,sex,photo,p.province_id,province_name,c.city_id,city_name";
            cmdText += " from account_info a,reg_info r,city_info c,province_info p";
            cmdText += " where a.regid=r.regid and r.city_id=c.city_id and c.province_id=p.province_id and r.status=1 and r.regid=" + regid;

            return cMyDataOptBase.ExecuteDataset(cmdText);
        }

        /// <param name="orderlname">判断最后一位字段为之类型:asc/desc</param>
        /// <param name="ordertype">最大数倒序:ldesc/同等</param>
        public DataSet GetMyList(string getfields, string tables, string filter, string orderlname, string ordersname, string ordertype, int pagenum, int pageno, int docount)
        {
            string cmdText = "";

            // Calls sp_getmylist with six single-quoted, escaped strings followed by three
            // unquoted integers. The procedure reads them by position, so their order must match
            // its parameter list.
            cmdText = "exec sp_getmylist '" + cMyString.ToDBStr(getfields) + "','" + cMyString.ToDBStr(tables) + "','" + cMyString.ToDBStr(filter) + "','" + cMyString.ToDBStr(orderlname) + "','" + cMyString.ToDBStr(ordersname) + "','" + cMyString.ToDBStr(ordertype) + "'," + pagenum + "," + pageno + "," + docount;

            return cMyDataOptBase.ExecuteDataset(cmdText);

        }

        /// <summary>
        /// 检查是否是工作室或圈子的创始人
        /// </summary>
        /// <param name="objType">1:工作站 2:圈子</param>
        /// <param name="objID"></param>
        /// <param name="AccountID"></param>
        /// <returns>true:是 false:不是</returns>
        public bool CheckFounder(int objType, int objID, int AccountID)
        {
            // For a studio (type 1), the founder check is a plain ID comparison: the studio ID is
            // taken to be its owner's account ID. This matches GetJoinStation, which joins
            // Station_Account.SID to Station_Info.RegID.
            string strSQL = "";
            if (objType == 1)
            {
                if (objID == AccountID)
                    return true;
                else
                    return false;
            }
            else
            {
                // A circle's founder is the c_account column of its group_info row. One or more
                // matching rows counts as founder.
                if (objType == 2)
                    strSQL = "select count(*) from group_info where gid=" + objID.ToString() + " and c_account=" + AccountID.ToString();

                int iRate = cMyDataOptBase.ExecuteScalar(strSQL, 0);
                if (iRate > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// 是否是工作室或圈子的管理员
        /// </summary>
        /// <param name="objType">1:工作站 2:圈子</param>
        /// <param name="objID"></param>
        /// <param name="AccountID"></param>
        /// <returns>true:是 false:不是</returns>
        public bool CheckManager(int objType, int objID, int AccountID)
        {
            string strSQL = "";
            // The type code is stored directly in manage_admin.mtype, so managers of both kinds
            // share one table. Any positive count returns true.
            strSQL = "select count(*) from manage_admin where mtype=" + objType.ToString() + "and mobject=" + objID.ToString() + " and maccount=" + AccountID.ToString();
            int iRate = cMyDataOptBase.ExecuteScalar(strSQL, 0);
            if (iRate > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 是否是工作室或圈子的成员
        /// </summary>
        /// <param name="objType">1:工作站 2:圈子</param>
        /// <param name="objID"></param>
        /// <param name="AccountID"></param>
        /// <returns>true:是 false:不是</returns>
        public bool CheckMember(int objType, int objID, int AccountID)
        {
            string strSQL = "";
            // A studio member is a station_account row and a circle member is a group_account row.
            // Any other type returns false before a query is run.
            if (objType == 1)
                strSQL = "select count(*) from station_account where sid=" + objID.ToString() + " and accountID=" + AccountID.ToString();
            else if (objType == 2)
                strSQL = "select count(*) from group_account where gid=" + objID.ToString() + " and accountID=" + AccountID.ToString();
            else
                return false;
            int iRate = cMyDataOptBase.ExecuteScalar(strSQL, 0);
            if (iRate > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 获得用户资料信息
        /// 0 Account_Info thedataset.table0
        /// </summary>
        /// <param name="MyFlag"></param>
        /// <param name="UID"></param>
        /// <returns></returns>
        public DataSet GetAccountInfo(string MyFlag, string UID)
        {
            // Builds a filter from two optional parts. An empty MyFlag skips the flag filter, and
            // UID "-1" skips the ID filter, so calling ("", "-1") returns every account joined to
            // its registration row.
            string strSQL = "select r.regname,city_id,reg_dt,last_login_dt,pwsquestion,pwsanswer,a.* from reg_info r,account_info a ";
            strSQL += " where r.regid=a.regid ";
            if (MyFlag != "")
                strSQL = strSQL + " and a.myflag=" + cMyDataOptBase.QuotedToDBStr(MyFlag);
            // cMyString.ToInt turns a non-numeric UID into -1, which gives the condition
            // "a.regid=-1" and does not throw.
            if (UID != "-1")
                strSQL = strSQL + " and a.regid=" + cMyString.ToInt(UID, -1).ToString();

            return cMyDataOptBase.ExecuteDataset(strSQL);

        }
        public string GetAccountCity(string City_ID)
        {
            // A non-numeric City_ID becomes -1. The string default passed to ExecuteScalar selects
            // its string-returning overload.
            string strSQL = "select City_Name from City_Info where City_ID=" + cMyString.ToInt(City_ID, -1).ToString();
            string strCity = cMyDataOptBase.ExecuteScalar(strSQL, "无");

            return strCity;

        }
        /// <summary>
        /// 获得用户资料信息
        /// </summary>
        /// <param name="MyFlag"></param>
        /// <remarks>
        ///     发布信息的user信息
        /// </remarks>
        /// <returns></returns>
        public DataSet GetAccountInfo(string UID, string MyFlag, string NickName)
        {
            // This overload takes UID first, while the two-argument overload takes MyFlag first.
            // The argument count decides which one runs. "*=" is SQL Server's legacy left outer
            // join, so an account whose City_ID matches no City_Info row is still returned, with a
            // null city_name.
            string strSQL = "select Reg_info.City_ID,Account_info.*,city_info.city_name from Reg_info,Account_info,City_Info ";
            strSQL += " where Reg_info.RegID=Account_info.RegID and Reg_info.city_id*=City_Info.city_id";

            if (MyFlag != "")
                strSQL = strSQL + " and Account_info.MyFlag=" + cMyDataOptBase.QuotedToDBStr(MyFlag);
            // Unlike the other overload, an empty UID is also treated as "no ID filter".
            if (UID != "-1" && UID != "")
                strSQL = strSQL + " and Account_info.RegID=" + cMyString.ToInt(UID, -1).ToString();

            if (NickName != "")
                strSQL = strSQL + " and Account_info.NickName=" + cMyDataOptBase.QuotedToDBStr(NickName);

            return cMyDataOptBase.ExecuteDataset(strSQL);

        }
        /// <summary>
        /// 获取我发表的帖子（我的论坛)
        /// </summary>
        /// <param name="AID"></param>
        /// <returns></returns>
        public DataSet GetMyForum(string AID, int topNum)
        {
            // topNum is placed straight into TOP, and only notes with Status=0 are included,
            // newest PostDT first.
            string strSQL = "select top " + topNum.ToString() + " Note_Info.*,";
            // Maps BType codes 0 to 7 to display labels. Any other code falls into ELSE and gets
            // the same label as code 3.
            strSQL += "(case BType when 0 then '首漂' when 1 then '求漂' when 2 then '获取' when 3 then '评论' when 4 then '投递' when 5 then '投放' when 6 then '退漂' when 7 then '回收' else '评论' end) as Type_Name";
            strSQL = strSQL + ",Book_Info.Title as Book_Name from Note_Info,Book_Info where Note_Info.Status=0 and Note_Info.BID=Book_Info.BID and Note_Info.N_AccountID=" + cMyString.ToInt(AID, -1).ToString();
            strSQL += " order by Note_Info.PostDT desc";

            return cMyDataOptBase.ExecuteDataset(strSQL);
        }
        /// <summary>
        /// 获取我参加的圈子
        /// </summary>
        /// <param name="AID"></param>
        /// <returns></returns>
        public DataSet GetJoinGroup(string AID, int topNum)
        {
            // Returns only circles with Status=0, ordered by the user's join time, most recent
            // first.
            string strSQL = "select top " + topNum.ToString() + " Group_Info.*,Group_Account.JoinDT from Group_Account,Group_Info where Group_Info.Status=0 and Group_Account.GID=Group_Info.GID and Group_Account.AccountID=" + cMyString.ToInt(AID, -1).ToString();
            strSQL += " order by Group_Account.JoinDT desc";
            return cMyDataOptBase.ExecuteDataset(strSQL);
        }
        /// <summary>
        /// 获取工作室(工作室)
        /// </summary>
        /// <param name="AID"></param>
        /// <returns></returns>
        public DataSet GetJoinStation(string AID, int topNum)
        {
            // Joins the studio by Station_Info.RegID. A studio is keyed by its owner's
            // registration ID, as CheckFounder also assumes.
            string strSQL = "select top " + topNum.ToString() + " Station_Info.*,Station_Account.JoinDT from Station_Account,Station_Info where Station_Info.Status=0 and Station_Account.SID=Station_Info.RegID and Station_Account.AccountID=" + cMyString.ToInt(AID, -1).ToString();
            strSQL += " order by Station_Account.JoinDT desc";
            return cMyDataOptBase.ExecuteDataset(strSQL);
        }
        /// <summary>
        /// 链接的方式确认邮箱地址
        /// </summary>
        /// <param name="regname"></param>
        /// <param name="confirmcode"></param>
        /// <returns></returns>
        public bool ConfirmRegAccount(string regname, string confirmcode)
        {
            //检查账户是否存在
            string strSQL;
            int iRate;
            // Only a pending account (status=0) whose name and confirmation code both match counts
            // here. An account that is already activated therefore makes this overload return
            // false.
            strSQL = "select count(*) from reg_info where status=0 and regname=" + cMyDataOptBase.QuotedToDBStr(regname) + " and confirmcode=" + cMyDataOptBase.QuotedToDBStr(confirmcode);
            iRate = cMyDataOptBase.ExecuteScalar(strSQL, 0);
            if (iRate == 0)
                return false;
            //更新账户注册时间和check状态
            strSQL = "update reg_info set status=1,reg_dt=getdate(),last_login_dt=getdate() where regname=" + cMyDataOptBase.QuotedToDBStr(regname);
            cMyDataOptBase.ExecuteNonQuery(strSQL);

            return true;
        }

        /// <summary>
        /// 链接的方式确认邮箱地址
        /// </summary>
        /// <param name="regname"></param>
        /// <param name="confirmcode"></param>
        /// <returns></returns>
        public bool ConfirmRegAccount(string regname, string confirmcode, cMyResult ret)
        {
            //检查账户是否存在
            DataSet ds = new DataSet();
            string strSQL;
            // Unlike the two-argument overload, this lookup ignores status. That lets it tell
            // "already activated" apart from "bad name or code". The caller must supply a non-null
            // ret, which is filled in place.
            strSQL = "select * from reg_info where regname=" + cMyDataOptBase.QuotedToDBStr(regname) + " and confirmcode=" + cMyDataOptBase.QuotedToDBStr(confirmcode);
            ds = cMyDataOptBase.ExecuteDataset(strSQL);
            if (ds.Tables[0].Rows.Count == 0)
            {
                ret.Message = "验证失败.";
                ret.HasError = true;
                return false;
            }

            // Int32.Parse throws if status is null or not numeric. An already-active account
            // returns true with HasError set, so callers must check both values.
            if (Int32.Parse(ds.Tables[0].Rows[0]["status"].ToString()) == 1)
            {
                ret.Message = "用户本已激活.";
                ret.HasError = true;
                return true;
            }
            //更新账户注册时间和check状态
            strSQL = "update reg_info set status=1,reg_dt=getdate(),last_login_dt=getdate() where regname=" + cMyDataOptBase.QuotedToDBStr(regname);
            cMyDataOptBase.ExecuteNonQuery(strSQL);

            ret.Message = "OK.";
            ret.HasError = false;
            return true;
        }

        /// <summary>
        /// 搜索Account_Info，符合语法的where语句中的条件
        /// </summary>
        /// <param name="filterSQL">符合语法的where语句中的条件</param>
        /// <param name="topNum">记录数，如果为0，则取消TOP</param>
        /// <returns>用户信息集</returns>
        /// <remarks>
        ///     按注册时间倒序排序
        /// </remarks>
        public DataSet GetSearchUserInfoList(string filterSQL, int topNum)
        {
            string strOrderBy = "Reg_Info.Reg_DT desc ";
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("select ");
            // A topNum of 0 or less omits TOP. For 10, the text begins "select  top 10
            // Account_info.*".
            if (topNum > 0)
                sbSQL.Append(" top " + topNum.ToString());
            sbSQL.Append("  Account_info.*,Reg_Info.Reg_DT,Reg_Info.City_ID from Account_info,Reg_Info ");
            sbSQL.Append(" where Reg_Info.RegID=Account_Info.RegID ");
            // filterSQL is appended verbatim as an extra AND condition and must be a complete,
            // valid predicate. A whitespace-only filter adds nothing, and a null one throws on
            // Trim.
            if (filterSQL.Trim().Length > 0)
                sbSQL.Append(" and " + filterSQL);
            // strOrderBy is a non-empty constant, so ORDER BY Reg_DT desc is always added.
            if (strOrderBy.Length > 0)
                sbSQL.Append(" order by " + strOrderBy);

            return cMyDataOptBase.ExecuteDataset(sbSQL.ToString());

        }
        /// <summary>
        /// 分页获取用户列表
        /// </summary>
        public DataSet GetMyAccountList(string getfields, string tables, string filter, string orderlname, string ordersname, string ordertype, int pagenum, int pageno, int docount)
        {
            string cmdText = "";

            // Builds the same sp_getmylist call as GetMyList, with the same positional argument
            // order.
            cmdText = "exec sp_getmylist '" + cMyString.ToDBStr(getfields) + "','" + cMyString.ToDBStr(tables) + "','" + cMyString.ToDBStr(filter) + "','" + cMyString.ToDBStr(orderlname) + "','" + cMyString.ToDBStr(ordersname) + "','" + cMyString.ToDBStr(ordertype) + "'," + pagenum + "," + pageno + "," + docount;


            return cMyDataOptBase.ExecuteDataset(cmdText);

        }
        /// <summary>
        /// Limits results to activated accounts (Status=1) with R_Type=1. The join on
        /// Station_Account yields one row per membership, so a user in several studios appears
        /// several times, each with its own SID and JoinDT.
        /// </summary>
        public DataSet GetSearchStationUserList(string filterSQL, int topNum)
        {
            string strOrderBy = "Reg_Info.Reg_DT desc ";
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("select ");
            if (topNum > 0)
                sbSQL.Append(" top " + topNum.ToString());
            sbSQL.Append("  Account_Info.*,Reg_Info.City_ID,Station_Account.SID,Station_Account.JoinDT ");
            sbSQL.Append(" from Account_Info,Reg_Info,Station_Account ");
            sbSQL.Append(" where Account_Info.RegID=Reg_Info.RegID and Account_Info.RegID=Station_Account.AccountID ");
            sbSQL.Append(" and R_Type=1 and Reg_Info.Status=1 ");
            if (filterSQL.Trim().Length > 0)
                sbSQL.Append(" and " + filterSQL);
            if (strOrderBy.Length > 0)
                sbSQL.Append(" order by " + strOrderBy);

            return cMyDataOptBase.ExecuteDataset(sbSQL.ToString());
        }
        /// <summary>
        /// The circle counterpart of GetSearchStationUserList. Each Group_Account membership gives
        /// its own row, carrying GID and JoinDT.
        /// </summary>
        public DataSet GetSearchGroupUserInfoList(string filterSQL, int topNum)
        {
            string strOrderBy = "Reg_Info.Reg_DT desc ";
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("select ");
            if (topNum > 0)
                sbSQL.Append(" top " + topNum.ToString());
            sbSQL.Append(" Account_Info.*,Reg_Info.City_ID,Group_Account.GID,Group_Account.JoinDT ");
            sbSQL.Append(" from Account_Info,Reg_Info,Group_Account ");
            sbSQL.Append(" where Account_Info.RegID=Reg_Info.RegID and Account_Info.RegID=Group_Account.AccountID ");
            sbSQL.Append(" and R_Type=1 and Reg_Info.Status=1 ");
            if (filterSQL.Trim().Length > 0)
                sbSQL.Append(" and " + filterSQL);
            if (strOrderBy.Length > 0)
                sbSQL.Append(" order by " + strOrderBy);

            return cMyDataOptBase.ExecuteDataset(sbSQL.ToString());
        }
        public cMyResult UpdateAccountImage(int AccountID, string strImg)
        {
            cMyResult ret = new cMyResult();
            // The image path is escaped and quoted, and the row is found by RegID. Success is
            // reported even if no Account_Info row matched.
            string strSQL = "update Account_Info set Photo=" + cMyDataOptBase.QuotedToDBStr(strImg) + " where RegID=" + AccountID.ToString();
            try
            {
                cMyDataOptBase.ExecuteNonQuery(strSQL);
                ret.HasError = false;
                ret.Message = "成功上传图片文件";
            }
            catch (Exception ex)
            {
                ret.HasError = true;
                ret.Message = ex.Message;
            }
            return ret;
        }

        public cMyResult UpdateStationImage(int AccountID, string strImg)
        {
            cMyResult ret = new cMyResult();
            // Writes Station_Info.Logo for the studio whose RegID equals the given ID, the
            // owner-ID keying used elsewhere in this class.
            string strSQL = "update Station_Info set Logo=" + cMyDataOptBase.QuotedToDBStr(strImg) + " where RegID=" + AccountID.ToString();
            try
            {
                cMyDataOptBase.ExecuteNonQuery(strSQL);
                ret.HasError = false;
                ret.Message = "成功上传图片文件";
            }
            catch (Exception ex)
            {
                ret.HasError = true;
                ret.Message = ex.Message;
            }
            return ret;
        }

        public DataSet GetUserTotal(int AccountID)
        {
            StringBuilder sb = new StringBuilder();

            // Builds seven one-row counts joined with UNION, each tagged with a text type code
            // from '1' to '7' in column tp. Callers should look rows up by tp rather than by
            // position, because there is no ORDER BY.
            sb.Append("(select '1' as tp,count(*) as cnt from book_info where C_Account=" + AccountID.ToString() + ")");
            sb.Append(" union (select '2' as tp,count(*) as cnt from note_info where N_AccountID=" + AccountID.ToString() + ")");
            // This select has no "as cnt" alias. UNION takes column names from its first select,
            // so the column is still cnt.
            sb.Append(" union (select '3' as tp,count(*) from forum_info where AccountID=" + AccountID.ToString() + ")");

            string sqlstr = "";
            // Types 4 to 7 join reg_info on the book's c_account. A book whose c_account has no
            // reg_info row is not counted in them.
            sqlstr = " union (select '4' as tp,count(*) as cnt from book_info b,reg_info u";
            sqlstr += " where b.c_account=u.regid and (b.status=0 or b.status=3) and b.b_account=" + AccountID + ")";
            sb.Append(sqlstr);
            sqlstr = " union (select '5' as tp,count(*) as cnt from book_info b,reg_info u";
            sqlstr += " where b.c_account=u.regid and b.c_account=" + AccountID + ")";
            sb.Append(sqlstr);
            // Type 6 counts the user's BType 2 notes, except for books the user currently holds
            // (b_account = user) with status 0.
            sqlstr = " union (select '6' as tp,count(*) as cnt from note_info n,book_info b,reg_info u";
            sqlstr += " where n.bid=b.bid and b.c_account=u.regid and n_accountid=" + AccountID + " and btype=2 and (b.b_account<>" + AccountID + " or b.status<>0))";
            sb.Append(sqlstr);
            sqlstr = " union (select '7' as tp,count(*) as cnt from wait_info w,book_info b,reg_info u";
            sqlstr += " where w.bid=b.bid and b.c_account=u.regid and w.c_account=" + AccountID + ")";
            sb.Append(sqlstr);

            return cMyDataOptBase.ExecuteDataset(sb.ToString());
        }



    }
}
