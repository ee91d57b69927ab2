/*
 * Lets a member edit or blank out one of their own replies in the _feedback table, and shows the
 * message-board archive catalog beside the form. On first request Page_Load reads the reply id,
 * checks rank, and loads the reply only if the current account posted it inside the configured
 * hour window, keeping the reply id and its parent message id in ViewState. The save and delete
 * handlers update that reply by id and send the user back to the parent message's response page.
 * Unlike the message editor, the catalog here uses a fixed cycle of 2 months.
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
	/// editresponse 的摘要说明。
	/// </summary>
	public class editresponse : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvContent;
		protected System.Web.UI.WebControls.TextBox txtResponse;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.Button txtDel;
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Fixed at 2 months per period and set again on every request; no setting is read for it
		/// here.
		/// </summary>
		private int cyc = 2;
	
		//-------------------------------------------------------------------------------
		#region Constructor
		#endregion

		//-------------------------------------------------------------------------------
		#region Property
		public int FID
		{
			get
			{
				return cMyString.ToInt(ViewState["FID"],-1);
			}

			set
			{
				ViewState["FID"]=value;
			}
		}

		public int MID
		{
			get
			{
				return cMyString.ToInt(ViewState["MID"],-1);
			}

			set
			{
				ViewState["MID"]=value;
			}
		}

		public string HisCatalog
		{
			get
			{
				return cMyString.NotNullStr(ViewState["HisCatalog"],"");
			}

			set
			{
				ViewState["HisCatalog"]=value;
			}
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region System Event
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				// The id check runs before the rank check, so a missing id goes to the event page
				// even for a visitor below member rank.
				FID = cMyString.ToInt(Request["FID"],-1);
				if(FID==-1)
				{
					Response.Redirect("eventpage.aspx?code=1");
				}

				if(AccountRank<(int)AccountRanks.Member)
				{
					// The reply id is appended to the return address passed to enable.aspx.
					Response.Redirect("enable.aspx?frompage=editresponse.aspx1p1p1pfid2p2p2p"+FID);
				}

				Account objAccount  =new Account();
				DataSet dsInfo		=new DataSet();
				string strSQL		="";

				//----- 读取信息．
				string sTimeWindow = cMyConf.ReadSetting("timewindow_hour_updatedata","0");
				int iTimeWindow  = System.Convert.ToInt32(sTimeWindow);
				iTimeWindow=(iTimeWindow<0?0:iTimeWindow);

				strSQL=" select * from "+cMyConf.TNamePrefix+"_feedback";
				strSQL=strSQL+" where fid="+this.FID+" and postuid="+AccountID;
				// The fallback window here is 0 hours, not 72: datediff(hh, ...) must then be 0,
				// so when the setting is absent only a reply posted within the database server's
				// current clock hour can be edited.
				strSQL=strSQL+" and datediff(hh,posttime,getdate())<="+iTimeWindow;
				dsInfo=objAccount.MyExecuteDataset(strSQL);

				// Exactly one row is required; anything else, including a reply outside the
				// window, redirects.
				if(dsInfo.Tables[0].Rows.Count!=1)
				{
					Response.Redirect("eventpage.aspx?code=1");
				}

				header.selindex="1";

				HisCatalog=GetCatalog();


				txtResponse.Attributes.Add("onblur","isOver(this,200);");

				txtResponse.Text=dsInfo.Tables[0].Rows[0]["feedback"].ToString();
				// The parent message id is kept so that both handlers can return to its response
				// page.
				this.MID=cMyString.ToInt(dsInfo.Tables[0].Rows[0]["msgid"]);

				mod_web_utils.refreshonlinedata(Session.SessionID,"留言板回应");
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

			// The update filters only on the reply id stored in ViewState; ownership and the time
			// window were checked on first load.
			strSQL=" update "+cMyConf.TNamePrefix+"_feedback set feedback='";
			strSQL=strSQL+cMyString.ToDBStr(txtResponse.Text)+"'";
			strSQL=strSQL+" where fid="+this.FID;
			er=objAccount.MyExecuteNonQuery(strSQL);

			if(er.HasError)
			{
				string strWebMasterEmail=cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text="<br>修订失败：<br><br>"+er.Message;
				lblMsg.Text=lblMsg.Text+"<br><br>烦请将以上信息发送至 "+strWebMasterEmail+"，以便于尽快解决问题．谢谢！<br><br>";
			}
			else
			{ 
				//成功则返回．
				Response.Redirect("response.aspx?msgid="+this.MID);
			}
		}

		private void txtDel_Click(object sender, System.EventArgs e)
		{
			//失效该留言即可．
			Account objAccount =new Account();
			cMyResult er	   =new cMyResult();
			string strSQL	   ="";

			// Blanking keeps the reply row and empties only its text.
			strSQL=" update "+cMyConf.TNamePrefix+"_feedback set feedback=''";
			strSQL=strSQL+" where fid="+this.FID;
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
				Response.Redirect("response.aspx?msgid="+this.MID);
			}
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region User Defined Function
		public string GetCatalog()
		{
			/* 获取此目录表HTML代码 */
			Account objAccount =new Account();
			DataSet dsInfo=new DataSet();
			string strSQL="";

			// The catalog is built from _msgboard, not _feedback, so it lists message counts per
			// period, as on the message pages.
			strSQL=" select top 1 getdate() as now,posttime as start from "+cMyConf.TNamePrefix+"_msgboard order by msgid";
			dsInfo=objAccount.MyExecuteDataset(strSQL);
			DateTime start;
			DateTime end;
			if(dsInfo.Tables[0].Rows.Count==0)
			{
				start = System.DateTime.Now;
				end = System.DateTime.Now;
			}
			else
			{
				start = System.Convert.ToDateTime(dsInfo.Tables[0].Rows[0]["start"].ToString());
				end = System.Convert.ToDateTime(dsInfo.Tables[0].Rows[0]["now"].ToString());
			}

			string strCatalog="";
	
			int intTmpMonth1=((start.Month-1)/cyc)*cyc+1;
			int intTmpMonth2=((end.Month-1)/cyc)*cyc+1;

			for(int i=end.Year;i>=start.Year;i--)
			{
				// For years before the current one, the loop starts at the period holding
				// December: with cyc=2, (12/2-1)*2+1 = 11, giving 11-12.
				int intLargeMonth=(12/cyc-1)*cyc+1;
				if(i==end.Year) intLargeMonth=intTmpMonth2;

				int intSmallMonth = 1;
				if(i==start.Year) intSmallMonth=intTmpMonth1;

				//倒序打印每年12个月的月份．
				for(int j=intLargeMonth;j>=intSmallMonth;j=j-cyc)
				{
					int intMonth1=j;
					// With cyc fixed at 2 every period spans two months, and the label below
					// always uses the range form.
					int intMonth2=j+cyc-1;
					int intCnt = 0;

					strSQL=" select count(*) from "+cMyConf.TNamePrefix+"_msgboard where year(posttime)="+i;
					strSQL=strSQL+" and month(posttime)>="+intMonth1;
					strSQL=strSQL+" and month(posttime)<="+intMonth2;
					// One count query runs per period, from the first post's period up to the
					// current one.
					intCnt=objAccount.MyExecuteScalar(strSQL);
			
					strCatalog=strCatalog+i+"年"+intMonth1+"-"+intMonth2+"月(<a href='default.aspx?y="+i+"&m1="+intMonth1+"&m2="+intMonth2+"'>"+intCnt+"</a>)<br>";
				}
			}
			return strCatalog;
		}
		#endregion

	}
}
