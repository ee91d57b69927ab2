/*
 * Serves a paged song list with sorting and per-row action links, keeping all page state in
 * ViewState so postbacks can rebuild it. On the first request Page_Load reads the settings,
 * resolves the two moderator ids, carries out any delete request from the query string, and builds
 * the query-parameter list in sqlparam. The pager buttons, the go-to-page boxes and the sort
 * dropdown each change CurrentPicListPageIndex or sqlparam and then call ShowList. ShowList runs a
 * count query and then a page query through GetMyList, and binds the rows to the repeater.
 * GetModerator must run before DeleteSong and GetActionLink, because IsModerator reads the ids it
 * stores.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace VELNORIA.Web
{
	/// <summary>
	/// songlist 的摘要说明。
	/// </summary>
	public class songlist : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		/// <summary>
		/// Controls ending in 1 and 2 form two identical pager bars, and ShowList and the
		/// CurrentPicListPageIndex setter always update both together.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblPageCount2;
		protected System.Web.UI.WebControls.Label lblCurrentIndex2;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage2;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage2;
		protected System.Web.UI.WebControls.LinkButton btnNextPage2;
		protected System.Web.UI.WebControls.LinkButton btnLastPage2;
		protected System.Web.UI.WebControls.TextBox txtGoPage2;
		protected System.Web.UI.WebControls.Button btnGoPage2;
		protected System.Web.UI.WebControls.DropDownList ddlOrdertype;
		protected System.Web.UI.WebControls.Repeater dlSong;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
		protected System.Web.UI.WebControls.Button btnGoPage1;

		//页头
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Total matching row count as text, written by ShowList from the count query and read back
		/// for the page-count arithmetic.
		/// </summary>
		private string total 
		{
			set 
			{
				this.ViewState["total"] = value ;
			}
			get 
			{
				return VELNORIA.Utility.cMyString.NotNullStr(this.ViewState["total"],"0");
			}
		
		}

		//结果集总页数
		private int pageCount 
		{
			set 
			{
				this.ViewState["pageCount"] = value ;
			}
			get 
			{
				return VELNORIA.Utility.cMyString .ToInt (this.ViewState["pageCount"],0);
			}
		
		}

		/// <summary>
		/// Positional query parts: [0] select list, [1] table expression, [2] where condition, [3]
		/// sort expression, [4] a field name, [5] sort direction, [6] a unit label; ShowList passes
		/// only [0] to [5] to GetMyList.
		/// </summary>
		private ArrayList sqlparam 
		{
			set 
			{		
				this.ViewState["sqlparam"] = value ;
			}
			get 
			{
				// The getter returns the instance stored in ViewState, so the in-place element
				// writes in ddlOrdertype_SelectedIndexChanged are kept without reassigning the
				// property.
				return (ArrayList)this.ViewState["sqlparam"];
			}
		
		}

		//临时存储accountid，用于删除
		public int accountidCopy
		{
			get 
			{ 
				return VELNORIA.Utility.cMyString.ToInt(ViewState["accountidCopy"],-1); 
			} 
			set 
			{
				this.ViewState["accountidCopy"] = value ;	
			}
		}

		//每页显示的记录数
		public string sPageSize 
		{
			get 
			{ 
				return VELNORIA.Utility.cMyString.NotNullStr(ViewState["sPageSize"],"100"); 
			} 
			set 
			{
				this.ViewState["sPageSize"] = value ;	
			}
		}

		//版主选举机制，0：最早注册的前两位；否则：依票数
		private string moderatorelection 
		{
			// Read only by GetModerator, which picks the query from it.
			get 
			{
				return VELNORIA.Utility.cMyString.NotNullStr(ViewState["moderatorelection"],"0"); 
			} 
			set 
			{
				this.ViewState["moderatorelection"] = value ;	
			}
		}

		//超级版主1
		private int moderatoruid1
		{
			get 
			{
				return VELNORIA.Utility.cMyString.ToInt(ViewState["moderatoruid1"],-10); 
			} 
			set 
			{
				this.ViewState["moderatoruid1"] = value ;	
			}
		}
		//超级版主2
		private int moderatoruid2
		{
			get 
			{
				return VELNORIA.Utility.cMyString.ToInt(ViewState["moderatoruid2"],-10); 
			} 
			set 
			{
				this.ViewState["moderatoruid2"] = value ;	
			}
		}

		//版主可删除曲目的时间窗口（小时），0：该功能被关闭
		private int removetimewindow
		{
			get 
			{
				return VELNORIA.Utility.cMyString.ToInt(ViewState["removetimewindow"],0); 
			} 
			set 
			{
				this.ViewState["removetimewindow"] = value ;	
			}
		}

		/// <summary>
		/// All setup runs only on the first request; later postbacks rely on the ViewState values
		/// set here.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				header.selindex="9";
				sPageSize = VELNORIA.Utility.cMyConf.ReadSetting("pagesize_songlist","100");
				int otype = VELNORIA.Utility.cMyString.ToInt(Request["otype"],1);//默认最近订
				int iSid = VELNORIA.Utility.cMyString.ToInt(Request["sid"],-1);
				string sOp = VELNORIA.Utility.cMyString.NotNullStr(Request["op"],"-1");

				// Must come before DeleteSong, whose "k" path checks IsModerator against the ids
				// loaded here.
				GetModerator();

				string removetw = VELNORIA.Utility.cMyConf.ReadSetting("timewindow_hour_killdata","0");
				// Convert.ToInt32 throws on non-numeric text, and negative values are clamped to
				// 0, which turns the moderator removal window off.
				removetimewindow = Convert.ToInt32(removetw);
				removetimewindow = removetimewindow<0?0:removetimewindow;

				accountidCopy = AccountID;
				// A delete needs op "0" or "k" and a positive sid; when DeleteSong redirects, the
				// response ends and the list below is not built.
				if (sOp=="0"||sOp=="k")
					if (iSid > 0 ) DeleteSong(iSid,sOp);

				ArrayList arrClass = new ArrayList();
				// Codes are not in display order: the item at index 1 carries code "2" and the one
				// at index 0 carries code "1".
				arrClass.Add(new ManageItem("1","最新添加"));
				arrClass.Add(new ManageItem("2","最近点播"));
				arrClass.Add(new ManageItem("4","C1点播人次(总计)"));
				arrClass.Add(new ManageItem("3","C2点播人次(1h内)"));
				arrClass.Add(new ManageItem("5","C3点播人数"));
				arrClass.Add(new ManageItem("6","歌名排序"));
				arrClass.Add(new ManageItem("7","歌星排序"));
				ddlOrdertype.DataSource = arrClass;
				ddlOrdertype.DataTextField = "Text";
				ddlOrdertype.DataValueField = "Code";
				ddlOrdertype.DataBind();

				// Selection is by position, so reordering the list above changes which label
				// matches the sort chosen below. Example: otype 1 selects index 1 and sorts by
				// lastordertime; otype 2 selects index 0 and sorts by posttime.
				if(otype!=2) ddlOrdertype.Items[1].Selected = true;
				else ddlOrdertype.Items[0].Selected = true;

				string sWhere = "";//
				ArrayList arrSql = new ArrayList();
				arrSql.Add("*");
				arrSql.Add(VELNORIA.Utility.cMyConf.TNamePrefix+"_song");
				arrSql.Add(sWhere);
				if(otype!=2) arrSql.Add("lastordertime");
				else arrSql.Add("posttime");
				arrSql.Add("myfield");
				arrSql.Add("desc");
				arrSql.Add("条");
				
				// Saved to ViewState so the pager and sort handlers on later postbacks reuse and
				// change the same list.
				sqlparam=arrSql;
				// Setting the index also writes it into both pager labels.
				CurrentPicListPageIndex = 1;
				ShowList(CurrentPicListPageIndex,"");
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
			this.btnFirstPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage2.Click += new System.EventHandler(this.btnGoPage2_Click);
			this.ddlOrdertype.SelectedIndexChanged += new System.EventHandler(this.ddlOrdertype_SelectedIndexChanged);

			this.btnFirstPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage1.Click += new System.EventHandler(this.btnGoPage1_Click);

			this.Load += new System.EventHandler(this.Page_Load);
		
		}
		#endregion

		#region 自定义方法
		/// <summary>
		/// The first GetMyList call, with a final argument of 1, returns the total in table 0, row
		/// 0, column 0. The second, with 0, returns the rows for pageIndex.
		/// </summary>
		private void ShowList(int pageIndex , string sSortField)
		{

			int iPageSize = Convert.ToInt32(sPageSize);
			iPageSize = iPageSize<1?100:iPageSize;

			VELNORIA.Commons.Account oUser = new VELNORIA.Commons.Account();

			DataSet countds = oUser.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),
				sqlparam[2].ToString(),sqlparam[3].ToString(),sqlparam[4].ToString(),sqlparam[5].ToString(),
				iPageSize,pageIndex,1);
			total = countds.Tables[0].Rows[0][0].ToString();

			// Ceiling of total over page size: 250 rows at 100 per page gives 3 pages. Zero rows
			// gives 0, which the next line raises to 1.
			pageCount = int.Parse(Math.Ceiling(1.0*Convert.ToInt32(total)/iPageSize).ToString());
			//页尾刷新
			if (pageCount<=1) pageCount=1;
			lblPageCount1.Text = pageCount.ToString();
			lblPageCount2.Text = pageCount.ToString();
			// All eight pager buttons are enabled first, and the two checks below then disable the
			// ones that cannot move.
			btnFirstPage1.Enabled =true;
			btnPrevPage1.Enabled =true;
			btnNextPage1.Enabled =true;
			btnLastPage1.Enabled =true;
			btnFirstPage2.Enabled =true;
			btnPrevPage2.Enabled =true;
			btnNextPage2.Enabled =true;
			btnLastPage2.Enabled =true;


			// An index past the end is pulled back to the last page and stored, so going to page 9
			// of 3 shows and records page 3. A single page disables all four buttons once the next
			// check also passes.
			if(pageIndex>=pageCount||pageCount==1)
			{
				pageIndex = pageCount;
				CurrentPicListPageIndex = pageIndex;
				btnLastPage1.Enabled =false;
				btnNextPage1.Enabled =false;
				btnLastPage2.Enabled =false;
				btnNextPage2.Enabled =false;
			}
			if(pageIndex==1)
			{
				btnFirstPage1.Enabled =false;
				btnPrevPage1.Enabled =false;
				btnFirstPage2.Enabled =false;
				btnPrevPage2.Enabled =false;
			}

			DataSet dsBoard = oUser.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),
				sqlparam[2].ToString(),sqlparam[3].ToString(),sqlparam[4].ToString(),sqlparam[5].ToString(),
				iPageSize,pageIndex,0);
			DataView myDataView = dsBoard.Tables[0].DefaultView ;

			dlSong.DataSource = myDataView;
			dlSong.DataBind();
			// Records this session as present on the song-list location after each redraw.
			VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID, "音乐厅");
		}

		/// <summary>
		/// The setter also updates both index labels, so every assignment keeps the visible index
		/// in step with ViewState.
		/// </summary>
		private int CurrentPicListPageIndex
		{
			get 
			{
				return VELNORIA.Utility.cMyString.ToInt(ViewState["CurrentPicListPageIndex"],1);
			}
			set 
			{				
				this.ViewState["CurrentPicListPageIndex"]=value;
				lblCurrentIndex1.Text =value.ToString() ;
				lblCurrentIndex2.Text =value.ToString() ;
			}
		}

		///<summary>
		///最上、最下按钮事件函数
		///</summary>
		private void PagerButtonClick(object sender, EventArgs e)
		{
			// An unrecognized CommandArgument leaves the index unchanged and only redraws the
			// list. NextPage needs no upper bound here because ShowList clamps the index to the
			// last page.
			string arg = ((LinkButton)sender).CommandArgument;
			int CurPageIdx = CurrentPicListPageIndex;
			switch (arg)
			{
				case "NextPage": CurPageIdx++; break;
				case "PrevPage": CurPageIdx--; break;
				case "FirstPage": CurPageIdx = 1; break;
				case "LastPage": CurPageIdx = pageCount; break;
			}

			CurrentPicListPageIndex = CurPageIdx;
			// Both go-to boxes are cleared so a stale number is not left next to the new page.
			txtGoPage1.Text = "";
			txtGoPage2.Text = "";
			ShowList(CurrentPicListPageIndex,"");
		}

		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{
			// Text that cannot be parsed gives -1, which only clears the box with no redraw; a
			// literal -1 is treated the same way.
			int pageIndex = VELNORIA.Utility.cMyString.ToInt(txtGoPage1.Text,-1);
			if(pageIndex==-1)
				txtGoPage1.Text = "";
			else
			{
				// Values of 1 or less become page 1. Values above the page count are clamped later
				// by ShowList.
				if (pageIndex<=1)
					pageIndex = 1;
				CurrentPicListPageIndex = pageIndex;
				ShowList(CurrentPicListPageIndex,"");
			}
		}

		private void btnGoPage2_Click(object sender, System.EventArgs e)
		{
			// Same handling as btnGoPage1_Click, for the second pager bar.
			int pageIndex = VELNORIA.Utility.cMyString.ToInt(txtGoPage2.Text,-1);
			if(pageIndex==-1)
				txtGoPage2.Text = "";
			else
			{
				if (pageIndex<=1)
					pageIndex = 1;
				CurrentPicListPageIndex = pageIndex;
				ShowList(CurrentPicListPageIndex,"");
			}
		}
		
		//排序切换
		private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Matches on the item's display text, not its code, so these strings must equal the
			// ones added in Page_Load. Only elements 1, 2, 3 and 5 are rewritten; [0] and [4] keep
			// their values.
			if (ddlOrdertype.SelectedItem.Text=="最新添加"){
				sqlparam[1] = VELNORIA.Utility.cMyConf.TNamePrefix+"_song";
				sqlparam[2] = "";
				sqlparam[3] = "posttime";
				sqlparam[5] = "desc";
			}
			else if (ddlOrdertype.SelectedItem.Text=="最近点播"){
				sqlparam[1] = VELNORIA.Utility.cMyConf.TNamePrefix+"_song";
				sqlparam[2] = "";
				sqlparam[3] = "lastordertime";
				sqlparam[5] = "desc";
			}
			else if (ddlOrdertype.SelectedItem.Text=="C2点播人次(1h内)"){//新点播功能，信息虽重复，但简单易用，暂这样
				// Inner joins keep only songs ordered within the last 60 minutes whose
				// lastorderuid matches a user, so other songs drop out of this view.
				sqlparam[1] = VELNORIA.Utility.cMyConf.TNamePrefix+"_song s,"
					+VELNORIA.Utility.cMyConf.TNamePrefix+"_user u,(select songid,count(*) as last1hcnt from "
					+VELNORIA.Utility.cMyConf.TNamePrefix+"_songorder where datediff(mi,ordertime,getdate())<=60 group by songid) o";
				sqlparam[2] = "s.lastorderuid=u.userid and s.songid=o.songid";
				// The sort key is the count as right-aligned text followed by lastordertime.
				// Descending order puts 12 orders ahead of 3, and equal counts fall back to the
				// latest order time.
				sqlparam[3] = "str(1000+last1hcnt)+convert(varchar(23),lastordertime,21)";
				sqlparam[5] = "desc";
			}
			else if (ddlOrdertype.SelectedItem.Text=="C1点播人次(总计)"){//新点播功能，信息虽重复，但简单易用，暂这样
				// Joins the full order count per song; songs with no orders at all are left out by
				// the join.
				sqlparam[1] = VELNORIA.Utility.cMyConf.TNamePrefix+"_song s,"
					+VELNORIA.Utility.cMyConf.TNamePrefix+"_user u,(select songid,count(*) as cnt from "
					+VELNORIA.Utility.cMyConf.TNamePrefix+"_songorder group by songid) o";
				sqlparam[2] = "s.lastorderuid=u.userid and s.songid=o.songid";
				sqlparam[3] = "str(10000+cnt)+convert(varchar(23),lastordertime,21)";
				sqlparam[5] = "desc";
			}
			else if (ddlOrdertype.SelectedItem.Text=="C3点播人数"){//新点播功能，信息虽重复，但简单易用，暂这样
				// The inner query groups by song and orderer, and the outer query counts those
				// groups, giving the number of distinct users per song.
				sqlparam[1] = " "+VELNORIA.Utility.cMyConf.TNamePrefix+"_song s,(select songid, count(orderuid) as usercnt from";
				sqlparam[1] = sqlparam[1]//里层可以group by
					+" (select songid,orderuid,count(orderuid) as cnt from "
					+VELNORIA.Utility.cMyConf.TNamePrefix+"_songorder group by songid,orderuid) a";//外层就必须只有count
				sqlparam[1] = sqlparam[1]+" group by songid) b";
				sqlparam[2] = "s.songid=b.songid";
				sqlparam[3] = "str(1000+usercnt)+convert(varchar(23),lastordertime,21)";
				sqlparam[5] = "desc";
			}
			else if (ddlOrdertype.SelectedItem.Text=="歌名排序"){
				sqlparam[1] = VELNORIA.Utility.cMyConf.TNamePrefix+"_song";
				sqlparam[2] = "";
				sqlparam[3] = "songname";
				sqlparam[5] = "asc";
			}
			else if (ddlOrdertype.SelectedItem.Text=="歌星排序"){
				sqlparam[1] = VELNORIA.Utility.cMyConf.TNamePrefix+"_song";
				sqlparam[2] = "";
				sqlparam[3] = "singer";
				sqlparam[5] = "asc";
			}

			// The page is reset to 1 because the row set and page count can change with the sort.
			CurrentPicListPageIndex = 1;
			ShowList(CurrentPicListPageIndex,"");
		}

		//显示点播情况
		public string GetOrderInfo(object songid)
		{
			VELNORIA.Commons.Account oUser = new VELNORIA.Commons.Account();
			DataSet dsBoard = new DataSet();
			string sPostbrief = "";
			string strSQL;
			string strSQLAll;
			string strSQLLast;
			string strSQLUsers;
			// SQL Server datediff with hh counts hour boundaries crossed, so this window can
			// differ from the 60-minute window used by the C2 sort.
			strSQL = " select count(*) from "+VELNORIA.Utility.cMyConf.TNamePrefix+
				"_songorder where songid="+VELNORIA.Utility.cMyString.ToInt(songid)+" and datediff(hh,ordertime,getdate())<=1";
			strSQLAll = " select count(*) from "+VELNORIA.Utility.cMyConf.TNamePrefix+
				"_songorder where songid="+VELNORIA.Utility.cMyString.ToInt(songid);
			strSQLLast = " select top 1 * from "+VELNORIA.Utility.cMyConf.TNamePrefix+
				"_songorder o,"+VELNORIA.Utility.cMyConf.TNamePrefix+
				"_user u where o.orderuid=u.userid and songid="+VELNORIA.Utility.cMyString.ToInt(songid)+" order by ordertime desc";//最新点播人
			strSQLUsers = " select count(*) from (select orderuid from "+VELNORIA.Utility.cMyConf.TNamePrefix+
				"_songorder where songid="+VELNORIA.Utility.cMyString.ToInt(songid)+" group by orderuid) a";//点播人数
			int hitIn1h=oUser.MyExecuteScalar(strSQL);//点播人次（一小时内）
			int hitAll=oUser.MyExecuteScalar(strSQLAll);//点播人次（总计）
			int userCount=oUser.MyExecuteScalar(strSQLUsers);
			sPostbrief=hitAll+"</td><td valign=top align=center>"+hitIn1h+"</td><td valign=top align=center>"+userCount+"</td><td valign=top>";
			// The latest-order query runs only when at least one order exists, so row 0 is present
			// when it is read.
			if (hitAll>0){
				dsBoard = oUser.MyExecuteDataset(strSQLLast);
				sPostbrief +="<a href='getmsglist.aspx?uid="+VELNORIA.Utility.cMyString.ToInt(dsBoard.Tables[0].Rows[0]["userid"])+"'>"+
					HttpUtility.HtmlEncode(VELNORIA.Utility.cMyString.NotNullStr(dsBoard.Tables[0].Rows[0]["username"]))+"</a>于";
				sPostbrief +=dsBoard.Tables[0].Rows[0]["ordertime"].ToString()+"点播";
			}
			else sPostbrief +="尚无人点播.";//优化为空时的提示
			return sPostbrief;
		}

		/// <summary>
		/// The edit link is always present. The owner delete link (op=0) and the moderator link
		/// (op=k) both point back to this page, where Page_Load passes them to DeleteSong.
		/// </summary>
		public string GetActionLink(object songid, object postuid, object posttime)
		{
			string strActionLink="";
			strActionLink="<span class='action-1'>" 
				+ "<a href='editsong.aspx?sid="+VELNORIA.Utility.cMyString.ToInt(songid)+"' onclick='return confirm(\"您确认要优化本条曲目吗？\")'>优化</a></span>";

			// A posttime that cannot be parsed falls back to now, giving an age near zero that
			// falls inside any positive window.
			DateTime pt=VELNORIA.Utility.cMyString.ToDateTime(posttime.ToString(),DateTime.Now);
			TimeSpan ts=System.DateTime.Now.Subtract(pt);

			bool bAfterPost=false;
			// True only for a moderator viewing a post no older than the window. Example: window
			// 2, post 90 minutes old, so the link is shown.
			if (ts.TotalMinutes<=this.removetimewindow*60 && IsModerator(AccountID)) bAfterPost=true;
			// The owner's delete link needs a rank above 1. The separator before it depends on
			// whether the moderator link follows.
			if (AccountRank>1 && AccountID==VELNORIA.Utility.cMyString.ToInt(postuid))
			{
				if (bAfterPost) strActionLink+="&nbsp;";
				else strActionLink+="&nbsp;|&nbsp;";
				strActionLink+="<span class='action-1'>" 
					+ "<a href='songlist.aspx?op=0&sid="+VELNORIA.Utility.cMyString.ToInt(songid)+"' onclick='return confirm(\"您确认要删除本条曲目吗？\")'>删除</a></span>";
			}

			if (bAfterPost) strActionLink+="&nbsp;&nbsp;<span class='action-5'>" 
				+ "<a href='songlist.aspx?op=k&sid="+VELNORIA.Utility.cMyString.ToInt(songid)+"' onclick='return confirm(\"您确认要删除本条曲目吗? 您的操作将被记录\")'>k</a></span>";

			return strActionLink;
		}

		//删除曲目并整理曲目点播数据
		private void DeleteSong(int songid, string op)
		{
			// Repeats Page_Load's guard on sid and op. Below Member rank the page redirects, and
			// Response.Redirect ends the request, so nothing further runs.
			if (songid<1 || (op!="0"&&op!="k")) return;
			if (AccountRank<(int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=songlist.aspx");

			VELNORIA.Commons.Account oUser = new VELNORIA.Commons.Account();
			DataSet oDs = new DataSet();
			VELNORIA.Utility.cMyResult oRet = new VELNORIA.Utility.cMyResult();
			string strSQL ;

			strSQL =" select * from "+VELNORIA.Utility.cMyConf.TNamePrefix+
				"_song s,"+VELNORIA.Utility.cMyConf.TNamePrefix+"_user u where s.postuid=u.userid and songid="+songid;

			oDs = oUser.MyExecuteDataset(strSQL);
			// A song id with no matching song and poster row returns quietly, and the list is
			// shown as usual.
			if (oDs.Tables[0].Rows.Count==0){
				return;
			}
			
			DateTime pt=VELNORIA.Utility.cMyString.ToDateTime(oDs.Tables[0].Rows[0]["posttime"].ToString(),DateTime.Now);
			TimeSpan ts=System.DateTime.Now.Subtract(pt);
			// A moderator using "k" on a post older than the window is sent to an event page
			// before any deletion.
			if (ts.TotalMinutes>this.removetimewindow*60 && IsModerator(AccountID) && op=="k") Response.Redirect("eventpage.aspx?code=23");
			
			// Deletion is allowed for the poster with op "0" or for a moderator with op "k";
			// anyone else is redirected to event code 1.
			if ((accountidCopy==VELNORIA.Utility.cMyString.ToInt(oDs.Tables[0].Rows[0]["postuid"]) && op=="0")
				|| (IsModerator(accountidCopy) && op=="k")){
					// One batch removes the song row and all its order rows.
					strSQL =" delete "+VELNORIA.Utility.cMyConf.TNamePrefix
						+"_song where songid="+songid
						+" delete "+VELNORIA.Utility.cMyConf.TNamePrefix
						+"_songorder where songid="+songid;
					oRet = oUser.MyExecuteNonQuery(strSQL);
					string strWebmaster = VELNORIA.Utility.cMyConf.ReadSetting("webmasteremail","webmaster's email");
					//记录执行情况
					if (oRet.HasError){
						lblMsg.Text="<br>删除数据时发生异常：<br><br>"+oRet.Message;
						lblMsg.Text+="<br><br>烦请将以上信息发送至 "+strWebmaster+"，以便尽快解决问题．谢谢！<br><br>";
					}
					else if (IsModerator(AccountID) && op=="k"){
						string strDes = 
							"删除音乐厅曲目（sid:"+songid+", 曲名:+"
							+GetMsgBrief(oDs.Tables[0].Rows[0]["songname"].ToString(),8)
							+"）, 该曲目由成员（"
							+oDs.Tables[0].Rows[0]["username"].ToString();
						strDes+="（id:"+oDs.Tables[0].Rows[0]["postuid"].ToString()+"））发于"
							+oDs.Tables[0].Rows[0]["posttime"].ToString();
						// Both text values pass through SqlEscape because they sit inside
						// single-quoted SQL literals.
						strSQL = " insert into "+VELNORIA.Utility.cMyConf.TNamePrefix+
							"_admlog (admlog,loguid,loguser,logtime) values ('"+SqlEscape(strDes)
							+"',"+AccountID+",'"+SqlEscape(AccountNickName)+"',getdate())";
						oRet = oUser.MyExecuteNonQuery(strSQL);
						//记录执行情况
						if (oRet.HasError){
							lblMsg.Text="<br>删除曲目时发生异常：<br><br>"+oRet.Message;
							lblMsg.Text+="<br><br>strSQL is: "+strSQL;
							lblMsg.Text+="<br><br>烦请将以上信息发送至 "+strWebmaster+"，以便尽快解决问题．谢谢！<br><br>";
						}
						else
							Response.Redirect("eventpage.aspx?code=28&parm1="+Server.UrlEncode(strDes));
					}
					else
						Response.Redirect("eventpage.aspx?code=10");
			}
			else
				Response.Redirect("eventpage.aspx?code=1");
		}

		//SQL字符串转义
		private static string SqlEscape(string value)
		{
			// Single quotes are doubled so the value fits inside a quoted SQL literal; null
			// becomes an empty string.
			if (value==null) return "";
			return value.Replace("'","''");
		}

		public string GetMusicboxLink(object songid, object songname)
		{
			string oUrl;
			// The song id is forced to an integer and the name is HTML-encoded before both are
			// written into the link.
			int iSongid=VELNORIA.Utility.cMyString.ToInt(songid);
			oUrl="<a href='#' onclick=openwin('playsong.aspx?sid="+iSongid+"')>"+HttpUtility.HtmlEncode(songname.ToString())+"</a>";
			return oUrl;
		}

		public string GetSubString(object name, int limitlen)
		{
			// Longer text keeps limitlen-1 characters plus "..", with the full text in the title
			// attribute. Example: "ABCDEFGH" with limit 5 gives "ABCD..". Apostrophes become &#39;
			// because the attribute is single-quoted.
			if (name.ToString().Length > limitlen)
				return "<span title='"+HttpUtility.HtmlEncode(name.ToString()).Replace("'","&#39;")+"'>"
					+VELNORIA.Utility.cMyString.HTMLFormat(name.ToString().Substring(0,limitlen-1))+"..</span>";
			else
				return VELNORIA.Utility.cMyString.HTMLFormat(name.ToString());
		}


		/// <summary>
		/// Ids of 0 or below never match, so the -1 and -10 defaults never count as moderators.
		/// </summary>
		public bool IsModerator(int uid)
		{
			if (uid>0)
				if (uid==moderatoruid1 || uid==moderatoruid2)
					return true;
			return false;
		}

		//获取版主
		private void GetModerator()
		{
			// Non-numeric settings make Convert.ToInt32 throw, and negative thresholds are clamped
			// to 0.
			moderatorelection = VELNORIA.Utility.cMyConf.ReadSetting("moderatorelection","0");
			string pvotet = VELNORIA.Utility.cMyConf.ReadSetting("votethreshold_moderator","0");
			int pvoteth = Convert.ToInt32(pvotet);
			pvoteth = pvoteth<0?0:pvoteth;
			string regt = VELNORIA.Utility.cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
			int regth = Convert.ToInt32(regt);
			regth = regth<0?0:regth;
			VELNORIA.Commons.Account oUser = new VELNORIA.Commons.Account();
			DataSet dsMods = new DataSet();
			VELNORIA.Utility.cMyResult oRet = new VELNORIA.Utility.cMyResult();
			string strSQL ="";
			//适配2种选择版主的算法
			if (moderatorelection=="0")//最早注册的前俩版主
				strSQL =" select top 2 * from "+VELNORIA.Utility.cMyConf.TNamePrefix+
					"_user where usertype=2 order by regtime";
			else
			{//按票数选举版主
				// Vote mode keeps users without votes through the old-style *= outer join, with a
				// vote count of 0. It accepts only users registered at least regth hours ago,
				// ranks them by vote count and then by the text of the time since their last vote,
				// and takes the top 2.
				strSQL =" select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
				strSQL +=" from "+VELNORIA.Utility.cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from "
					+VELNORIA.Utility.cMyConf.TNamePrefix+"_election group by candiuid) c";
				strSQL +=" where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+regth;
				strSQL +=" order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
				// The vote threshold is applied after the top 2 are chosen, so it can leave 0 or 1
				// moderators.
				strSQL +=" where vcnt>="+pvoteth;//添加门槛票数
			}

			dsMods = oUser.MyExecuteDataset(strSQL);
			// Slots with no matching row keep their previous ViewState value, which is -10 on a
			// first load.
			if (dsMods.Tables[0].Rows.Count>0)
			{	
				moderatoruid1 = int.Parse(dsMods.Tables[0].Rows[0]["userid"].ToString());
				if (dsMods.Tables[0].Rows.Count>1)
					moderatoruid2 = int.Parse(dsMods.Tables[0].Rows[1]["userid"].ToString());
			}
		}

		/// <summary>
		/// Trims the text, returns a placeholder when it is empty, and cuts it to len characters
		/// plus a marker when it is longer. Example: with len 8, a 10-character name keeps 8
		/// characters.
		/// </summary>
		public string GetMsgBrief(string strUserDesc, int len)
		{
			string sDes = VELNORIA.Utility.cMyString.NotNullStr(strUserDesc,"").Trim();
			if (sDes=="") sDes="（空）";
			else if (sDes.Length > len) sDes=sDes.Substring(0,len) +"（略）";
			return sDes;
		}

		#endregion

		/// <summary>
		/// A code and text pair that Page_Load binds to ddlOrdertype, with Code as the item value
		/// and Text as the shown label.
		/// </summary>
		public class ManageItem
		{
			private string mCode;
			private string mText;

			public ManageItem(string code,string text)
			{ 
				mCode = code;
				mText = text;
			}

			public string Code
			{
				get { return mCode; }
				set { mCode = value; }
			}
			public string Text
			{
				get { return mText; }
				set { mText = value; }
			}

		}
	}
}
