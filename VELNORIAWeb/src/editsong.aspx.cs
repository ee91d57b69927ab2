/*
 * Loads one song row, chosen by the sid query value, into the edit form on first load and writes
 * the edited fields back on submit. Page_Load stores the song id and the editor's account id in
 * ViewState, so both are still there on the postback that txtReg_Click handles. A missing id, or a
 * row count other than one, sends the browser to eventpage.aspx with code 1. A caller below member
 * rank is sent to enable.aspx with an encoded return address. A successful update goes to
 * songlist.aspx, and a failed one shows the error on this page.
 */
using System;
using System.Data;
using System.Web;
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
	/// editsong 的摘要说明.
	/// </summary>
	public class editsong : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.TextBox txtSongname;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdSongname;
		protected System.Web.UI.WebControls.TextBox txtSinger;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdSinger;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfdUrl;
		protected System.Web.UI.WebControls.TextBox txtLyric;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.TextBox txtUrl;
		protected System.Web.UI.WebControls.RegularExpressionValidator revUrl;
		/// <summary>
		/// Kept in ViewState because the page object is rebuilt on every request, and the getter
		/// passes -1 to ToInt as the fallback for a missing entry.
		/// </summary>
		public int songid
		{
			set {this.ViewState["songid"] = value;}
			get {return VELNORIA.Utility.cMyString.ToInt(this.ViewState["songid"],-1);}
		}

		/// <summary>
		/// Captured from AccountID on first load, and the update writes it as lastedituid, so the
		/// recorded editor is whoever opened the form.
		/// </summary>
		public int accountidCopy
		{
			set {this.ViewState["accountidCopy"] = value;}
			get {return VELNORIA.Utility.cMyString.ToInt(this.ViewState["accountidCopy"],-1);}
		}

		protected VELNORIA.Web.Mod.mod_header header;
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				songid = VELNORIA.Utility.cMyString.ToInt(Request["sid"],-1);
				if(songid == -1) Response.Redirect("eventpage.aspx?code=1");

				// The return page uses markers that enable.aspx turns back into URL punctuation:
				// for sid 42, editsong.aspx1p1p1psid2p2p2p42 becomes editsong.aspx?sid=42 after
				// login.
				if(AccountRank < (int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=editsong.aspx1p1p1psid2p2p2p" + songid);

				//检查曲目是否存在
				VELNORIA.Commons.Account A = new VELNORIA.Commons.Account();
				System.Data.DataSet ds = new DataSet();
					
				string sql = " select * from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_song";
				sql += " where songid=" + songid;

				ds = A.MyExecuteDataset(sql);
				// Zero rows, or more than one, is handled the same way, before row 0 is read
				// below.
				if (ds.Tables[0].Rows.Count != 1) Response.Redirect("eventpage.aspx?code=1");

				header.selindex = "9";
				
				this.txtLyric.Attributes.Add("onblur","isOver(this,2000);");
				txtSongname.Text = ds.Tables[0].Rows[0]["songname"].ToString();
				txtSinger.Text = ds.Tables[0].Rows[0]["singer"].ToString();
				txtUrl.Text = ds.Tables[0].Rows[0]["songurl"].ToString();
				txtLyric.Text = ds.Tables[0].Rows[0]["lyric"].ToString();

				accountidCopy = this.AccountID;
				VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"优化曲目");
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
			//保存
			VELNORIA.Commons.Account A = new VELNORIA.Commons.Account();
			VELNORIA.Utility.cMyResult rstat = new cMyResult();
			string sql, webmasterEmail;
			
			sql = " update "+VELNORIA.Utility.cMyConf.TNamePrefix+"_song set songname='";
			sql += VELNORIA.Utility.cMyString.ToDBStr(txtSongname.Text) + "',singer='";
			sql += VELNORIA.Utility.cMyString.ToDBStr(txtSinger.Text) + "'";
			sql +=",songurl='" + VELNORIA.Utility.cMyString.ToDBStr(txtUrl.Text) + "'";
			sql +=",lyric='" + VELNORIA.Utility.cMyString.ToDBStr(txtLyric.Text) + "'";
			sql +=",lastedituid=" + accountidCopy ;
			sql +=",lastedittime=getdate()";
			sql +=" where songid="+songid;

			// On error the page stays put and shows the result message together with the
			// configured webmaster address so the user can report it.
			rstat = A.MyExecuteNonQuery(sql);
			if (rstat.HasError){
				webmasterEmail = VELNORIA.Utility.cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text ="<br>修订失败：<br><br>" + rstat.Message;
				lblMsg.Text += "<br><br>烦请将以上信息发送至 " + webmasterEmail + "，以便于尽快解决问题．谢谢！<br><br>";		
			
			}else{
				Response.Redirect("songlist.aspx");
			}
		}

	}
}
