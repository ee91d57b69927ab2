/*
 * Serves the pages for a station: its profile, corners, forum, members, shelf books,
 * administrators, membership and logo. The station's registration id, RegID in Reg_Info and
 * Station_Info, is what most methods take as SID. Queries are concatenated SQL text; string values
 * are escaped with cMyString.ToDBStr inside literal quotes or with QuotedToDBStr. Reads return
 * DataSets or counts, and writes return cMyResult or bool. Corner registration goes through the
 * procCornerReg stored procedure and gets the new CID back through an output parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	public class Station:cMyDataOptBase
	{
		public Station()
		{
		}

		#region 基本操作
		/// <summary>
		/// 获得指定SQLKEY的数据集,带一个整数类型返回值 
		/// </summary>
		/// <param name="strSQL">查询语句</param>
		public int MyExecuteScalar(string strSQL)
		{
			// This runs caller-built SQL. The -1 passed with it contrasts with the 0 that
			// GetStationAdmin and CheckManager pass for their counts.
			return  ExecuteScalar(strSQL, -1);
		}

		/// <summary>
		/// 获得指定SQLKEY的数据集
		/// </summary>
		/// <param name="strSQL">查询语句</param>
		public DataSet MyExecuteDataset(string strSQL)
		{
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// 执行指定的SQL语句
		/// </summary>
		/// <param name="strSQL">要执行的SQL语句</param>
		public cMyResult MyExecuteNonQuery(string strSQL)
		{
            // Success leaves Message unset. On failure, the exception's full ToString text,
            // including its stack trace, becomes the Message instead of being rethrown.
            cMyResult retValue = new cMyResult();
			try
			{
				ExecuteNonQuery( strSQL);
				retValue.HasError=false;
				return retValue;
			}
			catch(Exception e)
			{
				retValue.HasError=true;
                retValue.Message = e.ToString();
				return retValue;	
			}
		}
		/// <summary>
		/// 创建一个新的站行
		/// </summary>
		/// <returns>行</returns>
		public DataRow NewStationRow()
		{
			return NewTableRow("Station_info");
		}		
		/// <summary>
		/// 获取站导航条的信息
		/// </summary>
		public DataSet GetNavInfo(int regid)
		{
			string strSQL="";
			// These inner joins link station, registration, city and province for the navigation
			// bar. A station with no matching city or province row returns no row. A Station_Info
			// status of 2 is also excluded.
			strSQL="select station_name,s.regid,s.logo,p.province_id,province_name,c.city_id,city_name";
			strSQL+=" from station_info s,reg_info r,city_info c,province_info p";
			strSQL+=" where s.regid=r.regid and r.city_id=c.city_id and c.province_id=p.province_id and s.status!=2 and s.regid="+regid;

			return ExecuteDataset(strSQL);
		}

		#endregion
		
		#region 基本站信息管理
		/// <summary>
		/// 获取站信息列表
		/// </summary>
		/// <param name="MyFlag">标志符</param>
		/// <param name="SID">站注册ID</param>
		public DataSet GetStationInfo(string MyFlag,int SID)
		{
			string strSQL="";
			strSQL="";
            strSQL = "select r.city_id,r.status as rstatus,regname,pwsquestion,pwsanswer,s.* from reg_info r,station_info s";
			// Registrations with status 2 or 0 are left out.
			strSQL+=" where r.regid=s.regid and r.status!=2 and r.status!=0";
			// MyFlag is compared as an escaped literal. UpdateStationInfo sets Reg_Info.MyFlag to
			// the station name, so this filter matches by station name. A SID of 0 or less adds no
			// id filter, so GetStationInfo("", 0) returns every qualifying station.
			if(MyFlag!="")
				strSQL+=" and s.myflag='"+cMyString.ToDBStr(MyFlag)+"'";
			if(SID>0)
			  strSQL+=" and s.regid="+SID;
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 获取站基本资料
		/// </summary>
		/// <param name="SID">站ID</param>
		public DataSet GetStationInfo(int SID)
		{
			string strSQL="";
			// Unlike the two-argument overload, this one applies no status filter.
			strSQL="select regname,city_id,pwsquestion,pwsanswer,b.* from reg_info a,station_info b where a.regid=b.regid and a.regid="+SID;
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 获取站角资料(按最新创建时间)
		/// </summary>
		/// <param name="topNum">前几个记录</param>
		/// <param name="SID">站ID</param>
		public DataSet GetCornerInfo(int topNum,int SID)
		{
			string strSQL="";
			// topNum goes straight after TOP, so 0 returns no rows. Newest corners come first.
			strSQL="select top "+topNum+" * from corner_info where SID="+SID;
			strSQL+=" order by corner_info.create_dt Desc";
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 获取讨论区资料(按最新创建时间)
		/// </summary>
		/// <param name="topNum">前几个记录</param>
		/// <param name="TID">讨论区ID</param>
		public DataSet GetForumInfo(int topNum,int TID)
		{
			string strSQL="";
			strSQL="select top "+topNum+" Forum_Info.*,Account_Info.NickName ";
			// Topics are tied to their author through Forum_Info.AccountID = Account_Info.RegID.
			// The most recent LastBack comes first.
			strSQL+=" from Forum_Info,Account_Info where Forum_Info.AccountID=Account_Info.RegID and TID="+TID;
			strSQL+=" order by Forum_info.LastBack Desc";
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 站的人员
		/// </summary>
		public DataSet GetStationAccount(int topNum,int SID)
		{
			string strSQL="";
			strSQL="select top "+topNum+" account_info.regid,account_info.photo,account_info.nickname,account_info.sex,city_info.city_name,station_account.JoinDT ";
			strSQL+="from station_account,reg_info,account_info,city_info ";
			strSQL+="where station_account.SID="+SID;
			strSQL+="and reg_info.regid=station_account.accountid ";
			strSQL+="and reg_info.regid=account_info.regid ";
			// "*=" is T-SQL's older left outer join form. It keeps members whose city_id has no
			// City_Info row, and city_name is NULL for them.
			strSQL+="and reg_info.city_id*=city_info.city_id";
			strSQL+=" order by station_account.JoinDT desc ";

			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 站的图书
		/// </summary>
		public DataSet GetStationShelf(int topNum,int SID)
		{
			string strSQL="";
			strSQL="select top "+topNum+" book_info.* from shelf_info,book_shelf_rel,book_info ";
			// Only shelves with stype 1 whose BloneID equals the station id contribute books.
			// StationBCnt counts over the same joins.
			strSQL+=" where shelf_info.BloneID="+SID+" and shelf_info.stype=1 and shelf_info.SID=book_shelf_rel.SID ";
			strSQL+=" and book_shelf_rel.BID=book_info.BID";
			strSQL+=" order by book_info.create_dt Desc";
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 判断是否管理员
		/// </summary>
		/// <param name="SID">站ID</param>
		/// <param name="AccountID">帐号</param>
		public bool GetStationAdmin(int SID,int AccountID)
		{
			string strSQL="";
			// MType 1 pairs with MObject as the station id. GetManageObj uses the same MType 1 to
			// list stations.
			strSQL="select count(*) as cnt from manage_admin where MType=1 and MObject="+SID+" and MAccount="+AccountID;
			int cnt=ExecuteScalar(strSQL,0);
			if(cnt>0) return true;
			else return false;
		}
		/// <summary>
		/// 更新站信息
		/// </summary>
		public cMyResult UpdateStationInfo(DataRow drStation,string strPWSQuestion,string strPWSAnswer)
		{
			System.Text.StringBuilder strSQL=new System.Text.StringBuilder();
			// Two UPDATE statements are sent in one batch, both keyed on the same RegID. The
			// second copies the station name into Reg_Info.MyFlag along with the password question
			// and answer.
			strSQL.Append("update Station_Info set Station_Name='"+cMyString.ToDBStr(drStation["Station_Name"].ToString())+"'");
			strSQL.Append(",Address='"+cMyString.ToDBStr(drStation["Address"].ToString())+"'");
			strSQL.Append(",Tel='"+cMyString.ToDBStr(drStation["Tel"].ToString())+"'");
            strSQL.Append(",im_info='" + cMyString.ToDBStr(drStation["im_info"].ToString()) + "'");
			strSQL.Append(",homepage='"+cMyString.ToDBStr(drStation["homepage"].ToString())+"'");
			strSQL.Append(",Introduction='"+cMyString.ToDBStr(drStation["Introduction"].ToString())+"'");
			strSQL.Append(",Message='"+cMyString.ToDBStr(drStation["Message"].ToString())+"'");
			strSQL.Append(" where RegID="+drStation["RegID"]);
            strSQL.Append("  update Reg_Info set MyFlag='" + cMyString.ToDBStr(drStation["Station_Name"].ToString()) + "'");
            strSQL.Append(",PWSQuestion='" + cMyString.ToDBStr(strPWSQuestion) + "'");
            strSQL.Append(",PWSAnswer='" + cMyString.ToDBStr(strPWSAnswer) + "'");
			strSQL.Append(" where RegID="+drStation["RegID"]);

			int retInt=ExecuteNonQuery(strSQL.ToString());
			cMyResult retValue=new cMyResult();
			if(retInt>0)
			{
				retValue.HasError=false;
				retValue.Message="更新成功";
			}
			else
			{
				retValue.HasError=true;
				retValue.Message="更新失败";
			}
			return retValue;
		}
		/// <summary>
		/// 判断站名是否存在
		/// </summary>
		public DataSet IsRegnameExist(int regid,string regname)
		{
			string strSQL="";
			// The count comes back as the first column of the first row in the DataSet, not as a
			// scalar. Excluding the caller's own regid means keeping the current name counts as 0.
			strSQL="	select count(*) from reg_info where regid!="+regid+" and regname='"+cMyString.ToDBStr(regname)+"'";

			return ExecuteDataset(strSQL);
		}
		#endregion
		
		#region 站的角信息处理
		/// <summary>
		/// 创建一个新的站角行
		/// </summary>
		/// <returns>行</returns>
		public DataRow NewCornerpRow()
		{
			return NewTableRow("Corner_info");
		}
		
		/// <summary>
		/// 获取角信息
		/// </summary>
		/// <param name="CID">角ID</param>
		public DataSet GetCornerInfo(int CID)
		{
			string strSQL="select * from corner_info where cid="+CID;
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 角注册
		/// </summary>
		public cMyResult RegCorner(DataRow drCorner)
		{
			SqlParameter[] param;
			int retVal;

			param = new SqlParameter[] {
										   new SqlParameter("@SID",drCorner["SID"]),
										   new SqlParameter("@CName",drCorner["CName"]),
										   new SqlParameter("@CDesc",drCorner["CDesc"]),
										   new SqlParameter("@Tel",drCorner["Tel"]),
										   new SqlParameter("@Contract_Name",drCorner["Contract_Name"]),
										   new SqlParameter("@Address",drCorner["Address"]),
										   new SqlParameter("@C_Account",drCorner["C_Account"]),
										   new SqlParameter("@CID",-1),
										   new SqlParameter("RETURN_VALUE",SqlDbType.SmallInt)};
			param[7].Direction= ParameterDirection.Output;
			param[8].Direction= ParameterDirection.ReturnValue;

			ExecuteNonQuery("procCornerReg",param);

			retVal=short.Parse(param[8].Value.ToString());

			cMyResult retValue=new cMyResult();
			// A return code of 0 stores the new id under "CID". A code of -1 means the station
			// already has a corner with that name.
			switch(retVal)
			{
				case 0:
					retValue.HasError=false;
					retValue.Message="角注册成功";
					retValue.PutValue("CID",param[7].Value);
					break;
				case -1:
					retValue.HasError=true;
					retValue.Message="存在相同的角名称";
					break;
				default:
					retValue.HasError=true;
					retValue.ErrorCode="Common.Unknow.Error";
					retValue.Message="未知错误";
					break;
			}
			return retValue;
		}
		/// <summary>
		/// 更改角信息
		/// </summary>
		public cMyResult UpdateCornerInfo(DataRow drCorner)
		{
			System.Text.StringBuilder strSQL=new System.Text.StringBuilder();
			strSQL.Append("update Corner_Info set ");
			// Only CName, Contract_Name, Tel, Address and CDesc change. SID and C_Account stay as
			// registered.
			strSQL.Append(" CName='"+cMyString.ToDBStr(drCorner["CName"].ToString())+"',Contract_Name='"+cMyString.ToDBStr(drCorner["Contract_Name"].ToString())+"',");
			strSQL.Append("Tel='"+cMyString.ToDBStr(drCorner["Tel"].ToString())+"',Address='"+cMyString.ToDBStr(drCorner["Address"].ToString())+"',");
			strSQL.Append("CDesc='"+cMyString.ToDBStr(drCorner["CDesc"].ToString())+"' ");
			strSQL.Append(" where CID="+drCorner["CID"]);

			int retInt=ExecuteNonQuery(strSQL.ToString());
			cMyResult retValue=new cMyResult();
			if(retInt>0)
			{
				retValue.HasError=false;
				retValue.Message="更新成功";
			}
			else
			{
				retValue.HasError=true;
				retValue.Message="更新失败";
			}
			return retValue;
		}
		#endregion

		#region 后台管理处理
		/// <summary>
		/// 管理员维护，获取查询站资料,此处未涉及城市地区信息
		/// </summary>
		/// <param name="filterSQL">查询过滤条件</param>
		/// <param name="topNum">获取结果集数量，如为0则获取所有</param>
		/// <returns>数据集</returns>
		public DataSet GetSearchStationInfoList(string filterSQL,int topNum)
		{
			string strOrder="Reg_Info.Reg_DT desc ";			
			System.Text.StringBuilder strSQL=new System.Text.StringBuilder();
			
			strSQL.Append("select ");
			// A topNum of 0 or less omits TOP and returns every match.
			if(topNum>0)
				strSQL.Append(" top "+topNum.ToString());
			
			// Reg_Info.Status is exposed as Checked. CheckStation sets it to 1.
			strSQL.Append("  Station_info.*,Reg_Info.RegName,Reg_Info.Reg_DT,Reg_Info.City_ID,Reg_Info.Status as Checked from Station_info,Reg_Info ");
			strSQL.Append(" where Reg_Info.RegID=Station_info.RegID and Station_Info.Status<>2");

			// filterSQL is joined with "and" and must use table-qualified names such as
			// Reg_Info.City_ID. It cannot be null, because Trim is called on it.
			if(filterSQL.Trim().Length>0)
				strSQL.Append(" and "+filterSQL);

			if(strOrder.Length>0)
				strSQL.Append(" order by "+strOrder);

			return ExecuteDataset(strSQL.ToString());
		}

		/// <summary>
		/// 新站状态修改
		/// </summary>
		/// <param name="SID">站ID</param>
		/// <param name="newStatus">新状态</param>
		/// <returns>操作结果</returns>
		public cMyResult UpdateStationStatus(int SID,int newStatus)
		{
			// This sets Station_Info.Status, not Reg_Info.Status. A value of 2 hides the station
			// from GetNavInfo and GetSearchStationInfoList.
			string strSQL="update Station_Info set Status="+newStatus;
			strSQL=strSQL+" where RegID="+SID;
			int retInt=ExecuteNonQuery(strSQL);
			cMyResult retValue=new cMyResult();
			if(retInt>0)
			{
				retValue.HasError=false;
				retValue.Message="修改状态成功";
			}
			else
			{
				retValue.HasError=true;
				retValue.Message="修改状态失败";				
			}
			return retValue;
		}
		
		/// <summary>
		/// 获取站的人数
		/// </summary>
		public int StationUCnt(int SID)
		{
			string strSQL="";
			strSQL="select count(*) as cnt ";
			// Only members whose registration status is 1 are counted.
			strSQL+="from reg_info r,station_account s where r.regid=s.accountid and r.status=1 and s.sid="+SID;

			return (int)ExecuteScalar(strSQL);
		}
		/// <summary>
		/// 获取站的图书数量
		/// </summary>
		public int StationBCnt(int SID)
		{
			string strSQL="";
			strSQL="select count(*) as cnt ";
			// Only books with status below 4 on the station's stype 1 shelves are counted.
			strSQL+="from book_Info,Book_Shelf_Rel,Shelf_Info where book_info.status<4 and Book_Shelf_Rel.SID=Shelf_Info.SID and Book_Shelf_Rel.BID=book_Info.BID and Shelf_Info.SType=1 and Shelf_Info.BloneID="+SID;

			return (int)ExecuteScalar(strSQL);
		}
		/// <summary>
		/// 获取站讨论区的主题数量
		/// </summary>
		public int StationFCnt(int SID)
		{
			string strSQL="";
			// The station reaches its forum through station_info.tid, and each forum_info row with
			// that tid counts as one topic.
			strSQL="select count(*) as cnt from station_info s,forum_info f where s.tid=f.tid and s.regid="+SID;

			return (int)ExecuteScalar(strSQL);
		}

		/// <summary>
		/// Counts feedback rows across every topic in the station's forum by joining forum_info to
		/// forum_feedback_info on fid.
		/// </summary>
		public int StationFBCnt(int SID)
		{
			string strSQL="";
			strSQL="select count(*) as cnt from station_info s,forum_info f,forum_feedback_info fb where s.tid=f.tid and f.fid=fb.fid and s.regid="+SID;

			return (int)ExecuteScalar(strSQL);
		}
		/// <summary>
		/// 审核站
		/// </summary>
		/// <param name="RegID">注册ID</param>
		public cMyResult CheckStation(int RegID)
		{
			System.Text.StringBuilder strSQL=new System.Text.StringBuilder();
			// Reg_DT is reset to the current time, so an approved station moves to the top of
			// GetSearchStationInfoList's ordering.
			strSQL.Append("update Reg_Info set Status=1");
			strSQL.Append(",Reg_DT=getdate() ");
			strSQL.Append(" where RegID="+RegID);

			cMyResult retValue=new cMyResult();
			int retInt=ExecuteNonQuery(strSQL.ToString());
			// Success here needs exactly one affected row, unlike the >0 checks in the other
			// update methods.
			if(retInt==1)
			{
				retValue.HasError=false;
				retValue.Message="审核成功";
			}
			else
			{
				retValue.HasError=true;
				retValue.Message="审核失败";
			}
			return retValue;
		}
		#endregion

		#region 个人的管理信息获取
        /// <summary>
        /// 图书和论坛通用，获取管理员资料
        /// </summary>
        /// <param name="objType">站的类型</param>
        /// <param name="objID">对象ID</param>
        public DataSet GetManager(int objType, int objID)
        {
            string strSQL = "";
            // objType is matched against manage_admin.MType, and each matching admin row adds that
            // account's Account_Info row.
            strSQL += "select acc.* from manage_admin admin,account_info acc where admin.MAccount=acc.RegID ";
            strSQL += " and admin.MType=" + objType;
            strSQL += " and MObject=" + objID;
            return ExecuteDataset(strSQL);
        }
        /// <summary>
        /// 检查是否是站管理员
        /// </summary>
        /// <param name="objType">站的类型</param>
        /// <param name="AccountID">用户ID</param>
        public bool CheckManager(int objType,int AccountID)
        {
            string strSQL = "";
            // Unlike GetStationAdmin, this does not check a specific object. Administering any
            // object of this type returns true.
            strSQL = "select count(*) from manage_admin where mtype=" + objType + " and maccount=" + AccountID;
            int cnt = ExecuteScalar(strSQL, 0);
            if (cnt > 0) return true;
            else return false;
        }

        /// <summary>
        /// 获取站管理中的对象
        /// </summary>
        /// <param name="AccountID">账户ID</param>
        public DataSet GetManageObj(int AccountID)
        {
            System.Text.StringBuilder strSQL = new System.Text.StringBuilder();

            // The inner query swaps names: MOID holds the manage_admin row id and MID holds the
            // administered station's RegID. The title is the station name followed by '[站]'.
            strSQL.Append("(select manage.MID,manage.MOID,Station_Info.Station_Name+'[站]' as MTitle from ");
            strSQL.Append("(select MID as MOID,MObject as MID from manage_admin where MType=1 and MAccount=" + AccountID.ToString() + ") manage,Station_Info ");
            strSQL.Append(" where manage.MID=Station_Info.RegID)");

            return ExecuteDataset(strSQL.ToString());
        }
		#endregion

		#region 站个人人员管理
		/// <summary>
		/// 加入站
		/// </summary>
		public bool JoinStation(int AccountID,int SID)
		{
			string strSQL;
			// The IF NOT EXISTS guard makes repeat joins a no-op. The VALUES list is positional:
			// sid, account id, then the current time for JoinDT.
			strSQL="if not exists (select accountid from station_account where sid="+SID+" and accountid="+AccountID+") ";
			strSQL+=" begin ";
			strSQL+="   insert into station_account values ("+SID+","+AccountID+",getdate()) ";
			strSQL+=" end ";

			// The method returns true even when the account was already a member, and returns
			// false for any exception.
			try
			{
				ExecuteNonQuery(strSQL);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// 移除
		/// </summary>
		public bool OutStation(int AccountID,int SID)
		{
			string strSQL;
			// Removing an account that is not a member does nothing and still returns true.
			strSQL="if exists (select accountid from station_account where sid="+SID+" and accountid="+AccountID+") ";
			strSQL+=" begin ";
			strSQL+="   delete station_account where sid="+SID+" and AccountID="+AccountID;
			strSQL+=" end ";
			try
			{
				ExecuteNonQuery(strSQL);
				return true;
			}
			catch
			{
				return false;
			}

		}
		#endregion

		#region 站图像处理
		/// <summary>
		/// 更新站的image
		/// </summary>
		public cMyResult UpdateStationImage(int SID,string strImg)
		{
			cMyResult retValue=new cMyResult();
			// Success does not depend on the row count, so an unknown SID still reports that the
			// upload succeeded. Failures carry only the exception's Message.
			string strSQL="update station_info set logo="+QuotedToDBStr(strImg)+" where regid="+SID;
			try
			{
				ExecuteNonQuery(strSQL);
				retValue.HasError=false;
				retValue.Message="成功上传图片文件";
			}
			catch (Exception e)
			{
				retValue.HasError=true;
				retValue.Message=e.Message;
			}
			return retValue;			
		}
		#endregion
	}
}
