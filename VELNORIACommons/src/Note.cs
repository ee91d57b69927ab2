/*
 * Reads and writes book notes in note_info and their feedback, joining book_info, reg_info and
 * Account_Info for display fields. NewNote pairs the note insert with changes to book_info and
 * wait_info chosen by note type. NewFeedBack pairs each comment with an update of the note's reply
 * count and time. Each of these is sent as a single SQL batch. The write methods return a bool and
 * swallow exceptions, so callers receive no error text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	/// <summary>
	/// Note 漂单处理类
	/// </summary>
	public class Note:cMyDataOptBase
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public Note()
		{
			
		}
		/// <summary>
		/// 读取漂单详细内容
		/// </summary>
		public DataSet GetNoteDetail(int NID)
		{			
			StringBuilder builder=new StringBuilder();
			builder.Append(" select n.*,b.title as bookname,b.cno,r.r_type,r.myflag from note_info n,reg_info r,book_info b where n.n_accountid=r.regid and n.bid=b.bid");
			// Only visible notes are returned: note status 0, and a poster whose reg status is 1,
			// or 3 with r_type 2.
			builder.Append(" and n.status=0 and (r.status=1 or (r.status=3 and r.r_type=2)) and n.nid=" + NID.ToString() );
			
			DataSet ret=ExecuteDataset(builder.ToString());
			return ret;
		}
		/// <summary>
		/// 读取相关评论
		/// </summary>
		public DataSet GetFeedbackList(int BID,int NID)
		{
			StringBuilder builder=new StringBuilder();
			builder.Append("select feedback_info.*,Account_Info.NickName,Account_Info.Photo as Userlogo,Account_Info.Sex from feedback_info,Account_info ");
			builder.Append(" where feedback_info.Status=0 and feedback_info.C_Account=Account_Info.RegID");
			// Feedback is selected by NID alone and ordered oldest first.
			builder.Append(" and feedback_info.NID=" + NID.ToString() );
			builder.Append(" order by feedback_info.PostDT");
			DataSet ret=ExecuteDataset(builder.ToString());
			return ret;
		}
		/// <summary>
		/// 发布漂单
		/// </summary>
		/// <param name="Account">提交账号</param>
		/// <param name="strTitle">标题</param>
		/// <param name="strContent">内容</param>
		/// <param name="NType">漂单类型</param>
		/// <param name="City">城市号</param>
		public bool NewNote(int BID,int Account,string strTitle,string strContent,int NType,int City)
		{
			// A new note starts with status 0, an empty Photo, Good 0, Backcount 0, and PostDT and
			// LastBack set to the server time.
			string sqlinsert="insert into note_info (BID,Title,N_AccountID,PostDT,Content,Status,Photo,BType,Good,City,Backcount,LastBack) ";
			sqlinsert=sqlinsert+" values (" + BID + ",'" + cMyString.ToDBStr(strTitle) + "'," + Account + ",getdate(),'" + cMyString.ToDBStr(strContent) +"',0,'',"+NType.ToString()+",0,"+ City + ",0,getdate())";	
		
			//征书，去获取列表里面插数据
			if(NType==1)
			{
				sqlinsert=sqlinsert+" insert into Wait_Info (BID,C_Account,RequestDT,Status) values ("+BID.ToString() + ","+ Account.ToString()+ ",getdate(),0)";
			}
			//推荐书，修改图书
			if(NType==2)
			{
				sqlinsert=sqlinsert+" update book_info set b_account=" + Account.ToString() + ",touch_dt=getdate(),status=0 where bid=" + BID;
				sqlinsert=sqlinsert+" delete wait_info where bid=" + BID + " and c_account=" + Account;
			}
			//退漂，修改账户
			if(NType==4)
			{
				sqlinsert=sqlinsert+" update book_info set b_account=" + Account.ToString() + ",touch_dt=getdate(),status=1 where bid=" + BID;
			}
			//转赠，修改账户
			if(NType==5)
			{
				sqlinsert=sqlinsert+" update book_info set b_account=" + Account.ToString() + ",touch_dt=getdate(),status=2 where bid=" + BID;
			}
			//放弃，从获取列表里面删除
			if(NType==6)
			{
				sqlinsert=sqlinsert+" delete wait_info where bid=" + BID + " and c_account=" + Account;
			}
			if (NType==7)
			{
				sqlinsert=sqlinsert+" update book_info set b_account=" + Account.ToString() + ",touch_dt=getdate(),status=3 where bid=" + BID;
				//从获取列表里面删除
				sqlinsert=sqlinsert+" delete wait_info where bid=" + BID + " and c_account=" + Account;
			}		
			// The statements appended per type run in the same batch as the insert. Type 1 adds a
			// waiting request; 2 hands the book to Account with status 0 and clears that account's
			// request; 4, 5 and 7 hand it over with status 1, 2 and 3, with 7 also clearing the
			// request; 6 only clears the request; any other type just inserts the note. For
			// example, NType 2, BID 10, Account 5 inserts the note, sets book 10's b_account to 5
			// and deletes the wait_info row for bid 10 and c_account 5.
			try
			{
				ExecuteNonQuery(sqlinsert);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// 发布评论
		/// </summary>
		public bool NewFeedBack(int NoteID,int Account,string strFeedBack)
		{
			string sqlinsert="insert into feedback_info (NID,PostDT,RDesc,C_Account,Status) values";
			sqlinsert=sqlinsert+" (" + NoteID + ",getdate(),'" + cMyString.ToDBStr(strFeedBack) + "'," + Account + ",0) ";
			//增加漂单上评论计数
			sqlinsert=sqlinsert+"  update Note_Info set backcount=backcount+1,lastback=getdate() where NID=" + NoteID ;
			// The comment insert and the backcount/lastback update run in one batch, so the note's
			// counter rises by one with each new comment.
			try
			{
				ExecuteNonQuery(sqlinsert);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// 读取搜索漂单列表,此方法暂废弃
		/// </summary>
		public DataSet GetSearchNoteInfoList(string filterSQL,int topNum)
		{
			
			string orderby="Note_Info.PostDT desc ";
			
			System.Text.StringBuilder strSql=new System.Text.StringBuilder();
			strSql.Append("select ");
			// A topNum of zero or less omits TOP and returns every match.
			if(topNum > 0)
				strSql.Append(" top " + topNum.ToString());
			strSql.Append("  Note_Info.*,Book_Info.CNO as Book_CNO,Book_Info.Title as Book_Name,Account_Info.NickName as Account_Name");
			// BType values above 4 get the same label as 3.
			strSql.Append(",(case Note_Info.BType when 0 then '首漂' when 1 then '求漂' when 2 then '获取' when 3 then '评论' when 4 then '退漂' else '评论' end) as Type_Name ");
			strSql.Append(" from Note_Info,Book_Info,Account_Info where Note_Info.BID=Book_Info.BID and Note_Info.N_AccountID=Account_Info.RegID and Note_Info.Status=0 ");
			// filterSQL is appended after "and" as a raw condition over the joined tables; a null
			// value throws on Trim.
			if(filterSQL.Trim().Length > 0)
				strSql.Append(" and " + filterSQL);
			
			// orderby is a constant, so results are always newest first by PostDT.
			if(orderby.Length > 0)
				strSql.Append(" order by " + orderby);
			return ExecuteDataset(strSql.ToString());
		}
		/// <summary>
		/// 编辑备注信息
		/// </summary>
		/// <param name="NoteID">备注ID</param>
		/// <param name="Content">备注内容</param>
		public bool NoteEdit(int NoteID,string Content)
		{
			// Replaces only the Content of the note with the given NID, and returns false on any
			// database error.
			string sql="update Note_Info set Content='" + cMyString.ToDBStr(Content) + "' where NID=" + NoteID.ToString();
			try
			{
				ExecuteNonQuery(sql);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
