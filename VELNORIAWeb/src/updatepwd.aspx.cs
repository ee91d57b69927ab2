/*
 * Lets a signed-in member change their password. The first request sends visitors below member
 * rank to enable.aspx and otherwise marks the header tab and the online record. On submit, the
 * handler counts user rows whose id and stored MD5 hash match the old password, and only then
 * writes the MD5 hash of the new one. On success the browser is redirected; on a database error
 * lblMsg shows the message and the configured webmaster address.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Utility;
using VELNORIA.Commons;
using VELNORIA.Web.Mod;
namespace VELNORIA.Web
{
	public class updatepwd : VELNORIA.Web.Mod.mod_page_basic
	{
		#region 控件声明
		protected System.Web.UI.WebControls.TextBox txtOldPwd;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvOldPwd;
		protected System.Web.UI.WebControls.TextBox txtPwd;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvPwd;
		protected System.Web.UI.WebControls.RegularExpressionValidator revPwd;
		protected System.Web.UI.WebControls.TextBox txtPwdConfirm;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvPwdconfirm;
		protected System.Web.UI.WebControls.CompareValidator cvPwd;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected VELNORIA.Web.Mod.mod_header header;
		#endregion
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				if (AccountRank < (int)AccountRanks.Member)	
					Response.Redirect("enable.aspx?frompage=editmybrief.aspx");
				else
				{
					header.selindex="5";
					VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"个人设置");
				}
			}
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
            this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
			this.Load += new System.EventHandler(this.Page_Load);
        }
		#region 提交
		private void txtReg_Click(object sender, System.EventArgs e)
		{
			// The rank is checked again here because Page_Load checks it only on the first
			// request, not on postbacks.
			if (AccountRank < (int)AccountRanks.Member)	
				Response.Redirect("enable.aspx?FromPage=updatepwd.aspx");
			else
			{
				VELNORIA.Commons.Account account=new Account();
				cMyResult myresult=new cMyResult();
				string mysql;
				int iflag;
				mysql=" select count(*) from "+cMyConf.TNamePrefix+"_user where userid='"+AccountID+"' and pws='";
				// The old password is compared as its MD5 hex string, the same form the update
				// below stores, so both steps must use the same algorithm.
				mysql+=FormsAuthentication.HashPasswordForStoringInConfigFile(this.txtOldPwd.Text,"MD5")+"'";
				iflag=account.MyExecuteScalar(mysql);
				// Zero matching rows and more than one matching row are both reported as a wrong
				// old password.
				if (iflag != 1) 
					this.lblMsg.Text="<br>原密码不正确，修改失败!<br>";
				else
				{
					mysql=" update "+cMyConf.TNamePrefix+"_user set pws='"+ FormsAuthentication.HashPasswordForStoringInConfigFile(this.txtPwd.Text,"MD5")+"'";
					mysql+=" where userid="+AccountID;
					myresult=account.MyExecuteNonQuery(mysql);
					if (myresult.HasError==false)
						this.Response.Redirect("eventpage.aspx?code=2");
					else
					{
						string sendmail=cMyConf.ReadSetting("webmasteremail","webmaster's email");
						lblMsg.Text="<br>更新密码时系统发生异常：<br><br>"+myresult.Message+"<br>";
						lblMsg.Text+="<br>烦请将以上信息发送至 "+sendmail+"，以便尽快解决问题，谢谢！<br>";
					}
				}
			}
		}
		#endregion
	}
}
