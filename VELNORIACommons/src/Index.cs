/*
 * Builds home page queries from string fragments and returns each result as a DataSet through the
 * inherited ExecuteDataset. The note queries join Note_Info with Book_Info and account or reg data
 * and let the caller append to the where clause; the book, group and station queries are limited
 * only by topNum.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	/// <summary>
	/// 首页操作函数类，用于网站首页的数据查询
	/// </summary>
	public class Index:cMyDataOptBase
	{
		public Index()
		{
		}

		/// <summary>
		/// 返回满足条件的记录
		/// </summary>
		/// <param name="filterSQL">WHERE语句条件</param>
		/// <param name="topNum">返回记录条数</param>
		/// <returns>返回满足条件的记录</returns>
		public DataSet GetNoteInfo(string filterSQL,int topNum)
		{
			string strTmp="";
			
			strTmp="select top " + topNum.ToString();
			strTmp=strTmp+" Note_Info.*,Account_Info.NickName,Account_Info.Sex,Account_Info.Photo as Userlogo,Book_Info.Title as BookName,Book_Info.CNO ";
			strTmp=strTmp+" from Note_Info,Account_Info,Book_Info ";
			strTmp=strTmp+" where Note_Info.BID=Book_Info.BID and Note_info.N_AccountID=Account_Info.RegID";

			if (filterSQL !="")
			{
				// filterSQL is appended directly after the join condition, so it has to start with
				// its own connector, for example " and Note_Info.BType=1".
				strTmp=strTmp + filterSQL;
			}

			// str() writes backcount as right-aligned text ten characters wide and style 21 writes
			// lastback as yyyy-mm-dd hh:mi:ss.mmm, so the joined text ranks by reply count, then
			// by latest reply; 12 sorts above 5 because the padding puts a space where 12 has its
			// 1.
			strTmp=strTmp+ " order by str(backcount)+convert(varchar(23),lastback,21) desc";

			return ExecuteDataset(strTmp);
		}

		/// <summary>
		/// 返回满足条件的记录
		/// </summary>
		/// <param name="showdt">查询时间</param>
		/// <param name="topNum">返回记录条数</param>
		/// <returns>返回满足条件的记录</returns>
		public DataSet GetNewBook(DateTime showdt,int topNum)
		{
			string strTmp="";
			// 当前最新图书
			strTmp="select top " + topNum.ToString() + " ";
			strTmp=strTmp+"book.*,acc.MyFlag,acc.NickName";
			strTmp=strTmp+" from book_info book,account_info acc";
			strTmp=strTmp+" where book.c_account=acc.regid";
			// Newest books first, each with its creator's MyFlag and NickName found through
			// c_account.
			strTmp=strTmp+" order by book.create_dt desc" ;
				
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回满足条件的记录
		/// </summary>
		/// <param name="showdt">查询时间</param>
		/// <param name="topNum">返回记录条数</param>
		/// <returns>返回满足条件的记录</returns>
		public DataSet GetGroupTop(DateTime showdt,int topNum)
		{
			string strTmp="";
			// 热门群
			strTmp="select top " + topNum.ToString() + " * from group_info";
			return ExecuteDataset(strTmp);
		}
		/// <summary>
		/// 返回满足条件的记录
		/// </summary>
		/// <param name="showdt">查询时间</param>
		/// <param name="topNum">返回记录条数</param>
		/// <returns>返回满足条件的记录</returns>
		public DataSet GetStationTop(DateTime showdt,int topNum)
		{
			string strTmp="";
			// 热门会员
			strTmp="select top " + topNum.ToString() + " reg.MyFlag,sta.* from reg_info reg,station_info sta where reg.regid=sta.regid";
			return ExecuteDataset(strTmp);
		}

		/// <summary>
		/// 返回满足条件的记录
		/// </summary>
		/// <param name="filterSQL">WHERE语句条件</param>
		/// <param name="topNum">返回记录条数</param>
		/// <returns>返回满足条件的记录</returns>
		public DataSet GetCaughtInfo(string filterSQL,int topNum)
		{
			string strTmp="";

			strTmp=" select top " + topNum.ToString();
			strTmp=strTmp+" nid,btype,postdt,r.myflag,r.r_type,b.title,r.regid,b.bid,b.cno from note_info n,book_info b,reg_info r";
			// Only notes with btype 2 are listed, newest first; filterSQL is joined on right after
			// that condition and needs its own leading " and ".
			strTmp=strTmp+" where n.n_accountid=r.regid and n.bid=b.bid and n.btype=2" + filterSQL + " order by n.postdt desc";
			return ExecuteDataset(strTmp);
		}
	}
}
