/*
 * Lets a member post a new bill. Visitors ranked below Member are redirected away on the first
 * request. On submit it inserts the content under the account id stored at page load. It then
 * reads back the newest bill id for that poster and redirects to vote.aspx with that id and the
 * chosen radio value. If the insert fails, the error text, the SQL and a contact address are shown
 * in lblMsg instead.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VELNORIA.Utility;
using VELNORIA.Commons;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web {
	/// <summary>
	/// Summary description for newbill.
	/// </summary>
	public class newbill : mod_page_basic {
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvContent;
		protected System.Web.UI.WebControls.TextBox txtContent;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.RadioButtonList rltMyvote;
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Reads -1 when nothing has been stored in ViewState.
		/// </summary>
		public int accountidCopy{
			set{ViewState["accountidCopy"]=value;}
			get{return cMyString.ToInt(ViewState["accountidCopy"],-1);}
        }

		private void Page_Load(object sender, System.EventArgs e) {
			if (!IsPostBack) {
				// Response.Redirect with one argument ends the current response, so the setup
				// below does not run for lower ranks.
				if (this.AccountRank<(int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=billindex.aspx");

				header.selindex = "7";

				txtContent.Attributes.Add("onblur", "isOver(this,1000);");

				//复制用户信息(避免session为空时无法摸到反馈留言人)
				accountidCopy=AccountID;

				mod_web_utils.refreshonlinedata(this.Session.SessionID,"写动议");
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void txtReg_Click(object sender, System.EventArgs e) {
			lblMsg.Text = "";

			Account _act = new Account();

			cMyResult _result = new cMyResult();
            // The new row gets the database server's time through getdate() and a status of 0.
            string strSQL = " insert into " + cMyConf.TNamePrefix + "_bill (content,postuid,posttime,status) values ('";

			strSQL += cMyString.ToDBStr(txtContent.Text) + "'," + accountidCopy + ",getdate(),0)";
			_result = _act.MyExecuteNonQuery(strSQL);

			if (_result.HasError) {
				string webmasteremail = cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text = "<br>发布议案时发生异常：<br><br>" + _result.Message;
				lblMsg.Text += "<br><br>strSQL is: " + strSQL;
				lblMsg.Text += "<br><br>烦请将以上信息发送至 " + webmasteremail + "，以便尽快解决问题．谢谢！<br><br>";
			}
			else {
				// Assumes the bill just inserted is this poster's most recent one by posttime.
				strSQL = " select top 1 billid from " + cMyConf.TNamePrefix + "_bill where postuid=" + accountidCopy + " order by posttime desc";
				int billid = _act.MyExecuteScalar(strSQL);
				// Requires an option in rltMyvote to be selected; SelectedItem is null otherwise
				// and this line throws.
				int mindid = int.Parse(rltMyvote.SelectedItem.Value);
				//跳转到下一个提交页面去
				Response.Redirect("vote.aspx?billid=" + billid + "&mindid=" + mindid);
			}
		}

	}
}
