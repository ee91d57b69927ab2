/*
 * Shows the signed-in member's profile in an edit form and saves changes back to the _user table.
 * On first load Page_Load sends anonymous or under-rank visitors away, loads the user row by
 * AccountID, fills the text boxes, picks a profile image through GetUserImageUrl and stores the
 * account id in ViewState. On save, btnSave_Click rejects an email already held by another user,
 * then overwrites the profile fields for the stored id and redirects to the address book.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using VELNORIA.Commons;
using VELNORIA.Utility;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
	/// <summary>
	/// editmybrief 的摘要说明。
	/// </summary>
	public class editmybrief : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Image imgAccount;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvEmail;
		protected System.Web.UI.WebControls.RegularExpressionValidator revEmail;
		protected System.Web.UI.WebControls.TextBox txtIntroduction;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.TextBox txtEmail;
		protected System.Web.UI.WebControls.TextBox txtUsername;
		protected System.Web.UI.WebControls.TextBox txtLocation;
		protected System.Web.UI.WebControls.TextBox txtTel;
		protected System.Web.UI.WebControls.TextBox txtImaccount;
		protected System.Web.UI.WebControls.Button btnSave;
		protected VELNORIA.Web.Mod.mod_header header;
	
		//-------------------------------------------------------------------------------
		#region Constructor
		#endregion

		//-------------------------------------------------------------------------------
		#region Property
		public int accountidCopy
		{
			get
			{
				// Holds the account id captured on first load, so the save handler does not depend
				// on AccountID during the postback.
				return cMyString.ToInt(ViewState["accountidCopy"],-1);
			}

			set
			{
				ViewState["accountidCopy"]=value;
			}
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region System Event
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				// The login check comes before the rank check, so an anonymous visitor is sent to
				// the login page rather than the enable page.
				if(!HasLogin)
				{
					Response.Redirect("login.aspx?frompage=editmybrief.aspx");
				}

				if(AccountRank<(int)AccountRanks.Member)
				{
					Response.Redirect("enable.aspx?frompage=editmybrief.aspx");
				}

				header.selindex="5";

				//-----　添加鼠标焦点离开时判断文本框中的字符数．
				txtIntroduction.Attributes.Add("onblur","isOver(this,1000);");

				Account objAccount  =new Account();
				DataSet dsInfo		=new DataSet();
				string strSQL		="";

				strSQL=" select * from "+cMyConf.TNamePrefix+"_user where userid="+AccountID;
				dsInfo=objAccount.MyExecuteDataset(strSQL);
				// A missing user row ends the response here, so Rows[0] below is never read from
				// an empty result.
				if(dsInfo.Tables[0].Rows.Count<1)
				{
					Response.Redirect("eventpage.aspx?code=1");
				}
				accountidCopy=this.AccountID;

				txtEmail.Text	    = dsInfo.Tables[0].Rows[0]["email"].ToString();
				txtUsername.Text	= dsInfo.Tables[0].Rows[0]["username"].ToString();
				txtLocation.Text    = dsInfo.Tables[0].Rows[0]["location"].ToString();
				txtTel.Text		    = dsInfo.Tables[0].Rows[0]["tel"].ToString();
				txtImaccount.Text	= dsInfo.Tables[0].Rows[0]["imaccount"].ToString();
				txtIntroduction.Text= dsInfo.Tables[0].Rows[0]["introduction"].ToString();
				// The photo column's file name is checked on disk before use, with a placeholder
				// image as the fallback.
				imgAccount.ImageUrl = GetUserImageUrl(dsInfo.Tables[0].Rows[0]["photo"].ToString());

				// Records this session as being on the personal settings page.
				mod_web_utils.refreshonlinedata(Session.SessionID,"个人设置");
			}
		}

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
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region User Event
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// Stops when the required or regex validator on the email box failed, leaving lblMsg
			// unchanged.
			if(!Page.IsValid) return;

			Account objAccount	=new Account();
			cMyResult er		=new cMyResult();
			string strSQL		="";

			//今的信息是否已存在？
			strSQL=" select count(*) from "+cMyConf.TNamePrefix+"_user";
			// The input is trimmed and lowercased both for this duplicate check and for the stored
			// value; the user's own row is excluded, so keeping the same address passes.
			strSQL=strSQL+" where email='"+cMyString.ToDBStr(txtEmail.Text.Trim().ToLower())+"'";
			strSQL=strSQL+" and userid!="+this.accountidCopy;
			int intCnt =0;
			intCnt=objAccount.MyExecuteScalar(strSQL);
			if(intCnt>0)
			{
				// The echoed address is HTML-encoded before it goes into the label.
				lblMsg.Text=HttpUtility.HtmlEncode(txtEmail.Text.Trim().ToLower())+" 已被其他成员登记,请重新选择！<br><br>";
				return;
			}

			string email		= cMyString.ToDBStr(txtEmail.Text.Trim().ToLower());
			string username 	= cMyString.ToDBStr(txtUsername.Text.Trim());
			string location 	= cMyString.ToDBStr(txtLocation.Text.Trim());
			string tel			= cMyString.ToDBStr(txtTel.Text.Trim());
			string imaccount	= cMyString.ToDBStr(txtImaccount.Text.Trim());
			// Introduction is the only field not trimmed, so its leading and trailing whitespace
			// is kept.
			string introduction = cMyString.ToDBStr(txtIntroduction.Text);

			//修改信息．
			strSQL=" update "+cMyConf.TNamePrefix+"_user set email='"+email+"',username='"+username+"',location='"+location+"',tel='"+tel+"'";
			// The update overwrites all six profile fields at once; an empty box stores an empty
			// string.
			strSQL=strSQL+",imaccount='"+imaccount+"',introduction='"+introduction+"'";
			strSQL=strSQL+" where userid="+this.accountidCopy;
			er=objAccount.MyExecuteNonQuery(strSQL);

			if(er.HasError)
			{
				string strWebMasterEmail=cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text="<br>更新资料时发生系统异常：<br><br>"+er.Message+"<br>";
				lblMsg.Text=lblMsg.Text+"<br>烦请将以上信息发送至 "+strWebMasterEmail+"，以便尽快解决问题，谢谢！<br>";
			}
			else
			{
				//成功则返回．
				Response.Redirect("addressbook.aspx");
			}
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region User Defined Function
		public string GetUserImageUrl(object objImageFileName)
		{
			// A null or empty name falls back to noimg.jpg, and so does a name whose file under
			// images/member is missing or zero bytes long.
			string strImageFileName=cMyString.NotNullStr(objImageFileName,"");
			if(strImageFileName=="") strImageFileName="noimg.jpg";
			string strLocalPath=Server.MapPath(Request.ApplicationPath+"/images/member/"+strImageFileName );
			FileInfo fp=new FileInfo(strLocalPath);
			if(!fp.Exists||fp.Length==0)
			{
				strImageFileName="noimg.jpg";
			}

			// The returned path is relative and lacks the application path used for the disk
			// check, so the browser resolves it against the page's own folder.
			return "images/member/"+strImageFileName;
		}
		#endregion
	}
}
