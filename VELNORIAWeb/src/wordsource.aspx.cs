/*
 * Shows the message-board posts linked to one glossary word, fifty per page, and lets a signed-in
 * member link a post to the word or unlink it by its message id. On the first request, Page_Load
 * reads the word id from the query string and loads the word's name into the title labels. It also
 * stores six query strings in view state as sqlparam. ShowList reads those strings on every call
 * and asks Account.GetMyList once for the row count and once for the rows of the page. It then
 * sets the pager labels and enables or disables the pager buttons. The pager buttons, the
 * go-to-page boxes and the link and unlink buttons each change CurrentPicListPageIndex or the link
 * table, then call ShowList again. The public helpers GetDes, ShowMsgImage, GetUserImageUrl and
 * GetResponseCNT turn a row's field values into HTML or text.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;

using VELNORIA.Commons;
using VELNORIA.Utility;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
	/// <summary>
	/// Page for one glossary word. All list state lives in view state, so every postback handler
	/// can rebuild the list without running Page_Load's setup again.
	/// </summary>
	public class wordsource : VELNORIA.Web.Mod.mod_page_basic
	{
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
		protected System.Web.UI.WebControls.Repeater dlMsgboard;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
        protected System.Web.UI.WebControls.TextBox txtMsgid;
        protected System.Web.UI.WebControls.Button btnOn;
        protected System.Web.UI.WebControls.Button btnOff;
        protected System.Web.UI.WebControls.Button btnGoPage1;
        protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Panel fy1;

		/// <summary>
		/// Row count of the list as a string, written by ShowList. It stays in view state between
		/// postbacks and reads "0" until it is first set.
		/// </summary>
		public string total
		{
			get{return cMyString.NotNullStr(ViewState["total"],"0");}
			set{ViewState["total"]=value;}
		}
		
		/// <summary>
		/// Number of pages computed by ShowList. PagerButtonClick reads it for LastPage, which
		/// works only because ShowList has already run on the first request. It reads 0 if unset.
		/// </summary>
		private int pageCount
		{
			get{return cMyString.ToInt(ViewState["pageCount"],0);}
			set{ViewState["pageCount"]=value;}
		}

        protected System.Web.UI.WebControls.Panel pMaintenance;
        protected System.Web.UI.WebControls.Panel pMenu;
        protected VELNORIA.Web.Mod.mod_header header;
        /// <summary>
        /// Six strings built once in Page_Load. ShowList indexes items 0 through 5, so this must be
        /// set before any ShowList call, or the getter returns null.
        /// </summary>
        private ArrayList sqlparam
        {
            set { ViewState["sqlparam"] = value; }
            get { return (ArrayList)ViewState["sqlparam"]; }
        }
		public string wordtitle
		{
			get{return cMyString.NotNullStr(ViewState["wordtitle"],"");}
			set{ViewState["wordtitle"]=value;}
		}
		public string wheresqlcopy
		{
			get{return cMyString.NotNullStr(ViewState["wheresqlcopy"],"");}
			set{ViewState["wheresqlcopy"]=value;}
		}
		/// <summary>
		/// Id of the word being shown, from the "wid" query value. It is -1 when the value is
		/// missing or not a number, and Page_Load redirects in that case.
		/// </summary>
		public int wordID
		{
			get{return cMyString.ToInt(ViewState["wordID"],-1);}
			set{ViewState["wordID"]=value;}
		}
		/// <summary>
		/// Account id written as postuid when linking and checked as the owner when unlinking. Both
		/// link handlers set it to the current AccountID before using it. It defaults to -1.
		/// </summary>
		public int accountidCopy
		{
			get{return cMyString.ToInt(ViewState["accountidCopy"],-1);}
			set{ViewState["accountidCopy"]=value;}
		}

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Setup runs only on the first request. On postbacks the state comes from view state,
            // and each event handler calls ShowList itself.
            if (!IsPostBack)
            {
                header.selindex = "10";
                wordID = cMyString.ToInt(Request["wid"], -1);
                int op = cMyString.ToInt(Request["op"], -1);
                // Response.Redirect(string) ends the response, so nothing below runs for a missing
                // or invalid wid.
                if (wordID == -1)
                    Response.Redirect("glossary.aspx");

                // An op of 1 shows pMaintenance and hides pMenu. Any other value, including a
                // missing op read as -1, does the reverse.
                if (op == 1)
                {
                    pMaintenance.Visible = true;
                    pMenu.Visible = false;
                }
                else
                {
                    pMaintenance.Visible = false;
                    pMenu.Visible = true;
                }

                if (AccountRank > 1)
                    accountidCopy = this.AccountID;

                Account account = new Account();
                DataSet ds = new DataSet();
                string mysql = "";
                mysql = " select * from " + cMyConf.TNamePrefix + "_glossary where wordid=" + wordID;
                ds = account.MyExecuteDataset(mysql);
                // Exactly one glossary row must match. Zero rows or duplicates send the user to
                // default.aspx.
                if (ds.Tables[0].Rows.Count != 1)
                {
                    Response.Redirect("default.aspx");
                    return;
                }
                else
                {
                    // The word name is HTML-encoded before it is placed inside the span markup,
                    // and the same markup is copied to lblTitle.
                    lblTitlecopy.Text = "<span class=text-1>［</span><span class=text-3>" + HttpUtility.HtmlEncode(ds.Tables[0].Rows[0]["wordname"].ToString()) + "</span>&nbsp;<span class=text-1>的由来］</span>";
                    lblTitle.Text = lblTitlecopy.Text;
                }

                mysql = "";
                ArrayList al = new ArrayList();
                al.Add("m.*,u.username,u.photo as userlogo");
                al.Add(cMyConf.TNamePrefix + "_msgboard m," + cMyConf.TNamePrefix + "_user u," + cMyConf.TNamePrefix + "_gloref g");
                // AddToWhereSQL appends each condition to mysql with "and", starting from an empty
                // string. Joining message, user and link rows keeps only posts linked to this
                // word, along with the poster's name and photo.
                cMyString.AddToWhereSQL(ref mysql, "m.postuid=u.userid and m.msgid=g.msgid", "and");
                cMyString.AddToWhereSQL(ref mysql, "g.wordid=" + wordID, "and");
                al.Add(mysql);
                wheresqlcopy = mysql;
                al.Add("m.posttime");
                al.Add("myfield");
                al.Add("asc");
                al.Add("条");
                this.sqlparam = al;

                // The setter also writes 1 into both current-page labels.
                this.CurrentPicListPageIndex = 1;
                ShowList(this.CurrentPicListPageIndex, "");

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
            btnFirstPage2.Click += new System.EventHandler(this.PagerButtonClick);
            btnPrevPage2.Click += new System.EventHandler(this.PagerButtonClick);
            btnNextPage2.Click += new System.EventHandler(this.PagerButtonClick);
            btnLastPage2.Click += new System.EventHandler(this.PagerButtonClick);
            btnGoPage2.Click += new EventHandler(btnGoPage2_Click);

            btnFirstPage1.Click += new System.EventHandler(this.PagerButtonClick);
            btnPrevPage1.Click += new System.EventHandler(this.PagerButtonClick);
            btnNextPage1.Click += new System.EventHandler(this.PagerButtonClick);
            btnLastPage1.Click += new System.EventHandler(this.PagerButtonClick);
            btnGoPage1.Click += new EventHandler(btnGoPage1_Click);

            btnOn.Click += new System.EventHandler(this.btnOn_Click);
            btnOff.Click += new System.EventHandler(this.btnOff_Click);

            this.Load += new System.EventHandler(this.Page_Load);
        }
		/// <summary>
		/// Builds the page with two GetMyList calls that differ only in the last argument. The call
		/// with 1 returns the total in the first cell, and the call with 0 returns the rows for
		/// pageIndex. For example, a total of 120 gives 120/50 = 2.4, which rounds up to 3 pages. A
		/// total of 0 gives 0 pages, which is raised to 1.
		/// </summary>
		private void ShowList(int pageIndex,string sSortField)
		{
			int pageSize=50;
			Account account=new Account();

            DataSet ds0 = account.GetMyList(this.sqlparam[0].ToString(), this.sqlparam[1].ToString(), this.sqlparam[2].ToString(), this.sqlparam[3].ToString(), this.sqlparam[4].ToString(), this.sqlparam[5].ToString(), pageSize, pageIndex, 1);
			total=ds0.Tables[0].Rows[0][0].ToString();

            DataSet ds = account.GetMyList(this.sqlparam[0].ToString(), this.sqlparam[1].ToString(), this.sqlparam[2].ToString(), this.sqlparam[3].ToString(), this.sqlparam[4].ToString(), this.sqlparam[5].ToString(), pageSize, pageIndex, 0);

			pageCount=int.Parse(System.Math.Ceiling(1.0*System.Convert.ToInt32(total)/pageSize).ToString());
            if (pageCount <= 1) pageCount = 1;
			lblPageCount1.Text=pageCount.ToString();
			lblPageCount2.Text=pageCount.ToString();

			btnFirstPage1.Enabled=true;
			btnPrevPage1.Enabled=true;
			btnNextPage1.Enabled=true;
			btnLastPage1.Enabled=true;
			btnFirstPage2.Enabled=true;
			btnPrevPage2.Enabled=true;
			btnNextPage2.Enabled=true;
			btnLastPage2.Enabled=true;
			// When the index reaches or passes the last page, the stored index and labels are
			// pulled back to the last page. Next and Last are then disabled on both pagers.
			if(pageIndex>=pageCount || pageCount==1) 
			{
				pageIndex=pageCount;
				this.CurrentPicListPageIndex=pageIndex;
				btnLastPage1.Enabled = false;
				btnNextPage1.Enabled = false;
				btnLastPage2.Enabled = false;
				btnNextPage2.Enabled = false;
			}
			// On page 1, First and Prev are disabled. With a single page, both checks apply and
			// all four buttons on each pager end up disabled.
			if(pageIndex==1)
			{
				btnFirstPage1.Enabled = false;
				btnPrevPage1.Enabled = false;
				btnFirstPage2.Enabled = false;
				btnPrevPage2.Enabled = false;
			}

            DataView dv = ds.Tables[0].DefaultView;
            dlMsgboard.DataSource = dv;
			dlMsgboard.DataBind();
			mod_web_utils.refreshonlinedata(this.Session.SessionID,"词汇表");


		}
		/// <summary>
		/// Current page number, defaulting to 1. The setter keeps both current-page labels in step
		/// with the stored value, so assigning it is enough to update the display.
		/// </summary>
		private int CurrentPicListPageIndex
		{
			get
			{
				return cMyString.ToInt(ViewState["CurrentPicListPageIndex"],1);
			}
			set
			{
				ViewState["CurrentPicListPageIndex"]=value;
				Int32 Value=value;
				lblCurrentIndex1.Text=Value.ToString();
				lblCurrentIndex2.Text=Value.ToString();
			}
		}
		/// <summary>
		/// The CommandArgument of the clicked link selects the move. An argument that matches no
		/// case leaves the index unchanged and just reloads the same page.
		/// </summary>
		private void PagerButtonClick(object sender, System.EventArgs e)
		{
			string arg=((LinkButton)sender).CommandArgument;
			int theCurrentPageIndex=CurrentPicListPageIndex;
			switch (arg)
			{
				case "NextPage":
					theCurrentPageIndex++;break;
				case "PrevPage":
					theCurrentPageIndex--;break;
				case "FirstPage":
					theCurrentPageIndex=1;break;
				case "LastPage":
					theCurrentPageIndex=pageCount;break;
			}
			CurrentPicListPageIndex=theCurrentPageIndex;
			// Clears both go-to boxes so a stale number is not left beside the new page.
			txtGoPage1.Text="";
			txtGoPage2.Text="";
			ShowList(CurrentPicListPageIndex,"");
		}
		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{

			// Text that is not a number, or is literally -1, clears the box and does nothing else.
			// Values below 1 become 1, so "0" goes to page 1. Values past the end are pulled back
			// by ShowList.
			int p=cMyString.ToInt(txtGoPage1.Text,-1);
			if(p==-1)
			{
				txtGoPage1.Text="";
				return;
			}
			if(p<=1) p=1;
			
			CurrentPicListPageIndex=p;
			ShowList(CurrentPicListPageIndex,"");
		}
		private void btnGoPage2_Click(object sender, System.EventArgs e)
		{

			// Same rules as the first go-to box, applied to the second pager's box.
			int p=cMyString.ToInt(txtGoPage2.Text,-1);
			if(p==-1)
			{
				txtGoPage2.Text="";
				return;
			}
			if(p<=1) p=1;
			
			CurrentPicListPageIndex=p;
			ShowList(CurrentPicListPageIndex,"");
		}
        /// <summary>
        /// An empty description yields a fixed placeholder with no image. Otherwise the post image
        /// link, the formatted text and url_enable's output are joined. The viewer's own posts also
        /// get a confirm-guarded edit link while AddDays(3) of the post time is on or after today's
        /// midnight. For example, a post at 15:00 on the 1st shows the link through the 4th and
        /// loses it on the 5th.
        /// </summary>
        public string GetDes(object objMsgid, object objDes, object objPhoto,object objAccountid,object objPosttime)
        {
            
            string strRes;
            if (objDes.ToString() == "")
                strRes = "<此帖已被作者删除>";
            else
            {
                strRes = ShowMsgImage(objPhoto);

                strRes = strRes + cMyString.HTMLFormat(objDes.ToString().TrimEnd());
                strRes = mod_web_utils.url_enable(strRes);
            }
            // The ids are compared as strings, so the poster id in the row must format exactly as
            // AccountID does.
            if (objAccountid.ToString() == this.AccountID.ToString())
            {
                // A post time that cannot be parsed falls back to now, so the edit link is shown.
                DateTime postdate = cMyString.ToDateTime(objPosttime.ToString(), System.DateTime.Now); 
                if(postdate.AddDays(3) >= DateTime.Today)
                    strRes = strRes + "&nbsp;&nbsp;[<span class='action-1'><a href='editmsg.aspx?mid=" + objMsgid.ToString() + "'" + "onclick='return confirm(\"您确认要修订本条笔记吗？\")'" + ">修订</a></span>]";
            }
            return strRes;
        }
        /// <summary>
        /// An empty file name yields an empty string, so no image appears. A name whose file is
        /// missing or zero bytes under images/msgboard is shown as noimg.jpg instead. The link
        /// opens the full image in a new window.
        /// </summary>
        public string ShowMsgImage(object objImageFileName)
        {
            string strRes;
            string strFileName = cMyString.NotNullStr(objImageFileName, "");
            if (strFileName == "")
                strRes = "";
            else
            {
                string strFile = Server.MapPath(Request.ApplicationPath + "/images/msgboard/" + strFileName);
                System.IO.FileInfo objFile = new System.IO.FileInfo(strFile);
                if (!objFile.Exists || objFile.Length == 0)
                    strFileName = "noimg.jpg";
                strRes = "<a href='images/msgboard/" + strFileName + "' target=_blank><img class='img-msgboard' src='images/msgboard/" + strFileName + "'></a>";
            }
            return strRes;
        }
        /// <summary>
        /// Returns a relative URL under images/member and never an empty string. An empty name, a
        /// missing file or a zero-byte file all become noimg.jpg.
        /// </summary>
        public string GetUserImageUrl(object objImageFileName)
        {
            string strRes;

            string strFileName = cMyString.NotNullStr(objImageFileName, "");
            if (strFileName == "")
                strFileName = "noimg.jpg";

            string strFile = Server.MapPath(Request.ApplicationPath + "/images/member/" + strFileName);

            System.IO.FileInfo objFile = new System.IO.FileInfo(strFile);
            if (!objFile.Exists || objFile.Length == 0)
                strFileName = "noimg.jpg";
            strRes = "images/member/" + strFileName;
            return strRes;
        }
        /// <summary>
        /// Counts the feedback rows for one message. The id passes through ToInt, so only a number
        /// reaches the SQL text.
        /// </summary>
        public string GetResponseCNT(object msgid)
        {
            Account account = new Account();
            DataSet ds = new DataSet();
            string strSQL = "";
            strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_feedback where msgid=" + cMyString.ToInt(msgid);
            return account.MyExecuteScalar(strSQL).ToString();
        }

        /// <summary>
        /// Links a post to this word. A visitor who is not logged in, or whose rank is below
        /// Member, is redirected with the frompage value exactly as written. Each outcome writes a
        /// short status message into txtMsgid itself.
        /// </summary>
        private void btnOn_Click(object sender, System.EventArgs e)
        {
            if (!this.HasLogin)
                Response.Redirect("login.aspx?frompage=wordsource.aspx1p1p1pwid=" + wordID);
            if (this.AccountRank < (int)AccountRanks.Member)
                Response.Redirect("enable.aspx?frompage=wordsource.aspx1p1p1pwid=" + wordID);
            accountidCopy = this.AccountID;
            lblMsg.Text = "";
            // Only six or seven digits pass, which keeps the later Convert.ToInt32 calls within
            // int range (at most 9,999,999).
            string pattern = @"^\d{6,7}$";
            Regex r = new Regex(pattern);
            if (!r.IsMatch(txtMsgid.Text))
            {
                txtMsgid.Text = "格式错误!";
                return;
            }
            Account account = new Account();
            DataSet ds = new DataSet();
            string strSQL = "";
            cMyResult result = new cMyResult();
            int cnt;
            string mailtowebmaster;
            
            strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_msgboard where msgid=" + Convert.ToInt32(txtMsgid.Text);
            cnt = account.MyExecuteScalar(strSQL);
            // The message must exist exactly once before it can be linked.
            if (cnt != 1)
            {
                txtMsgid.Text = "无此id!";
                return;
            }
            // A link counts as existing only when a glossary row for the word is also present,
            // through the join. Any existing link stops a duplicate insert.
            strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_glossary g," + cMyConf.TNamePrefix + "_gloref r where g.wordid=r.wordid and r.wordid=" + wordID;
            strSQL = strSQL + " and r.msgid=" + Convert.ToInt32(txtMsgid.Text);
            cnt = account.MyExecuteScalar(strSQL);
            if (cnt > 0)
            {
                txtMsgid.Text = "原已存在!";
                return;
            }

            // One batch sets @mytime from getdate() once, so the new link's posttime and the
            // glossary's lastupdatetime get the same timestamp.
            strSQL = " declare @mytime datetime set @mytime=getdate()";
            strSQL = strSQL + " insert into " + cMyConf.TNamePrefix + "_gloref (wordid,msgid,postuid,posttime) values (";
            strSQL = strSQL + wordID + "," + cMyString.ToDBStr(txtMsgid.Text);
            strSQL = strSQL + "," + accountidCopy + ",@mytime)";
            strSQL = strSQL + " update " + cMyConf.TNamePrefix + "_glossary set lastupdatetime=@mytime,lastupdateuid=" + accountidCopy;
            strSQL = strSQL + " where wordid=" + wordID;
            result = account.MyExecuteNonQuery(strSQL);
            if (result.HasError)
            {
                // On failure, the database message and the configured webmaster address are shown
                // in lblMsg, and the list is not refreshed.
                mailtowebmaster = cMyConf.ReadSetting("webmasteremail", "webmaster's email");
                this.lblMsg.Text = "<br>提交时系统出现异常：<br><br>" + result.Message + "<br><br>";
                this.lblMsg.Text = lblMsg.Text + "烦请将以上信息发送至 " + mailtowebmaster + "，以便我们尽快解决问题，谢谢！<br><br>";
                return;
            }
            txtMsgid.Text = "添加成功!";
            // On success, the current page is reloaded so the new link appears.
            ShowList(this.CurrentPicListPageIndex, "");
        }

        /// <summary>
        /// Unlinks a post from this word, with the same login, rank and format guards as
        /// btnOn_Click.
        /// </summary>
        private void btnOff_Click(object sender, System.EventArgs e)
        {
            if (!this.HasLogin)
                Response.Redirect("login.aspx?frompage=wordsource.aspx1p1p1pwid=" + wordID);
            if (this.AccountRank < (int)AccountRanks.Member)
                Response.Redirect("enable.aspx?frompage=wordsource.aspx1p1p1pwid=" + wordID);
            accountidCopy = this.AccountID;
            lblMsg.Text = "";
            string pattern = @"^\d{6,7}$";
            Regex r = new Regex(pattern);
            if (!r.IsMatch(txtMsgid.Text))
            {
                txtMsgid.Text = "格式错误!";
                return;
            }
            Account account = new Account();
            DataSet ds = new DataSet();
            string strSQL = "";
            cMyResult result = new cMyResult();
            int cnt;
            
            // The link must exist exactly once for this word and message before the ownership
            // check.
            strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_gloref where msgid=" + Convert.ToInt32(txtMsgid.Text);
            strSQL = strSQL + " and wordid=" + wordID;
            cnt = account.MyExecuteScalar(strSQL);
            if (cnt != 1)
            {
                txtMsgid.Text = "无此msgid!";
                return;
            }
            // Only the account that created the link may delete it. The same query with a postuid
            // filter must match one row.
            strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_gloref where msgid=" + Convert.ToInt32(txtMsgid.Text);
            strSQL = strSQL + " and wordid=" + wordID;
            strSQL = strSQL + " and postuid=" + accountidCopy;
            cnt = account.MyExecuteScalar(strSQL);
            if (cnt != 1)
            {
                txtMsgid.Text = "无权删除!";
                return;
            }

            // The delete is limited to this word and message, which the two counts above have
            // shown to be a single row created by this account.
            strSQL = " delete " + cMyConf.TNamePrefix + "_gloref where msgid=" + Convert.ToInt32(txtMsgid.Text);
            strSQL = strSQL + " and wordid=" + wordID;
            result = account.MyExecuteNonQuery(strSQL);
            // On failure, the database message is shown in lblMsg and the list is not refreshed.
            if (result.HasError)
            {
                this.lblMsg.Text = "<br>提交时系统出现异常：<br><br>" + result.Message + "<br><br>";
                this.lblMsg.Text = lblMsg.Text + "烦请将以上信息发送至webmaster@mail.example以便我们尽快解决问题，谢谢！<br><br>";
                return;
            }
            txtMsgid.Text = "删除成功!";
            ShowList(this.CurrentPicListPageIndex, "");
        }
	}
}
