/*
 * Keeps a count of active sessions in Application state and mirrors each session as a row in the
 * prefixed onlineuser table. The table is emptied at application start, gets a row when a session
 * starts and loses that row when the session ends. Before any page runs, every request's
 * query-string and form values pass through a keyword check. A value containing one of the listed
 * keywords redirects the client to the alert page with code 2. The session counter is only changed
 * between Lock and UnLock.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using VELNORIA.Utility;
using VELNORIA.Commons;

namespace VELNORIA.Web
{
	/// <summary>
	/// global 的摘要说明。
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();
		}	
		
		/// <summary>
		/// 应用程序启动事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Application_Start(Object sender, EventArgs e)
		{
			//初始化各种web.config配置
			cMyConf.OnApplicationStart(Context.Server.MapPath(Context.Request.ApplicationPath));
			// The counter has to start at zero here, because Session_Start and Session_End cast
			// this slot to int and no session can begin before application start.
			Application["user_sessions"]=0;
			//删除无效数据
			Account operation=new Account();
			string sql;
			// Rows left from an earlier run describe sessions that no longer exist, so the table
			// is cleared before any new session adds its row.
			sql=" delete "+cMyConf.TNamePrefix+"_onlineuser";
			operation.MyExecuteNonQuery(sql);
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
			Application.Lock();
			// Without the lock, two sessions starting together could read the same count and one
			// increment would be lost.
			Application["user_sessions"] = (int)Application["user_sessions"] + 1;
			Application.UnLock();
			//初始化[onlineuser]表数据
			Account operation=new Account();
			cMyResult c=new cMyResult();
			string sql="";
			// The visitor name is "潜" followed by the first four characters of the session ID, so
			// a session ID beginning "abcd" gives "潜abcd".
			string name="潜"+Session.SessionID.Substring(0,4);
			sql=" insert "+cMyConf.TNamePrefix+"_onlineuser (sessionid,visitoruid,visitorname,loginip,lastpage,refreshtime,authfail) values ('";
			// A new row starts with visitor uid 0, a fixed last-page text, the database server's
			// current time from getdate() and authfail 0.
			sql=sql+Session.SessionID+"',0,'"+name+"','"+Request.UserHostAddress.ToString()+"','访客登门',getdate(),0)";
			operation.MyExecuteNonQuery(sql);
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			//全局SQL注入过滤
			StartProcessRequest();
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{
			Application.Lock();
			// This reverses the increment in Session_Start under the same lock.
			Application["user_sessions"] = (int)Application["user_sessions"] - 1;
			Application.UnLock();	
			//删除[onlineuser]表数据
			Account operation=new Account();
			string sql="";
			// Only the ending session's row is removed, and the rows of other sessions stay.
			sql=" delete "+cMyConf.TNamePrefix+"_onlineuser where sessionid='"+Session.SessionID+"'";
			operation.MyExecuteNonQuery(sql);
		}

		protected void Application_End(Object sender, EventArgs e)
		{
		}
			
		#region Web 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		/// <summary>
		/// 全局SQL注入过滤
		/// </summary>
		private void StartProcessRequest()
		{
			try
			{
				string getkeys="";   
				string strWebUrl="~/alert.aspx?code=2";  
				if (HttpContext.Current.Request.QueryString!=null)  
				{   
					// Values are checked in key order, and the first value that fails the check
					// redirects the request.
					for (int i=0;i<HttpContext.Current.Request.QueryString.Count;i++)  
					{    
						getkeys=HttpContext.Current.Request.QueryString.Keys[i];    
						if (!ProcessSqlStr(HttpContext.Current.Request.QueryString[getkeys]))    
						{     
							// Redirect followed by End stops the request here, so the page handler
							// never sees the rejected value.
							HttpContext.Current.Response.Redirect(strWebUrl);     
							HttpContext.Current.Response.End();    
						}   
					}  
				}  
				if (HttpContext.Current.Request.Form!=null)  
				{   
					for (int i=0;i<HttpContext.Current.Request.Form.Count;i++)   
					{    
						getkeys=HttpContext.Current.Request.Form.Keys[i];
						// The view state field is skipped, so its encoded content is never tested
						// against the keywords. So is __PREVIOUSPAGE: it serves the page's client script,
						// and Mono posts the page's own path in it as plain text (/updatepwd.aspx holds "update").
						if (getkeys=="__VIEWSTATE" || getkeys=="__PREVIOUSPAGE")
						{
							continue;
						}
						// Every remaining form field is tested in the same way as the query
						// string.
						if (!ProcessSqlStr(HttpContext.Current.Request.Form[getkeys]))    
						{     
							HttpContext.Current.Response.Redirect(strWebUrl);     
							HttpContext.Current.Response.End();    
						}   
					}  
				}  
			}
			catch 
			{}
		}
		private bool ProcessSqlStr(string Str)   
		{   
			bool ReturnValue = true;  
  
			try   
			{    
				if (Str.Trim()!="")    
				{
					// The keyword "exec " keeps its trailing space, so it matches only when a
					// space follows. The other keywords match anywhere as substrings.
					string sqlstring="exec |insert|delete|update|truncate|declare";
					string[] strArr = sqlstring.Split('|');
					foreach(string sqlpart in strArr)
						if (Str.ToLower().IndexOf(sqlpart)>=0)
						{
							ReturnValue=false;
							break;
						}
				}
			}    
			catch    
			{    
				// Any exception counts as a failed check. For example, a null value makes Trim
				// throw.
				ReturnValue=false;   
			}
			return ReturnValue;
		}
	}
}
