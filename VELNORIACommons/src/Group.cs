/*
 * Reads and changes group data: group_info rows, group_account membership, group shelves and the
 * forum posts tied to a group. Registration starts with NewGroupRow, which the caller fills with
 * GName, GDesc, MyFlag and C_Account and passes to RegGroup, where the procGroupReg stored
 * procedure's return code becomes a cMyResult. A group reaches its forum through its TID, which
 * GetForumInfo, GroupFCnt and GroupFBCnt join on, and its books through shelves with SType 2 whose
 * BloneID is the group id. Several queries skip groups with status 2 or show only status 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	/// <summary>
	/// 群操作类
	/// </summary>
	public class Group : cMyDataOptBase
	{
		public Group()
		{
		}
		#region "发布页功能"
		/// <summary>
		/// 返回指定群编号的导航信息
		/// </summary>
		/// <param name="gid">群编号</param>
		/// <returns>返回指定群编号的导航信息</returns>
		public DataSet GetNavInfo(int gid)
		{
			string strTmp="";
			strTmp="select gid,gname,image";
				// Groups with status 2 are left out, so the nav lookup for such a group returns an
				// empty table.
				strTmp=strTmp+ " from group_info where status!=2 and gid="+gid;
			return ExecuteDataset(strTmp);
		}

		public DataRow NewGroupRow()
		{
			// The row comes from NewTableRow for Group_info; RegGroup reads its GName, GDesc,
			// MyFlag and C_Account columns, and UpdateGroupInfo also reads GID.
			return NewTableRow("Group_info");
		}

		/// <summary>
		/// 返回系统为新群分配的唯一群编号
		/// </summary>
		/// <returns>返回系统为新群分配的唯一群编号</returns>
		public string GetGroupNo()
		{
			string strTmp="";
			strTmp="	select count(*) as cnt from group_info";
			DataSet ds=ExecuteDataset(strTmp);
			int i=cMyString.ToInt(ds.Tables[0].Rows[0]["cnt"].ToString());
			// The number is the current row count plus 10000000, so with 42 groups the result is
			// "10000042".
			i=i+10000000;
			return i.ToString();
		}

		/// <summary>
		/// 注册一个群
		/// </summary>
		/// <param name="drGroup">GroupInfo一行记录</param>
		/// <returns>返回注册结果 包括是否出错以及出错信息等</returns>
		public cMyResult RegGroup(DataRow drGroup)
		{
			SqlParameter[] parameters=new SqlParameter[6];
			parameters[0]=new SqlParameter("@GName",drGroup["GName"]);
			parameters[1]=new SqlParameter("@GDesc",drGroup["GDesc"]);
			parameters[2]=new SqlParameter("@MyFlag",drGroup["MyFlag"]);
			parameters[3]=new SqlParameter("@C_Account",drGroup["C_Account"]);
			// @GID is an output parameter started at -1; procGroupReg sets it, and its value is
			// copied into the result only when the procedure returns 0.
			parameters[4]=new SqlParameter("@GID",-1);
			parameters[4].Direction=ParameterDirection.Output;
			parameters[5]=new SqlParameter("RETURN_VALUE",SqlDbType.SmallInt);
			parameters[5].Direction=ParameterDirection.ReturnValue;
			
			ExecuteNonQuery("procGroupReg",parameters);
			// The return value is read back as text and parsed as Int16, then mapped below: 0
			// means success, -1 a group with the same name, anything else an unknown error.
			int iRetValue	=Int16.Parse(parameters[5].Value.ToString());//获取存储过程返回值
			cMyResult res=new cMyResult();
			switch (iRetValue)
			{
				case 0:
					res.HasError=false;
					res.Message="群注册成功";
					// The new group id is stored in the result under the key "GID" for the caller.
					res.PutValue("GID",parameters[4].Value);
					break;
				case -1:
					res.HasError=true;
					res.Message="存在相同的群名称";
					break;
				default:
					res.HasError=true;
					res.ErrorCode="Common.Unknow.Error";
					res.Message="未知错误";
					break;
			}
			return res;
		}
		#endregion

		#region "群查询"

		/// <summary>
		/// 返回指定群编号的群信息
		/// </summary>
		/// <param name="GID">群编号</param>
		/// <returns>返回指定群编号的群信息</returns>
		public DataSet GetGroupInfo(int GID)
		{
			string strTmp="";
			// Joins the creator's account through c_account to add a nickname; there is no status
			// filter, so any existing group id matches.
			strTmp="select a.nickname,g.* from Group_Info g,account_info a where g.c_account=a.regid and GID="+GID.ToString();
			return ExecuteDataset(strTmp);
		}

		/// <summary>
		/// 返回按照创建时间顺序排列的前topNum条记录
		/// </summary>
		/// <param name="topNum">返回按照创建时间顺序排列的前topNum条记录</param>
		/// <returns>返回按照创建时间顺序排列的前topNum条记录</returns>
		public DataSet GetActivityGroup(int topNum)
		{
			string strTmp="";
			strTmp="select top "+topNum.ToString()+"gid,gname,image from group_info where status=0 order by create_dt desc";
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回最新创建的群
		/// </summary>
		/// <param name="topNum">返回记录条数</param>
		/// <returns>返回最新创建的群</returns>
		public DataSet GetNewGroup(int topNum)
		{
			string strTmp="";
			strTmp="select top " + topNum.ToString()+" Group_info.* from Group_info ";
			// Only groups with status 0, newest Create_DT first.
			strTmp=strTmp+"where status=0 order by Create_DT desc";
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回以及定义组论坛的主题信息
		/// </summary>
		/// <param name="topNum">返回以及定义组论坛的主题信息</param>
		/// <returns>返回以及定义组论坛的主题信息</returns>
		public DataSet GetForumInfo(int topNum)
		{
			string strTmp="";
			// Returns posts from every group forum, not one group: a post qualifies when its TID
			// is some group's TID and that thesis has Ttype 3, and each row carries that group's
			// GID and Gname, newest reply first.
			strTmp="select top "+topNum.ToString()+" Group_info.GID,Group_info.Gname,Forum_Info.*,Account_Info.NickName";
			strTmp= strTmp + " from Group_info,Thesis_info,Forum_Info,Account_Info where Group_Info.TID=Thesis_info.TID and Thesis_info.TID=Forum_info.TID ";
			strTmp= strTmp + " and Forum_Info.AccountID=Account_Info.RegID and Thesis_info.Ttype=3";
			strTmp=strTmp+" order by Forum_info.LastBack Desc";
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回群的前topNum个成员信息
		/// </summary>
		/// <param name="topNum">返回群的前topNum个成员信息</param>
		/// <param name="GID">群编号</param>
		/// <returns>返回群的前topNum个成员信息</returns>
		public DataSet GetGroupAccount(int topNum,int GID)
		{
			string strTmp="";
			strTmp="select top "+topNum.ToString();
			strTmp=strTmp+" account_info.regid,account_info.sex,account_info.photo,account_info.nickname,city_info.city_name,group_account.JoinDT ";
			strTmp=strTmp+"from group_account,reg_info,account_info,city_info ";
			strTmp=strTmp+"where group_account.GID="+GID.ToString();
			strTmp=strTmp+"and reg_info.regid=group_account.accountid ";
			strTmp=strTmp+"and reg_info.regid=account_info.regid ";
			// The *= operator is the older outer-join form, so members whose city_id has no
			// city_info row are still listed, with a null city_name.
			strTmp=strTmp+"and reg_info.city_id*=city_info.city_id";
			// Members are listed by join time, most recent first.
			strTmp=strTmp+" order by group_account.JoinDT desc ";
			return ExecuteDataset(strTmp);
		}

		/// <summary>
		/// 返回群的前topNum本书的信息
		/// </summary>
		/// <param name="topNum">返回群的前topNum本书的信息</param>
		/// <param name="GID">群编号</param>
		/// <returns>返回群的前topNum本书的信息</returns>
		public DataSet GetGroupShelf(int topNum,int GID)
		{
			string strTmp="";
			strTmp="select top "+topNum.ToString()+" book_info.* from shelf_info,book_shelf_rel,book_info where ";
			// A group's books come from shelves with SType 2 whose BloneID holds the group id,
			// linked to book_info through book_shelf_rel, newest book first.
			strTmp=strTmp+" shelf_info.SType=2 and shelf_info.BloneID="+GID.ToString()+" and shelf_info.SID=book_shelf_rel.SID and book_shelf_rel.BID=book_info.BID";
			strTmp=strTmp+" order by book_info.create_dt Desc";
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回某群某人是否是管理员
		/// </summary>
		/// <param name="GID">群编号</param>
		/// <param name="AccountID">账户编号</param>
		/// <returns>返回某群某人是否是管理员</returns>
		public bool GetGroupAdmin(int GID,int AccountID)
		{
			// Group admin rights are manage_admin rows with MType 2, MObject set to the group id
			// and MAccount to the account; any count above 0 makes the result true.
			string strSql="select count(*) as cnt from manage_admin where MType=2 and MObject=" + GID.ToString()+ " and MAccount=" + AccountID.ToString();
			int Cnt=ExecuteScalar(strSql,0);
			if (Cnt>0)
				return true;
			else
				return false;
		}

		//2.8 搜索群列表
		public DataSet GetSearchGroupInfoList(string filterSQL,int topNum)
		{
			string orderbySql="Create_DT desc ";
			System.Text.StringBuilder strSql=new System.Text.StringBuilder();
			strSql.Append("select ");
			if (topNum>0)
				strSql.Append(" top " + topNum.ToString());
			// "where 1=1" lets the filter always be added with " and ", whether or not it is
			// empty; a topNum of 0 or less returns every row.
			strSql.Append("  * from group_info gp where 1=1  ");
			if(filterSQL.Trim().Length>0)
				strSql.Append(" and " + filterSQL);
			if(orderbySql.Length>0)
				strSql.Append(" order by "+ orderbySql);
			return ExecuteDataset(strSql.ToString());
		}

		//2.8 更新群信息
		public cMyResult UpdateGroupInfo(DataRow drGroup)
		{
			System.Text.StringBuilder updateSql=new System.Text.StringBuilder();
			// Only MyFlag, GName and GDesc change; each text value goes through cMyString.ToDBStr
			// inside single quotes, and the row's GID chooses the group.
			updateSql.Append("update Group_Info set MyFlag='" + cMyString.ToDBStr(drGroup["MyFlag"].ToString()) + "'" );
			updateSql.Append(",GName='" + cMyString.ToDBStr(drGroup["GName"].ToString()) + "'" );
			updateSql.Append(",GDesc='" + cMyString.ToDBStr(drGroup["GDesc"].ToString()) + "'" );
			updateSql.Append(" where GID=" + drGroup["GID"].ToString());
			
			// A GID that matches no row gives 0 and HasError true; database exceptions are not
			// caught here.
			int rowNum =ExecuteNonQuery(updateSql.ToString());
			cMyResult Res=new cMyResult();

			if (rowNum>0)
			{
				Res.HasError=false;
				Res.Message="更新成功";
			}
			else
			{
				Res.HasError=true;
				Res.Message="更新失败";
			}
			return Res;
		}

		//2.8 统计群的用户数
		public int GroupUCnt(int GID)
		{
			string strSql = "select count(*) as cnt ";
			// Only members whose reg_info.status is 1 are counted.
			strSql= strSql+ "from group_info g,group_account ga,reg_info r where g.gid=ga.gid and ga.accountid=r.regid and r.status=1 and g.gid="+GID.ToString();
			Object objRes=ExecuteScalar(strSql);
			// count(*) always yields one value, which is turned into text and parsed back into an
			// int.
			return int.Parse(objRes+"");
		}

		//2.8 统计群的图书数
		public int GroupBCnt(int GID)
		{
			string strSql = "select count(*) as cnt ";
			// Uses the same shelf join as GetGroupShelf, so the count equals the number of rows
			// that method lists when topNum is large enough.
			strSql= strSql+ "from book_Info,Book_Shelf_Rel,Shelf_Info where Book_Shelf_Rel.SID=Shelf_Info.SID and Book_Shelf_Rel.BID=book_Info.BID and Shelf_Info.SType=2 and Shelf_Info.BloneID="+GID.ToString();
			Object objRes=ExecuteScalar(strSql);
			return int.Parse(objRes+"");
		}

		//2.8 统计群的论坛者
		public int GroupFCnt(int GID)
		{
			// Counts posts in the group's thesis, found through group_info.tid, regardless of post
			// status.
			string strSql = "select count(*) as cnt from group_info g,forum_info f where g.tid=f.tid and g.gid="+GID;
			Object objRes=ExecuteScalar(strSql);
			return int.Parse(objRes+"");
		}

		//2.8 统计群的论坛反馈者
		public int GroupFBCnt(int GID)
		{
			// Counts replies to every post in the group's thesis, whatever their status.
			string strSql = "select count(*) as cnt from group_info g,forum_info f,forum_feedback_info fb where g.tid=f.tid and f.fid=fb.fid and g.gid="+GID;
			Object objRes=ExecuteScalar(strSql);
			return int.Parse(objRes+"");
		}

		public cMyResult UpdateGroupImage(int GID,string strImg)
		{
			cMyResult Res =new cMyResult();
			// strImg passes through the inherited QuotedToDBStr, and its result is placed directly
			// after image=.
			string strSql = "update group_info set image=" + QuotedToDBStr(strImg) + " where gid=" + GID.ToString();
			try
			{
				ExecuteNonQuery(strSql);
				Res.HasError=false;
				Res.Message="成功上传图片文件";
			}
			catch (Exception exp)
			{
				Res.HasError=true;
				// Only exp.Message goes into the result, without the stack trace.
				Res.Message=exp.Message;
			}
			return Res;
		}
		#endregion
		#region "中户群查询"

		/// <summary>
		/// 加入群
		/// </summary>
		/// <param name="GID">群编号</param>
		/// <param name="AccountID">账户编号</param>
		/// <returns>返回操作是否成功</returns>
		public bool JoinGroup(int AccountID,int GID)
		{
			string strTmp="";
			// The insert runs only when the pair is not already in group_account, so joining twice
			// still leaves one row and returns true.
			strTmp="if not exists (select accountid from group_account where gid="+GID.ToString() +" and accountid="+AccountID.ToString()+") ";
			strTmp=strTmp +" begin ";
				// The values list names no columns, so it depends on group_account's column order:
				// group id, account id, then the join time.
				strTmp=strTmp +"   insert into group_account values ("+ GID.ToString() + "," + AccountID.ToString()+",getdate()) ";
				strTmp=strTmp +" end ";
			try
			{
				ExecuteNonQuery(strTmp);
				return true;
			}
			catch
			{
				// Any database exception is swallowed and shows up only as false.
				return false;
			}
		}

		/// <summary>
		/// 退出群
		/// </summary>
		/// <param name="GID">群编号</param>
		/// <param name="AccountID">账户编号</param>
		/// <returns>返回操作是否成功</returns>
		public bool OutGroup(int AccountID,int GID)
		{
			string strTmp="";
			// Leaving a group the account is not in does nothing and still returns true; AccountID
			// comes before GID in the parameter list.
			strTmp="if exists (select accountid from group_account where gid="+GID.ToString() +" and accountid="+AccountID.ToString()+") ";
			strTmp=strTmp +" begin ";
			  strTmp=strTmp +"   delete group_account where GID="+ GID.ToString() + " and AccountID=" + AccountID.ToString();
			strTmp=strTmp +" end ";
			try
			{
				ExecuteNonQuery(strTmp);
				return true;
			}
			catch
			{
				// False comes only from an exception thrown by ExecuteNonQuery.
				return false;
			}
		}
		#endregion
	}
}
