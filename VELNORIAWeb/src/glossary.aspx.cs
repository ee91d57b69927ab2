/*
 * Lists glossary words one page at a time, with per-word action links and deletion of a single
 * word. On the first request, Page_Load reads settings, picks up to two moderator user ids,
 * handles a delete request, fills the sort dropdown and stores the query parameters in ViewState
 * before showing page 1. On postbacks, the pager links, the go-to-page boxes and the sort dropdown
 * each update CurrentPicListPageIndex and then call ShowList, which runs the same stored query
 * twice: once for the row count and once for the page rows. The repeater template calls
 * GetWordLink and GetActionLink for each row, and GetActionLink relies on the moderator ids,
 * removetimewindow and accountidCopy that Page_Load stored in ViewState.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Utility;
using VELNORIA.Commons;

namespace VELNORIA.Web {
	/// <summary>
	/// Glossary の概要の説明です
	/// </summary>
	public class glossary : VELNORIA.Web.Mod.mod_page_basic {
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label lblTitlecopy;
		protected System.Web.UI.WebControls.Label lblPageCount2;
		protected System.Web.UI.WebControls.Label lblCurrentIndex2;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage2;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage2;
		protected System.Web.UI.WebControls.LinkButton btnNextPage2;
		protected System.Web.UI.WebControls.LinkButton btnLastPage2;
		protected System.Web.UI.WebControls.TextBox txtGoPage2;
		protected System.Web.UI.WebControls.Button btnGoPage2;
		protected System.Web.UI.WebControls.DropDownList ddlOrdertype;
		protected System.Web.UI.WebControls.Repeater dlGlossary;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
		protected System.Web.UI.WebControls.Button btnGoPage1;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Row count from the last ShowList call, kept as a string; reads "0" until ShowList has
		/// run.
		/// </summary>
		private string total {
			get{ return cMyString.NotNullStr (ViewState ["total"], "0"); }
			set{ ViewState ["total"] = value; }
		}
		/// <summary>
		/// Number of pages computed by ShowList, which never stores less than 1; the LastPage link
		/// jumps straight to this value.
		/// </summary>
		private int pageCount {
			get{ return cMyString.ToInt (ViewState["pageCount"], 0); }
			set{ ViewState ["pageCount"] = value; }
		}
		/// <summary>
		/// Positional query parameters: [0] column list, [1] table, [2] filter, [3] sort field, [4]
		/// field type, [5] direction, [6] a unit label that ShowList does not pass on; the getter
		/// casts ViewState directly, so it is null until Page_Load assigns it.
		/// </summary>
		private ArrayList sqlparam{
			get{return (ArrayList) ViewState ["sqlparam"] ;}
			set{ViewState ["sqlparam"] = value;}
		}
		/// <summary>
		/// Viewer's account id, set only on first load when AccountRank is above 1, otherwise the
		/// default -1; matched against each word's reguid to decide ownership.
		/// </summary>
		public int accountidCopy{
			get{return cMyString.ToInt (ViewState ["accountidCopy"], -1);}
			set{ViewState ["accountidCopy"] = value;}
		}
		/// <summary>
		/// Page size kept as text; ShowList converts it and uses 100 for any value below 1.
		/// </summary>
		public string sPageSize{
			get{return cMyString.NotNullStr (ViewState ["sPageSize"], "100");}
			set{ViewState ["sPageSize"] = value;}
		}
		private string moderatorelection {
			get{ return cMyString.NotNullStr (ViewState ["moderatorelection"], "0"); }
			set{ ViewState ["moderatorelection"] = value; }
		}
		/// <summary>
		/// Defaults to -10 when no moderator was found, and IsModerator rejects ids at or below
		/// zero anyway.
		/// </summary>
		private int moderatoruid1 {
			get { return cMyString.ToInt (ViewState ["moderatoruid1"], -10); }
			set { ViewState ["moderatoruid1"] = value; }
		}
		private int moderatoruid2 {
			get { return cMyString.ToInt (ViewState ["moderatoruid2"], -10); }
			set { ViewState ["moderatoruid2"] = value; }
		}
		//词条删除免审时限
		private int removetimewindow{
			// Measured in hours; callers multiply it by 60 to compare against elapsed minutes.
			get { return cMyString.ToInt(ViewState ["removetimewindow"], 0); }
			set { ViewState ["removetimewindow"] = value; }
		}
		
		/// <summary>
		/// All setup runs only on the first request; postbacks depend entirely on the values saved
		/// in ViewState here.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			if( !IsPostBack ){
				this.header.selindex = "10";
				sPageSize=cMyConf.ReadSetting ("pagesize_glossary", "100");
				if (AccountRank > 1) accountidCopy=AccountID;
				int wordid = cMyString.ToInt (Request ["wid"],-1);
				string op = cMyString.NotNullStr (Request ["op"], "-1");

				#region 检查审判人。每页都获得，用新页面用户有打开的司法权限.
				this.GetModerator();
				#endregion

				#region removetimewindow
				string removetimewindowStr = cMyConf.ReadSetting ("timewindow_hour_killdata", "0");
	
				// Convert.ToInt32 throws on a non-numeric setting; a negative value is clamped to
				// 0, giving an empty window.
				removetimewindow	= Convert.ToInt32 (removetimewindowStr);
				removetimewindow	= (removetimewindow < 0) ? 0: removetimewindow;
				#endregion

				#region Delete records with 0 or k
				// The delete runs before the list query, so a removed word is not listed;
				// DeleteWord usually ends the request with a redirect, so the code below never
				// runs in that case.
				if ((op == "0" || op == "k") && HasActionToken) {
					if (wordid > 0)
						DeleteWord (wordid, op);
				}
				#endregion


				ArrayList ordertypelist = new ArrayList();
				ordertypelist.Add(new ManageItem("1","最新添加"));
				ordertypelist.Add(new ManageItem("2","拼音排序"));
				
				ddlOrdertype.DataSource = ordertypelist;
				ddlOrdertype.DataTextField = "Text";
				ddlOrdertype.DataValueField = "Code";
				ddlOrdertype.DataBind();
				// Index 1 is the wordname ascending option, which matches the default sort in
				// sqlparam below; keep the two in step.
				ddlOrdertype.Items[1].Selected = true;
				
				String myfilter = "";
				ArrayList tmpparam = new ArrayList ();
				// Selects indextype as isnull(...,1), so GetWordLink never receives a null type.
				tmpparam.Add ("wordid,wordname,reguid,regtime,isnull(indextype,1) as indextype");
				tmpparam.Add (cMyConf.TNamePrefix+"_glossary");
				tmpparam.Add (myfilter);
				tmpparam.Add ("wordname");
				tmpparam.Add ("myfield");
				tmpparam.Add ("asc");
				tmpparam.Add ("条");
				sqlparam = tmpparam;

				//--检索数据--
				CurrentPicListPageIndex = 1;
				// Assigning the property also fills both current-page labels before the list is
				// drawn.
				ShowList (CurrentPicListPageIndex, "");
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			// InitializeComponent wires the pager, go and dropdown handlers plus Page_Load before
			// base.OnInit, so the Load handler is attached in time.
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。この中に記述があるスクリプトに
		/// コード エディタを使用して、変更を行わないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnFirstPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage2.Click+=new EventHandler(this.btnGoPage2_Click);
			this.ddlOrdertype.SelectedIndexChanged+= new EventHandler(this.ddlOrdertype_SelectedIndexChanged);
			
			this.btnFirstPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage1.Click+=new EventHandler(this.btnGoPage1_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// The last GetMyList argument switches modes: 1 returns the total in Rows[0][0], and 0
		/// returns the rows of the requested page; sSortField is not used.
		/// </summary>
		private void ShowList(int pageIndex,string sSortField)
		{
			int pageSize = Convert.ToInt32 (sPageSize);
			pageSize = (pageSize<1) ? 100 : pageSize;
			
			//--コールプロシージャオブジェクトを宣言します--
			Account Obj = new Account();
			DataSet dataset = Obj.GetMyList(sqlparam[0].ToString(),
											sqlparam[1].ToString(),
											sqlparam[2].ToString(),
											sqlparam[3].ToString(),
											sqlparam[4].ToString(),
											sqlparam[5].ToString(),
											pageSize,pageIndex,1);
			
			total = dataset.Tables[0].Rows[0][0].ToString();
			
			// Ceiling of total over pageSize; for example, 250 rows at size 100 gives 2.5, which
			// rounds up to 3 pages, and 0 rows gives 0, which the next check raises to 1.
			pageCount = int.Parse (Math.Ceiling ( 1.0 * Convert.ToInt32 (total) / pageSize).ToString());
			
			//--动态控制PageIndex--
			if(pageCount <= 1)
				pageCount = 1;
			
			lblPageCount1.Text = pageCount.ToString();
			lblPageCount2.Text = pageCount.ToString();

			//--动态控制Button状态--
			btnFirstPage1.Enabled =true;
			btnPrevPage1.Enabled =true;
			btnNextPage1.Enabled =true;
			btnLastPage1.Enabled =true;
			
			btnFirstPage2.Enabled =true;
			btnPrevPage2.Enabled =true;
			btnNextPage2.Enabled =true;
			btnLastPage2.Enabled =true;
			
			// A requested page past the end is clamped to the last page and written back, so the
			// labels show the page actually displayed; Next and Last are then disabled.
			if(pageIndex >= pageCount || pageCount == 1)
			{			
				pageIndex = pageCount;
				
				CurrentPicListPageIndex = pageIndex;
				
				btnLastPage1.Enabled =false;
				btnNextPage1.Enabled =false;
				
				btnLastPage2.Enabled =false;
				btnNextPage2.Enabled =false;
			}
			
			// Compared after the clamp, so a single-page list disables all four links in both
			// pagers.
			if(pageIndex == 1)
			{
				btnFirstPage1.Enabled =false;
				btnPrevPage1.Enabled =false;
				
				btnFirstPage2.Enabled =false;
				btnPrevPage2.Enabled =false;
			}
			
			// Second call with the same parameters but the clamped index fetches only the rows for
			// this page.
			DataSet mydataset = Obj.GetMyList(sqlparam[0].ToString(),//snames
											  sqlparam[1].ToString(),//tablename4
											  sqlparam[2].ToString(),//myfiter
											  sqlparam[3].ToString(),//myfield
											  sqlparam[4].ToString(),//myfieldtype
											  sqlparam[5].ToString(),//myorder
											  pageSize,pageIndex,0);
			DataView dataview = mydataset.Tables[0].DefaultView;
			
			//--绑定数据--
			dlGlossary.DataSource = dataview;
			dlGlossary.DataBind();
			
			// Records the session as viewing this page in the online-user data.
			VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID, "词汇表");
		}
		
		//--动态GET、SET当前页面PageIndex--
		private int CurrentPicListPageIndex
		{
			// The setter also refreshes both current-page labels, so assigning this property is
			// how the displayed page number changes.
			get {return cMyString.ToInt (ViewState ["CurrentPicListPageIndex"], 1) ;}
			set 
			{
				ViewState ["CurrentPicListPageIndex"] = value;
				
				int temp = value;
				
				lblCurrentIndex1.Text = temp.ToString();
				lblCurrentIndex2.Text = temp.ToString();
			}
		}
		
		//--上下页Button Click--
		private void PagerButtonClick(object sender, System.EventArgs e)
		{
			// CommandArgument values come from the markup; an unrecognised value leaves the index
			// unchanged and just reloads the same page.
			string arg				= ((LinkButton)sender).CommandArgument;
			int		tmpcurpageindex = CurrentPicListPageIndex;
			
			switch (arg)  
			{
				case "NextPage": 
					tmpcurpageindex++;//下页
					break;
				case "PrevPage": 
					tmpcurpageindex--;//上页
					break;
				case "FirstPage": 
					tmpcurpageindex = 1;//首页
					break;
				case "LastPage": 
					tmpcurpageindex = pageCount;//末页。pageCount是数据库中总页数。
					break;
			}
			
			// The index is stored before ShowList runs, and ShowList may clamp it again.
			CurrentPicListPageIndex = tmpcurpageindex;
			
			txtGoPage1.Text = "";
			txtGoPage2.Text = "";
			
			ShowList(CurrentPicListPageIndex,"");
		}
		
		//--GoPage GO Button Click--
		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{
			//--判断是否为数字字符串
			
			int pageindex = cMyString.ToInt (txtGoPage1.Text, -1);
			// cMyString.ToInt gives -1 for text that is not a number, and the box is then simply
			// cleared; values of 1 or less become 1, and values that are too large are clamped by
			// ShowList.
			if (pageindex == -1)
				txtGoPage1.Text = "";
			else
			{
				if (pageindex <= 1)
					pageindex = 1;
				
				CurrentPicListPageIndex = pageindex;
				
				ShowList(CurrentPicListPageIndex,"");
			}
		}
		
		/// <summary>
		/// Same as btnGoPage1_Click but for the second pager's textbox.
		/// </summary>
		private void btnGoPage2_Click(object sender, System.EventArgs e)
		{
			//--判断是否为数字字符串
			int pageindex = cMyString.ToInt (txtGoPage2.Text, -1);
			if (pageindex == -1)
				txtGoPage2.Text = "";
			else
			{
				if (pageindex <= 1)
					pageindex = 1;

				CurrentPicListPageIndex = pageindex;

				ShowList(CurrentPicListPageIndex,"");
			}
		}
		
		private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Matches on the item text rather than its Code, so the labels here must stay
			// identical to those added in Page_Load; sqlparam[4] is left unchanged.
			if (ddlOrdertype.SelectedItem.Text == "最新添加") {
				sqlparam[1] = cMyConf.TNamePrefix+"_glossary";
				sqlparam[2] = "";
				sqlparam[3] = "regtime";
				sqlparam[5] = "desc";
			} else if (ddlOrdertype.SelectedItem.Text == "拼音排序") {
				sqlparam[1] = cMyConf.TNamePrefix+"_glossary";
				sqlparam[2] = "";
				sqlparam[3] = "wordname";
				sqlparam[5] = "asc";
			}
			// A new sort order always restarts from page 1.
			CurrentPicListPageIndex = 1;
			/* Display the words from the 1st page */
			ShowList(CurrentPicListPageIndex,"");
		}

		/// <summary>
		/// Called per row from the repeater; indextype 1 or 2 adds a bracketed prefix, and any
		/// other value adds none. The id and name are HTML-encoded before they are placed in the
		/// link.
		/// </summary>
		public string GetWordLink (Object wordid, Object wordname, Object indextype) {
			string strReturn = "";

			int intWordTypeIndex = int.Parse (indextype.ToString());
			if (intWordTypeIndex==1)
				strReturn="【解词】&nbsp;";
			else if (intWordTypeIndex==2)
				strReturn="【汇总】&nbsp;";

			strReturn = strReturn + "<a href='wordsource.aspx?wid="+HttpUtility.HtmlAttributeEncode(wordid.ToString().Trim())+"'>"+HttpUtility.HtmlEncode(wordname.ToString().Trim())+"</a>";
			return strReturn;
		}
		/// <summary>
		/// The optimise link is always present; the op=0 delete link appears only on the viewer's
		/// own words. The op=k link appears when the viewer is a moderator and the word is inside
		/// the window. For example, a 24-hour window allows 1440 minutes, so a word posted 30
		/// minutes ago shows "k" to a moderator. An unparsable posttime falls back to now, giving
		/// an elapsed time of about zero.
		/// </summary>
		public string GetActionLink (Object wordid, Object reguid, Object posttime) {
			string strReturn = "";
			strReturn = "<span class='action-1'><a href='wordsource.aspx?op=1&wid=" + wordid.ToString ();
			strReturn = strReturn + "'onclick='return confirm(\"您确认要优化本条词汇吗？\")'>优化</a></span>";

			#region 能否免审删除最近发表的词
			DateTime dtmp = cMyString.ToDateTime(posttime.ToString(), DateTime.Now);
			TimeSpan delSpan = DateTime.Now.Subtract(dtmp);
			bool candelete=false;
			if (delSpan.TotalMinutes <= removetimewindow*60 
				&& IsModerator(AccountID)) {
				candelete=true;
			}

			// candelete only changes the separator placed before the owner's delete link.
			if (cMyString.ToInt(reguid) == accountidCopy) {
				if (candelete)
					strReturn = strReturn + "&nbsp;";
				else
					strReturn = strReturn + "&nbsp;|&nbsp;";
				// ActionToken is added so that Page_Load's HasActionToken check accepts the delete
				// request.
				strReturn = strReturn + "<span class='action-1'><a href='glossary.aspx?op=0&wid=" + wordid.ToString() +"&tk=" + ActionToken +"'";
				strReturn = strReturn + "onclick='return confirm(\"您确认要删除本条词汇吗？\")'>删除</a></span>";
			}

			//管理员
			if (candelete) {
				strReturn = strReturn + "&nbsp;&nbsp;<span class='action-5'><a href='glossary.aspx?op=k&wid=" + wordid.ToString() +"&tk=" + ActionToken +"' onclick='return confirm(\"您确认要删除本词条吗? 您的操作将被记录\")'>k</a></span>";
			}

			#endregion

			return strReturn;
		}
		
		/// <summary>
		/// Users below Member are sent to enable.aspx. Otherwise the word is loaded together with
		/// its author, and a missing word returns quietly. An owner's op=0 or a moderator's op=k
		/// deletes it, and all other cases redirect with code 1. Response.Redirect(url) ends the
		/// response, so nothing after a redirect runs.
		/// </summary>
		private void DeleteWord(int wordid,string op)
		{
			if (wordid<1 || (op!="0" && op!="k") )
				return;

			#region 不是管理员，则先转到用户注册页
			if (AccountRank < (int)AccountRanks.Member) {
				Response.Redirect ("enable.aspx?frompage=glossary.aspx");
			} else {
			#endregion

				Account obj = new Account();
				String strSQL = "";
				DataSet tmpds = new DataSet();
				cMyResult myresult = new cMyResult();

				//--准备字符串--
				strSQL = " select * from "+cMyConf.TNamePrefix+"_glossary g,"+cMyConf.TNamePrefix+"_user u where g.reguid=u.userid and wordid="+wordid;
				tmpds = obj.MyExecuteDataset(strSQL);
				if (tmpds.Tables[0].Rows.Count==0)
					return;

				//--删除超时--
				DateTime dtmp = cMyString.ToDateTime(tmpds.Tables[0].Rows[0]["regtime"].ToString(), DateTime.Now);
				TimeSpan delSpan = DateTime.Now.Subtract(dtmp);
				// A moderator's op=k past the time window stops here with code 23; op=0 is not
				// time-limited.
				if (delSpan.TotalMinutes > (removetimewindow*60) && IsModerator (AccountID)  && op=="k")
					Response.Redirect ("eventpage.aspx?code=23");

				//--执行删除功能--
				if ( (accountidCopy == cMyString.ToInt (tmpds.Tables[0].Rows[0]["reguid"]) && op=="0")
							|| (IsModerator (AccountID) && op=="k") ) {
					// One batch removes the word row and its _gloref rows.
					strSQL = " delete "+cMyConf.TNamePrefix + "_glossary where wordid="+wordid
							+" delete "+cMyConf.TNamePrefix + "_gloref where wordid="+wordid;
					myresult = obj.MyExecuteNonQuery (strSQL);
	
					String txlwebmaster = cMyConf.ReadSetting ("webmasteremail","webmaster's email");
					if (myresult.HasError) {
						this.lblMsg.Text = "<br>删除数据时发生异常：<br><br>" + myresult.Message;
						this.lblMsg.Text += "<br><br>烦请将以上信息发送至 "+txlwebmaster+"，以便尽快解决问题．谢谢！<br><br>";
					} else {
						if (IsModerator (AccountID) && op=="k") {
							// The word name is shortened with getmsgleftstr and recorded with the
							// author's name, id and post time.
							string log = "删除词汇表词条（wid:" + wordid + ", 词条:+"+
								VELNORIA.Web.Mod.mod_web_utils.getmsgleftstr(tmpds.Tables[0].Rows[0]["wordname"].ToString()
								,8)+ "）, 该词目由成员（" +
								tmpds.Tables[0].Rows[0]["username"].ToString()+
								"（id:" +tmpds.Tables[0].Rows[0]["reguid"].ToString()+"））发于"+
								tmpds.Tables[0].Rows[0]["regtime"].ToString();
							// Single quotes are doubled so that the text can sit inside the SQL
							// string literals.
							strSQL = " insert into " +
								cMyConf.TNamePrefix +
								"_admlog (admlog,loguid,loguser,logtime) values ('" + log.Replace("'", "''") +
								"'," + AccountID + ",'" + cMyString.NotNullStr(AccountNickName, "").Replace("'", "''") + "',getdate())";
							myresult = obj.MyExecuteNonQuery (strSQL);
							if (myresult.HasError) {
								this.lblMsg.Text = "<br>删除词条时发生异常：<br><br>" + myresult.Message;
								this.lblMsg.Text += "<br><br>strSQL is: " + strSQL;
								this.lblMsg.Text += "<br><br>烦请将以上信息发送至 "+txlwebmaster+"，以便尽快解决问题．谢谢！<br><br>";
							} else
								Response.Redirect("eventpage.aspx?code=30&parm1="+Server.UrlEncode(log));
						} else
							Response.Redirect ("eventpage.aspx?code=11");
					}
				} else
					Response.Redirect ("eventpage.aspx?code=1");
			}
		}

		/// <summary>
		/// True only for a positive uid equal to one of the two stored moderator ids.
		/// </summary>
		public bool IsModerator (int uid) {
			if (uid > 0) {
				if (uid==moderatoruid1 || uid==moderatoruid2)
					return true;
			}
			return false;
		}

		/// <summary>
		/// When moderatorelection is "0", the first two usertype 2 users by registration time are
		/// used. Otherwise users registered for at least the configured hours are left-outer-joined
		/// (*=) to their vote totals. They are ordered by vote count padded through str(1000+n) and
		/// then by time since their last vote, descending. The top two are taken, and only then
		/// filtered by the vote threshold, so fewer than two may remain.
		/// </summary>
		private void GetModerator () {
			this.moderatorelection = cMyConf.ReadSetting ("moderatorelection", "0");
			string votethresholdModeratorStr = cMyConf.ReadSetting ("votethreshold_moderator", "0");
			string timewindow_politicalrightsStr = cMyConf.ReadSetting ("timewindow_hour_politicalrights", "0");
			
			int votethresholdModerator	= Convert.ToInt32 (votethresholdModeratorStr);
			votethresholdModerator		= (votethresholdModerator < 0) ? 0: votethresholdModerator;
			int timewindow_politicalrights	= Convert.ToInt32 (timewindow_politicalrightsStr);
			timewindow_politicalrights	= (timewindow_politicalrights < 0) ? 0: timewindow_politicalrights;

			Account obj = new Account();
			DataSet tmpds = new DataSet();
			cMyResult myresult = new cMyResult();

			String strSQL = "";
			
			if (this.moderatorelection == "0") {
				strSQL = " select top 2 * from "+cMyConf.TNamePrefix+"_user where usertype=2 order by regtime";
			} else {
				strSQL = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
				strSQL = strSQL + " from "+cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from "+cMyConf.TNamePrefix+"_election group by candiuid) c";
				strSQL = strSQL + " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+timewindow_politicalrights;
				strSQL = strSQL + " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
				strSQL = strSQL + " where vcnt>="+votethresholdModerator;

			}
			tmpds = obj.MyExecuteDataset (strSQL);
			// With no rows, both ids keep their ViewState values or the -10 default; with one row,
			// only the first id is set.
			if (tmpds.Tables[0].Rows.Count>0) {
				this.moderatoruid1 = int.Parse (tmpds.Tables[0].Rows[0]["userid"].ToString());
				if (tmpds.Tables[0].Rows.Count>1) {
					this.moderatoruid2 = int.Parse (tmpds.Tables[0].Rows[1]["userid"].ToString());
				}
			}
		}
		/// <summary>
		/// Code/value pair bound to ddlOrdertype through DataValueField "Code" and DataTextField
		/// "Text".
		/// </summary>
		public class ManageItem {
			private string mCode;
			private string mText;
			public ManageItem(string code, string text) {
				mCode = code;
				mText = text;
			}
			public string Code{
				get { return mCode; }
				set { mCode = value; }
			}
			public string Text{
				get { return mText; }
				set { mText = value; }
			}
		}
	}
}
