/*
 * Lets a member register a song's name, singer, URL and lyrics in _song, together with the poster
 * id and database time. Page_Load sends non-members to enable.aspx and stores AccountID in
 * ViewState. txtReg_Click checks the rank again before inserting, then redirects to
 * eventpage.aspx?code=9 or shows the encoded error and SQL.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Web.Mod;
using VELNORIA.Commons;
using VELNORIA.Utility;

namespace VELNORIA.Web
{
	public class regsong : mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.TextBox txtSongname;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdSongname;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdSinger;
		protected System.Web.UI.WebControls.TextBox txtUrl;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdUrl;
		protected System.Web.UI.WebControls.TextBox txtLyric;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.TextBox txtSinger;
		protected System.Web.UI.WebControls.RegularExpressionValidator revUrl;
		protected VELNORIA.Web.Mod.mod_header header;

		public int accountidCopy
		{
			// -1 until Page_Load stores the account id on first load.
			get { return cMyString.ToInt(this.ViewState["accountidCopy"],-1); }
			set { this.ViewState["accountidCopy"] = value; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				//验证登录帐号下是否有修改权限
				if(AccountRank<(int)AccountRanks.Member)
					Response.Redirect("enable.aspx?frompage=regsong.aspx");
				header.selindex = "9";

				// Calls the page's isOver script with 2000 when the lyrics box loses focus.
				txtLyric.Attributes.Add("onblur","isOver(this,2000);");
				//sql语句中不能重复使用同名参数
				this.accountidCopy = AccountID;

				mod_web_utils.refreshonlinedata(Session.SessionID,"登记曲目");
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

			// Page_Load's check runs only on first load, so the click checks again;
			// Response.Redirect ends the response, so the insert below does not run.
			if(AccountRank<(int)AccountRanks.Member)
				Response.Redirect("enable.aspx?frompage=regsong.aspx");

			//添加到数据库
			string songname=cMyString.ToDBStr(txtSongname.Text.Trim());
			// Each field is trimmed and passed through ToDBStr before being placed inside quotes.
			string singer=cMyString.ToDBStr(txtSinger.Text.Trim());
			string url=cMyString.ToDBStr(txtUrl.Text.Trim());
			string lyric=cMyString.ToDBStr(txtLyric.Text.Trim());
			
			strSQL=" insert into "+cMyConf.TNamePrefix+"_song (songname,singer,songurl,lyric,postuid,posttime) values ('"+
				songname+"','"+singer+"','"+url+"','"+lyric+"',"+accountidCopy+",getdate())";
			// postuid comes from the ViewState copy made on first load.
			ok=a.MyExecuteNonQuery(strSQL);
			if(ok.HasError)
			{
				string SwebmasterEmail = cMyConf.ReadSetting("webmasteremail","webmaster's email");
				// The message and SQL are HTML-encoded before display.
				lblMsg.Text="<br>登记歌曲时发生异常：<br><br>"+Server.HtmlEncode(ok.Message);
				lblMsg.Text+="<br><br>strSQL is: "+Server.HtmlEncode(strSQL);
				lblMsg.Text+="<br><br>烦请将以上信息发送至 "+SwebmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
			}
			else
			{
				//重定向调整
				Response.Redirect("eventpage.aspx?code=9");
			}
		}

	}
}
