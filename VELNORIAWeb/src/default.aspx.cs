/*
 * Shows a paged message board list limited to one year and one block of months, with a choice of
 * sort orders and a navigator of month blocks. On the first request Page_Load reads settings,
 * builds the navigator, picks the month block from the y, m1 and m2 query values or from today's
 * date, and stores the query parts in sqlparam in ViewState. Pager buttons, the two go-to boxes
 * and the sort list all change ViewState (the page index, or parts of sqlparam) and then call
 * ShowList, which counts rows, clamps the page and binds the repeater. The public helpers return
 * HTML fragments or counts as strings.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Data.SqlClient;
using VELNORIA.Commons;
using VELNORIA.Utility;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
    public partial class Default : mod_page_basic
    {
        /// <summary>
        /// Code/text pair used as the sort list's data source; the Code and Text property names are
        /// bound by string in Page_Load, so renaming them breaks the binding.
        /// </summary>
        public class ManageItem
        {
            private string mCode;
            private string mText;

            public ManageItem(string code, string text)
            {
                mCode = code;
                mText = text;
            }
            public string Code
            {
                set { mCode=  value; }
                get { return mCode; }
            }
            public string Text
            {
                set { mText = value; }
                get { return mText; }
            }
        }
        private int cyc
        {
            // Months per archive block, 2 when ViewState has no value; Page_Load clamps it to
            // 1..12 before anything divides by it.
            get { return cMyString.ToInt(ViewState["cyc"], 2); }
            set { ViewState["cyc"] = value; }
        }
        private string total
        {
            // Row count kept as a string, taken from the first GetMyList call in ShowList.
            get { return cMyString.NotNullStr(ViewState["total"], "0"); }
            set { ViewState["total"] = value; }
        }
        private int pageCount
        {
            get { return cMyString.ToInt(ViewState["pageCount"], 0); }
            set { ViewState["pageCount"] = value; }
        }
        /// <summary>
        /// Ordered query parts, set on the first request and null before that: 0 select list, 1
        /// table list, 2 where clause, 3 sort expression, 4 a fixed "myfield", 5 direction, 6 unit
        /// label. ShowList passes positions 0-5 by index, and the sort handler overwrites 1, 2, 3
        /// and 5, so the order must not change.
        /// </summary>
        private ArrayList sqlparam
        {
            get { return (ArrayList)ViewState["sqlparam"]; }
            set { ViewState["sqlparam"] = value; }
        }
        //内容记录的日期标题
        public string datetitle
        {
            get { return cMyString.NotNullStr(ViewState["datetitle"], ""); }
            set { ViewState["datetitle"] = value; }
        }
        public string HisCatalog
        {
            // Navigator HTML from GetCatalog, built once on the first request and then carried in
            // ViewState.
            get { return cMyString.NotNullStr(ViewState["HisCatalog"], ""); }
            set { ViewState["HisCatalog"] = value; }
        }
        public string wheresqlcopy
        {
            // Where clause of the chosen month block only; the sort handler rebuilds its filter
            // from this, so conditions added for one sort do not pile up when the user switches to
            // another.
            get { return cMyString.NotNullStr(ViewState["wheresqlcopy"], ""); }
            set { ViewState["wheresqlcopy"] = value; }
        }
        //内容记录的每页长度
        public String sPageSize
        {
            // ShowList parses this with Convert.ToInt32 and uses 50 in place of any value below 1.
            get { return cMyString.NotNullStr(ViewState["sPageSize"], "50"); }
            set { ViewState["sPageSize"] = value; }
        }

        #region Web Form Control Declare

        protected System.Web.UI.WebControls.Repeater dlMsgboard;
        protected Label lblTitle, lblTitlecopy;
        protected LinkButton btnFirstPage1, btnPrevPage1, btnNextPage1, btnLastPage1;
        protected TextBox txtGoPage1;
        protected Button btnGoPage1;
        protected LinkButton btnFirstPage2, btnPrevPage2, btnNextPage2, btnLastPage2;
        protected TextBox txtGoPage2;
        protected Button btnGoPage2;
        protected DropDownList ddlOrdertype;
        protected Label lblPageCount2, lblCurrentIndex2;
        protected Label lblPageCount1, lblCurrentIndex1;
        protected mod_header header;

        #endregion

        //*********************** Page Event Handle *********************
        private void Page_Load(object sender, EventArgs e)
        {
            // Everything below runs only on the first request; postbacks rely on the values it
            // leaves in ViewState.
            if (!IsPostBack)
            {
                header.selindex = "1";
                String sycl = "";
                if (!HasLogin)
                {
                    // Response.Redirect with one argument ends the response, so an anonymous user
                    // never reaches the query setup.
                    Response.Redirect("login.aspx");
                }
                sycl = cMyConf.ReadSetting("archivecycle_msgboard", "2"); ;
                sPageSize = cMyConf.ReadSetting("pagesize_msgboard", "50");
                // The setting must be numeric or Convert.ToInt32 throws; after clamping, 20
                // becomes 12 and 0 becomes 1.
                cyc = Convert.ToInt32(sycl);
                cyc = (cyc > 12 ? 12 : cyc);
                cyc = (cyc < 1 ? 1 : cyc);
                // Must follow the cyc assignment, since GetCatalog uses cyc for block boundaries.
                HisCatalog = GetCatalog();
                ArrayList alist = new ArrayList();
                // The handler for this list compares the item Text, and the code below selects
                // items by index 0 and 3, so the order and wording of these items matter.
                alist.Add(new ManageItem("1", "最新留言"));
                alist.Add(new ManageItem("2", "最新回应"));
                alist.Add(new ManageItem("3", "最多回应"));
                alist.Add(new ManageItem("4", "古往今来"));
                ddlOrdertype.DataSource = alist;
                ddlOrdertype.DataTextField = "Text";
                ddlOrdertype.DataValueField = "Code";
                ddlOrdertype.DataBind();
                // A missing or non-numeric value becomes -1, which marks it as absent.
                int hisyear = cMyString.ToInt(Request["y"], -1);
                int hism1 = cMyString.ToInt(Request["m1"], -1);
                int hism2 = cMyString.ToInt(Request["m2"], -1);
                String OrderType = "desc";
                // If any of the three is absent, use the block holding the current month: with
                // cyc=3 in August, (8-1)/3*3+1 = 7, so months 7 to 9, newest first.
                if (hisyear == -1 || hism1 == -1 || hism2 == -1)
                {
                    ddlOrdertype.Items[0].Selected = true;
                    hisyear = DateTime.Now.Year;
                    hism1 = (DateTime.Now.Month - 1) / cyc * cyc + 1;
                    hism2 = hism1 + cyc - 1;
                }
                else
                {
                    // A full set of values comes from a navigator link; the fourth sort item is
                    // selected and rows run oldest first.
                    ddlOrdertype.Items[3].Selected = true;
                    OrderType = "asc ";
                }
                lblTitlecopy.Text = "<span class=text-1>［</span><span class=text-3>" + hisyear + "年" + hism1
                    + "-" + hism2 + "月</span><span class=text-1>］</span>";
                lblTitle.Text = lblTitlecopy.Text;
                String wheresqlstr = "";
                ArrayList alparam = new System.Collections.ArrayList();
                alparam.Add("m.*,u.username,u.photo as userlogo");
                alparam.Add(cMyConf.TNamePrefix + "_msgboard" + " m," + cMyConf.TNamePrefix + "_user u");
                // Joins each message to its poster, then limits to the year and the inclusive
                // month range.
                cMyString.AddToWhereSQL(ref wheresqlstr, "m.postuid=u.userid", "and");
                cMyString.AddToWhereSQL(ref wheresqlstr, "year(posttime)=" + hisyear, "and");
                cMyString.AddToWhereSQL(ref wheresqlstr, "month(posttime)>=" + hism1, "and");
                cMyString.AddToWhereSQL(ref wheresqlstr, "month(posttime)<=" + hism2, "and");
                alparam.Add(wheresqlstr);
                // Keeps the month filter alone for the sort handler.
                wheresqlcopy = wheresqlstr;
                alparam.Add("posttime");
                alparam.Add("myfield");
                alparam.Add(OrderType);
                alparam.Add("条");
                sqlparam = alparam;

                // The setter also writes both page labels.
                CurrentPicListPageIndex = 1;
                ShowList(CurrentPicListPageIndex, "");
            }
        }

        #region 通过WebControls提供控件事件处理

        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            InitializeComponent();
            // InitializeComponent runs first so that Page_Load is attached before the Load event
            // is raised.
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
        //------------------------私有函数组----------------
        private void ShowList(int pageIndex, String sSortField)
        {
            // Runs two GetMyList calls with the same parts: the first one's first cell is read as
            // the total row count, the second one returns the rows for the clamped page.
            int iPageSize = Convert.ToInt32(sPageSize);
            iPageSize = (iPageSize < 1 ? 50 : iPageSize);

            Account myObj = new Account();

            DataSet dsh = myObj.GetMyList(sqlparam[0].ToString(), sqlparam[1].ToString(), sqlparam[2].ToString(),
                sqlparam[3].ToString(), sqlparam[4].ToString(), sqlparam[5].ToString(), iPageSize, pageIndex, 1);
            total = dsh.Tables[0].Rows[0][0].ToString();

            // Ceiling of total over page size, e.g. 101 rows at 50 a page gives 3 pages; 0 rows
            // gives 0, which is raised to 1.
            pageCount = int.Parse(Math.Ceiling(1.0 * Convert.ToInt32(total) / iPageSize).ToString());
            if (pageCount <= 1)
                pageCount = 1;

            lblPageCount1.Text = pageCount.ToString();
            lblPageCount2.Text = pageCount.ToString();
            // All four buttons of both pagers are enabled first, and then the ones that do not
            // apply on this page are turned off.
            btnFirstPage1.Enabled = true;
            btnPrevPage1.Enabled = true;
            btnNextPage1.Enabled = true;
            btnLastPage1.Enabled = true;

            btnFirstPage2.Enabled = true;
            btnPrevPage2.Enabled = true;
            btnNextPage2.Enabled = true;
            btnLastPage2.Enabled = true;

            // A requested page past the end is replaced by the last page and stored back, so a
            // go-to value of 99 shows the last page and its number.
            if (pageIndex >= pageCount || pageCount == 1)
            {
                pageIndex = pageCount;
                CurrentPicListPageIndex = pageIndex;
                btnLastPage1.Enabled = false;
                btnNextPage1.Enabled = false;
                btnLastPage2.Enabled = false;
                btnNextPage2.Enabled = false;
            }
            // On page 1, First and Prev are turned off; a single page therefore turns off all
            // four.
            if (pageIndex == 1)
            {
                btnFirstPage1.Enabled = false;
                btnPrevPage1.Enabled = false;

                btnFirstPage2.Enabled = false;
                btnPrevPage2.Enabled = false;
            }

            // Uses pageIndex after clamping, so the rows match the page number shown.
            DataSet ds = myObj.GetMyList(sqlparam[0].ToString(), sqlparam[1].ToString(), sqlparam[2].ToString(),
                sqlparam[3].ToString(), sqlparam[4].ToString(), sqlparam[5].ToString(), iPageSize, pageIndex, 0);
            DataView MyDataView = ds.Tables[0].DefaultView;
            //* 绑定执行数据 *
            dlMsgboard.DataSource = MyDataView;
            dlMsgboard.DataBind();
            mod_web_utils.refreshonlinedata(Session.SessionID, "留言板");
        }
        private int CurrentPicListPageIndex
        {
            // Every assignment also updates both page labels, so the display follows the stored
            // index.
            set
            {
                ViewState["CurrentPicListPageIndex"] = value;
                int curpageidx = value;
                lblCurrentIndex1.Text = curpageidx.ToString();
                lblCurrentIndex2.Text = curpageidx.ToString();
            }
            get
            {
                // Defaults to 1 when ViewState has no value.
                return cMyString.ToInt(ViewState["CurrentPicListPageIndex"], 1);
            }
        }
        private void PagerButtonClick(object sender, EventArgs e)
        {
            // Both pagers share this handler, and each button's CommandArgument picks the action;
            // any other argument leaves the index unchanged and only reloads the list.
            string arg = ((LinkButton)sender).CommandArgument;
            int currentPageIndex = CurrentPicListPageIndex;
            switch (arg)
            {
                case "NextPage":
                    currentPageIndex++;
                    break;
                case "PrevPage":
                    currentPageIndex--;
                    break;
                case "FirstPage":
                    currentPageIndex = 1;
                    break;
                case "LastPage":
                    // Uses pageCount from the previous ShowList, which matches the current query
                    // because every query change goes through ShowList.
                    currentPageIndex = pageCount;
                    break;
            }
            CurrentPicListPageIndex = currentPageIndex;
            txtGoPage1.Text = "";
            txtGoPage2.Text = "";
            ShowList(CurrentPicListPageIndex, "");
        }
        private void btnGoPage1_Click(object sender, EventArgs e)
        {
            // Non-numeric text clears the box without reloading; numbers at or below 1 become 1,
            // and ShowList clamps numbers past the last page.
            int iRec = cMyString.ToInt(txtGoPage1.Text, -1);
            if (iRec == -1)
            {
                txtGoPage1.Text = "";
            }
            else
            {
                iRec = (iRec <= 1 ? 1 : iRec);
                CurrentPicListPageIndex = iRec;
                ShowList(CurrentPicListPageIndex, "");
            }
        }
        private void btnGoPage2_Click(object sender, EventArgs e)
        {
            // Same handling as the upper box, for the lower pager's text box.
            int iRec = cMyString.ToInt(txtGoPage2.Text, -1);
            if (iRec == -1)
            {
                txtGoPage2.Text = "";
            }
            else
            {
                iRec = (iRec <= 1 ? 1 : iRec);
                CurrentPicListPageIndex = iRec;
                ShowList(CurrentPicListPageIndex, "");
            }
        }

        /// <summary>
        /// Empty content gives the deleted-post placeholder; otherwise the post's image link comes
        /// first, then the trimmed, HTML-formatted text with links enabled.
        /// </summary>
        public String GetDes(object objMsgid, object objDes, object objPhoto, object objAccountid,object objPosttime)
        {
            String endstr;
            if (objDes.ToString() == "")
                endstr="<此帖已被作者删除>";
            else
            {
                endstr = ShowMsgImage(objPhoto);
                endstr += cMyString.HTMLFormat(objDes.ToString().TrimEnd());
                endstr = mod_web_utils.url_enable(endstr);
            }
            // An edit link is added only for the current account's own posts, within a window set
            // in hours and compared in minutes: a setting of 2 allows 120 minutes.
            if (objAccountid.ToString() == AccountID.ToString())
            {
                string strtime = cMyConf.ReadSetting("timewindow_hour_updatedata", "0");
                int inttime = Convert.ToInt32(strtime);
                inttime = (inttime < 0 ? 0 : inttime);
                // A post time that cannot be parsed falls back to now, so its elapsed time is
                // about zero.
                DateTime dtold = cMyString.ToDateTime(objPosttime.ToString(), DateTime.Now);
                TimeSpan span = DateTime.Now.Subtract(dtold);
                if (span.TotalMinutes <= inttime * 60)
                {
                    endstr += "&nbsp;&nbsp;[<span class='action-1'><a href='editmsg.aspx?mid=" + objMsgid.ToString()+"'";
                    endstr += "onclick='return confirm(\"您确认要修订本条笔记吗？\")'>修订</a></span>]";
                }
            }
            return endstr;
        }
        public String ShowMsgImage(object objImageFileName)
        {
            // No file name gives an empty string; a missing or zero-length file is shown as
            // noimg.jpg.
            String strFileName = cMyString.NotNullStr(objImageFileName, "");
            if (strFileName == "") return "";
            String filename = Server.MapPath(Request.ApplicationPath + "/images/msgboard/" + strFileName);
            System.IO.FileInfo finfo = new System.IO.FileInfo(filename);
            if (!finfo.Exists || finfo.Length == 0)
                strFileName = "noimg.jpg";
            return "<a href='images/msgboard/" + strFileName+"' target=_blank><img class='img-msgboard' src='images/msgboard/" + strFileName+"'></a>";
        }
        public String GetUserImageUrl(object objImageFileName)
        {
            // Always returns a path: an empty name or a missing or empty file gives noimg.jpg.
            String strFileName = cMyString.NotNullStr(objImageFileName, "");
            if (strFileName == "") strFileName = "noimg.jpg";
            String filename = Server.MapPath(Request.ApplicationPath + "/images/member/" + strFileName);
            System.IO.FileInfo finfo = new System.IO.FileInfo(filename);
            if (!finfo.Exists || finfo.Length == 0)
                strFileName = "noimg.jpg";

            return "images/member/" + strFileName;
        }
        public string GetCatalog()
        {
            Account myObj = new Account();
            DataSet ds = new DataSet();
            String strsql = "";
            // The row with the lowest msgid supplies the first post time, and getdate() supplies
            // the database's current time; an empty table uses the web server's clock for both.
            strsql = " select top 1 getdate() as now,posttime as start from " + cMyConf.TNamePrefix + "_msgboard order by msgid";
            ds = myObj.MyExecuteDataset(strsql);
            DateTime FirstRecordTime, NewRecordTime;
            if (ds.Tables[0].Rows.Count == 0)
            {
                FirstRecordTime = DateTime.Now;
                NewRecordTime = DateTime.Now;
            }
            else
            {
                FirstRecordTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["start"].ToString());
                NewRecordTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["now"].ToString());
            }
            String navigatorstr = "";
            int smonth, snewmonth;
            int m1, m2, m11, m22;

            // m1 and m11 are the block starts for the first post's month and the database's
            // current month.
            smonth = FirstRecordTime.Month;
            snewmonth = NewRecordTime.Month;
            m1 = (smonth - 1) / cyc * cyc + 1;
            m11 = (snewmonth - 1) / cyc * cyc + 1;
            //m1 stands for dataset start month
            //m11 stands for dataset end month
            for (int i = NewRecordTime.Year; i >= FirstRecordTime.Year; i--)
            {
                // Start month of the block holding December: with cyc=5, (11/5)*5+1 = 11, so
                // blocks start at 11, 6 and 1 and no month of a past year is left out.
                m2 = (12 - 1) / cyc * cyc + 1;
                // In the current year, walking starts at the block holding the database's current
                // month.
                if (i == NewRecordTime.Year) m2 = m11;
                m22 = 1;
                // In the first year, walking stops at the block holding the first post; other
                // years go down to month 1.
                if (i == FirstRecordTime.Year) m22 = m1;
                for (int j = m2; j >= m22; j -= cyc)
                {
                    // The block end can pass 12 (11 to 15 when cyc=5); the month filter then just
                    // covers the rest of the year.
                    int leftmonth = j + cyc - 1;
                    int rec;
                    strsql = " select count(*) from " + cMyConf.TNamePrefix + "_msgboard where year(posttime)=" + i + " and month(posttime)>=" + j;
                    strsql += " and month(posttime)<=" + leftmonth;
                    // One count query per block, e.g. cyc=2 from March 2022 to February 2024 gives
                    // block 1 in 2024, blocks 11 down to 1 in 2023 and 11 down to 3 in 2022.
                    rec = myObj.MyExecuteScalar(strsql);
                    // With cyc=1 each block is one month, so the label shows one month number in
                    // place of a range.
                    if (leftmonth == j)
                    {
                        navigatorstr += i + "年" + leftmonth + "月(<a href='default.aspx?y=" + i + "&m1=" + j + "&m2=" + leftmonth;
                        navigatorstr += "'>" + rec + "</a>)<br>";
                    }
                    else
                    {
                        navigatorstr += i + "年" + j + "-" + leftmonth + "月(<a href='default.aspx?y=" + i + "&m1=" + j + "&m2=" + leftmonth;
                        navigatorstr += "'>" + rec + "</a>)<br>";
                    }
                }
            }
            return navigatorstr;
        }
        public string GetResponseCNT(object msgid)
        {
            Account myObj = new Account();
            DataSet ds = new DataSet();
            String strsql = "";
            // The message id is passed through ToInt before it goes into the query text.
            strsql = " select count(*) from " + cMyConf.TNamePrefix + "_feedback where msgid=" + cMyString.ToInt(msgid);
            return myObj.MyExecuteScalar(strsql).ToString();
        }
        private void ddlOrdertype_SelectedIndexChanged(object sender, EventArgs e)
        {
            String subsql="";
            // Starts from the month filter alone, so the conditions of the previous sort are
            // dropped.
            cMyString.AddToWhereSQL(ref subsql, wheresqlcopy, "and");
            if (ddlOrdertype.SelectedItem.Text == "最新留言")
            {
                sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," + cMyConf.TNamePrefix + "_user u";
                sqlparam[2] = subsql;
                sqlparam[3] = "posttime";
                sqlparam[5] = "desc";
            }
            else if (ddlOrdertype.SelectedItem.Text == "古往今来")
            {
                sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," + cMyConf.TNamePrefix + "_user u";
                sqlparam[2] = subsql;
                sqlparam[3] = "posttime";
                sqlparam[5] = "asc ";
            }
            else if (ddlOrdertype.SelectedItem.Text == "最新回应")
            {
                sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," + cMyConf.TNamePrefix + "_user u";
                // Keeps only messages whose last response time differs from the post time, then
                // sorts on the response time.
                cMyString.AddToWhereSQL(ref subsql, "lastrsptime<>posttime", "and");
                sqlparam[2] = subsql;
                sqlparam[3] = "lastrsptime";
                sqlparam[5] = "desc";
            }
            else if (ddlOrdertype.SelectedItem.Text == "最多回应")
            {
                // The inner join with the grouped feedback counts leaves out messages that have no
                // feedback rows.
                sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," + cMyConf.TNamePrefix + "_user u,(select msgid,count(*) as cnt from "
                    + cMyConf.TNamePrefix + "_feedback group by msgid) t1";
                cMyString.AddToWhereSQL(ref subsql, "m.msgid=t1.msgid", "and");
                sqlparam[2] = subsql;
                // SQL Server str() right-aligns to width 10, so 5 replies gives "     10005"; the
                // text then sorts by count, with the post time in style 21 as the tie-break.
                sqlparam[3] = "str(10000+cnt)+convert(varchar(23),posttime,21)";
                sqlparam[5] = "desc";
            }
            // The result set has changed, so the list goes back to page 1.
            CurrentPicListPageIndex = 1;
            ShowList(CurrentPicListPageIndex, "");
        }
        //获取设为精华的记录条数
        public String GetJinghuaCNT()
        {
            Account myObj = new Account();
            DataSet ds = new DataSet();
            String strsql = "";
            // Counts message ids with archivetype=2 whose vote rows reach the threshold; a
            // negative setting is treated as 0.
            String sthreshold = cMyConf.ReadSetting("votethreshold_excerption","5");
            int vthreshold = Convert.ToInt32(sthreshold);
            vthreshold = (vthreshold < 0 ? 0 : vthreshold);
            strsql = "select count(*) from (select msgid,count(*) as cnt from ";
            strsql = strsql + cMyConf.TNamePrefix + "_silkvote where archivetype=2 group by msgid) a where cnt>=" + vthreshold;
            return myObj.MyExecuteScalar(strsql).ToString();
        }
        //获取有置顶设置的记录条数
        public String GetFocusCNT()
        {
            Account myObj = new Account();
            DataSet ds = new DataSet();
            String strsql = "";
            // Only focus rows whose msgid matches a message are counted.
            strsql = "select count(*) from " + cMyConf.TNamePrefix + "_msgfocus fc," + cMyConf.TNamePrefix + "_msgboard m where fc.msgid=m.msgid";
            return myObj.MyExecuteScalar(strsql).ToString();
        }
        //获取排在最前的置顶记录
        public String GetFirstFocus()
        {
            Account myObj = new Account();
            DataSet ds = new DataSet();
            String strsql = "";
            String str = "";
            String content = "";
            strsql = "select top 1 m.*,username from " + cMyConf.TNamePrefix + "_msgboard m,";
            // Picks the focus entry with the latest focus time, joined to its message and poster.
            strsql = strsql + cMyConf.TNamePrefix + "_user u," + cMyConf.TNamePrefix + "_msgfocus fc where m.postuid=u.userid and fc.msgid=m.msgid order by fc.posttime desc";
            ds = myObj.MyExecuteDataset(strsql);
            if (ds.Tables[0].Rows.Count < 1)
                return str;
            if (ds.Tables[0].Rows[0]["content"].ToString().Trim() == "")
                content = "<此帖已被作者删除>";
            else
                content = cMyString.Forepart(ds.Tables[0].Rows[0]["content"], 78, false, true);
            str = "<table border=0 width=100%><tr><td>";
            str = str + "<span class=text-topfocus>置顶 No.1: </span><span class=action-topfocus>" + content;
            str += "<table border=0 width=100%><tr><td align=right>";
            str=str + "<a href='response.aspx?msgid=" + ds.Tables[0].Rows[0]["msgid"].ToString() + "'>回应</a>(";
            // Each call to this method also runs the reply-count and focus-count queries.
            str = str + GetResponseCNT(ds.Tables[0].Rows[0]["msgid"]) + ")";
            str = str + "&nbsp;&nbsp;<a href='msgfocus.aspx'>置顶区</a>(" + GetFocusCNT() + ")</span>";
            str += "</td></tr></table></td></tr></table><hr class=hr1>";
            return str;
        }
    }
}
