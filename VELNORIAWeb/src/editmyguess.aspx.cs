/*
 * Lets a member edit or blank one of their own comments in the _myguess table. The first request
 * reads GID and PID from the query string and checks the member's rank. It then loads the comment
 * only if the current account posted it inside the configured hour window, and keeps both ids in
 * ViewState. The save and delete buttons update the row by GID and go back to guess.aspx for that
 * PID. If the update fails, the page stays put and shows the error instead.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Commons;
using VELNORIA.Utility;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
	/// <summary>
	/// editmyguess 的摘要说明。
	/// </summary>
	public class editmyguess : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvContent;
		protected System.Web.UI.WebControls.TextBox txtContent;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.Button txtDel;
		protected VELNORIA.Web.Mod.mod_header header;
	
		//-------------------------------------------------------------------------------
		#region Constructor
		#endregion

		//-------------------------------------------------------------------------------
		#region Property
		public int PID
		{
			get
			{
				// Falls back to -1 when ViewState has no entry, which Page_Load treats as a
				// missing id.
				return cMyString.ToInt(ViewState["PID"],-1);
			}

			set
			{
				ViewState["PID"]=value;
			}
		}

		public int GID
		{
			get
			{
				return cMyString.ToInt(ViewState["GID"],-1);
			}

			set
			{
				ViewState["GID"]=value;
			}
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region System Event
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Loading and checks happen only on the first request, and postbacks use the GID and
			// PID already saved in ViewState.
			if(!IsPostBack)
			{
				GID=cMyString.ToInt(Request["GID"],-1);
				PID=cMyString.ToInt(Request["PID"],-1);

				// Both ids are required: GID selects the comment and PID is needed for the return
				// link.
				if(GID==-1||PID==-1)
				{
					Response.Redirect("eventpage.aspx?code=1");
				}

				if(AccountRank<(int)AccountRanks.Member)
				{
					// The return target is packed into frompage with the page's own separator
					// tokens rather than normal URL encoding.
					Response.Redirect("enable.aspx?frompage=editmyguess.aspx1p1p1pgid2p2p2p"+GID+"3p3p3ppid2p2p2p"+PID);
				}

				Account objAccount  =new Account();
				DataSet dsInfo		=new DataSet();
				string strSQL		="";
		
				//----- 读取信息．
				string sTimeWindow = cMyConf.ReadSetting("timewindow_hour_updatedata","0");
				// The default here is 0 hours, not the 72 used by the message edit page. A
				// negative value is raised to 0. With 0, datediff(hh) counts hour boundaries
				// crossed, so only comments posted since the start of the current clock hour
				// qualify.
				int iTimeWindow  = System.Convert.ToInt32(sTimeWindow);
				iTimeWindow=(iTimeWindow<0?0:iTimeWindow);

				strSQL=" select * from "+cMyConf.TNamePrefix+"_myguess";
				strSQL=strSQL+" where gid="+GID+" and postuid="+AccountID;
				// Only the member's own comment inside the window is loaded. Any other row count
				// sends the member to the error page.
				strSQL=strSQL+" and datediff(hh,posttime,getdate())<="+iTimeWindow;
				dsInfo=objAccount.MyExecuteDataset(strSQL);

				if(dsInfo.Tables[0].Rows.Count!=1)
				{
					Response.Redirect("eventpage.aspx?code=1");
				}

				header.selindex="6";

				// Passes a limit of 1000 to the client-side isOver check, which runs when the box
				// loses focus.
				txtContent.Attributes.Add("onblur","isOver(this,1000);");
				txtContent.Text=dsInfo.Tables[0].Rows[0]["content"].ToString();

				mod_web_utils.refreshonlinedata(Session.SessionID,"猜猜看回应");
			}
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the click handlers and Page_Load are
			// attached before the page reaches its load phase.
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
			this.txtDel.Click += new System.EventHandler(this.txtDel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region User Event
		private void txtReg_Click(object sender, System.EventArgs e)
		{
			Account objAccount =new Account();
			cMyResult er	   =new cMyResult();
			string strSQL	   ="";

			strSQL=" update "+cMyConf.TNamePrefix+"_myguess set content='";
			strSQL=strSQL+cMyString.ToDBStr(txtContent.Text)+"'";
			// The update is keyed on GID alone, because ownership and the time window were checked
			// when the page first loaded.
			strSQL=strSQL+" where gid="+this.GID;
			er=objAccount.MyExecuteNonQuery(strSQL);

			// On failure there is no redirect, and the label shows er.Message together with the
			// configured webmaster email.
			if(er.HasError)
			{
				string strWebMasterEmail=cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text="<br>修订失败：<br><br>"+er.Message;
				lblMsg.Text=lblMsg.Text+"<br><br>烦请将以上信息发送至 "+strWebMasterEmail+"，以便于尽快解决问题．谢谢！<br><br>";
			}
			else
			{ 
				//成功则返回．
				Response.Redirect("guess.aspx?pid="+this.PID);
			}
		}

		/// <summary>
		/// A delete only blanks the content and keeps the row, so the comment's gid stays valid.
		/// </summary>
		private void txtDel_Click(object sender, System.EventArgs e)
		{
			//失效该留言即可．
			Account objAccount =new Account();
			cMyResult er	   =new cMyResult();
			string strSQL	   ="";

			strSQL=" update "+cMyConf.TNamePrefix+"_myguess set content=''";
			strSQL=strSQL+" where gid="+this.GID;
			er=objAccount.MyExecuteNonQuery(strSQL);

			if(er.HasError)
			{
				string strWebMasterEmail=cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text="<br>删除失败：<br><br>"+er.Message;
				lblMsg.Text=lblMsg.Text+"<br><br>烦请将以上信息发送至 "+strWebMasterEmail+"，以便于尽快解决问题．谢谢！<br><br>";
			}
			else
			{ 
				//成功则返回．
				Response.Redirect("guess.aspx?pid="+this.PID);
			}
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region User Defined Function
		#endregion

	}
}
