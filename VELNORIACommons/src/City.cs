using System;
using System.Data;
using System.Data.SqlClient;

using VELNORIA.Utility;
namespace VELNORIA.Commons
{
	/// <summary>
	/// City 的摘要说明。
	/// </summary>
	public class City:cMyDataOptBase
	{
		public City():base()
		{
		}
		#region Operate city table
		/// <summary>
		/// Create a new row for City_info.
		/// </summary>
		/// <returns></returns>
		public DataRow NewCityRow()
		{
			return NewTableRow("City_info");
		}
		/// <summary>
		/// This method maintains all CITY Information.
		/// For a new City,a new id will returns for next oper.
		/// </summary>
		/// <param name="drCity"></param>
		/// <returns></returns>
		public cMyResult RegCity(DataRow drCity)
		{
			// Five parameters: three inputs, the new city id as an output, and the procedure's
			// return value.
			SqlParameter[] pars=new SqlParameter[5];
			pars[0]= new SqlParameter("@City_Name",drCity["City_Name"]);
			pars[1]=new SqlParameter("@Province_ID",drCity["Province_ID"]);
			pars[2]=new SqlParameter("@Create_Account",drCity["Create_Account"]);
			// The new id is written here by procCityReg and is only read on success.
			pars[3]=new SqlParameter("@City_ID",-1);
			pars[3].Direction=ParameterDirection.Output;

			pars[4]=new SqlParameter("RETURN_VALUE", SqlDbType.Int );
			pars[4].Direction=ParameterDirection.ReturnValue;

			ExecuteNonQuery("procCityReg",pars);

			// The return code must fit a short. 0 means registered and -1 means the city already
			// exists; any other value is reported as unknown.
			int RT=short.Parse(pars[4].Value.ToString());
			cMyResult myResult=new cMyResult();
						

			switch (RT)
			{
				case 0:
					myResult.HasError=false;
					myResult.Message="城市注册成功";
					// Callers read the new id under the key "CID".
					myResult.PutValue("CID",pars[3].Value);
					break;

				case -1:
					myResult.HasError=true;
					myResult.Message="存在相同的城市";
					break;
				default:
					myResult.HasError=true;
					myResult.ErrorCode="Common.Unknow.Error";
					myResult.Message="未知错误";
					break;
			}

			return myResult;
			
		}
		#endregion
		#region Select city

		/// <summary>
		/// 通过指定的城市ID标识查找该城市导航信息。
		/// CITY NAME,PROVICE_NAME
		/// </summary>
		/// <param name="city_id">指定的城市ID标识.</param>
		/// <returns></returns>
		public DataSet GetNavInfo(int city_id)
		{
			string strSQL="";
			// Returns a row only when the city exists and its province_id matches a province.
			strSQL="select city_name,p.province_id,province_name";
			strSQL+=" from city_info c,province_info p";
			strSQL+=" where c.province_id=p.province_id and c.city_id=" + city_id.ToString();
			return ExecuteDataset(strSQL);
		}
		
        /// <summary>
		/// Get the  Province information use the PID.
		/// </summary>
		/// <param name="PID"></param>
		/// <returns></returns>
		public DataSet GetProvinceInfo(int PID)
		{
			string strSQL="select * from Province_Info where status=0 and Province_ID=" + PID.ToString();
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the  CityInfo use the CID.
		/// </summary>
		/// <param name="CID">City ID.</param>
		/// <returns></returns>
		public DataSet GetCityInfo(int CID)
		{
			string strSQL="select c.*,province_name from province_info p,city_info c where c.status=0 and c.province_id=p.province_id and city_id=" + CID.ToString();
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the all province information.
		/// </summary>
		/// <param name="topNum">the number of province to get.0 - get all province</param>
		/// <returns></returns>
		public DataSet GetProvinceList(int topNum)
		{
			string strSQL;
			// topNum 0 means no limit. Any other value is passed to TOP.
			if(topNum == 0)
				strSQL = "select * from province_info where status=0";
			else
				strSQL="select top " + topNum.ToString() + " * from province_info where status=0";
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the top hotest City about the Forum.
		/// </summary>
		/// <param name="topNum">how mant City need to return.</param>
		/// <returns></returns>
		public DataSet GetCityList(int topNum)
		{
			// The join with the counts subquery is an inner join. Cities without any registration
			// of r_type 1 and status 1 are left out, so isnull never turns a missing count into 0
			// here.
			string strSQL="select top " + topNum.ToString() + " city_info.city_id,city_info.city_name,isnull(a.cnt,0) as cnt ";
			strSQL+="from city_info,(select City_ID,count(*) as cnt from Reg_Info where r_type=1 and status=1 group by City_ID) a ";
			strSQL+="where city_info.city_id=a.city_id and city_info.status=0 order by a.cnt desc";

			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the City list use the Province ID.
		/// </summary>
		/// <param name="topNum">how many city would get.</param>
		/// <param name="ProvID">Province ID</param>
		/// <returns></returns>
		public DataSet GetCityList(int topNum,int ProvID)
		{
			string strSQL="select top " + topNum.ToString() + " * from City_Info where Province_ID=" + ProvID.ToString();

			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 获取最热门的漂流站信息
		/// </summary>
		/// <param name="topNum">返回漂流站的数量</param>
		/// <returns></returns>
		public DataSet GetActiveStationInfo(int topNum)
		{
			string  strSQL = "";
			// The counts in a to n come from old-style outer joins (*=). A station with no
			// corners, books, members or posts still appears, and isnull turns the missing counts
			// into 0.
			strSQL=" select top " + topNum.ToString() + "s.regid as station_id,s.station_name";
			strSQL+=",isnull(a.ccnt,0) as ccnt,isnull(b.bcnt,0) as bcnt,isnull(c.ucnt,0) as ucnt,isnull(d.fcnt,0) as fcnt,isnull(e.fbcnt,0) as fbcnt";
			strSQL+=",isnull(m.recent_fcnt,0) as recent_fcnt,isnull(n.recent_fbcnt,0) as recent_fbcnt";
			// recentcount joins two fixed-width strings so that a single text sort orders by the
			// posts of the last 7 days first, then by all posts. For example, 3 recent and 12
			// total give str(10003)+str(10012). The 10000 offset keeps every number at five
			// digits, so text order matches numeric order while each sum stays below 90000.
			strSQL+=",(str(10000+isnull(m.recent_fcnt,0)+isnull(n.recent_fbcnt,0))+str(10000+isnull(d.fcnt,0)+isnull(e.fbcnt,0))) as recentcount";
			strSQL+=" from station_info s,reg_info r";
			strSQL+=",(select sid,count(*) as ccnt from corner_info group by sid) a";
			strSQL+=",(select sf.bloneid as sid,count(bsr.bid) as bcnt from shelf_info sf,book_shelf_rel bsr where sf.sid=bsr.sid and sf.stype=1 group by sf.bloneid) b";
			strSQL+=",(select sid,count(*) as ucnt from station_account group by sid) c";
			strSQL+=",(select f.tid,count(*) as fcnt from forum_info f,thesis_info t where f.tid=t.tid and t.ttype=2 group by f.tid) d";
			strSQL+=",(select f.tid,count(*) as fbcnt from forum_feedback_info fb,forum_info f,thesis_info t where fb.fid=f.fid and f.tid=t.tid and t.ttype=2 group by f.tid) e";
			// "Recent" means posted no more than 7 whole days ago, counted by datediff in days.
			strSQL+=",(select f.tid,count(*) as recent_fcnt from forum_info f,thesis_info t where f.tid=t.tid and t.ttype=2 and datediff(d,f.postdt,getdate())<=7 group by f.tid) m";
			strSQL+=",(select f.tid,count(*) as recent_fbcnt from forum_feedback_info fb,forum_info f,thesis_info t where fb.fid=f.fid and f.tid=t.tid and t.ttype=2 and datediff(d,fb.postdt,getdate())<=7 group by f.tid) n";
			// Only stations whose registration has status 1 are listed.
			strSQL+=" where r.status=1 and r.regid=s.regid and s.regid*=a.sid and s.regid*=b.sid and s.regid*=c.sid and s.tid*=d.tid and s.tid*=e.tid and s.tid*=m.tid and s.tid*=n.tid";
			strSQL+=" order by recentcount desc";
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// 获取指定的城市的最热门漂流站信息
		/// </summary>
		/// <param name="CID">城市ID</param>
		/// <param name="topNum">漂流站的数量.</param>
		/// <returns></returns>
		public DataSet GetActiveStationInfo(int topNum,int CID)
		{
			string strSQL="";
			strSQL=" select top " + topNum.ToString() + "s.regid as station_id,s.station_name";
			strSQL+=",isnull(a.ccnt,0) as ccnt,isnull(b.bcnt,0) as bcnt,isnull(c.ucnt,0) as ucnt,isnull(d.fcnt,0) as fcnt,isnull(e.fbcnt,0) as fbcnt";
			// Unlike the overload without a city, this one orders by the recent count alone. It
			// also does not filter on registration status.
			strSQL+=",isnull(m.recent_fcnt,0) as recent_fcnt,isnull(n.recent_fbcnt,0) as recent_fbcnt,(isnull(m.recent_fcnt,0)+isnull(n.recent_fbcnt,0)) as recentcount";
			strSQL+=" from station_info s,reg_info r";
			strSQL+=",(select sid,count(*) as ccnt from corner_info group by sid) a";
			strSQL+=",(select sf.bloneid as sid,count(bsr.bid) as bcnt from shelf_info sf,book_shelf_rel bsr where sf.sid=bsr.sid and sf.stype=1 group by sf.bloneid) b";
			strSQL+=",(select sid,count(*) as ucnt from station_account group by sid) c";
			strSQL+=",(select f.tid,count(*) as fcnt from forum_info f,thesis_info t where f.tid=t.tid and t.ttype=2 group by f.tid) d";
			strSQL+=",(select f.tid,count(*) as fbcnt from forum_feedback_info fb,forum_info f,thesis_info t where fb.fid=f.fid and f.tid=t.tid and t.ttype=2 group by f.tid) e";
			strSQL+=",(select f.tid,count(*) as recent_fcnt from forum_info f,thesis_info t where f.tid=t.tid and t.ttype=2 and datediff(d,f.postdt,getdate())<=7 group by f.tid) m";
			strSQL+=",(select f.tid,count(*) as recent_fbcnt from forum_feedback_info fb,forum_info f,thesis_info t where fb.fid=f.fid and f.tid=t.tid and t.ttype=2 and datediff(d,fb.postdt,getdate())<=7 group by f.tid) n";
			strSQL+=" where s.regid=r.regid and r.city_id="+CID;
			strSQL+=" and s.regid*=a.sid and s.regid*=b.sid and s.regid*=c.sid and s.tid*=d.tid and s.tid*=e.tid and s.tid*=m.tid and s.tid*=n.tid";
			strSQL+=" order by recentcount desc";
			return ExecuteDataset(strSQL);
		}
		/// <summary>
		/// Get the stations in the province or city.
		/// </summary>
		/// <param name="topNum">how many station would get.</param>
		/// <param name="LID">Prov_ID or City_ID</param>
		/// <param name="Type">the type of the LID.4 - Prov_ID,5 - City_ID</param>
		/// <returns></returns>
		public DataSet GetActiveStationInfo(int topNum,int LID,int Type)
		{
			// A Type other than 4 or 5 adds no location filter and no ordering, so any topNum
			// stations may come back.
			string strSQL="select  top " + topNum.ToString() + " reg_info.RegID,reg_info.city_id,station_info.Station_Name from reg_info,station_info where reg_info.regid=station_info.regid";
			if(Type == 4)
			{
				// Type 4 takes every city that belongs to the given province.
				strSQL += " and reg_info.city_id in (select city_id from province_info,city_info ";
				strSQL += " where province_info.province_id=city_info.province_id ";
				strSQL += " and province_info.province_id=" + LID.ToString() + ")";
			}
			else if(Type == 5)
				strSQL +=" and reg_info.city_id=" + LID.ToString();

			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the New Join account in the province or city.
		/// </summary>
		/// <param name="topNum">how many account would get.</param>
		/// <param name="Jtype">the type of the SID.1 - Prov_ID,else City_ID</param>
        /// <param name="SID">Province ID or City ID</param>
		/// <returns></returns>
		public DataSet GetNewJoinAccount(int topNum,int Jtype,int SID)
		{
			// Jtype 1 filters by province. Any other value treats SID as a city id.
			string strSQL="select top " + topNum.ToString() + " reg_info.city_ID,reg_info.reg_dt,account_info.*,City_Name";
			strSQL+=" from reg_info,account_info,City_info where reg_info.city_ID=City_info.City_ID and reg_info.regid=account_info.regid";
			if(Jtype == 1)
			{
				strSQL += " and reg_info.city_id in (select city_id from province_info,city_info ";
				strSQL += " where province_info.province_id=city_info.province_id ";
				strSQL += " and province_info.province_id=" + SID.ToString() + ")";
			}
			else
				strSQL +=" and reg_info.city_id=" + SID.ToString();
			
			strSQL+= " order by reg_info.reg_dt desc ";
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the New Join account,the account join the staiton pass check.
		/// 获取新加入漂流站的申请已经被批准的账户.
		/// </summary>
		/// <param name="topNum">how many account would get.</param>
		/// <returns></returns>
		public DataSet GetNewJoinAccount(int topNum)
		{
			string strSQL="select top " + topNum.ToString() + " account_info.regid as UID,account_info.sex,account_info.photo as Userlogo,account_info.nickname as UserName,city_info.city_name,station_account.JoinDT ";
			strSQL+="from station_account,reg_info,account_info,city_info ";
			strSQL+="where reg_info.regid=station_account.accountid ";
			strSQL+="and reg_info.regid=account_info.regid ";
			// This is an outer join (*=), so accounts whose city_id has no matching city are still
			// listed, with a null city_name.
			strSQL+="and reg_info.city_id*=city_info.city_id";
			strSQL+= " order by station_account.JoinDT desc ";

			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the top hotest Forum information use the Type and LID.
		/// </summary>
		/// <param name="topNum">how many forum need to return.</param>
		/// <param name="Type">the type of the LID.2 - Station_ID,3 - Group_ID,4 - Prov_ID,5 - City_ID</param>
		/// <param name="LID">the temp value of the LID.</param>
		/// <returns></returns>
		public DataSet GetForumInfo(int topNum,int Type,int LID)
		{
			string strTable="";
			string strPK="";
			// Type both selects the owner table and filters Thesis_info.Ttype. Only thread types
			// matching those numbers are returned. For any other Type the table name stays empty.
			switch(Type)
			{
				case 2:
					strTable="Station_Info";
					strPK="RegID";
					break;
				case 3:
					strTable="Group_Info";
					strPK="GID";
					break;
				case 4:
					strTable="Province_Info";
					strPK="Province_ID";
					break;
				case 5:
					strTable="City_Info";
					strPK="City_ID";
					break;
				default:
					break;
			}
			string strSQL;
			strSQL="select top " + topNum.ToString() + " " + strTable + ".*,Forum_Info.*,Account_Info.NickName ";
			strSQL+=" from " + strTable + ",Thesis_info,Forum_Info,Account_Info where ";
			strSQL+= strTable;
			strSQL+=".TID=Thesis_info.TID ";
			strSQL+=" and Thesis_info.TID=Forum_info.TID and Forum_Info.AccountID=Account_Info.RegID ";
			strSQL+=" and " + strTable + "." + strPK + "=" + LID.ToString() + " and Thesis_info.Ttype=" + Type.ToString();
			strSQL+=" order by Forum_info.LastBack Desc";

			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// Get the top hotest Forum information use the CID.
		/// </summary>
		/// <param name="topNum">how many forum need to return.</param>
		/// <param name="CID">City ID</param>
		/// <returns></returns>
		public DataSet GetForumInfo(int topNum,int CID)
		{

			string strSQL;
			strSQL="select top " + topNum.ToString() + " Station_Info.RegID as Station_ID,Station_Info.Station_Name,Forum_Info.*,Account_Info.NickName ";
			strSQL+=" from Station_Info,Thesis_info,Forum_Info,Account_Info,Reg_Info where Station_Info.RegID=Reg_Info.RegID ";
			strSQL+=" and Station_Info.TID=Thesis_info.TID and Thesis_info.TID=Forum_info.TID and Forum_Info.AccountID=Account_Info.RegID ";
			// Ttype 2 marks station threads, as in the station queries above.
			strSQL+=" and Reg_Info.City_ID=" + CID.ToString() + " and Thesis_info.Ttype=2";
			strSQL+=" order by Forum_info.LastBack Desc";
			return ExecuteDataset(strSQL);
		}
        #endregion 
		#region Remove city
		/// <summary>
		/// 将指定的会员从一个城市移动到另一个城市
		/// </summary>
		/// <param name="AccountID">AccountID</param>
		/// <param name="newCity">New CityID</param>
		/// <returns></returns>
		public cMyResult ChangeCity(int AccountID,int newCity)
		{
			string strSQL="";
			// Only the city_id of the registration row changes. Stations, groups and memberships
			// are left as they are.
			strSQL="update reg_info set city_id="+newCity.ToString()+" where regid="+AccountID.ToString();
			cMyResult myResult=new cMyResult("");

			try 
			{
				ExecuteDataset(strSQL);
				myResult.HasError=false;
			} 
			catch
			{
				myResult.HasError =true;
			}

			return myResult;
		}
		#endregion
		 #region City Statistcs
		/// <summary>
		/// 统计漂流站总数
		/// </summary>
		/// <returns></returns>
		public int CitySCnt()
		{
			string strSQL="";
			strSQL="select count(*)as cnt ";			
			// A station is counted when its registration status is 1 or 3.
			strSQL+="from station_Info s,reg_info r where s.regid=r.regid and (r.status=1 or r.status=3)";
			return (int)ExecuteScalar(strSQL);
		}
		/// <summary>
		/// 统计会员总数
		/// </summary>
		/// <returns></returns>
		public int CityUCnt()
		{
			string strSQL="";			
			strSQL="select count(*)as cnt ";
			// Members are counted only with registration status 1.
			strSQL+="from account_Info a,reg_info r where a.regid=r.regid and r.status=1 ";
			return (int)ExecuteScalar(strSQL);
		}
		#endregion 
	}
}
