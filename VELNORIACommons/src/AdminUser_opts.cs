/*
 * Provides data operations for administrator accounts in the Admin_User table and their activity
 * log in Admin_Log, using the static helpers of cMyDataOptBase and SqlHelper. Most methods build
 * SQL text, run it through ExecuteDataset or ExecuteNonQuery, and wrap the outcome in a cMyResult
 * carrying HasError, ErrorCode, Message and optional values. Login reads the account row by name
 * and checks password, status and, when Is_IP_Limit is set, the caller's IP against Limit_IPs.
 * That IP check goes through CheckIPRange, which validates the list with VerifyIPRang and then
 * compares addresses octet by octet with CompareIP. A successful login fills a cMyUserSession and
 * then records login count, time and IP, while Insert alone goes through the stored procedure
 * procAddAdminUser.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
    /// <summary>
    /// Declares no fields of its own, so an instance carries no state between calls. Its methods
    /// use the base class's static helpers (ExecuteDataset, ExecuteNonQuery, QuotedToDBStr,
    /// NewTableRow) and the inherited ToDBStr and parameterised ExecuteNonQuery.
    /// </summary>
    public class AdminUser_Opts : cMyDataOptBase
    {
        public AdminUser_Opts()
            : base()
        {

        }

        # region 管理用户信息的处理


        /// <summary>
        /// 获取管理用户的信息,返回 DataSet.Table0 包含以下字段.<br>与数据库dbo.Admin_User 表完成一致


        /// </summary>
        /// <param name="adminID">管理用户编号</param>
        public DataSet GetAdminUserInfo(int adminID)
        {
            // The integer ID is formatted straight into the statement, and every column of the
            // matching rows is returned.
            string strSql = "select *  from Admin_User where Admin_ID=" + adminID.ToString();
            return cMyDataOptBase.ExecuteDataset(strSql);
        }

        /// <summary>
        /// 根据管理用户的帐号获取管理用户的信息
        /// </summary>
        /// <param name="account">账户</param>
        public DataSet GetAdminUserInfo(string account)
        {
            
            // QuotedToDBStr turns the account into the quoted literal used in the comparison;
            // Login reads only the first returned row.
            string strSql = "select * from Admin_User where Admin_Name=" + cMyDataOptBase.QuotedToDBStr(account);
            return cMyDataOptBase.ExecuteDataset(strSql);
        }

        /// <summary>
        /// 获取管理用户的信息,返回 DataSet.Table0 包含以下字段.<br>与数据库dbo.Admin_User 表完成一致
        /// 新增加了字段 Admin_Status_Name 表示状态，Is_SysAdmin_Name 表示是不是系统管理员.
        /// </summary>
        /// <param name="strFilter">查询条件</param>
        public DataSet GetAdminUserList(string strFilter)
        {
            // Two computed label columns are added. Admin_Status 0 maps to the "available" text
            // and any other value to "disabled"; Is_SysAdmin 0 maps to "no" and any other value,
            // such as the -1 written by Update, maps to "yes".
            string strSql = "select *,(case Admin_Status when 0 then '可用' else '禁用' end) as  Admin_Status_Name, ";
            strSql += "(case Is_SysAdmin when 0 then '否' else '是' end) as  Is_SysAdmin_Name  ";
            strSql += " from Admin_User ";
            // strFilter is appended verbatim after WHERE, so callers pass a complete SQL
            // condition; a null, empty or whitespace-only filter returns every row.
            if ((strFilter != null) && (strFilter.Trim() != "")) strSql = strSql + " where " + strFilter;

            return cMyDataOptBase.ExecuteDataset(strSql);
        }

        /// <summary>
        /// 验证管理用户的登录,如果登录成功 ReturnObject 将会包含 cMyUserSession 对象<br>
        /// ERROR_CODE:AdminUser.NotExistAccount		指定的用户不存在<br>
        ///			   AdminUser.IncorrectPassword		密码不正确<br>
        ///			   AdminUser.Locked					用户账户被锁定<br>
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="password">明文格式的密码</param>
        /// <param name="ip">登录的IP</param>
        /// <param name="mac">MAC地址，暂时不用</param>
        public cMyResult Login(string account, string password, string ip, string mac)
        {
            // Checks run in a fixed order (existence, password, status, IP), and the first failure
            // returns at once, so later checks never run for a rejected login.
            DataSet ds = GetAdminUserInfo(account);
            cMyResult result = new cMyResult();

            // A null DataSet and an empty first table are both reported as NotExistAccount.
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                result.HasError = true;
                result.ErrorCode = "AdminUser.NotExistAccount";
                result.Message = "账号不存在";
                return result;
            }

            // Exact, case-sensitive string equality against the stored column text; password must
            // not be null, since Equals is called on it.
            if (!password.Equals(ds.Tables[0].Rows[0]["Admin_Password"].ToString()))
            {
                result.HasError = true;
                result.ErrorCode = "AdminUser.IncorrectPassword";
                result.Message = "密码不正确";
                return result;
            }

            // Only a status whose text is "0" may log in; for example status 1 ends here with the
            // Locked code.
            if (!ds.Tables[0].Rows[0]["Admin_Status"].ToString().Equals("0"))
            {
                result.HasError = true;
                result.ErrorCode = "AdminUser.Locked";
                result.Message = "你的账号已经被锁定了";
                return result;
            }

            // The IP check applies only when Is_IP_Limit converts to true. Convert.ToString turns
            // a DBNull Limit_IPs into an empty string, and CheckIPRange returns true for an empty
            // list. An IP rejection reuses the Locked error code, so only Message tells it apart
            // from a locked account.
            if (cMyString.ToBoolean(ds.Tables[0].Rows[0]["Is_IP_Limit"])
                && (!this.CheckIPRange(ip, Convert.ToString(ds.Tables[0].Rows[0]["Limit_IPs"]))))
            {
                result.HasError = true;
                result.ErrorCode = "AdminUser.Locked";
                result.Message = "你的登录的IP不在授权范围内";
                return result;
            }

            result.HasError = false;

            //验证登录通过，初始化用户信息会话对象.
            cMyUserSession userSession = new cMyUserSession();
            userSession.Account = ds.Tables[0].Rows[0]["Admin_Name"].ToString(); //账户
            userSession.RealName = ds.Tables[0].Rows[0]["Real_Name"].ToString();

            // The same adminID feeds AccountID, the session's Admin_ID value and the WHERE clause
            // of the login update below.
            int adminID = cMyString.ToInt(ds.Tables[0].Rows[0]["Admin_ID"], 1);
            userSession.AccountID = adminID;
            userSession.PutValue("Admin_ID", adminID);
            userSession.PutValue("Admin_Name", ds.Tables[0].Rows[0]["Admin_Name"]);
            userSession.PutValue("Right_CodeStr", ds.Tables[0].Rows[0]["Right_CodeStr"]);
            userSession.PutValue("Is_SysAdmin", ds.Tables[0].Rows[0]["Is_SysAdmin"]);

            result.ReturnObject = userSession;

            // Runs only after every check has passed, so Login_Count, Login_Time and Login_IP
            // change for successful logins alone. It goes through SqlHelper with
            // cMyConf.ConnectionString rather than the base helper.
            string strSql = "update Admin_User set Login_Count=Login_Count+1,Login_Time=getdate(),Login_IP="
                + cMyDataOptBase.QuotedToDBStr(ip) + " where Admin_ID=" + adminID.ToString();
            SqlHelper.ExecuteNonQuery(cMyConf.ConnectionString, CommandType.Text, strSql);
            return result;
        }

        private bool VerifyIPRang(string strIPList)
        {
            // "172.31.42.10-172.31.42.20;172.31.42.30;172.31.42.50"
            bool RV = true;

            // A trailing ';' yields an empty entry whose single empty part makes int.Parse throw,
            // so the whole list is rejected.
            foreach (string oneList in strIPList.Split(';'))
            {
                string[] IPList = oneList.Split('-');
                // An entry with two or more '-' splits into three or more pieces and falls to the
                // else branch, which rejects the list.
                if (IPList.Length <= 2)
                {
                    for (int i = 0; i < IPList.Length; i++)
                    {
                        string strIP = IPList[i];
                        string[] IPPart = strIP.Split('.');

                        int j;
                        for (j = 0; j < IPPart.Length; j++)
                        {
                            try
                            {
                                int IPNum = int.Parse(IPPart[j]);

                                if ((IPNum > 255) || (IPNum < 0))
                                {
                                    RV = false;
                                    return RV;
                                }
                            }
                            catch
                            {
                                RV = false;
                                return RV;
                            }
                            // A fifth part reaches j == 4 after parsing and is rejected, so
                            // "1.2.3.4.5" fails.
                            if (j > 3)
                            {
                                RV = false;
                                return RV;
                            }
                        }
                        // Fewer than four parts leave j below 4 after the loop, so "10.0.1" fails.
                        if (j < 4)
                        {
                            RV = false;
                            return RV;
                        }
                    }
                }
                else
                {
                    RV = false;
                    return RV;
                }
            }
            return RV;
        }

        public int CompareIP(string[] IP1, string[] IP2)
        {
            //比较
            for (int i = 0; i < 4; i++)
            {
                int n1, n2;
                // Because && short-circuits, n1.CompareTo(n2) is used only when both parts parse;
                // otherwise the parts fall back to string.CompareTo.
                int cmp = (int.TryParse(IP1[i], out n1) && int.TryParse(IP2[i], out n2))
                    ? n1.CompareTo(n2) : IP1[i].CompareTo(IP2[i]);
                if (cmp > 0)
                    return (1);
                else if (cmp == 0)
                {
                    continue;
                }
                else
                    return (-1);
            }
            return (0);
        }

        public bool CheckIPRange(string strIP, string strValidIPsector)
        {
            if (strIP == null || strValidIPsector == null || strValidIPsector.Length == 0 || strIP.Length == 0)
                return true;

            if (this.VerifyIPRang(strValidIPsector) == false)
                return false;

            bool RV = false;

            //[a-b;c;d-e]
            //172.31.42.10-172.31.42.20;172.31.42.30;172.31.42.50
            string[] BeginIP;
            string[] EndIP;

            string[] IPpart;
            string[] IPpart1;
            string[] IPpart2;

            // strIP itself is not validated; range entries need it to split into at least four
            // parts, because CompareIP indexes positions 0 to 3.
            IPpart1 = strIP.Split('.');

            // Spaces are removed only here, before splitting. The loop does not stop at a match,
            // but RV is never reset to false once set.
            foreach (string oneList in strValidIPsector.Replace(" ", "").Split(';'))
            {
                //一段段IP
                BeginIP = oneList.Split('-');
                if (BeginIP.Length == 2)
                {
                    IPpart = BeginIP[0].Split('.');
                    IPpart2 = BeginIP[1].Split('.');

                    if (CompareIP(IPpart1, IPpart) >= 0 && CompareIP(IPpart1, IPpart2) <= 0) RV = true;
                }
                else
                {
                    if (strIP == BeginIP[0]) RV = true;
                }
            }

            return RV;
        }

        public bool Logout(int adminID)
        {
            return true;
        }

        
        /// <summary>
        /// 获取新的 Admin_User 记录
        /// </summary>
        public DataRow NewAdminUserRow()
        {
            // Returns an empty row shaped like Admin_User for callers to fill before passing it to
            // Insert or Update.
            return cMyDataOptBase.NewTableRow("Admin_User");
        }

        /// <summary>
        /// 注册管理用户,所有管理用户的信息均从 drAdminUser 得到.<br/>
        /// 如果指定的管理帐户已经存在,调用将不成功.就错误代码:ERROR_CODE:AdminUser.Existuser<br/>
        /// 如果注册成功, ReturnObject 包含 Admin_User.Admin_ID 值.<br/>
        /// </summary>
        /// <param name="drAdminUser">参考 cMyDataOptBase.NewTableRow("Admin_User")</param>
        public cMyResult Insert(DataRow drAdminUser)
        {
            // String columns pass through ToDBStr and the rest are passed as stored in the row.
            // @Admin_ID is InputOutput and starts at -1 so the procedure can write the new ID
            // back. RETURN_VALUE captures the procedure's return code.
            SqlParameter[] parms = new SqlParameter[10];
            parms[0] = new SqlParameter("@Admin_Name", ToDBStr(drAdminUser["Admin_Name"]));
            parms[1] = new SqlParameter("@Admin_Password", ToDBStr(drAdminUser["Admin_Password"]));
            parms[2] = new SqlParameter("@Real_Name", ToDBStr(drAdminUser["Real_Name"]));
            parms[3] = new SqlParameter("@Admin_Status", drAdminUser["Admin_Status"]);
            parms[4] = new SqlParameter("@Right_CodeStr", drAdminUser["Right_CodeStr"]);
            parms[5] = new SqlParameter("@Is_SysAdmin", drAdminUser["Is_SysAdmin"]);
            parms[6] = new SqlParameter("@Is_IP_Limit", drAdminUser["Is_IP_Limit"]);
            parms[7] = new SqlParameter("@Limit_IPs", drAdminUser["Limit_IPs"]);

            parms[8] = new SqlParameter("@Admin_ID", -1);
            parms[8].Direction = ParameterDirection.InputOutput;
            parms[9] = new SqlParameter("RETURN_VALUE", System.Data.SqlDbType.Int);
            parms[9].Direction = ParameterDirection.ReturnValue;

            ExecuteNonQuery("procAddAdminUser", parms);

            // The return code is parsed as a short: 0 means success, -1 means the account already
            // exists, and any other value becomes the unknown-error result.
            int returnValue = short.Parse(parms[9].Value.ToString());
            cMyResult result = new cMyResult();
            switch (returnValue)
            {
                case 0:
                    result.HasError = false;
                    result.Message = "新增管理用户成功";
                    // The new ID read back from @Admin_ID is stored with PutValue under
                    // "Admin_ID".
                    result.PutValue("Admin_ID", parms[8].Value);
                    break;
                case -1:
                    result.HasError = true;
                    result.ErrorCode = "AdminUser.ExistUser";
                    result.Message = "已经存在该用户帐号";
                    break;
                default:
                    result.HasError = true;
                    result.ErrorCode = "Common.Unknow.Error";
                    result.Message = "未知错误";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 修改管理用户,所有管理用户的信息均从 drAdminUser 得到.<br/>
        /// drAdminUser 中主键必须指定.<br/>
        /// </summary>
        /// <param name="drAdminUser">管理用户记录</param>
        public cMyResult Update(DataRow drAdminUser)
        {
            // Builds one UPDATE keyed by Admin_ID that overwrites every listed column, so the row
            // must carry all of them. Admin_Password is not touched here; ChangePassword handles
            // it.
            string strSql = "update Admin_User set ";
            strSql = strSql + "Admin_Name=" + cMyDataOptBase.QuotedToDBStr(drAdminUser["Admin_Name"]);
            strSql = strSql + ",Real_Name=" + cMyDataOptBase.QuotedToDBStr(drAdminUser["Real_Name"].ToString());
            strSql = strSql + ",Right_CodeStr=" + cMyDataOptBase.QuotedToDBStr(drAdminUser["Right_CodeStr"].ToString());
            // Convert.ToInt32 turns a boolean true into 1 and throws InvalidCastException for
            // DBNull, so these columns must hold values.
            strSql = strSql + ",Is_IP_Limit=" + Convert.ToInt32(drAdminUser["Is_IP_Limit"]);
            strSql = strSql + ",Limit_IPs=" + cMyDataOptBase.QuotedToDBStr(drAdminUser["Limit_IPs"]);
            strSql = strSql + ",Admin_Status=" + Convert.ToInt32(drAdminUser["Admin_Status"]).ToString();
            // bool.Parse needs the text "True" or "False", as produced by a boolean column; a
            // numeric value such as "1" throws FormatException. True is stored as -1 and false as
            // 0.
            if (bool.Parse(drAdminUser["Is_SysAdmin"].ToString()))
                strSql += ",Is_SysAdmin=-1";
            else
                strSql += ",Is_SysAdmin=0";
            strSql = strSql + " where Admin_ID=" + Convert.ToInt32(drAdminUser["Admin_ID"]).ToString();

            int i = cMyDataOptBase.ExecuteNonQuery(strSql);
            cMyResult result = new cMyResult();
            // Zero affected rows means no row had this Admin_ID and is reported as an error
            // without an ErrorCode.
            if (i > 0)
            {
                result.HasError = false;
                result.Message = "修改管理用户成功";
            }
            else
            {
                result.HasError = true;
                result.Message = "不存在指定的管理用户";
            }
            return result;
        }

        /// <summary>
        /// 删除所有指定 管理用户
        /// </summary>
        /// <param name="adminID">管理用户编号</param>
        public cMyResult Delete(int adminID)
        {
            cMyResult result = new cMyResult();

            // Admin_ID 1 is refused before any SQL runs.
            if (adminID == 1)
            {
                result.HasError = true;
                result.Message = "系统管理员不能删除";
                return result;
            }

            string strSql = "delete from Admin_User where Admin_ID=" + adminID.ToString();

            int i = cMyDataOptBase.ExecuteNonQuery(strSql);
            if (i > 0)
            {
                result.HasError = false;
                result.Message = "删除管理员成功";
            }
            else
            {
                result.HasError = false;
                result.Message = "删除管理员成功";
            }

            return result;
        }

        public cMyResult Delete(string account)
        {            
            cMyResult result = new cMyResult();

            // The account "admin" is refused by an exact, case-sensitive match before any SQL
            // runs.
            if (account == "admin")
            {
                result.HasError = true;
                result.Message = "系统管理员不能删除";
                return result;
            }

            string strSql = "delete from Admin_User where Admin_Name=" + cMyDataOptBase.QuotedToDBStr(account);

            int i = cMyDataOptBase.ExecuteNonQuery(strSql);
            if (i > 0)
            {
                result.HasError = false;
                result.Message = "删除管理员成功";
            }
            else
            {
                result.HasError = false;
                result.Message = "删除管理员成功";
            }

            return result;
        }
       


        /// <summary>
        /// 更改密码
        /// 返回错误代码：	ERROR_CODE:AdminUser.NotExistAccount		指定的用户不存在<br>
        ///			ERROR_CODE:AdminUser.IncorrectPassword		旧密码不正确<br>
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="isVerifyOldPassword">是否验证旧密码</param>
        /// <param name="oldPassword">旧密码</param>
        /// <param name="newPassword">新密码</param>
        public cMyResult ChangePassword(string account,
            bool isVerifyOldPassword, string oldPassword, string newPassword)
        {
            // Reads only the stored password. It then checks that the account exists, optionally
            // checks the old password, and updates by account name.
            string strSql = "select Admin_Password from Admin_User where Admin_Name="
                + cMyDataOptBase.QuotedToDBStr(account);

            DataSet ds = cMyDataOptBase.ExecuteDataset(strSql);

            cMyResult result = new cMyResult();

            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                result.HasError = true;
                result.ErrorCode = "AdminUser.NotExistAccount";
                result.Message = "账号不存在";
                return result;
            }

            // When isVerifyOldPassword is false, the && short-circuit skips the comparison, so
            // oldPassword is never read and may be null.
            if (isVerifyOldPassword && !oldPassword.Equals(ds.Tables[0].Rows[0]["Admin_Password"].ToString()))
            {
                result.HasError = true;
                result.ErrorCode = "AdminUser.IncorrectPassword";
                result.Message = "密码不正确";
                return result;
            }

            strSql = "update Admin_User set Admin_Password=" + cMyDataOptBase.QuotedToDBStr(newPassword)
                + " where Admin_Name=" + cMyDataOptBase.QuotedToDBStr(account);

            int i = cMyDataOptBase.ExecuteNonQuery(strSql);

            if (i > 0)
            {
                result.HasError = false;
                result.Message = "更改管理用户密码成功";
            }
            else
            {
                result.HasError = true;
                result.Message = "更改管理用户密码失败";
            }

            return result;
        }


        /// <summary>
        /// 写访问记录
        /// </summary>
        public bool WriteLog(int accountID, string funcCode, string fromIP, string description)
        {
            // Inserts one log row from the supplied ID, function code, IP and description; the
            // method returns true when at least one row was inserted.
            string strSql = "Insert Admin_Log(Admin_ID,Cat_FCode,From_IP,Description) ";

            strSql = strSql + "values(" + accountID.ToString() + "," + cMyDataOptBase.QuotedToDBStr(funcCode) + ","
                + cMyDataOptBase.QuotedToDBStr(fromIP) + ","
                + cMyDataOptBase.QuotedToDBStr(description) + ")";

            int i = cMyDataOptBase.ExecuteNonQuery(strSql);

            return (i > 0);
        }

        /// <summary>
        /// 获取日志记录
        /// </summary>
        /// <param name="filterSQL">查询条件</param>
        public DataSet GetLogList(string filterSQL)
        {
            // Left joins keep log rows whose admin or function category has no match, with the
            // joined columns null. The filter is appended verbatim, and a column shared by the
            // joined tables, such as Admin_ID, needs a table prefix in it. Results come newest
            // first by Log_Time.
            StringBuilder strSql = new StringBuilder();

            strSql.Append("select Admin_Log.*,admin_user.Admin_Name,admin_user.Real_Name,");
            strSql.Append("Admin_FunFCat.Cat_FName ");
            strSql.Append(" from Admin_Log ");
            strSql.Append(" left join Admin_User on Admin_Log.Admin_ID=Admin_User.Admin_ID ");
            strSql.Append(" left join Admin_FunFCat on Admin_Log.Cat_FCode=Admin_FunFCat.Cat_FCode ");

            if ((filterSQL != null) && (filterSQL.Trim() != "")) strSql.Append(" where " + filterSQL);
            strSql.Append(" order by Admin_Log.Log_Time Desc");

            return cMyDataOptBase.ExecuteDataset(strSql.ToString());
        }

        /// <summary>
        /// 删除日志记录
        /// </summary>
        /// <param name="filterSQL">删除条件</param>
        public bool DeleteLog(string filterSQL)
        {
            string strSql = "delete from Admin_Log ";

            // An empty or null filter deletes every log row; the result is true only when at least
            // one row was removed.
            if ((filterSQL != null) && (filterSQL.Trim() != "")) strSql = strSql + " where " + filterSQL;
            int i = cMyDataOptBase.ExecuteNonQuery(strSql);
            return (i > 0);
        }

        #endregion

        #region 检查macaddress
        /// <summary>
        /// Returns true when maclist holds at least one row whose macadd equals the given value;
        /// the quotes are added here around cMyString.ToDBStr's output, and the query runs through
        /// SqlHelper directly.
        /// </summary>
        public bool CheckMacAddress(string macaddress)
        {
            string strSql = "select * from maclist where macadd = '" + cMyString.ToDBStr(macaddress) + "'";
            DataSet adminDs = SqlHelper.ExecuteDataset(cMyConf.ConnectionString,
                CommandType.Text, strSql);
            if (adminDs.Tables[0].Rows.Count > 0)
                return true;
            else
                return false;

        }
        #endregion 

    }
}
