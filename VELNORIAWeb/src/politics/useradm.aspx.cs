/*
 * Lists every member with counts of their records across the community tables, and lets a
 * moderator delete a member along with all of those records, or reset a member's password. On
 * first load, Page_Load reads settings and redirects visitors with no account. It then calls
 * GetModerator, which stores up to two moderator ids in view state; IsModerator checks both the
 * caller and the target member against them. Actions arrive as uid, op and a token in query
 * strings built by GetActionLink. A successful action writes an _admlog row and redirects to the
 * event page, while a failure puts the error in lblMsg and the page still renders the member list.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Utility;
using VELNORIA.Commons;
using System.Web.Security;
using VELNORIA.Web.Mod;
namespace VELNORIA.Web.politics
{
	/// <summary>
	/// AccountID, AccountNickName, ActionToken and HasActionToken are not declared here and are
	/// inherited from mod_page_basic.
	/// </summary>
	public class useradm : mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Repeater dlUserlist;
		protected System.Web.UI.WebControls.Label lblStatinfo;
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Read only inside GetModerator, where "0" selects moderators by usertype and any other
		/// value selects them by election results.
		/// </summary>
		private string moderatorelection
		{
			get { return cMyString.NotNullStr( ViewState["moderatorelection"] , "0" ) ; }
			set { ViewState["moderatorelection"] = value ; }
		}
	
		/// <summary>
		/// Defaults to -10 when GetModerator found no moderator for this slot, so IsModerator's
		/// comparison fails for every real user id.
		/// </summary>
		private int moderatoruid1
		{
			get { return cMyString.ToInt( ViewState["moderatoruid1"] , -10 ) ; }
			set { ViewState["moderatoruid1"] = value ; }
		}
		
		private int moderatoruid2
		{
			get { return cMyString.ToInt( ViewState["moderatoruid2"] , -10 ) ; }
			set { ViewState["moderatoruid2"] = value ; }
		}
		
		/// <summary>
		/// Hours after registration during which a member may still be deleted, clamped to zero or
		/// more in Page_Load; with 0, almost every member is outside the window.
		/// </summary>
		public int rmusertimewindow
		{
			get { return cMyString.ToInt( ViewState["rmusertimewindow"] , 0 ) ; }
			set { ViewState["rmusertimewindow"] = value ; }
		}

		/// <summary>
		/// Copy of AccountID kept in view state, defaulting to -1 so a missing value fails the
		/// check below.
		/// </summary>
		private int accountidCopy
		{
			get { return cMyString.ToInt(ViewState["accountidCopy"],-1); }
			set { ViewState["accountidCopy"] = value; }
		}
		
		/// <summary>
		/// Empty unless the entsetopentomoderator setting is exactly "true".
		/// </summary>
		public string entguardsetlink
		{
			get { return cMyString.NotNullStr( ViewState["entguardsetlink"] , "" ) ; }
			set { ViewState["entguardsetlink"] = value ; }
		}
		
		/// <summary>
		/// All work happens on the first request; on postbacks this handler does nothing, so
		/// actions only come from query-string links.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				header.selindex = "12" ;
				
				// The comparison is case-sensitive, so "True" leaves the link empty.
				string entsetopentomoderator = cMyConf.ReadSetting( "entsetopentomoderator" , "false" ) ;
				if( entsetopentomoderator=="true" )
					entguardsetlink = "&nbsp;|&nbsp;<a href='setentguard.aspx'>门禁设置</a>" ;
				
				// Response.Redirect(string) ends the response, so none of the code below runs for
				// a visitor without an account.
				accountidCopy = AccountID;
				if ( accountidCopy < 1 )
					Response.Redirect("../eventpage.aspx?code=41&parm1=politics/useradm.aspx");
				
				string strTimewindow_killuser = cMyConf.ReadSetting( "timewindow_hour_killuser" , "0" ) ;
				// Convert.ToInt32 throws FormatException if the setting is not numeric.
				rmusertimewindow = System.Convert.ToInt32( strTimewindow_killuser ) ;
				rmusertimewindow = ( rmusertimewindow<0 ? 0 : rmusertimewindow ) ;
		
				Account account = new Account();
				DataSet ds = new DataSet();
				cMyResult result = new cMyResult();
				
				int rowcnt = -1 ;
				string strSQL ;

				// A missing or non-numeric uid or op becomes -1, which skips the action block and
				// only renders the list.
				int uid = cMyString.ToInt( Request["uid"] , -1 ) ;
				int op = cMyString.ToInt( Request["op"] , -1 ) ;

				accountidCopy = AccountID;

				// 抓版主资料，如果非版主则跳转到错误网页
				GetModerator();
				// GetModerator must run before IsModerator; otherwise both stored ids are still
				// -10 and every caller is rejected.
				if( !IsModerator(accountidCopy) )
					Response.Redirect ("../eventpage.aspx?code=18");
				
				// An action runs only with a positive uid, a non-negative op, and a token present
				// on the request.
				if( uid>0 && op>=0 && HasActionToken )
				{
					// 加入检查，用户不能删除某个社群的版主，也不能删除自己（否则锁死）
					if( IsModerator(uid) )
						Response.Redirect ("../eventpage.aspx?code=19");
					
					// uid is an int, so only digits are concatenated into the SQL.
					strSQL = " select username,regtime from "+cMyConf.TNamePrefix+"_user where userid="+uid ;
					ds = account.MyExecuteDataset(strSQL);
					if( ds.Tables[0].Rows.Count<1 )
						Response.Redirect ("../eventpage.aspx?code=1");
					
					string webmasterEmail = cMyConf.ReadSetting( "webmasteremail" , "webmaster's email" ) ;
					string managemode = cMyConf.ReadSetting( "managementmode" , "2" ) ;
					
					string username = ds.Tables[0].Rows[0]["username"].ToString();
					switch( op )
					{			
						// op 0 deletes the member and every record counted in the list query.
						case 0 :
								// 加入检查，自管理模式（managementmode=2）时 移除成员的管理权限
								if( managemode!="1" )
									Response.Redirect ("../eventpage.aspx?code=22");
								
								// 加入检查，用户只能删除于若干小时之内申请的用户，否则管理员未及时审核
								DateTime regtime = cMyString.ToDateTime( ds.Tables[0].Rows[0]["regtime"].ToString() , DateTime.Now );
								// An unparseable regtime becomes now, so the elapsed time is about
								// zero and passes the window. Example: a 24-hour window allows
								// 1440 minutes, and a member registered 30 hours ago (1800
								// minutes) is redirected.
								TimeSpan rmUserSubts = DateTime.Now.Subtract( regtime );
								if( rmUserSubts.TotalMinutes > rmusertimewindow*60 )
									Response.Redirect ("../eventpage.aspx?code=36&parm1="+rmusertimewindow+"小时");
								
								// Each branch has a distinct item number, so UNION keeps all
								// twelve rows, and "order by item" makes row index equal the item
								// number used in the log text below.
								strSQL = "  select 0 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_msgboard where postuid="+uid
										+ "  union (select 1 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_feedback where postuid="+uid+")"
										+ "  union (select 2 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_whoami where postuid="+uid+")"
										+ "  union (select 3 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_myguess where postuid="+uid+")"
										+ "  union (select 4 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_bill where postuid="+uid+")"
										+ "  union (select 5 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_vote where postuid="+uid+")"
										+ "  union (select 6 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_song where postuid="+uid+")"
										+ "  union (select 7 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_songorder where orderuid="+uid+")"
										+ "  union (select 8 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_glossary where reguid="+uid+")"
										+ "  union (select 9 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_gloref where postuid="+uid+")"
										+ "  union (select 10 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_election where candiuid="+uid+")"
										+ "  union (select 11 as item,count(*) as cnt from "+cMyConf.TNamePrefix+"_election where voteuid="+uid+") order by item";
								// Counts are taken before the delete so that the log records what
								// was removed.
								ds = account.MyExecuteDataset(strSQL);

								// All deletes run as one batch. Glossary references pointing at
								// this member's words are removed before those glossary rows, and
								// the user row is deleted last.
								strSQL = " delete "+cMyConf.TNamePrefix+"_feedback where postuid="+uid 
										+ " delete "+cMyConf.TNamePrefix+"_msgboard where postuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_myguess where postuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_whoami where postuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_vote where postuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_bill where postuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_songorder where orderuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_song where postuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_gloref where postuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_gloref where wordid in (select wordid from "+cMyConf.TNamePrefix+"_glossary where reguid="+uid+")"
										+ " delete "+cMyConf.TNamePrefix+"_glossary where reguid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_election where voteuid="+uid+" or candiuid="+uid
										+ " delete "+cMyConf.TNamePrefix+"_user where userid="+uid;
								result = account.MyExecuteNonQuery(strSQL);
								if (result.HasError) 
								{
									// On failure, the message and the full SQL are shown, and no
									// log row is written.
									lblMsg.Text = "<br>删除用户时发生异常：<br><br>"+result.Message;
									lblMsg.Text += "<br><br>strSQL is: "+strSQL;
									lblMsg.Text += "<br><br>烦请将以上信息发送至 "+webmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
								}
								else
								{
									// Row n corresponds to item n in the counting query, so each
									// label must stay aligned with that order.
									string insertinfo = "删除成员（"+username+"（id:"+uid+"））及其相关记录" ;
									insertinfo += "（留言:"+ds.Tables[0].Rows[0]["cnt"].ToString();
									insertinfo += ",回应:"+ds.Tables[0].Rows[1]["cnt"].ToString();
									insertinfo += ",猜图:"+ds.Tables[0].Rows[2]["cnt"].ToString();
									insertinfo += ",猜应:"+ds.Tables[0].Rows[3]["cnt"].ToString();
									insertinfo += ",动议:"+ds.Tables[0].Rows[4]["cnt"].ToString();
									insertinfo += ",表决:"+ds.Tables[0].Rows[5]["cnt"].ToString();
									insertinfo += ",发歌:"+ds.Tables[0].Rows[6]["cnt"].ToString();
									insertinfo += ",点播:"+ds.Tables[0].Rows[7]["cnt"].ToString();
									insertinfo += ",词汇:"+ds.Tables[0].Rows[8]["cnt"].ToString();
									insertinfo += ",词注:"+ds.Tables[0].Rows[9]["cnt"].ToString();
									insertinfo += ",选票:"+ds.Tables[0].Rows[10]["cnt"].ToString();
									insertinfo += ",投票:"+ds.Tables[0].Rows[11]["cnt"].ToString();
									insertinfo += "）" ;
									// SqlQuote doubles single quotes in the text and nickname so
									// that they stay inside the string literals.
									strSQL = " insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"+SqlQuote(insertinfo)+"',"
											+ accountidCopy + ",'"+SqlQuote(AccountNickName)+"',getdate())" ;
									result = account.MyExecuteNonQuery(strSQL);
									if (result.HasError) 
									{
										lblMsg.Text = "<br>记录版主操作时发生异常：<br><br>"+result.Message;
										lblMsg.Text += "<br><br>strSQL is: "+strSQL;
										lblMsg.Text += "<br><br>烦请将以上信息发送至 "+webmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
									}
									else
										Response.Redirect ("../eventpage.aspx?code=21&parm1="+insertinfo) ;
								}
								break ;
						
						// op 1 replaces the stored hash with the hash of a new random four-digit
						// password.
						case 1 ://reset pass
								// With bounds 1001 and 9999, NextSecureInt returns a value from
								// 1001 to 9998.
								string newpass = NextSecureInt( 1001 , 9999 ).ToString();

								// Only the hex MD5 digest is stored; the plain value exists only
								// in this request.
								string pws = FormsAuthentication.HashPasswordForStoringInConfigFile(newpass,"MD5");
								
								strSQL = "update "+cMyConf.TNamePrefix+"_user set pws='"+pws+"' where userid="+uid;
								result = account.MyExecuteNonQuery(strSQL);
								if (result.HasError) 
								{
									lblMsg.Text = "<br>重置成员密码时发生异常：<br><br>"+result.Message;
									lblMsg.Text += "<br><br>strSQL is: "+strSQL;
									lblMsg.Text += "<br><br>烦请将以上信息发送至 "+webmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
								}
								else
								{
									string insertinfo = "重置成员密码（"+username+"（id:"+uid+"））";
									strSQL = " insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"+SqlQuote(insertinfo)+"'," 
												+ accountidCopy + ",'"+SqlQuote(AccountNickName)+"',getdate())";
									result = account.MyExecuteNonQuery(strSQL);
									if (result.HasError) 
									{
										lblMsg.Text = "<br>重置成员密码时发生异常：<br><br>"+result.Message;
										lblMsg.Text += "<br><br>strSQL is: "+strSQL;
										lblMsg.Text += "<br><br>烦请将以上信息发送至 "+webmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
									}
									else
										Response.Redirect ("../eventpage.aspx?code=20&parm1="+username+"（id:"+uid+"）"+"&parm2="+newpass);
								}
								break ;
						
						// Any other non-negative op is rejected with a redirect.
						default :
								Response.Redirect ("../eventpage.aspx?code=1");
								break ;
					}// end switch
				}
				
				strSQL = " select count(*) from "+cMyConf.TNamePrefix+"_user" ;
				rowcnt = account.MyExecuteScalar(strSQL);

				// The total count comes from a separate scalar query over the whole user table.
				lblStatinfo.Text = "<span class=text-2>成员总计</span><span class=text-3>" + rowcnt + "</span><span class=text-2>人</span>";
				
				// Each derived table counts one member's rows in one table. The *= outer joins
				// keep members with no rows in a table, and isnull turns their missing count into
				// 0.
				strSQL = "select userid,username,usertype,regtime,lastlogin,isnull(depiaocnt,0) as dp,isnull(liuyancnt,0) as ly";
				strSQL += ",isnull(huiyingcnt,0) as hy,isnull(caiyingcnt,0) as cy,isnull(caitucnt,0) as ct,isnull(dongyicnt,0) as dy";
				strSQL += ",isnull(biaojuecnt,0) as bj,isnull(fagecnt,0) as fg,isnull(dianbocnt,0) as db,isnull(toupiaocnt,0) as tp";
				strSQL += ",isnull(cihuicnt,0) as ch,isnull(cizhucnt,0) as cz";
				strSQL += " from "+cMyConf.TNamePrefix+"_user u";
				strSQL += ",(select postuid,count(*) as liuyancnt from "+cMyConf.TNamePrefix+"_msgboard group by postuid) m";
				strSQL += ",(select postuid,count(*) as huiyingcnt from "+cMyConf.TNamePrefix+"_feedback group by postuid) f";
				strSQL += ",(select postuid,count(*) as caitucnt from "+cMyConf.TNamePrefix+"_whoami group by postuid) w";
				strSQL += ",(select postuid,count(*) as caiyingcnt from "+cMyConf.TNamePrefix+"_myguess group by postuid) g";
				strSQL += ",(select postuid,count(*) as dongyicnt from "+cMyConf.TNamePrefix+"_bill group by postuid) b";
				strSQL += ",(select postuid,count(*) as biaojuecnt from "+cMyConf.TNamePrefix+"_vote group by postuid) v";
				strSQL += ",(select postuid,count(*) as fagecnt from "+cMyConf.TNamePrefix+"_song group by postuid) s";
				strSQL += ",(select orderuid,count(*) as dianbocnt from "+cMyConf.TNamePrefix+"_songorder group by orderuid) o";
				strSQL += ",(select reguid,count(*) as cihuicnt from "+cMyConf.TNamePrefix+"_glossary group by reguid) gl";
				strSQL += ",(select postuid,count(*) as cizhucnt from "+cMyConf.TNamePrefix+"_gloref group by postuid) gr";
				strSQL += ",(select candiuid,count(*) as depiaocnt from "+cMyConf.TNamePrefix+"_election group by candiuid) c";
				strSQL += ",(select voteuid,count(*) as toupiaocnt from "+cMyConf.TNamePrefix+"_election group by voteuid) e";
				strSQL += " where u.userid*=c.candiuid and u.userid*=m.postuid and u.userid*=f.postuid and u.userid*=g.postuid";
				strSQL += " and u.userid*=w.postuid and u.userid*=b.postuid and u.userid*=v.postuid and u.userid*=s.postuid";
				strSQL += " and u.userid*=o.orderuid and u.userid*=gl.reguid and u.userid*=gr.postuid and u.userid*=e.voteuid";
				// str(userid) right-justifies the id to width 10, so members with the same
				// username sort by id after the name.
				strSQL += " order by u.username+str(userid)";
				ds = account.MyExecuteDataset(strSQL);

				// The repeater binds to the default view, whose columns are userid, username,
				// usertype, regtime, lastlogin and the two-letter count aliases.
				DataView dv = ds.Tables[0].DefaultView;
				dlUserlist.DataSource = dv;
				dlUserlist.DataBind();

				mod_web_utils.refreshonlinedata(Session.SessionID, "成员管理");
			}
		}
		
		/// <summary>
		/// InitializeComponent attaches Page_Load before base.OnInit runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Returns "" for null; otherwise each ' becomes '', so O'Neil becomes O''Neil.
		/// </summary>
		private static string SqlQuote( string text )
		{
			if( text==null )
				return "" ;
			return text.Replace( "'" , "''" ) ;
		}

		/// <summary>
		/// Reads four random bytes as a uint, takes the remainder by the range, and adds minValue,
		/// so maxValue is excluded. Example: (1001, 9999) gives a range of 8998 and results from
		/// 1001 to 9998. Equal bounds give a range of 0 and a DivideByZeroException.
		/// </summary>
		private static int NextSecureInt( int minValue , int maxValue )
		{
			byte[] buffer = new byte[4];
			RandomNumberGenerator rng = RandomNumberGenerator.Create();
			rng.GetBytes( buffer );
			uint range = (uint)( maxValue - minValue );
			return minValue + (int)( BitConverter.ToUInt32( buffer , 0 ) % range );
		}

		/// <summary>
		/// userid goes through int.Parse, which throws on a non-integer value and guarantees only
		/// digits in each href. The reset and delete links carry ActionToken, as required by the
		/// action check in Page_Load. The merge link goes to usermigrate.aspx without a token.
		/// </summary>
		public string GetActionLink( object userid )
		{
			string strLink = "<span class='action-1'><a href='useradm.aspx?op=1&uid="+int.Parse(userid.ToString())+"&tk="+ActionToken ;
			strLink += "' onclick='return confirm(\"您确认要为该用户重置密吗? 您的操作将被记录! \")'>密码重置</a></span>" ;
			strLink += "&nbsp;|&nbsp;" ;
			strLink += "<span class='action-1'><a href='usermigrate.aspx?from="+int.Parse(userid.ToString()) ;
			strLink += "' onclick='return confirm(\"您确认要将该用户数据合并给其他用户吗? 确认将进一步选择目的用户 \")'>合并</a></span>" ;
			strLink += "&nbsp;|&nbsp;" ;
			strLink += "<span class='action-1'><a href='useradm.aspx?op=0&uid="+int.Parse(userid.ToString())+"&tk="+ActionToken ;
			strLink += "' onclick='return confirm(\"您确认要删除该用户及所其数据吗? 您的操作将被记录! \")'>删除</a></span>" ;
			return strLink ;
		}
		
		/// <summary>
		/// Both stored ids default to -10, so without moderators this always returns false.
		/// </summary>
		public bool IsModerator( int uid )
		{
			if( uid>0 )//匿名时 uid==-1，而用户均从1开始计数
				if( uid==moderatoruid1 || uid==moderatoruid2 )
					return true ;
			
			return false ;
		}

		/// <summary>
		/// Fills moderatoruid1 and moderatoruid2 from the configured selection mode; the settings
		/// it reads are clamped to zero or more.
		/// </summary>
		private void GetModerator()
		{
			// 得到设置参数 moderatorelection，如果该值为0 则为管理员指定，若为1 则为选举
			moderatorelection = cMyConf.ReadSetting( "moderatorelection" , "0" ) ;
			// 得到设置参数 votethreshold_moderator，当选取版主时，候选人获得的票数达到该数值
			string strVotethreshold = cMyConf.ReadSetting( "votethreshold_moderator" , "0" ) ;
			// Non-numeric settings throw FormatException here, as they do in Page_Load.
			int votethreshold = System.Convert.ToInt32( strVotethreshold ) ;
			votethreshold = ( votethreshold<0 ? 0 : votethreshold ) ;
			// 加入检查，选取版主时候选人注册时间距现在时间跨度，防止临时拉票等情况
			string strTimewindow = cMyConf.ReadSetting( "timewindow_hour_politicalrights" , "0" ) ;
			int timewindow = System.Convert.ToInt32( strTimewindow ) ;
			timewindow = ( timewindow<0 ? 0 : timewindow ) ;
			
			Account account = new Account();
			DataSet ds = new DataSet();
			cMyResult result = new cMyResult();
			string strSQL = "";

			// 如果选取方式为管理员指定，则自动获取前两个注册的版主（usertype=2）
			if( moderatorelection=="0" )
				strSQL = " select top 2 * from "+cMyConf.TNamePrefix+"_user where usertype=2 order by regtime" ;
			else
			{
				// In election mode, candidates must have registered at least timewindow hours ago.
				// The top two are picked first, and the vote threshold is applied afterwards, so a
				// runner-up below the threshold leaves only one moderator.
				strSQL = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt" ;
				strSQL += " from "+cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from "+cMyConf.TNamePrefix+"_election group by candiuid) c" ;
				strSQL += " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+timewindow ;
				// 根据每位候选人得票数及票间隔的大小进行排序以确定谁当选
				strSQL += " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a" ;
				strSQL += " where vcnt>="+votethreshold ;
			}
			ds = account.MyExecuteDataset( strSQL );
			
			if( ds.Tables[0].Rows.Count>0 )
			{
				// Each slot is assigned only when a row exists; otherwise it keeps its view-state
				// default of -10.
				moderatoruid1 = int.Parse( ds.Tables[0].Rows[0]["userid"].ToString() ) ;
				if( ds.Tables[0].Rows.Count>1 )
					moderatoruid2 = int.Parse( ds.Tables[0].Rows[1]["userid"].ToString() ) ;
			}
		}
                                            
		/// <summary>
		/// An unparseable value is shown as today's date, formatted with the current culture's
		/// short date pattern.
		/// </summary>
		public string GetShortDT(object objDT)
		{
			string showDT = cMyString.ToDateTime(objDT.ToString(), DateTime.Now).ToShortDateString();
			return showDT;
		}
	}
}
