/*
 * Builds SQL text for the forum tables and hands it to the inherited ExecuteDataset and
 * ExecuteNonQuery calls, returning DataSets for reads and cMyResult objects for writes. Most
 * public reads join Forum_Info with account or thesis tables, keep only posts with Status 0, and
 * order by LastBack descending. Writes keep that order meaningful: a new post starts with LastBack
 * set to the current time, and each reply adds one to Backcount and refreshes LastBack, which
 * lifts the post to the top of those lists. The admin methods change Status and IS_Top, the
 * columns the read filters Status=0 and is_top=1 depend on.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	/// <summary>
	/// 公共论坛类
	/// </summary>
	public class Forum : cMyDataOptBase
	{
		public Forum()
		{
		}

		#region "Default Publish"
		/// <summary>
		/// 根据指定的查询条件返回满足条件的所有主页论坛的条数
		/// </summary>
		/// <param name="filterSQL">Where条件，至少需要键入 "where"</param>
		/// <param name="topNum">根据指定的查询条件返回满足条件的前topNum条记录</param>
		/// <returns>返回满足条件的所有记录</returns>
		public DataSet GetForumInfo(string filterSQL,int topNum)
		{
			string strTmp="";

			// topNum goes straight into TOP, so 10 gives "select top 10"; the join on
			// AccountID=RegID adds the poster's NickName to each row.
			strTmp="select top " + topNum.ToString();
			strTmp=strTmp+ " Forum_Info.*,Account_Info.NickName";
			strTmp=strTmp+ " from Forum_Info,Account_info where Forum_Info.Status=0 and Forum_Info.AccountID=Account_Info.RegID ";

			// filterSQL is added after " and ", so it is a bare condition such as
			// "Forum_Info.TID=3" rather than one that starts with where; an empty string adds
			// nothing.
			if (filterSQL !="")
			{
				strTmp=strTmp +" and "+filterSQL;
			}

			strTmp=strTmp+ " order by Forum_Info.LastBack desc";
			return ExecuteDataset(strTmp);
		}

		/// <summary>
		/// 返回置顶论坛列表
		/// </summary>
		/// <param name="filterSQL"></param>
		/// <param name="topNum"></param>
		/// <returns></returns>
		public DataSet GetTopForum(string filterSQL,int topNum)
		{
			string strTmp="";

			strTmp="select top " + topNum.ToString();
			// Only visible posts with is_top=1, the flag ForumSetTop writes, are returned; there
			// is no account join, so these rows carry no NickName.
			strTmp=strTmp+ " * from forum_info where Status=0 and is_top=1";
			if (filterSQL !="")
			{
				strTmp=strTmp +" and "+filterSQL;
			}

			strTmp=strTmp+ " order by Forum_Info.LastBack desc";
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 根据指定的主题编号获取该主题的信息
		/// </summary>
		/// <param name="TID">主题编号</param>
		/// <returns>返回主题对应的记录集</returns>
		public DataSet GetThesisInfo(string TID)
		{
			string strTmp="";
			// An empty TID lists every thesis with Status 0; otherwise the single thesis with that
			// id is fetched, whatever its status.
			if (TID=="")
			{
				strTmp="select tid,ttype,title as tname from Thesis_Info where Status=0";
			}
			else
			{
				// int.Parse turns the text into a number and back, so "007" becomes 7 in the
				// query, and non-numeric text throws FormatException before any query runs.
				strTmp="select tid,ttype,title as tname from Thesis_Info where TID="+int.Parse(TID).ToString();
			}
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回前台导航中相应点击位置的DataSet
		/// </summary>
		/// <param name="TID">登录位置</param>
		/// <param name="forumType">论坛类型</param>
		/// <returns>返回前台导航中相应点击位置的DataSet</returns>
		public DataSet GetForumNavInfo(int TID,string forumType)
		{
			string strTmp="";
			// forumType picks the table that describes the navigation position for thesis TID:
			// station, location or group; any other value leaves the SQL text empty.
			switch (forumType)
			{
				case "station":    // 站长俱乐部
					strTmp="select station_name,s.regid,p.province_id,province_name,c.city_id,city_name";
					strTmp=strTmp+ " from station_info s,reg_info r,city_info c,province_info p";
					// Station rows are tied through reg_info to city_info and province_info so the
					// navigation can show the station's city and province; stations with status 2
					// are left out.
					strTmp=strTmp+ " where s.regid=r.regid and r.city_id=c.city_id and c.province_id=p.province_id and s.status!=2 and s.tid="+TID;
					break;
				case "location":	//区域论坛
					strTmp="select *";
					strTmp=strTmp +" from province_info where tid="+TID;
					break;
				case "group":	//群论坛
					strTmp="select gid,gname";
					strTmp=strTmp+ " from group_info where status!=2 and tid="+TID;
					break;
				default:
					break;
			}
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回论坛列表
		/// </summary>
		/// <param name="Fields">字段名</param>
		/// <param name="PageSize">每一页的尺寸</param>
		/// <param name="PageIndex">页面索引</param>
		/// <param name="doCount">是否执行计数 0-不计数 1-计数</param>
		/// <param name="OrderType">排序方式 0-时间降序 1-时间升序 2-副本数降序 3-副本数升序</param>
		/// <param name="strWhere">查询范围</param>
		/// <returns></returns>
		public DataSet GetForumList(string Fields,int PageSize,int PageIndex,int doCount,int OrderType,string strWhere)
		{
			//构造sql语句
			System.Text.StringBuilder strSql=new System.Text.StringBuilder();
			// Fields and strWhere are wrapped in single quotes as string arguments, while the page
			// values and flags go in as numbers; Fields "fid,title", size 20, page 2, doCount 0,
			// order 0 and an empty strWhere give exec sp_getforumlist 'fid,title',20,2,0,0,''.
			strSql.Append("exec sp_getforumlist '"+Fields+"',"+PageSize.ToString()+","+PageIndex.ToString()+","+doCount.ToString()+","+OrderType.ToString()+",'"+strWhere+"'");
			
			//执行数据库操作并返回结果
			DataSet ds=ExecuteDataset(strSql.ToString());
			return ds;
		}

		/// <summary>
		/// 返回论坛列表
		/// </summary>
		/// <param name="doCount">是否执行计数 0-不计数 1-计数</param>
		/// <param name="strWhere">查询范围</param>
		/// <returns></returns>
		public DataSet GetForumList(int doCount,string strWhere)
		{
			//构造sql语句
			System.Text.StringBuilder strSql=new System.Text.StringBuilder();
			// doCount 0 returns one row holding the count of posts with Status 0; any other value
			// returns the posts themselves with the poster's NickName.
			if (doCount==0)
			{
				strSql.Append("select count(*) from forum_info where Status=0");
			}
			else
			{
				strSql.Append("select Forum_Info.*,Account_Info.NickName from Forum_Info,Account_info where Forum_Info.Status=0 and Forum_Info.AccountID=Account_Info.RegID");
			}
			// strWhere joins either query with " and ", so the count and the list use the same
			// condition.
			if (strWhere!="")
			{
				strSql.Append(" and "+strWhere);
			}
			// Ordering is added only for the list, since the count query returns a single value.
			if (doCount!=0)
			{
				strSql.Append(" order by Forum_Info.LastBack desc");
			}
			
			//执行数据库操作并返回结果
			DataSet ds=ExecuteDataset(strSql.ToString());
			return ds;
		}
		/// <summary>
		/// 返回论坛详细信息
		/// </summary>
		/// <param name="FID">论坛编号</param>
		/// <returns></returns>
		public DataSet GetForumDetail(string FID)
		{
			//构造sql语句
			System.Text.StringBuilder strSql=new System.Text.StringBuilder();
			// Joins the post with its thesis, giving ttype and the title as tname, and with the
			// poster's reg_info row for myflag and r_type; the post's own status is not checked
			// here.
			strSql.Append("select myflag,r_type,ttype,t.title as tname,f.* from forum_info f,thesis_info t,reg_info r where f.tid=t.tid and f.accountid=r.regid");
			strSql.Append(" and f.fid="+int.Parse(FID).ToString());
			
			//执行数据库操作并返回结果
			DataSet ds=ExecuteDataset(strSql.ToString());
			return ds;
		}

		/// <summary>
		/// 返回论坛回复列表
		/// </summary>
		/// <param name="FID">论坛编号</param>
		/// <returns></returns>
		public DataSet GetFeedbackList(string FID)
		{
			//构造sql语句
			System.Text.StringBuilder strSql=new System.Text.StringBuilder();
			// Only replies with status 0 from accounts whose status is not 2 are listed, oldest
			// first by postdt.
			strSql.Append("select myflag,r_type,f.* from forum_feedback_info f,reg_info r where f.status=0 and f.accountid=r.regid and r.status!=2 ");
			strSql.Append(" and f.fid="+int.Parse(FID).ToString()+" order by f.postdt");
			
			//执行数据库操作并返回结果
			DataSet ds=ExecuteDataset(strSql.ToString());
			return ds;
		}

		#endregion

		#region "Function for End-user to Publish News"


		//1.17 创建一个新论坛
		/// <summary>
		/// 创建新论坛
		/// </summary>
		/// <param name="ThesisID"></param>
		/// <param name="strTitle"></param>
		/// <param name="strContent"></param>
		/// <param name="Account"></param>
		/// <returns></returns>
		public cMyResult NewForum(int ThesisID,int Account,string strTitle,string strContent)
		{
			// A new post starts with Status 0, IS_Good and IS_Top 0, Backcount 0 and LastBack
			// equal to its PostDT, so it sorts among freshly answered posts in LastBack-ordered
			// lists.
			string strSQL="insert into Forum_Info (TID,Title,AccountID,PostDT,Content,Status,Photo,BType,IS_Good,IS_Top,Backcount,LastBack) ";
			// Title and content pass through cMyString.ToDBStr before being placed inside single
			// quotes; the thesis and account ids are written as plain numbers.
			strSQL = strSQL + " values (" + ThesisID.ToString() + ",'" + cMyString.ToDBStr(strTitle) + "'," + Account.ToString() + ",getdate(),'" + cMyString.ToDBStr(strContent) +"',0,'',0,0,0,0,getdate())";

			cMyResult MyRet=new cMyResult();
			try 
			{
				ExecuteNonQuery(strSQL);
				MyRet.HasError = false;
				return MyRet;
			}
			catch(Exception e) 
			{
				// A failure is reported in the result instead of thrown, with the full exception
				// text, stack trace included, in Message.
				MyRet.HasError=true;
				MyRet.Message=e.ToString();
				return MyRet;
			}
		}

		/// <summary>
		/// 增加新的回复信息
		/// </summary>
		/// <param name="ForumID"></param>
		/// <param name="Account"></param>
		/// <param name="strFeedBack"></param>
		/// <returns></returns>
		public cMyResult NewFeedBack(int ForumID,int Account,string strFeedBack)
		{
			string strSQL="insert into Forum_FeedBack_Info (FID,PostDT,Content,AccountID,Status) values";
			strSQL = strSQL +" (" + ForumID +",getdate(),'" + cMyString.ToDBStr(strFeedBack) + "'," + Account.ToString() + ",0) ";
			// The same batch adds one to the post's backcount and sets lastback to now, which
			// moves the post to the top of every list ordered by LastBack desc.
			strSQL = strSQL +"  update Forum_Info set backcount=backcount+1,lastback=getdate() where FID=" + ForumID;

			cMyResult MyRet=new cMyResult();
			try 
			{
				// Both statements run in one ExecuteNonQuery call; an exception from the batch is
				// caught below and returned as HasError.
				ExecuteNonQuery(strSQL);
				MyRet.HasError = false;
			}
			catch(Exception e) 
			{
				MyRet.HasError=true;
				MyRet.Message=e.ToString();
				return MyRet;
			}
			return MyRet;
		}
		#endregion

		#region "Function for Admin Page"

		//2.10 搜索论坛列表
		public DataSet GetSearchForumList(string filterSQL,int topNum)
		{
			// The order is fixed to newest post first, so the Length check below always appends
			// it.
			string orderbySql="forum_info.postdt desc ";
			System.Text.StringBuilder strSql=new System.Text.StringBuilder();
			strSql.Append("select ");
			// A topNum of 0 or less omits TOP and returns every matching row.
			if (topNum>0)
				strSql.Append(" top " + topNum.ToString());
			strSql.Append("  forum_info.*,thesis_info.title as thesis_name ");
			// No Status filter here, so the admin search finds posts of every status; each row
			// carries its thesis title as thesis_name.
			strSql.Append(" from thesis_info,forum_info where forum_info.TID=thesis_info.TID ");
			if(filterSQL.Trim().Length>0)
				strSql.Append(" and " + filterSQL);
			if(orderbySql.Length>0)
				strSql.Append(" order by "+ orderbySql);
			return ExecuteDataset(strSql.ToString());
		}

		//2.10 更新论坛信息的状态
		public cMyResult UpdateForumStatus(int FID,int newStatus)
		{
			string strUpdateSql="update forum_info set Status=" + newStatus.ToString();
			strUpdateSql = strUpdateSql + " where FID=" + FID.ToString();
			
			// Not wrapped in try, so a database exception reaches the caller; the affected row
			// count decides success, and an FID that matches no post gives HasError true.
			int rowNum =ExecuteNonQuery(strUpdateSql);
			cMyResult Res=new cMyResult();

			if (rowNum>0)
			{
				Res.HasError=false;
				Res.Message="修改状态成功";
			}
			else
			{
				Res.HasError=true;
				Res.Message="修改状态失败";
			}
			return Res;
		}

		//2.10 设置论坛置顶状态
		public cMyResult ForumSetTop(int FID,int newStatus)
		{
			// GetTopForum selects only rows where is_top=1, so writing 1 puts the post in that
			// list and any other value takes it out.
			string strUpdateSql="update forum_info set IS_Top=" + newStatus.ToString();
			strUpdateSql = strUpdateSql + " where FID=" + FID.ToString();
			
			int rowNum =ExecuteNonQuery(strUpdateSql);
			cMyResult Res=new cMyResult();

			if (rowNum>0)
			{
				Res.HasError=false;
				Res.Message="修改状态成功";
			}
			else
			{
				Res.HasError=true;
				Res.Message="修改状态失败";
			}
			return Res;
		}
		#endregion
	}
}
