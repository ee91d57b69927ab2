/*
 * Signs a user in by email and MD5-hashed password, then sends them back to the page they came
 * from, limited to a relative address. On first load, a caller for whom HasLogin is false goes to
 * login.aspx with frompage passed through. A logged-in caller above rank 1 is signed out. The
 * frompage markers are then decoded into a return URL that is kept in ViewState for the postback.
 * On a matching user row, btnLogin_Click computes the rank from election data, replaces the
 * session and auth cookie, records the login time and address, and redirects.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using VELNORIA.Commons;
using VELNORIA.Utility;



namespace VELNORIA.Web
{
	/// <summary>
	/// enable 的摘要说明。
	/// </summary>
	public class enable : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.TextBox txtEmail;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvEmail;
		protected System.Web.UI.WebControls.RegularExpressionValidator revEmail;
		protected System.Web.UI.WebControls.TextBox txtPwd;
		protected System.Web.UI.WebControls.Button btnLogin;
		private string mLoginSucessPage="";

		public string LoginSucessPage{
			set {mLoginSucessPage = value;}
			get {return mLoginSucessPage;}
		}

		/// <summary>
		/// Returns the HTML-decoded frompage request value, or an empty string when it is absent.
		/// </summary>
		public string FromPage{
			get {
				string tempPageUrl = VELNORIA.Utility.cMyString.NotNullStr(Request["FromPage"],"");
				if (tempPageUrl == null || tempPageUrl.Length==0){
					return "";
				}else{
					return Server.HtmlDecode(tempPageUrl);
				}
			}
		}

		// 登录后只回到本站的页面(相对地址)
		public string LoginSucessPageUrl{
			// Only the part before the first '?' is checked, and a colon there or a leading slash
			// or backslash falls back to default.aspx: editsong.aspx?sid=42 passes unchanged,
			// while a value with a scheme prefix yields default.aspx.
			get {
				string localPage = (mLoginSucessPage == null) ? "" : mLoginSucessPage.Trim().Split('?')[0];
				if (mLoginSucessPage == null || mLoginSucessPage.Trim()=="" || localPage.IndexOf(':') >= 0 || localPage.StartsWith("/") || localPage.StartsWith("\\")){
					return "default.aspx";
				}else{
					return mLoginSucessPage;
				}
			}
		}

		protected VELNORIA.Web.Mod.mod_header header;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面

			if (!IsPostBack)
			{
				header.selindex = "4";
				if(HasLogin){
					if(AccountRank > 1){
						Session.Remove(KEY_CACHE_USERSESSION);
						UserData = null;
						System.Web.Security.FormsAuthentication.SignOut();
					}
				}else{
					if (FromPage.Length > 0)
						Response.Redirect("login.aspx?frompage=" + FromPage);
					else
						Response.Redirect("login.aspx");
				}

				// Maps 1p1p1p to ?, 2p2p2p to = and 3p3p3p to &. The result goes into ViewState
				// because mLoginSucessPage starts empty again on the postback.
				LoginSucessPage = FromPage.Replace("1p1p1p","?").Replace("2p2p2p","=").Replace("3p3p3p","&");
				if (LoginSucessPage.Trim().Length > 0){
					lblMsg.Text = "请先登录！<br>";
					this.ViewState["LoginSucessToPage"] = LoginSucessPage;
				}
			}else{
				mLoginSucessPage = VELNORIA.Utility.cMyString.NotNullStr(this.ViewState["LoginSucessToPage"],"");
			}
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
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
			this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnLogin_Click(object sender, System.EventArgs e)
		{
			VELNORIA.Commons.Account A = new VELNORIA.Commons.Account();
			DataSet ds = new DataSet();
			string sql;
			string loginAddress;
			int gotAdmRight = -1;

			sql = "select * from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user where email='";
			sql += VELNORIA.Utility.cMyString.ToDBStr(txtEmail.Text.Trim().ToLower()) + "' and pws='";
			// The email is trimmed and lowercased before matching, and the password is compared as
			// the MD5 hash string that FormsAuthentication produces.
			sql += FormsAuthentication.HashPasswordForStoringInConfigFile(txtPwd.Text,"MD5") + "'";

			ds = A.MyExecuteDataset(sql);
			if (ds.Tables[0].Rows.Count == 0){
				lblMsg.Text = "sorry :-(<br>";
			}else{
				VELNORIA.Utility.cMyUserSession tempUserData = new VELNORIA.Utility.cMyUserSession();

				tempUserData.AccountType = int.Parse(ds.Tables[0].Rows[0]["usertype"].ToString());
				tempUserData.AccountID = int.Parse(ds.Tables[0].Rows[0]["userid"].ToString());
				tempUserData.NickName = ds.Tables[0].Rows[0]["username"].ToString();
				tempUserData.AccountRank = (int)AccountRanks.Member;//普通用户

				//[判定是否版主]
				string moderatorelection = VELNORIA.Utility.cMyConf.ReadSetting("moderatorelection","1");
				string thr = VELNORIA.Utility.cMyConf.ReadSetting("votethreshold_moderator","0");
				// Negative threshold and hour settings are clamped to zero, and a non-numeric
				// setting makes Convert.ToInt32 throw.
				int thrd = System.Convert.ToInt32(thr);thrd = thrd<0?0:thrd;
				string rigtime = VELNORIA.Utility.cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
				int rtim = System.Convert.ToInt32(rigtime);rtim = rtim<0?0:rtim;
				
				//一票选定版主
				if (moderatorelection == "0")
					sql = " select count(*) from "+VELNORIA.Utility.cMyConf.TNamePrefix+"_user where usertype=0 and userid=" + tempUserData.AccountID;
				else{
					//按得票关联注册时限定版主
					sql = " select count(*) from (select top 2 userid,username,usertype,regtime,lastlogin,isnull(votecnt,0) as vcnt";
					// The user qualifies only when among the top two users registered at least
					// rtim hours ago, ranked by vote count then latest login, and holding at least
					// thrd votes; *= is an outer join, so users without votes count as zero.
					sql +=" from "+VELNORIA.Utility.cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt from "+VELNORIA.Utility.cMyConf.TNamePrefix+"_election group by candiuid) c";
					sql +=" where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=" + rtim;
					sql +=" order by str(1000+isnull(votecnt,0))+convert(varchar(23),lastlogin,21) desc) a";
					sql +=" where vcnt>=" + thrd;
					sql +=" and userid=" + tempUserData.AccountID;
				}
				gotAdmRight = A.MyExecuteScalar(sql);
				// A count of 1 gives rank 3, and any other count keeps member rank.
				if (gotAdmRight == 1)
					tempUserData.AccountRank = 3;//版主
				else
					tempUserData.AccountRank = (int)AccountRanks.Member;//普通用户


				//强制退出登录
				Session.Remove(KEY_CACHE_USERSESSION);
				// The previous session entry and cookie are cleared before the new ones are set,
				// so nothing from an earlier account remains.
				UserData = null;
				FormsAuthentication.SignOut();

				Session.Add(KEY_CACHE_USERSESSION, tempUserData);
				FormsAuthentication.SetAuthCookie(tempUserData.AccountID.ToString(),true);

				//登录ip记录
				loginAddress = Request.UserHostAddress + ":" + Request.UserHostName;
				// Capped at 50 characters before storage.
				loginAddress = loginAddress.Substring(0,(loginAddress.Length>50)?50:loginAddress.Length);
				sql = "update " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user set lastlogin=getdate(),loginip='";
				sql += VELNORIA.Utility.cMyString.ToDBStr(loginAddress);
				sql += "' where userid=" + this.AccountID;

				A.MyExecuteNonQuery(sql);

				VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,tempUserData.AccountID,tempUserData.NickName,"用户登录");

				Response.Redirect(LoginSucessPageUrl);
			}
		}
	}
}
