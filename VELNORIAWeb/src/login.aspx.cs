/*
 * Gates entry to the site behind a question-and-answer check instead of a user password. On the
 * first request Page_Load signs out any current login and, when the moderatorelection setting is
 * "0", makes the _user table hold exactly one row with usertype 2. It then loads the question, a
 * comment and up to five accepted answers, either from a single _entguard row or from config
 * settings, and records where to go after success. The answers live in Session and the return page
 * in ViewState, so both survive the postback that btnGo_Click handles. A matching answer creates a
 * guest session with a forms cookie and redirects; a wrong one shows the input again.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using VELNORIA.Commons;
using VELNORIA.Utility;


namespace VELNORIA.Web
{
	/// <summary>
	/// login 代表班务系统管理页面
	/// 之前的系统版本是 Show.htm -> login1.aspx -> next.htm
	/// 现在考虑简化页面，设定为 Show.htm(即index.htm) -> login.aspx -> default.aspx
	/// </summary>
	public class login : VELNORIA.Web.Mod.mod_page_basic
	{
		/// <summary>
		/// LoginSucessPage
		/// </summary>
		public string LoginSucessPage
		{
			// Page_Load sets this from FromPage on the first request, and on postbacks the backing
			// field is restored from view state.
			set { mLoginSucessPage = value; }
			get { return mLoginSucessPage; }
		}

		/// <summary>
		/// FromPage：来自哪个页面
		/// </summary>
		public string FromPage
		{
			get 
			{ 
				// Request[...] searches the query string, form, cookies and server variables, and
				// the value is HTML-decoded, so "a.aspx?x=1&amp;y=2" becomes "a.aspx?x=1&y=2".
				string s = cMyString.NotNullStr(Request["FromPage"]);
				if (s == null || s.Length == 0)
				{	return "";	}
				else
				{	return Server.HtmlDecode(s);	}
			}
		}

		/// <summary>
		/// LoginSucessPageUrl
		/// </summary>
		public string LoginSucessPageUrl
		{
			
			
			get 
			{ 
				// A blank or whitespace-only target gives default.aspx; "mail.aspx?id=5" gives
				// "enable.aspx?frompage=mail.aspx%3fid%3d5", and the URL encoding keeps the
				// target's own ? and & inside one query value.
				if (mLoginSucessPage == null || mLoginSucessPage.Trim() == "" )
				{	return "default.aspx";	}
				else
				{	return "enable.aspx?frompage=" + Server.UrlEncode(mLoginSucessPage);	}
			}
		}

		// the answers stay on the server (Session), never in the page's view state
		// the fisrt answer
		private string strAnswer1
		{
			// Page_Load fills these session values and btnGo_Click reads them on the postback.
			get { return cMyString.NotNullStr(Session["strAnswer1"]); }
			set {  Session["strAnswer1"] = value;}
		}

		// the second answer
		private string strAnswer2
		{
			get { return cMyString.NotNullStr(Session["strAnswer2"]); }
			set {  Session["strAnswer2"] = value;}
		}

		// the third answer
		private string strAnswer3
		{
			get { return cMyString.NotNullStr(Session["strAnswer3"]); }
			set {  Session["strAnswer3"] = value;}
		}

		// the fourth answer
		private string strAnswer4
		{
			get { return cMyString.NotNullStr(Session["strAnswer4"]); }
			set {  Session["strAnswer4"] = value;}
		}

		// the fifth answer
		private string strAnswer5
		{
			get { return cMyString.NotNullStr(Session["strAnswer5"]); }
			set {  Session["strAnswer5"] = value;}
		}


		protected System.Web.UI.WebControls.TextBox txtAnswer;
		protected System.Web.UI.WebControls.Button btnGo;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Label lblLoginquestion;
		protected System.Web.UI.WebControls.Label lblLogincomment;






		/// <summary>
		/// All setup runs only on the first request, because the answers and the return page
		/// persist in Session and ViewState.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				//*************** begin 2003/07/12 ***************
				// 首先判断是否有登录绩点，有则退出
				if (HasLogin)
				{
					if (UserData != null)
					{
					}
					// Clearing the cached session, UserData and the forms ticket means that
					// reaching this page always logs the visitor out.
					Session.Remove(KEY_CACHE_USERSESSION);
					UserData = null;				// 清除处理
					FormsAuthentication.SignOut();	// 销毁处理
				}
				//*************** end 2003/07/12 ***************


				/*
				 * 在用户登录之前，首先作系统条件的检查
				 * 1 禅让制，首次初始化，复位检查
				 * 2 门禁数据的获取
				 */
				string strIsModeratorElection = cMyConf.ReadSetting("moderatorelection", "0");
				string strEntSetOpenToModerator = cMyConf.ReadSetting("entsetopentomoderator", "false");
				string strWebmasterEMail = cMyConf.ReadSetting("webmasteremail", "webmaster's email");


				Account biz = new Account();
				string strSQL;
				DataSet dsEntGuard = new DataSet();
				cMyResult res = new cMyResult();			// 在作分支处理之前应该首先予以初始化

				#region 禅让制，首次初始化，复位检查 do...
				/************************** begin ********************************/
				if (strIsModeratorElection == "0")	// 采取禅让制而不是指标制
				{
					// 首先要做好检查，不许插入两个超级管理员
					strSQL = " select count(*) from " +
						cMyConf.TNamePrefix + "_user where usertype=2";
					// The number of rows with usertype 2 picks the branch: zero promotes one user,
					// more than one resets to one, and exactly one changes nothing.
					int intSuperCount = biz.MyExecuteScalar(strSQL);

					// With users 3, 7 and 9 and none at type 2, user 3 becomes type 2; a failure
					// is only shown in lblMsg, and loading continues.
					if (intSuperCount < 1)
					{
						// 允许插入一个超级管理员
						strSQL = " update " +cMyConf.TNamePrefix + "_user set usertype=2 " +
							"where userid in (select min(userid) from " + cMyConf.TNamePrefix + "_user)";

						res = biz.MyExecuteNonQuery(strSQL);
						if (res.HasError)
						{
							lblMsg.Text = "<br>禅让制初始化发生异常：<br><br>" + res.Message;
							lblMsg.Text += "<br><br>strSQL is: " + strSQL;
							lblMsg.Text += "<br><br>烦请将以上信息发送至 " +
								strWebmasterEMail + "，以便尽快解决问题．谢谢！<br><br>";
						}
					}
					else if (intSuperCount > 1)		// 这是禅让制首次初始化
					{
						//首先要复位所有的 SuperManger
						strSQL = " update " + cMyConf.TNamePrefix +
							"_user set usertype=1 where usertype=2";
						// Both statements run as one batch in this order, demoting every super
						// user and then promoting only the lowest userid.
						strSQL += " update " +cMyConf.TNamePrefix + "_user set usertype=2 " +
							"where userid in (select min(userid) from " + cMyConf.TNamePrefix + "_user)";

						res = biz.MyExecuteNonQuery(strSQL);
						if (res.HasError)
						{
							lblMsg.Text = "<br>禅让制复位时发生异常：<br><br>" + res.Message;
							lblMsg.Text += "<br><br>strSQL is: " + strSQL;
							lblMsg.Text += "<br><br>烦请将以上信息发送至 " + 
								strWebmasterEMail + "，以便尽快解决问题．谢谢！<br><br>";
						}
					}
				}
				/************************** end********************************/
				#endregion

				#region 门禁数据的获取
				// 对门禁进行处理：若SetOpenToModerator设定为打开且门禁数据正常则使用之，否则使用服务器端WebConfig的设置
				strSQL = "select * from " + cMyConf.TNamePrefix + "_entguard";
				dsEntGuard = biz.MyExecuteDataset(strSQL);
				// The table row is used only when there is exactly one row and the setting is
				// exactly "true"; zero rows, two or more rows, or any other setting fall back to
				// config.
				if (dsEntGuard.Tables[0].Rows.Count == 1 && strEntSetOpenToModerator == "true")
				{
					lblLoginquestion.Text = dsEntGuard.Tables[0].Rows[0]["question"].ToString();
					lblLogincomment.Text = dsEntGuard.Tables[0].Rows[0]["comment"].ToString();
					strAnswer1 = dsEntGuard.Tables[0].Rows[0]["answer1"].ToString();
					strAnswer2 = dsEntGuard.Tables[0].Rows[0]["answer2"].ToString();
					strAnswer3 = dsEntGuard.Tables[0].Rows[0]["answer3"].ToString();
					strAnswer4 = dsEntGuard.Tables[0].Rows[0]["answer4"].ToString();
					strAnswer5 = dsEntGuard.Tables[0].Rows[0]["answer5"].ToString();
				}
				else
				{
					lblLoginquestion.Text = cMyConf.ReadSetting("loginquestion", "<>");
					lblLogincomment.Text = cMyConf.ReadSetting("logincomment", "");
					strAnswer1 = cMyConf.ReadSetting("loginanswer1", "");
					strAnswer2 = cMyConf.ReadSetting("loginanswer2", "");
					strAnswer3 = cMyConf.ReadSetting("loginanswer3", "");
					// Config supplies only three answers, so blanking 4 and 5 stops values left
					// from an earlier table load in the same session from being accepted.
					strAnswer4 = "";
					strAnswer5 = "";

					// 如果门禁有数据则清空之
					if (dsEntGuard.Tables[0].Rows.Count > 0)
					{
						strSQL = " delete " + cMyConf.TNamePrefix + "_entguard";
						res = biz.MyExecuteNonQuery(strSQL);
						if (res.HasError)
							Response.Redirect("eventpage.aspx?code=13");
					}
				}
				#endregion

				// 添加关联事件
				txtAnswer.Attributes.Add("onkeydown", 
					"if (event.keyCode==13) {event.keyCode=9;document.all.btnGo.click();}");

				LoginSucessPage = FromPage;

				// 输出初始化
				if (LoginSucessPage.Trim().Length > 0)
				{
					lblMsg.Text = "请先登录 ——";
					// The field resets on every request, so the target is carried in ViewState for
					// the postback.
					this.ViewState["LoginSucessToPage"] = LoginSucessPage;
				}
			}
			else
			{
				mLoginSucessPage = cMyString.NotNullStr(ViewState["LoginSucessToPage"]); 
			}
		}


		#region Web Form Designer generated code
		/// <summary>
		/// Handlers are attached in InitializeComponent before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion



		/// <summary>
		/// An empty value makes LoginSucessPageUrl return default.aspx.
		/// </summary>
		private string mLoginSucessPage = "";

		private void btnGo_Click(object sender, System.EventArgs e)
		{
			// Only answers that are non-empty after trimming are compared, so blank input never
			// matches; with answers "cat", "", "" the input " cat " matches, while "Cat" does not,
			// since == is case-sensitive.
			if (
				(strAnswer1.Trim() != "" && txtAnswer.Text.Trim() == strAnswer1.Trim())
				|| (strAnswer2.Trim() != "" && txtAnswer.Text.Trim() == strAnswer2.Trim())
				|| (strAnswer3.Trim() != "" && txtAnswer.Text.Trim() == strAnswer3.Trim())
				|| (strAnswer4.Trim() != "" && txtAnswer.Text.Trim() == strAnswer4.Trim())
				|| (strAnswer5.Trim() != "" && txtAnswer.Text.Trim() == strAnswer5.Trim())
				)
			{
                #region 为Guest建立身份
                cMyUserSession mysession = new cMyUserSession();
				mysession.AccountRank = 1;
				mysession.AccountID = 0;

				// Every successful visitor gets the same guest identity, rank 1 and ID 0, with a
				// non-persistent forms cookie named "0".
				Session.Add(KEY_CACHE_USERSESSION, mysession);
				FormsAuthentication.SetAuthCookie(mysession.AccountID.ToString(), false);
				#endregion

				//insert the states of online into the datababse online 20060707
				VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID.ToString(), "通过门禁");
				// The online status is recorded first, because Redirect ends the response.
				Response.Redirect(LoginSucessPageUrl);
			}
			else
			{
				// The typed text is HTML-encoded before it is echoed into the label.
				lblMsg.Text = Server.HtmlEncode(txtAnswer.Text) + "&nbsp;? 不对喔~~";
				//insert the states of online into the datababse online 20060707
				VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID.ToString(), "撬门失败");
            }
		}
	}
}
