/*
 * Registers a new user. Page_Load only selects the header tab and refreshes online data. After the
 * validators pass, txtReg_Click rejects an email already present in _user. Otherwise it inserts a
 * user row with the MD5-hashed password, type 1, status 0 and the client address, then redirects
 * to eventpage.aspx?code=3. A failure shows the encoded database message and SQL.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using VELNORIA.Web.Mod;
using VELNORIA.Commons;
using VELNORIA.Utility;

namespace VELNORIA.Web
{
	public class regist : mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.TextBox txtEmail;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvEmail;
		protected System.Web.UI.WebControls.RegularExpressionValidator revEmail;
		protected System.Web.UI.WebControls.TextBox txtNickName;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdNickname;
		protected System.Web.UI.WebControls.TextBox txtPwd;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvPwd;
		protected System.Web.UI.WebControls.RegularExpressionValidator revPwd;
		protected System.Web.UI.WebControls.TextBox txtPwdConfirm;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvPwdconfirm;
		protected System.Web.UI.WebControls.CompareValidator cvPwd;
		protected System.Web.UI.WebControls.TextBox txtLocation;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.TextBox txtUsername;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdUsername;
		protected System.Web.UI.WebControls.TextBox txtTel;
		protected System.Web.UI.WebControls.TextBox txtImaccount;
		protected VELNORIA.Web.Mod.mod_header header;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				//返回（选择）按钮的indexvalue
				header.selindex = "3";

				mod_web_utils.refreshonlinedata(Session.SessionID,"注册");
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
			this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void txtReg_Click(object sender, System.EventArgs e)
		{
			Account a=new Account();
			DataSet ds=new DataSet();
			cMyResult ok=new cMyResult() ;
			string strSQL="";

			// IsValid reflects the server-side validators, so invalid input never reaches the
			// database.
			if(!Page.IsValid) return;

			//判断传来的email是否在库中已经存在，存在则拒绝注册
			strSQL=" select * from "+cMyConf.TNamePrefix+"_user where email='"+cMyString.ToDBStr(txtEmail.Text.Trim())+"'";
			// Any result above 0 from the scalar query is taken to mean the email exists; this
			// lookup uses the trimmed text before it is lowercased.
			int iUser=a.MyExecuteScalar(strSQL);
			if(iUser>0)
			{
				lblMsg.Text="所输入email地址已注册过!<br>";
				return;
			}

			//email地址全部小写
			string email=cMyString.ToDBStr(txtEmail.Text.Trim().ToLower());
			string username=cMyString.ToDBStr(txtUsername.Text.Trim());
			// The password is hashed untrimmed; this helper returns the MD5 digest as a hex
			// string.
			string md5pwd=FormsAuthentication.HashPasswordForStoringInConfigFile(txtPwd.Text, "MD5");
			string location=cMyString.ToDBStr(txtLocation.Text.Trim());
			string tel=cMyString.ToDBStr(txtTel.Text.Trim());
			string imaccount=cMyString.ToDBStr(txtImaccount.Text.Trim());
			// Host address and host name are joined by ":" and cut to 50 characters.
			string remoteIP=Request.UserHostAddress+":"+Request.UserHostName;
			if(remoteIP.Length>50)remoteIP=remoteIP.Substring(0,50);

			//设置新用户节点类别
			int usertype=1;
			
			//建立系统管理中未登录用户的信息记录
			strSQL=" insert into "+cMyConf.TNamePrefix + 
				"_user (email,username,pws,usertype,location,tel,imaccount,regtime,lastlogin,status,regip) values ('"+
				email+"','"+username+"','"+md5pwd+"',"+usertype+",'"+location+"','"+tel+
				"','"+imaccount+"',getdate(),getdate(),0,'"+remoteIP+"')";
			// regtime and lastlogin both take the database time, and status starts at 0.
			ok=a.MyExecuteNonQuery(strSQL);
			if(ok.HasError)
			{
				string SwebmasterEmail = cMyConf.ReadSetting("webmasteremail","webmaster's email");
				// The message and SQL are HTML-encoded before display.
				lblMsg.Text="<br>注册用户时发生异常：<br><br>"+Server.HtmlEncode(ok.Message);
				lblMsg.Text+="<br><br>strSQL is: "+Server.HtmlEncode(strSQL);
				lblMsg.Text+="<br><br>烦请将以上信息发送至 "+SwebmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
			}
			else
			{
				//重定向调整
				Response.Redirect("eventpage.aspx?code=3");
			}
		}

	}
}
