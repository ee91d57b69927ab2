/*
 * Shows a paged list of message-board posts that have gathered at least a configured number of
 * votes, for one of two archives chosen by the "atype" request value. The first request reads
 * settings, builds the title and rules HTML, and assembles the query pieces into sqlparam, all
 * held in ViewState so postbacks can reuse them. ShowList runs Account.GetMyList twice, first for
 * the total and then for the rows of one page, binds the rows to the repeater and updates both
 * pager bars. Paging buttons, go-to boxes and the sort dropdown change the page index or the sort
 * entries of sqlparam, then call ShowList again. The public helpers format each row's text,
 * images, reply count and vote label.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Web.Mod;
using VELNORIA.Commons;
using VELNORIA.Utility;

namespace VELNORIA.Web
{
    /// <summary>
    /// silkmagz 的摘要说明。
    /// </summary>
    public class silkmagz : mod_page_basic
    {
        /// <summary>
        /// Total row count as text, kept in ViewState; it reads "0" until ShowList first stores a
        /// value.
        /// </summary>
        private string total
        {
            set { ViewState["total"] = value; }
            get { return cMyString.NotNullStr(ViewState["total"], "0"); }
        }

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

        public string magztitle
        {
            set { ViewState["magztitle"] = value; }
            get { return cMyString.NotNullStr(ViewState["magztitle"], ""); }
        }
        public string wheresqlcopy
        {
            set { ViewState["wheresqlcopy"] = value; }
            get { return cMyString.NotNullStr(ViewState["wheresqlcopy"], ""); }
        }
        /// <summary>
        /// Rules HTML built once in Page_Load; ViewState keeps it across postbacks, so it is never
        /// rebuilt.
        /// </summary>
        public string ArchiveInfo
        {
            set { ViewState["ArchiveInfo"] = value; }
            get { return cMyString.NotNullStr(ViewState["ArchiveInfo"], ""); }
        }
        /// <summary>
        /// Number of pages from the last ShowList, read back by the LastPage button; 0 until
        /// ShowList has run.
        /// </summary>
        private int pageCount
        {
            set { ViewState["pageCount"] = value; }
            get { return cMyString.ToInt(ViewState["pageCount"], 0); }
        }
        /// <summary>
        /// Archive type from the request. 2 selects the excerpt archive; any other value is stored
        /// as is and also used in the vote filter.
        /// </summary>
        private int ArchiveType
        {
            set { ViewState["ArchiveType"] = value; }
            get { return cMyString.ToInt(ViewState["ArchiveType"], 1); }
        }
        /// <summary>
        /// Minimum vote count a post needs to be listed; clamped to 0 or more before use.
        /// </summary>
        private int votethreshold
        {
            set { ViewState["votethreshold"] = value; }
            get { return cMyString.ToInt(ViewState["votethreshold"], 5); }
        }
        /// <summary>
        /// Page size as text; the "100" default only applies while ViewState is empty, since
        /// Page_Load overwrites it from the setting.
        /// </summary>
        public string sPageSize
        {
            set { ViewState["sPageSize"] = value; }
            get { return cMyString.NotNullStr(ViewState["sPageSize"], "100"); }
        }
        public string sVoteThreshold_Excerption
        {
            set { ViewState["sVoteThreshold_Excerption"] = value; }
            get { return cMyString.NotNullStr(ViewState["sVoteThreshold_Excerption"], "5"); }
        }
        public string sVoteThreshold_Silkmagz
        {
            set { ViewState["sVoteThreshold_Silkmagz"] = value; }
            get { return cMyString.NotNullStr(ViewState["sVoteThreshold_Silkmagz"], "5"); }
        }
        //传递的参数
        //	  0.SelectField     字段选择语句
        //	  1.tablename       表or视图名,
        //	  2.where sql 语句，不包括where两个字,如果没有where语句，则传空字符串""过来
        //	  3.order条件字段名
        //	  4.myfield
        //	  5.ord(order by xx asc/desc)
        //	  6.表示的单位(人/篇/...)
        private ArrayList sqlparam
        {
            // The ArrayList of strings is kept in ViewState so every postback queries with the
            // same pieces; the getter returns null before the first load has set it.
            set { ViewState["sqlparam"] = value; }
            get { return (ArrayList)ViewState["sqlparam"]; }
        }

        /// <summary>
        /// All setup happens on the first request only; postbacks depend entirely on the ViewState
        /// values written here.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // 在此处放置用户代码以初始化页面
            if (!IsPostBack)
            {
                ArchiveType = cMyString.ToInt(Request["atype"], 1);
                // The configured page size defaults to "50" when the setting is absent; ShowList
                // applies its own fallback for values below 1.
                this.sPageSize = cMyConf.ReadSetting("pagesize_msgboard", "50");
                this.sVoteThreshold_Excerption = cMyConf.ReadSetting("votethreshold_excerption", "5");
                this.sVoteThreshold_Silkmagz = cMyConf.ReadSetting("votethreshold_silkmagz", "5");
                // Any atype other than 2 gets the silk magazine texts and threshold, so the two
                // branches cover every value.
                if (ArchiveType != 2)
                {
                    this.header.selindex = "8";
                    lblTitlecopy.Text = "<span class=text-1>《</span><span class=text-3>丝刊</span><span class=text-1>》</span>";
                    lblTitle.Text = lblTitlecopy.Text;
                    // Convert.ToInt32 throws a FormatException if the setting is not numeric, so a
                    // bad setting fails the first load.
                    votethreshold = Convert.ToInt32(this.sVoteThreshold_Silkmagz);
                    votethreshold = (votethreshold < 0) ? 0 : votethreshold;
                    ArchiveInfo = "<span class='title-2'>选稿规则</span><span class=text-comment><br>";
                    ArchiveInfo += "(1) 发表在留言板中的丝,有" + votethreshold + "位同学在回应中投赞成票即可自动选入本刊;<br>";
                    ArchiveInfo += "(2) 欢迎踊跃抽丝.</span>";
                }
                else if (ArchiveType == 2)
                {
                    this.header.selindex = "1";
                    lblTitlecopy.Text = "<span class=text-1>《</span><span class=text-3>精华区</span><span class=text-1>》</span>";
                    lblTitle.Text = lblTitlecopy.Text;
                    votethreshold = Convert.ToInt32(this.sVoteThreshold_Excerption);
                    votethreshold = (votethreshold < 0) ? 0 : votethreshold;
                    ArchiveInfo = "&gt;&gt; <A href='default.aspx'>返回主板</A><br><br>";
                    ArchiveInfo += "<span class='title-2'>收录规则</span><span class=text-comment><br>";
                    ArchiveInfo += "(1) 发布的留言有" + votethreshold + "位同学在回应中投赞成票即可自动收入精华;<br>";
                    ArchiveInfo += "(2) 欢迎大家推荐.</span>";
                }
                //排序
                ArrayList orderItems = new ArrayList();
                orderItems.Add(new ManageItem("1", "最新发表"));
                orderItems.Add(new ManageItem("2", "最新回应"));
                orderItems.Add(new ManageItem("3", "最多回应"));
                orderItems.Add(new ManageItem("4", "最多选票"));
                orderItems.Add(new ManageItem("5", "最早发表"));
                ddlOrdertype.DataSource = orderItems;
                ddlOrdertype.DataTextField = "Text";
                ddlOrdertype.DataValueField = "Code";
                ddlOrdertype.DataBind();
                // The first item, newest posted, matches the default sort written into sqlparam
                // below (posttime, desc).
                ddlOrdertype.Items[0].Selected = true;
                string where = "";
                ArrayList sqlparam = new ArrayList();
                sqlparam.Add("m.*,u.username,u.photo as userlogo,v.cnt");
                // The derived table v counts vote rows per message and archive type; its cnt
                // column is what the threshold and the vote sort test.
                sqlparam.Add(cMyConf.TNamePrefix + "_msgboard m," +
                    cMyConf.TNamePrefix + "_user u,(select msgid,ArchiveType,count(*) as cnt from " +
                    cMyConf.TNamePrefix + "_silkvote group by msgid,ArchiveType) v");//表
                // Joins posts to their author and vote counts and keeps only posts with at least
                // votethreshold votes. Because this is an inner join, posts with no vote row at
                // all never appear, even with a threshold of 0.
                cMyString.AddToWhereSQL(ref where, "m.postuid=u.userid and m.msgid=v.msgid and cnt>=" + votethreshold, "and");//复合sql
                cMyString.AddToWhereSQL(ref where, "v.ArchiveType=" + ArchiveType, "and");//复合sql
                sqlparam.Add(where);//sql语句
                // The base filter is saved separately so the sort handler can rebuild the filter
                // from it, without carrying over conditions added for an earlier sort.
                wheresqlcopy = where;
                sqlparam.Add("posttime");//待排字段
                sqlparam.Add("myfield");
                sqlparam.Add("desc");//原来的默认升序/降序,asc/desc
                sqlparam.Add("条");

                this.sqlparam = sqlparam;

                // Setting the index also writes both page labels before the first ShowList call.
                this.CurrentPicListPageIndex = 1;
                this.ShowList(this.CurrentPicListPageIndex, "");
            }
        }

        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent must run here, before the Load event, because it is what attaches
        /// Page_Load and the button handlers.
        /// </summary>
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
        /// <summary>
        /// Builds one page: a count call (last argument 1) gives the total, the index is clamped
        /// against the page count, and a row call (last argument 0) with the clamped index fills
        /// the repeater.
        /// </summary>
        private void ShowList(int pageIndex, string sSortField)
        {
            int pageSize = Convert.ToInt32(this.sPageSize);
            // A configured size below 1 falls back to 50, which also keeps the division below from
            // being by zero.
            pageSize = (pageSize < 1) ? 50 : pageSize;
            Account account = new Account();
            DataSet ds = account.GetMyList(
                    sqlparam[0].ToString(),
                    sqlparam[1].ToString(),
                    sqlparam[2].ToString(),
                    sqlparam[3].ToString(),
                    sqlparam[4].ToString(),
                    sqlparam[5].ToString(),
                    pageSize,
                    pageIndex, 1);

            // The first cell of the count result is taken as the number of matching posts.
            total = ds.Tables[0].Rows[0][0].ToString();
            // Rounds up: 101 posts at 50 per page give ceil(2.02) = 3 pages; 0 posts give 0, which
            // the next line raises to 1.
            this.pageCount = int.Parse(Math.Ceiling((1.0 * Convert.ToInt32(total)) / pageSize).ToString());
            if (this.pageCount <= 1)
                this.pageCount = 1;
            this.lblPageCount1.Text = this.pageCount.ToString();
            lblPageCount2.Text = this.pageCount.ToString();
            // Every pager button is enabled first, and the tests below disable only what applies,
            // so states from an earlier page never remain.
            btnFirstPage1.Enabled = true;
            btnPrevPage1.Enabled = true;
            btnNextPage1.Enabled = true;
            btnLastPage1.Enabled = true;
            btnFirstPage2.Enabled = true;
            btnPrevPage2.Enabled = true;
            btnNextPage2.Enabled = true;
            btnLastPage2.Enabled = true;
            // A request past the end, e.g. page 9 of 3, is shown as page 3, and the stored index
            // and labels are corrected to match.
            if (pageIndex >= this.pageCount || this.pageCount == 1)
            {
                pageIndex = this.pageCount;
                this.CurrentPicListPageIndex = pageIndex;
                btnLastPage1.Enabled = false;
                btnNextPage1.Enabled = false;
                btnLastPage2.Enabled = false;
                btnNextPage2.Enabled = false;
            }
            if (pageIndex == 1)
            {
                btnFirstPage1.Enabled = false;
                btnPrevPage1.Enabled = false;
                btnFirstPage2.Enabled = false;
                btnPrevPage2.Enabled = false;
            }

            // Uses the possibly clamped pageIndex, so the rows shown agree with the labels.
            DataSet dsPage = account.GetMyList(
                    sqlparam[0].ToString(),
                    sqlparam[1].ToString(),
                    sqlparam[2].ToString(),
                    sqlparam[3].ToString(),
                    sqlparam[4].ToString(),
                    sqlparam[5].ToString(),
                    pageSize,
                    pageIndex, 0);
            DataView objPDV1 = dsPage.Tables[0].DefaultView;

            this.dlMsgboard.DataSource = objPDV1;
            this.dlMsgboard.DataBind();

            // Records the session as viewing this archive, named by its archive type.
            if (ArchiveType == 2)
                mod_web_utils.refreshonlinedata(this.Session.SessionID, "精华区");
            else
                mod_web_utils.refreshonlinedata(this.Session.SessionID, "丝刊");
        }
        /// <summary>
        /// The setter writes ViewState and both page labels together, so the labels always show the
        /// stored index; the getter defaults to 1.
        /// </summary>
        private int CurrentPicListPageIndex
        {
            get
            {
                return cMyString.ToInt(ViewState["CurrentPicListPageIndex"], 1);
            }
            set
            {
                ViewState["CurrentPicListPageIndex"] = value;
                int tmpidx = value;
                this.lblCurrentIndex1.Text = tmpidx.ToString();
                lblCurrentIndex2.Text = tmpidx.ToString();
            }
        }

        /// <summary>
        /// Shared by both pager bars; the action comes from each button's CommandArgument, and an
        /// unknown value leaves the index unchanged.
        /// </summary>
        private void PagerButtonClick(object sender, EventArgs e)
        {
            string arg = ((LinkButton)sender).CommandArgument;
            int curIndex = this.CurrentPicListPageIndex;

            switch (arg)
            {
                case "NextPage":
                    // No upper check here; ShowList clamps an index past the last page back to the
                    // last page.
                    curIndex++;
                    break;
                case "PrevPage":
                    curIndex--;
                    break;
                case "FirstPage":
                    curIndex = 1;
                    break;
                case "LastPage":
                    // Uses the page count stored by the previous ShowList, which may be out of
                    // date if posts were added since.
                    curIndex = this.pageCount;
                    break;
                default:
                    break;
            }

            this.CurrentPicListPageIndex = curIndex;
            // Both go-to boxes are cleared so a stale number is not shown after button paging.
            txtGoPage1.Text = "";
            this.txtGoPage2.Text = "";
            this.ShowList(this.CurrentPicListPageIndex, "");
        }
        private void btnGoPage1_Click(object sender, System.EventArgs e)
        {
            // Unparsable text maps to -1, so both bad input and a typed -1 just clear the box and
            // leave the page unchanged.
            int page = cMyString.ToInt(txtGoPage1.Text, -1);
            if (page == -1)
                txtGoPage1.Text = "";
            else
            {
                // Zero and other negatives go to page 1; numbers past the end are clamped by
                // ShowList.
                if (page <= 1)
                    page = 1;
                this.CurrentPicListPageIndex = page;
                this.ShowList(this.CurrentPicListPageIndex, "");
            }
        }
        private void btnGoPage2_Click(object sender, System.EventArgs e)
        {
            int page = cMyString.ToInt(txtGoPage2.Text, -1);
            if (page == -1)
                txtGoPage2.Text = "";
            else
            {
                if (page <= 1)
                    page = 1;
                this.CurrentPicListPageIndex = page;
                this.ShowList(this.CurrentPicListPageIndex, "");
            }
        }
        /// <summary>
        /// An empty description yields the deleted-post notice. Otherwise the result is the post
        /// image followed by the HTML-formatted text, and url_enable runs over both together.
        /// </summary>
        public string GetDes(object objMsgid, object objDes, object objPhoto, object objAccountid, object objPosttime)
        {
            string s;
            if (objDes.ToString() == "")
                s = "<此帖已被作者删除>";
            else
            {
                s = ShowMsgImage(objPhoto);
                s = s + cMyString.HTMLFormat(objDes.ToString().TrimEnd());
                s = mod_web_utils.url_enable(s);
            }
            // The edit link is only for the poster viewing their own post, and only while the post
            // is recent.
            if (objAccountid.ToString() == this.AccountID.ToString())
            {
                DateTime mdatetest = cMyString.ToDateTime(objPosttime.ToString(), System.DateTime.Now);
                // A post from 15:00 on day 10 gives day 13 at 15:00, which is still at or after
                // midnight of day 13, so the link shows on day 13 but not on day 14. An unparsable
                // time counts as now, so the link shows.
                if (mdatetest.AddDays(3) >= DateTime.Today)
                {
                    s = s + "&nbsp;&nbsp;[<span class='action-1'><a href='editmsg.aspx?mid=" + objMsgid.ToString() + "'";
                    s = s + "onclick='return confirm(\"您确认要修订本条笔记吗？\")'>修订</a></span>]";
                }
            }
            return s;
        }
        /// <summary>
        /// No name gives an empty string. A missing or zero-length file is swapped for noimg.jpg,
        /// and the result links the image to itself in a new window.
        /// </summary>
        public string ShowMsgImage(object objImageFileName)
        {
            string strImageName = cMyString.NotNullStr(objImageFileName, "");
            if (strImageName == "")
                return "";
            // The disk check maps the application-rooted path, while the returned markup uses a
            // relative URL.
            string strPath = Server.MapPath(Request.ApplicationPath + "/images/msgboard/" + strImageName);
            System.IO.FileInfo fi = new System.IO.FileInfo(strPath);
            if (!fi.Exists || fi.Length == 0) strImageName = "noimg.jpg";
            return "<a href='images/msgboard/" + strImageName + "' target=_blank><img class='img-msgboard' src='images/msgboard/" + strImageName + "'></a>";
        }
        /// <summary>
        /// Always returns a URL; an empty name or a missing or empty file becomes noimg.jpg, with
        /// no check that noimg.jpg itself exists.
        /// </summary>
        public string GetUserImageUrl(object objImageFileName)
        {
            // 显示用户头像
            string strImageName = cMyString.NotNullStr(objImageFileName, "");
            if (strImageName == "")
                strImageName = "noimg.jpg";
            string strPath = Server.MapPath(Request.ApplicationPath + "/images/member/" + strImageName);
            System.IO.FileInfo fi = new System.IO.FileInfo(strPath);
            if (!fi.Exists || fi.Length == 0) strImageName = "noimg.jpg";
            return "images/member/" + strImageName;
        }
        /// <summary>
        /// Runs one count query on the feedback table per call, so a page of N rows costs N extra
        /// queries when used per row.
        /// </summary>
        public string GetResponseCNT(object msgid)
        {
            Account ac = new Account();
            DataSet ds = new DataSet();
            string strSQL = "";
            strSQL = " select count(*) from " +
                cMyConf.TNamePrefix + "_feedback where msgid=" + cMyString.ToInt(msgid);
            return ac.MyExecuteScalar(strSQL).ToString();
        }
        /// <summary>
        /// Returns an empty string for archive types other than 1 and 2.
        /// </summary>
        public string GetVoteCNT(object cnt)
        {
            string title = "";
            if (ArchiveType == 1)
                title = "<span class='text-4'>选票(丝刊(" + cnt.ToString() + "))</span>";
            else if (ArchiveType == 2)
                title = "<span class='text-4'>选票(精华(" + cnt.ToString() + "))</span>";

            return title;
        }
        /// <summary>
        /// Each branch resets the table list and rebuilds the filter from wheresqlcopy, so joins or
        /// conditions from the previous sort choice are dropped.
        /// </summary>
        private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            String strwhereSQL = "";
            cMyString.AddToWhereSQL(ref strwhereSQL, wheresqlcopy, "and");
            // Branches compare the displayed text, so renaming an item in Page_Load needs the same
            // change here.
            if (this.ddlOrdertype.SelectedItem.Text == "最新发表")
            {
                this.sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," +
                    cMyConf.TNamePrefix + "_user u,(select msgid,ArchiveType,count(*) as cnt from " +
                    cMyConf.TNamePrefix + "_silkvote group by msgid,ArchiveType) v";//表
                this.sqlparam[2] = strwhereSQL;
                this.sqlparam[3] = "posttime";//待排字段
                this.sqlparam[5] = "desc";//原来的默认升序/降序,asc/desc
            }
            else if (this.ddlOrdertype.SelectedItem.Text == "最早发表")
            {
                this.sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," +
                    cMyConf.TNamePrefix + "_user u,(select msgid,ArchiveType,count(*) as cnt from " +
                    cMyConf.TNamePrefix + "_silkvote group by msgid,ArchiveType) v";//表
                this.sqlparam[2] = strwhereSQL;
                this.sqlparam[3] = "posttime";//待排字段
                this.sqlparam[5] = "asc";//原来的默认升序/降序,asc/desc
            }
            else if (this.ddlOrdertype.SelectedItem.Text == "最多选票")
            {
                this.sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," +
                    cMyConf.TNamePrefix + "_user u,(select msgid,ArchiveType,count(*) as cnt from " +
                    cMyConf.TNamePrefix + "_silkvote group by msgid,ArchiveType) v";//表
                this.sqlparam[2] = strwhereSQL;
                // STR right-aligns the shifted count in a fixed width, so the text compares like
                // the number: 7 votes give "107" and 12 give "112", and 112 sorts higher. Style 21
                // time text then breaks ties in date order.
                this.sqlparam[3] = "str(100+cnt)+convert(varchar(23),posttime,21)";
                this.sqlparam[5] = "desc";//原来的默认升序/降序,asc/desc
            }
            else if (this.ddlOrdertype.SelectedItem.Text == "最新回应")
            {
                this.sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," +
                    cMyConf.TNamePrefix + "_user u,(select msgid,ArchiveType,count(*) as cnt from " +
                    cMyConf.TNamePrefix + "_silkvote group by msgid,ArchiveType) v";//表
                // Keeps only posts whose last response time differs from the post time, i.e. posts
                // that have been answered.
                cMyString.AddToWhereSQL(ref strwhereSQL, "lastrsptime<>posttime", "and");
                this.sqlparam[2] = strwhereSQL;
                this.sqlparam[3] = "lastrsptime";
                this.sqlparam[5] = "desc";//原来的默认升序/降序,asc/desc
            }
            else if (this.ddlOrdertype.SelectedItem.Text == "最多回应")
            {
                this.sqlparam[1] = cMyConf.TNamePrefix + "_msgboard m," +
                    cMyConf.TNamePrefix + "_user u,(select msgid,ArchiveType,count(*) as cnt from " +
                    cMyConf.TNamePrefix + "_silkvote group by msgid,ArchiveType) v";//表
                this.sqlparam[1] = this.sqlparam[1] + ",(select msgid,count(*) as rspcnt from " +
                    cMyConf.TNamePrefix + "_feedback group by msgid) t1";
                // An inner join to per-message feedback counts, so posts with no feedback drop out
                // of this sort.
                cMyString.AddToWhereSQL(ref strwhereSQL, "m.msgid=t1.msgid", "and");
                this.sqlparam[2] = strwhereSQL;
                // Sort key: the reply count (rspcnt) raised by 10000 and padded by STR to width 10,
                // then the post time, so that the most answered come first.
                this.sqlparam[3] = "str(10000+rspcnt)+convert(varchar(23),posttime,21)";
                this.sqlparam[5] = "desc";//原来的默认升序/降序,asc/desc
            }
            // The old page index may exceed the page count of the new query, so the list restarts
            // at page 1.
            this.CurrentPicListPageIndex = 1;
            this.ShowList(this.CurrentPicListPageIndex, "");
        }
        /// <summary>
        /// Code and text pair bound to the sort dropdown; DataValueField and DataTextField find the
        /// properties by name, so renaming Code or Text breaks that binding.
        /// </summary>
        public class ManageItem
        {
            private string mCode;
            private string mText;
            public ManageItem(string code, string text)
            {
                this.mCode = code;
                this.mText = text;
            }
            public string Code
            {
                get
                {
                    return this.mCode;
                }
                set
                {
                    this.mCode = value;
                }
            }
            public string Text
            {
                get
                {
                    return this.mText;
                }
                set
                {
                    this.mText = value;
                }
            }
        }
        /// <summary>
        /// Page_Load sets this control's selindex string, "1" for type 2 and "8" otherwise.
        /// </summary>
        protected mod_header header;
    }
}
