/*
 * Handles registering a new glossary word for a signed-in account of at least member rank. On the
 * first load, lower-ranked visitors are redirected and the current account id is saved in view
 * state. On the button click, the word and the selected index type are inserted into the prefixed
 * glossary table. The code then reads this account's most recently registered word id and
 * redirects to the event page with it, or shows the error in the label.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Commons;
using VELNORIA.Utility;


namespace VELNORIA.Web
{
	/// <summary>
	/// register word
	/// </summary>
	public class regword : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdWordname;
		protected System.Web.UI.WebControls.TextBox txtWordname;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.RadioButtonList rltIndextype;
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// the accountid be copied
		/// </summary>
		public int accountidCopy
		{
			set {ViewState["accountidCopy"] = value;}
			// Kept in view state so the id captured on first load is still there on postback; -1
			// is passed as the default.
			get {return cMyString.ToInt(ViewState["accountidCopy"], -1);}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (!IsPostBack)
			{
				// Response.Redirect(string) ends the response, so lower ranks never reach the
				// setup below.
				if (AccountRank < (int)AccountRanks.Member )
					Response.Redirect("enable.aspx?frompage=regword.aspx");

				header.selindex = "10";
				accountidCopy = AccountID;

				Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"登记词汇");
			}
		}

		protected override void OnInit(EventArgs e)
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
			this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void txtReg_Click(object sender, System.EventArgs e)
		{
			Account myAccount = new Account();
			System.Data.DataSet ds = new DataSet();
			cMyResult myResult = new cMyResult();

			string strSQL = "";
			string strSQL2 = "";

			string strwordname = cMyString.ToDBStr(txtWordname.Text.Trim());
			int indextype = int.Parse(rltIndextype.SelectedItem.Value);

			strSQL = " insert into " + cMyConf.TNamePrefix + "_glossary (wordname,reguid,regtime,indextype) values ('"
				+ strwordname + "'," + accountidCopy + ",getdate()," + indextype + ")";
			// The new word's id is found as this account's latest row by regtime, not returned by
			// the insert itself.
			strSQL2 = " select top 1 wordid from " + cMyConf.TNamePrefix + "_glossary where reguid=" + accountidCopy 
				+ " order by regtime desc";

			myResult = myAccount.MyExecuteNonQuery(strSQL);
			if(myResult.HasError)
			{
				// If the setting is absent, this text is used as the default.
				string webmasteremail = cMyConf.ReadSetting("webmasteremail","webmaster's email");
				// The error and the SQL are HTML-encoded before going into the label.
				lblMsg.Text = "<br>登记词汇时发生异常：<br><br>" + HttpUtility.HtmlEncode(myResult.Message);
				lblMsg.Text+= "<br><br>strSQL is: " + HttpUtility.HtmlEncode(strSQL);
				lblMsg.Text+= "<br><br>烦请将以上信息发送至 " + webmasteremail + "，以便尽快解决问题．谢谢！<br><br>" ;
			}
			else
			{
				// Runs only after a successful insert; code 12 and the id are passed to the event
				// page.
				int wordid = myAccount.MyExecuteScalar(strSQL2);
				Response.Redirect("eventpage.aspx?code=12&parm1="+wordid);
			}
		}
	}
}
