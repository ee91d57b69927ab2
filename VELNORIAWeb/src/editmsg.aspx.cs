/*
 * Lets a member edit or blank out one of their own message-board posts, and builds the archive
 * catalog HTML shown beside the form. On first request Page_Load checks rank, reads the message
 * id, and loads the post only if it belongs to the current account and falls inside the configured
 * hour window; it then fixes the archive cycle and builds the catalog. MID, the cycle, the catalog
 * and the photo name are kept in ViewState, so the save and delete handlers on postback reuse what
 * the first load stored. Both handlers write to the _msgboard table, then redirect on success or
 * show the database error in lblMsg.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using VELNORIA.Commons;
using VELNORIA.Utility;

namespace VELNORIA.Web
{
	/// <summary>
	/// editmsg 的摘要说明。
	/// </summary>
	public class editmsg : VELNORIA.Web.Mod.mod_page_basic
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
		public int MID
		{
			// Page_Load treats the -1 fallback as a missing or unreadable id.
			get
			{
				return cMyString.ToInt(ViewState["MID"], -1);
			}

			set
			{
				ViewState["MID"] = value;
			}
		}

		/// <summary>
		/// The catalog HTML is built once on first load and kept in ViewState, so postbacks do not
		/// rerun GetCatalog's count queries.
		/// </summary>
		public string HisCatalog
		{
			get
			{
				return cMyString.NotNullStr(ViewState["HisCatalog"], "");
			}

			set
			{
				ViewState["HisCatalog"] = value;
			}
		}

		/// <summary>
		/// Months per archive period, defaulting to 2 when ViewState has no value; Page_Load clamps
		/// the configured value to 1 through 12 before GetCatalog divides by it.
		/// </summary>
		private int cyc
		{
			get
			{
				return cMyString.ToInt(ViewState["cyc"], 2);
			}

			set
			{
				ViewState["cyc"] = value;
			}
		}

		/// <summary>
		/// Photo file name read from the post on first load, so the delete handler can remove the
		/// image file during a later postback.
		/// </summary>
		private string photofilename
		{
			get
			{
				return cMyString.NotNullStr(ViewState["photofilename"], "");
			}

			set
			{
				ViewState["photofilename"] = value;
			}
		}
		#endregion

		//-------------------------------------------------------------------------------
		#region System Event
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				if(AccountRank<(int)AccountRanks.Member)
				{
					Response.Redirect("enable.aspx?frompage=default.aspx");
				}

				// Response.Redirect with only a URL ends the current response, so none of the code
				// below runs for a missing or non-numeric id.
				MID=cMyString.ToInt(Request["MID"],-1);
				if(MID==-1)
				{
					Response.Redirect("eventpage.aspx?code=1");
				}

				Account objAccount  =new Account();
				DataSet dsInfo		=new DataSet();
				string strSQL		="";

				//----- 读取信息．
				string sTimeWindow = cMyConf.ReadSetting("timewindow_hour_updatedata","72");
				// A non-numeric setting throws in Convert.ToInt32; a negative one becomes 0.
				int iTimeWindow  = System.Convert.ToInt32(sTimeWindow);
				iTimeWindow=(iTimeWindow<0?0:iTimeWindow);

				strSQL=" select * from "+cMyConf.TNamePrefix+"_msgboard";
				strSQL=strSQL+" where msgid="+MID+" and postuid="+AccountID;
				// datediff(hh, ...) counts hour boundaries crossed, so with the default of 72 a
				// post stays editable until 72 boundaries after posttime; the postuid filter
				// limits the query to the current account's own posts.
				strSQL=strSQL+" and datediff(hh,posttime,getdate())<="+iTimeWindow;
				dsInfo=objAccount.MyExecuteDataset(strSQL);

				// An unknown id, a post by someone else and a post past the window all give zero
				// rows and go to the same event page.
				if(dsInfo.Tables[0].Rows.Count!=1)
				{
					Response.Redirect("eventpage.aspx?code=1");
				}
				
				header.selindex="1";

				string strCycle=cMyConf.ReadSetting("archivecycle_msgboard","2");  //目录按照月份周期归档
				// cyc must be set before GetCatalog runs, since it divides by it; the clamp turns
				// a setting of 0 into 1 and a setting of 20 into 12.
				cyc=System.Convert.ToInt32(strCycle);
				cyc=(cyc>12?12:cyc);
				cyc=(cyc<1?1:cyc);
				HisCatalog=GetCatalog();

				// Attaches a client-side length check of 3980 characters when the box loses focus;
				// the server handlers do not repeat it.
				txtContent.Attributes.Add("onblur","isOver(this,3980);");

				txtContent.Text=dsInfo.Tables[0].Rows[0]["content"].ToString();
				photofilename = dsInfo.Tables[0].Rows[0]["photo"].ToString();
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

			// The WHERE clause filters only on msgid; the owner and time-window checks ran once in
			// Page_Load, and MID comes back from ViewState. The text passes through
			// cMyString.ToDBStr before it is placed between the quotes.
			strSQL=" update "+cMyConf.TNamePrefix+"_msgboard set content='";
			strSQL=strSQL+cMyString.ToDBStr(txtContent.Text)+"'";
			strSQL=strSQL+" where msgid="+this.MID;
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

			// Deleting keeps the row and empties its content and photo columns.
			strSQL=" update "+cMyConf.TNamePrefix+"_msgboard set content='',photo=''";
			strSQL=strSQL+" where msgid="+this.MID;
			er=objAccount.MyExecuteNonQuery(strSQL);

			if(er.HasError)
			{
				string strWebMasterEmail=cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text="<br>删除失败：<br><br>"+er.Message;
				lblMsg.Text=lblMsg.Text+"<br><br>烦请将以上信息发送至 "+strWebMasterEmail+"，以便于尽快解决问题．谢谢！<br><br>";
			}
			else
			{ 
				// The image file is removed only after the database update succeeded, using the
				// name captured on first load; an empty name skips the file step.
				if (this.photofilename != "")
				{
					string strLocalPath = Server.MapPath(Request.ApplicationPath + "/images/msgboard/");
					string fileName = strLocalPath + this.photofilename;
					File.Delete(fileName);
				}

				//成功则返回．
				Response.Redirect("default.aspx");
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

			// Takes the posttime of the row with the lowest msgid as the first archive month and
			// the database server's clock as the last. With an empty table both become the web
			// server's current time, which yields a single period.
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
	
			// Rounds a month down to the first month of its period: with cyc=2, month 8 gives
			// (7/2)*2+1 = 7, so the period is 7-8.
			int intTmpMonth1=((start.Month-1)/cyc)*cyc+1;
			int intTmpMonth2=((end.Month-1)/cyc)*cyc+1;

			// Years run newest first; only the end year is cut off at the current period, and only
			// the start year stops at the first post's period.
			for(int i=end.Year;i>=start.Year;i--)
			{
				// For years other than the current one, the loop starts at the period that holds
				// December. With cyc=2 that is (11/2)*2+1 = 11, so the first period is 11-12.
				int intLargeMonth=((12-1)/cyc)*cyc+1;
				if(i==end.Year) intLargeMonth=intTmpMonth2;

				int intSmallMonth = 1;
				if(i==start.Year) intSmallMonth=intTmpMonth1;

				//倒序打印每年12个月的月份．
				int intJ;
				for(intJ=intLargeMonth;intJ>=intSmallMonth;intJ=intJ-cyc)
				{
					int intMonth1=intJ;
					// intMonth2 is not capped at 12: with cyc=5 the periods start at 11, 6 and 1,
					// the top one is labelled 11-15, and its count still covers only months 11 and
					// 12.
					int intMonth2=intJ+cyc-1;
					int intCnt = 0;

					strSQL=" select count(*) from "+cMyConf.TNamePrefix+"_msgboard where year(posttime)="+i;
					strSQL=strSQL+" and month(posttime)>="+intMonth1;
					strSQL=strSQL+" and month(posttime)<="+intMonth2;
					// One count query runs per period, so the number of queries grows with the
					// span of years covered.
					intCnt=objAccount.MyExecuteScalar(strSQL);

					// The two months are equal only when cyc is 1, which gives a single-month
					// label.
					if(intMonth1==intMonth2)
					{
						strCatalog=strCatalog+i+"年"+intMonth2+"月(<a href='default.aspx?y="+i+"&m1="+intMonth1+"&m2="+intMonth2+"'>"+intCnt+"</a>)<br>";
					}
					else
					{
						strCatalog=strCatalog+i+"年"+intMonth1+"-"+intMonth2+"月(<a href='default.aspx?y="+i+"&m1="+intMonth1+"&m2="+intMonth2+"'>"+intCnt+"</a>)<br>";
					}
				}
			}
		return strCatalog;
		}


		public string GetJinghuaCNT()
		{
			/* 获取精华总数量 */
			Account objAccount	=new Account();
			DataSet dsInfo		=new DataSet();
			string strSQL="";

			// A non-numeric setting throws in Convert.ToInt32; a negative one becomes 0.
			string sRecommendNumber = cMyConf.ReadSetting("votethreshold_excerption","5");
			int iRecommendNumber = System.Convert.ToInt32(sRecommendNumber);
			iRecommendNumber=(iRecommendNumber<0?0:iRecommendNumber);

			// Groups archivetype-2 votes by msgid and counts the messages whose vote total reaches
			// the threshold; with the default of 5, a message with 5 votes counts and one with 4
			// does not.
			strSQL="select count(*) from (select msgid,count(*) as cnt from ";
			strSQL=strSQL+cMyConf.TNamePrefix+"_silkvote where archivetype=2 group by msgid) a";
			strSQL=strSQL+" where cnt>="+iRecommendNumber;

			return objAccount.MyExecuteScalar(strSQL).ToString();
		}

		public string GetFocusCNT()
		{
			/* 获取关注留言总数量 */
			Account objAccount	=new Account();
			DataSet dsInfo		=new DataSet();
			string strSQL="";

			// Counts joined rows, so a focus row whose msgid has no match in _msgboard is not
			// counted, and a message with several focus rows counts once per row.
			strSQL="select count(*) from ";
			strSQL=strSQL+cMyConf.TNamePrefix+"_msgfocus fc,";
			strSQL=strSQL+cMyConf.TNamePrefix+"_msgboard m where fc.msgid=m.msgid";

			return objAccount.MyExecuteScalar(strSQL).ToString();
		}
		#endregion

	}
}
