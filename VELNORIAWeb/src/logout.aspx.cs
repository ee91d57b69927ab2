using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using VELNORIA.Utility;
using VELNORIA.Commons;




namespace VELNORIA.Web
{
	/// <summary>
	/// logout 用户退出系统
	/// </summary>
	public class logout : VELNORIA.Web.Mod.mod_page_basic
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			UserData = null;
			// SignOut removes the forms ticket cookie; Abandon discards the session only once this
			// request finishes.
			FormsAuthentication.SignOut();	// 销毁处理
			Session.Abandon();				// 清空会话

			// Redirect ends the response at this point, so all clearing has to come before it;
			// anything added below will not run.
			Response.Redirect("bye.htm");
		}

		/// <summary>
		/// LogoutSucessPage
		/// </summary>
		public string LogoutSucessPage
		{
			set { mLogoutSucessPage = value; }
			get { return mLogoutSucessPage; }
		}




		#region Web Form Designer generated code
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion



		private string mLogoutSucessPage = "login.aspx";

	}
}
