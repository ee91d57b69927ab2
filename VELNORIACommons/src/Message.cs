/*
 * Stores and reads site messages in Message_Info, joined to reg_info for names and types, and
 * lists and adds friends in Friend_Info. MessageSend(int, …) writes each message as two rows:
 * mtype 0 is the recipient's inbox copy and mtype 1 is the sender's outbox copy. That split is why
 * GetMessageList filters mtype 0 by to_account and GetSendMessageList filters mtype 1 by
 * from_account. CheckBox applies the 100-message limits and is meant to run before a send. Every
 * statement is a built SQL string, with text values passed through cMyString.ToDBStr and run via
 * the inherited Execute helpers.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	/// <summary>
	/// Message 摘要说明
	/// 消息类
	/// </summary>
	public class Message:cMyDataOptBase
	{
		public Message()
		{
			
		}
		/// <summary>
		/// 取得接收的消息列表
		/// </summary>
		public DataSet GetMessageList(string AccountID)
		{
			string sql;

			// An empty AccountID produces a query that cannot match (top 0 and 1=2), so the caller
			// gets a DataSet with the column layout but no rows instead of null.
			if(AccountID=="")
			{
				sql="select top 0 msg.*,r.myflag from message_info msg,Reg_Info r ";
				sql=sql+" where msg.From_Account=r.RegID and 1=2";				
			}
			else
			{
				sql=" select m.*,r.myflag,r.r_type from message_info m,reg_info r";
				// Inbox rows come back newest first by senddt.
				sql=sql+" where m.from_account=r.regid and m.mtype=0 and m.to_account='"+cMyString.ToDBStr(AccountID)+"' order by m.senddt desc";
				
			}
			return ExecuteDataset(sql);

		}
		/// <summary>
		/// 发送列表
		/// </summary>
		public DataSet GetSendMessageList(string AccountID)
		{

			string sql;

			if(AccountID=="")
			{
				sql="select top 0 msg.*,r.myflag from message_info msg,reg_info r ";
				sql=sql+" where msg.to_account=r.RegID and 1=2";				
			}
			else
			{
				sql=" select m.*,r.myflag,r.r_type from message_info m,reg_info r";
				sql=sql+" where m.to_account=r.regid and m.mtype=1 and m.from_account='"+cMyString.ToDBStr(AccountID)+"' order by m.senddt desc";
				
			}
			return ExecuteDataset(sql);
		}
		
		public cMyResult DelMessage(string MessageID)
		{
			// Deletes one row by MID; because inbox and outbox copies are separate rows, the other
			// party's copy stays in place.
			string sql="delete Message_Info where MID ='" + cMyString.ToDBStr(MessageID) + "'" ;
			try
			{
				ExecuteNonQuery(sql);
				cMyResult ret=new cMyResult();
				ret.HasError=false;
				return ret;
			}
			catch(Exception ex)
			{
				cMyResult ret=new cMyResult();
				ret.HasError=true;
				ret.Message=ex.ToString();
				return ret;
			}
		}
		public DataSet MessageShow(int mid,int accountid,int boxtype)
		{
			
			string sql="";
			sql=" select m.*,a.myflag as from_name,a.r_type as from_rtype,a.regid as from_regid,b.myflag as to_name,b.r_type as to_rtype,b.regid as to_regid from message_info m,reg_info a,reg_info b ";
			sql=sql + " where m.from_account=a.regid and m.to_account=b.regid and m.mid="+mid.ToString();
			// boxtype 0 requires the viewer to be the recipient and 1 the sender; any other value
			// appends 1=2, so nothing is returned. For example, mid 7, accountid 3, boxtype 1
			// shows message 7 only if account 3 sent it.
			if(boxtype==0)
				sql=sql + " and m.to_account="+accountid;				
			else if (boxtype==1)
				sql=sql + " and m.from_account="+accountid;
			else
				sql=sql + " and 1=2";
			return ExecuteDataset(sql);
		}

		public DataSet MessageStatus(string getid)
		{
			// Sets Status to 1 for the row with the given MID.
			string sql="update Message_Info set Status=1 where MID='"+cMyString.ToDBStr(getid)+"'";
			
			return ExecuteDataset(sql);
            
		}
		/// <summary>
		/// 检查邮箱（收件人邮箱是否满，发件人发件箱是否满）
		/// </summary>
		public cMyResult CheckBox(int fromAccount,int  toAccount)
		{
			int ret=-1;
			string sql="";
			cMyResult retValue =new cMyResult();
			retValue.HasError=false;
			// Each failed check appends a line to this HTML text and sets HasError, so one call
			// can report several problems. Message always holds the header and the trailing break,
			// so callers must test HasError rather than Message.
			retValue.Message="<br>因存在如下问题，消息无法发送：<br>";
			
			//判断账号是否存在
			sql="select count(*) from reg_info where regid="+toAccount;
			ret=ExecuteScalar(sql,0);
			if(ret==0)
			{
				retValue.Message=retValue.Message+"- 收件人不存在．<br>";
				retValue.HasError=true;
			}
			
			sql="select count(*) from message_info where mtype=0 and to_account="+toAccount;
			ret=ExecuteScalar(sql,0);
			// 100 or more inbox rows count as full; a recipient holding exactly 100 mtype 0
			// messages already blocks the send.
			if(ret>=100)
			{
				retValue.Message=retValue.Message+"- 收件人信箱已满（超过100封）．<br>";
				retValue.HasError=true;
			}
			
			sql="select count(*) from message_info where mtype=1 and from_account="+fromAccount;
			ret=ExecuteScalar(sql,0);
			// The same limit of 100 applies to the sender's mtype 1 outbox rows.
			if(ret>=100)
			{
				retValue.Message=retValue.Message+"- 你的发件箱已满（超过100封，请删除部分消息后再执行本操作）．<br>";
				retValue.HasError=true;
			}

			retValue.Message=retValue.Message+"<br>";
			return retValue;
		}
		/// <summary>
		/// 取得发件人名称
		/// </summary>
		public DataSet GetMyflag(int regid)
		{
			string sql="select myflag,r_type from reg_info where regid="+regid;
			return ExecuteDataset(sql);
		}
		
		public DataSet CheckName(string name)
		{
			string sql = "SELECT REGID FROM Account_Info WHERE MyFlag='"+cMyString.ToDBStr(name)+"'";
			return ExecuteDataset(sql);
		}
		public void MessageSend1(string name,string title,string content,string AccountID)
		{
			// The recipient's REGID is looked up by MyFlag inside the same batch and used for the
			// insert. Only four columns are set, so SendDT, Status and MType take the table
			// defaults.
			string sql =  "declare  @id int " +
				" set @id=(SELECT REGID FROM Account_Info WHERE MyFlag='" + cMyString.ToDBStr(name) + "') " +
				" Insert Message_Info(To_Account,Title,Message,from_Account) " +
				" Values (@id,  '" + cMyString.ToDBStr(title) + "','" + cMyString.ToDBStr(content) + "','" + cMyString.ToDBStr(AccountID) +"')";
			ExecuteNonQuery(sql);
	
            
		}

		public cMyResult MessageSend(int ToAccount,int FromAccount,string Title,string Content)
		{
			// Both inserts run in one batch with identical values except MType: 0 for the
			// recipient copy and 1 for the sender copy, each with Status 0 and the server time.
			string sql = "Insert Message_Info(To_Account,From_Account,Title,Message,SendDT,Status,MType) " +
				" Values (" + ToAccount + "," + FromAccount + ",'" + cMyString.ToDBStr(Title) + "','" + cMyString.ToDBStr(Content) +"',getdate(),0,0)" + 
				" Insert Message_Info(To_Account,From_Account,Title,Message,SendDT,Status,MType) " +
				" Values (" + ToAccount + "," + FromAccount +", '" + cMyString.ToDBStr(Title) + "','" + cMyString.ToDBStr(Content) +"',getdate(),0,1)";

			cMyResult ret=new cMyResult();
			try
			{
				ExecuteNonQuery(sql);
				ret.HasError=false;
			}
			catch(Exception ex)
			{
				ret.Message=ex.ToString();
				ret.HasError=true;
			}
			return ret;
		}
		public DataSet MessageSend(string id,string name,string title,string content,string AccountID)
		{
			// Unlike the int overload, this inserts a single row with no MType and runs the insert
			// through ExecuteDataset.
			string sql =  "Insert Message_Info(To_Account,Title,Message,from_Account,SendDT,Status) " +
				" Values ('" + cMyString.ToDBStr(id) + "',  '" + cMyString.ToDBStr(title) + "','" + cMyString.ToDBStr(content) + "','" + cMyString.ToDBStr(AccountID) +"',getdate(),0)";
			return ExecuteDataset(sql);
            
		}
		public DataSet Friend(string MyAccount)
		{
			string sql="select friend.FriendAccount,account.NickName,account.Photo from Friend_Info friend, Account_Info account ";
			sql=sql + " where account.RegID = friend.FriendAccount and friend.MyAccount ='"+cMyString.ToDBStr(MyAccount)+"'";          
			return ExecuteDataset(sql);
		}

		public DataSet Friend(string MyAccount,string sSortField)
		{
			string sql="select friend.FriendAccount,account.NickName,account.Photo from Friend_Info friend, Account_Info account ";
			sql=sql + " where account.RegID = friend.FriendAccount and friend.MyAccount ='"+cMyString.ToDBStr(MyAccount)+"'";
			// The sort field is appended only if it consists solely of word characters, dots,
			// whitespace and commas, such as "account.NickName desc"; anything else leaves the
			// list unsorted.
			if (sSortField!=null && sSortField!="" && Regex.IsMatch(sSortField,@"^[\w\.\s,]+$"))
				sql=sql+ " order by " +sSortField  ;
			return ExecuteDataset(sql);
		}
		public bool FriendAdd(string MyAccount,string FriendAccount)
		{
			try
			{
				// The insert is positional with two values, so it depends on the column order of
				// Friend_Info. Any database error returns false with no detail.
				string sql = "insert into Friend_Info values ('" + cMyString.ToDBStr(MyAccount) + "','" + cMyString.ToDBStr(FriendAccount) + "')";
				ExecuteNonQuery(sql);
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
