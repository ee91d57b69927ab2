using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VELNORIA.Utility;
using VELNORIA.Web.Mod;
using VELNORIA.Commons;

namespace VELNORIA.Web {
	/// <summary>
	/// Summary description for msgsearch.
	/// </summary>
	public class msgsearch : VELNORIA.Web.Mod.mod_page_basic {
		protected System.Web.UI.WebControls.Button btnSearch;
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
		protected System.Web.UI.WebControls.Repeater dlMsgboard;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
		protected System.Web.UI.WebControls.Button btnGoPage1;
		protected System.Web.UI.HtmlControls.HtmlInputText txtSearch;
		protected VELNORIA.Web.Mod.mod_header header;
	
		/// <summary>
		/// Stored in ViewState so the value survives postbacks; reads fall back to 2 when nothing
		/// has been stored.
		/// </summary>
		private int cyc
		{
			set{ViewState["cyc"]=value;}
			get{return cMyString.ToInt(ViewState["cyc"],2);}
		}

		/// <summary>
		/// Record count as text, written by ShowList from the first result cell of the count query;
		/// "0" until then.
		/// </summary>
		private string total
		{
			set{ViewState["total"]=value;}
			get{return cMyString.NotNullStr(ViewState["total"],"0");}
		}

		/// <summary>
		/// Number of pages computed by ShowList, never below 1 once ShowList has run; the LastPage
		/// button jumps here.
		/// </summary>
		private int pageCount
		{
			set{ViewState["pageCount"]=value;}
			get{return cMyString.ToInt(ViewState["pageCount"],0);}
		}

		/// <summary>
		/// Query parts in this order: select list, from clause, where clause, sort field,
		/// "myfield", sort direction, unit word. Only the first six are passed to GetMyList. It
		/// stays null until Page_Load or a search sets it, so ShowList depends on one of those
		/// having run first.
		/// </summary>
		private ArrayList sqlparam
		{
			set{ViewState["sqlparam"]=value;}
			get{return (ArrayList)ViewState["sqlparam"];}
		}

		public string datetitle
		{
			set{ViewState["datetitle"]=value;}
			get{return cMyString.NotNullStr(ViewState["datetitle"],"");}
		}

		public string wheresqlcopy
		{
			set{ViewState["wheresqlcopy"]=value;}
			get{return cMyString.NotNullStr(ViewState["wheresqlcopy"],"");}
		}

		/// <summary>
		/// Page size as text; ShowList parses it and uses 50 when it is below 1.
		/// </summary>
		public string sPageSize
		{
			set{ViewState["sPageSize"]=value;}
			get{return cMyString.NotNullStr(ViewState["sPageSize"],"50");}
		}

		/// <summary>
		/// All setup runs on the first request only; later postbacks keep the query and page state
		/// through ViewState.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			//======进入页面加载数据
			if(!IsPostBack){
				//显示首页
				header.selindex="1";
				// The configured size is saved in ViewState so ShowList sees it on every postback.
				sPageSize = cMyConf.ReadSetting("pagesize_msgboard","50");

				ArrayList list=new ArrayList();
				list.Add(new ManageItem("1","最近匹配"));
				list.Add(new ManageItem("2","最早匹配"));

				ddlOrdertype.DataSource=list;//绑定数据源
				ddlOrdertype.DataTextField="Text";//指定text值
				ddlOrdertype.DataValueField="Code";//指定value值
				ddlOrdertype.DataBind();
				// Selecting the first item matches the "desc" direction that the default query
				// starts with.
				ddlOrdertype.Items[0].Selected=true;

                lblTitlecopy.Text = "";
                lblTitle.Text = lblTitlecopy.Text;

				string wheresql="";
				ArrayList queryParts=new ArrayList();
				// Default listing: every column of the message board table where postuid is 0,
				// newest posttime first.
				queryParts.Add("*");
				queryParts.Add(cMyConf.TNamePrefix+"_msgboard");
				wheresql = "postuid=0";//有权查看首页帖子
				queryParts.Add(wheresql);
				//复制wheresql
				wheresqlcopy = wheresql;
				queryParts.Add("posttime");
				queryParts.Add("myfield");
				queryParts.Add("desc");
				queryParts.Add("条");
				sqlparam=queryParts;

				//向Repeater传送搜索的结果
				this.CurrentPicListPageIndex=1;
				ShowList(this.CurrentPicListPageIndex,"");
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load and click handlers are attached
		/// before those events fire.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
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

		/// <summary>
		/// Makes two GetMyList calls. The first, with mode 1, returns only the total row count. The
		/// page count it gives is needed to clamp pageIndex before the second call, with mode 0,
		/// fetches the rows to display.
		/// </summary>
		private void ShowList(int pageIndex,string sSortField)
		{
			int pageSize=Convert.ToInt32(this.sPageSize);
			pageSize=(pageSize<1)?50:pageSize;

			Account _act=new Account();
			DataSet ds=_act.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),sqlparam[2].ToString(),sqlparam[3].ToString(),sqlparam[4].ToString(),sqlparam[5].ToString(),pageSize,pageIndex,1);//1为总记录数
			total=ds.Tables[0].Rows[0][0].ToString();

			// Rounds up, e.g. 120 rows at 50 per page gives ceiling(2.4) = 3 pages; 0 rows gives
			// 0, which the next line raises to 1.
			pageCount=int.Parse(Math.Ceiling(1.0*Convert.ToInt32(total)/pageSize).ToString());
			if (pageCount<=1) pageCount=1;

			this.lblPageCount1.Text=pageCount.ToString();
			this.lblPageCount2.Text=pageCount.ToString();

			this.btnFirstPage1.Enabled=true;
			this.btnPrevPage1.Enabled=true;
			this.btnNextPage1.Enabled=true; 
			this.btnLastPage1.Enabled=true;

			this.btnFirstPage2.Enabled=true;
			this.btnPrevPage2.Enabled=true;
			this.btnNextPage2.Enabled=true; 
			this.btnLastPage2.Enabled=true;

			// A requested page past the end is clamped, e.g. 7 with 3 pages becomes 3, and the
			// stored index and labels are corrected. Next and Last are disabled on the final page.
			if (pageIndex >= this.pageCount || this.pageCount==1) {
				pageIndex=this.pageCount;
				this.CurrentPicListPageIndex=pageIndex;
				this.btnLastPage1.Enabled=false;
				this.btnNextPage1.Enabled=false;
				this.btnLastPage2.Enabled=false;
				this.btnNextPage2.Enabled=false;
			}
				
			// On page 1 First and Prev are disabled, which also keeps PagerButtonClick from
			// stepping below 1.
			if (pageIndex == 1) {
				this.btnFirstPage1.Enabled=false;
				this.btnPrevPage1.Enabled=false;
				
				this.btnFirstPage2.Enabled=false;
				this.btnPrevPage2.Enabled=false;
			}

			// Fetched with the clamped pageIndex, so the rows always match the page shown in the
			// labels.
			ds=_act.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),sqlparam[2].ToString(),sqlparam[3].ToString(),sqlparam[4].ToString(),sqlparam[5].ToString(),pageSize,pageIndex,0);//0为普通模式
			DataView dv=ds.Tables[0].DefaultView;
			this.dlMsgboard.DataSource=dv;
			this.dlMsgboard.DataBind();

			//对应cs_refreshonlinepage
			mod_web_utils.refreshonlinedata(this.Session.SessionID,"搜索");
		}

		#region 当前图片列表页索引
		/// <summary>
		/// The setter also writes both index labels, keeping the top and bottom pagers in sync.
		/// </summary>
		private int CurrentPicListPageIndex {//注意该值有效范围为 1 - N。
			get { return  cMyString.ToInt(this.ViewState["CurrentPicListPageIndex"],1);}
			set { int i=value;
				this.ViewState["CurrentPicListPageIndex"]=value;
				this.lblCurrentIndex1.Text=i.ToString();
				this.lblCurrentIndex2.Text=i.ToString();
			}
		}
		#endregion

		/// <summary>
		/// All eight pager LinkButtons share this handler and are told apart by CommandArgument. An
		/// unknown argument leaves the index unchanged and reloads the current page. Both go-to
		/// boxes are cleared, and ShowList clamps any overshoot.
		/// </summary>
		private void PagerButtonClick(object sender, EventArgs e) {
			string arg =((LinkButton) sender).CommandArgument;
			int index=this.CurrentPicListPageIndex;
			switch (arg) {
				case "NextPage" :
					index++;
					break;
				case "PrevPage" :
					index--;
					break;
				case "FirstPage" :
					index=1;
					break;
				case "LastPage" :
					index=this.pageCount;//最大页面索引数
					break;
			}
			this.CurrentPicListPageIndex= index;
			txtGoPage1.Text="";
			txtGoPage2.Text="";

			ShowList(this.CurrentPicListPageIndex,"");
		}

		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{
			// -1 marks text that is not a number; such input just clears the box and nothing
			// reloads. A value of 0 or below is raised to 1.
			int index=cMyString.ToInt(txtGoPage1.Text,-1);
			if (index==-1){
				txtGoPage1.Text="";
				return;
			}

			if (index<=1) index=1;
			this.CurrentPicListPageIndex=index;
			ShowList(this.CurrentPicListPageIndex,"");
		}

		private void btnGoPage2_Click(object sender, System.EventArgs e)
		{
			int index=cMyString.ToInt(txtGoPage2.Text,-1);
			if (index==-1){
				txtGoPage2.Text="";
				return;
			}

			if (index<=1) index=1;
			this.CurrentPicListPageIndex=index;
			ShowList(this.CurrentPicListPageIndex,"");
		}

		/// <summary>
		/// Builds the HTML for one post's body. Empty content shows a deleted-post notice;
		/// otherwise it shows the optional image followed by the formatted text, with link
		/// conversion applied. The poster alone gets an edit link while the post is inside the
		/// configured time window.
		/// </summary>
		public string GetDes(object objMsgid,object objDes,object objPhoto,object objAccountid,object objPosttime)
		{
			string sDes="";
			if (objDes.ToString()==""){
				sDes="<此帖已被作者删除>";
			}
			else {
				//去右边空格，不是ltrim，不然表情可能字符会损坏
				sDes=ShowMsgImage(objPhoto)+cMyString.HTMLFormat(objDes.ToString().TrimEnd());
				sDes = mod_web_utils.url_enable(sDes);
			}

			//做校验
			if (objAccountid.ToString() == AccountID.ToString()) {
				String cyc = cMyConf.ReadSetting("timewindow_hour_updatedata","0");
				int i=System.Convert.ToInt32(cyc);
				i=(i<0)?0:i;
				DateTime datecopy = cMyString.ToDateTime(objPosttime.ToString(),DateTime.Now);
				TimeSpan ss=System.DateTime.Now.Subtract(datecopy);
				if (ss.TotalMinutes<=i*60){//只有设定时限以内的留言才能修订
	                sDes += "&nbsp;&nbsp;[<span class='action-1'><a href='editmsg.aspx?mid=" + objMsgid.ToString() + "'";
					sDes += "onclick='return confirm(\"您确认要修订本条笔记吗？\")'>修订</a></span>]";
				}
			}

			return sDes;
		}

		/// <summary>
		/// Returns an empty string when no file name is given, or when the file under
		/// images/msgboard is missing or zero bytes. Otherwise it returns an anchor opening the
		/// full image around an inline img, both using relative URLs.
		/// </summary>
		public string ShowMsgImage(object objImageFileName)
		{
			string strPicFileName=cMyString.NotNullStr(objImageFileName,"");
			if (strPicFileName=="") 
				return "";
			else{
				//check the real file
				string filepathname = System.Web.HttpContext.Current.Server.MapPath(Request.ApplicationPath + "/images/msgboard/" + strPicFileName);
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(filepathname);
				if (! fileInfo.Exists || fileInfo.Length == 0 )
					return "";
				return "<a href='images/msgboard/"+strPicFileName+"' target=_blank><img class='img-msgboard' src='images/msgboard/"+strPicFileName+"'></a>";
			}
		}

		/// <summary>
		/// Falls back to noimg.jpg when the name is empty or the member image is missing or empty;
		/// the fallback file itself is not checked. Returns a path relative to the application.
		/// </summary>
		public string GetUserImageUrl(object objImageFileName) {
			string strPicFileName = cMyString.NotNullStr(objImageFileName, "");
            if (strPicFileName == "")  strPicFileName = "noimg.jpg";
			//check the real file
			string filepathname = System.Web.HttpContext.Current.Server.MapPath(Request.ApplicationPath + "/images/member/" + strPicFileName);
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(filepathname);
			if (!fileInfo.Exists || fileInfo.Length == 0)  strPicFileName = "noimg.jpg";
			strPicFileName = "images/member/" + strPicFileName;
			return strPicFileName;
		}

		/// <summary>
		/// Counts feedback rows for one message; msgid goes through ToInt, so only a number reaches
		/// the SQL text.
		/// </summary>
		public string GetResponseCNT(object msgid) {
			Account _acct = new Account();
			string strSQL = "";
			strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_feedback where msgid="
				+ cMyString.ToInt(msgid);
			return _acct.MyExecuteScalar(strSQL).ToString();
		}

		private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e) {
			string _nowstrwhere = "";
			//以前搜索条件的保存
			cMyString.AddToWhereSQL(ref _nowstrwhere,wheresqlcopy,"and");

			// Only the direction slot of the ViewState list is changed; the table and filter of
			// the current search are kept. The list is edited in place, so the new direction is
			// saved with ViewState. Any sort change restarts at page 1.
			if (this.ddlOrdertype.SelectedItem.Text=="最近匹配")	sqlparam[5]="desc";
			else if (this.ddlOrdertype.SelectedItem.Text=="最早匹配")	sqlparam[5]="asc "; 

			CurrentPicListPageIndex = 1;
			ShowList(CurrentPicListPageIndex, "");
		}

		/// <summary>
		/// Replaces sqlparam with a keyword query and shows its first page. An empty or blank
		/// keyword writes a prompt into the search box instead and leaves the previous query
		/// untouched.
		/// </summary>
		private void btnSearch_Click(object sender, System.EventArgs e) {
			lblTitlecopy.Text = "";
			lblTitle.Text = lblTitlecopy.Text;

			string strKeyword = txtSearch.Value.Trim();
			if (strKeyword == "")
				txtSearch.Value = "请输入搜索内容!";
			else {
				string wheresql = ""; //　新条件保存

				ArrayList queryParts = new ArrayList();

				queryParts.Add("m.*,u.username,u.photo as userlogo");

				// The LIKE patterns below use doubled quote marks, and the keyword has its quotes
				// doubled once more after ToDBStr. Changing either quoting changes the SQL text
				// handed to GetMyList.
				string strLikeKeyword = cMyString.ToDBStr(strKeyword).Replace("'", "''");

				// The derived table a holds ids of messages whose content or any feedback matches.
				// UNION removes duplicate ids, so a message that matches in both places is listed
				// once.
				string strSQL = cMyConf.TNamePrefix + "_msgboard m,"
					+ cMyConf.TNamePrefix + "_user u,"
					+ "(select msgid from "
					+ cMyConf.TNamePrefix + "_msgboard where content like ''%" + strLikeKeyword + "%'' "
					+" union "
					+"(select msgid from "
					+ cMyConf.TNamePrefix + "_feedback where feedback like ''%" + strLikeKeyword + "%''))"
					+" a";

				queryParts.Add(strSQL);	
				// Joins each matched message to its poster to supply username and photo as
				// userlogo.
				queryParts.Add("m.msgid=a.msgid and m.postuid=u.userid");

				//复制wheresql
				wheresqlcopy = wheresql;
				queryParts.Add("posttime");
				queryParts.Add("myfield");
				queryParts.Add("desc");
				queryParts.Add("条");

				sqlparam = queryParts;

				CurrentPicListPageIndex = 1;
				ShowList(CurrentPicListPageIndex, "");
			}
		}

		//例子
		public class ManageItem 
		{
			private string mCode;
			private string mText;
			public ManageItem(string code,string text) 
			{
				this.mCode=code;
				this.mText=text;
			}
			/// <summary>
			/// Code and Text are the property names bound by DataValueField and DataTextField in
			/// Page_Load; renaming them breaks the dropdown binding.
			/// </summary>
			public string Code 
			{
				get{return this.mCode;}
				set{this.mCode=value;}
			}
			public string Text 
			{
				get{return this.mText;}
				set{this.mText=value;}
			}
		}

	}//class
 }//namespace
