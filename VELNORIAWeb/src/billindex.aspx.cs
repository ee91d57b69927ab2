/*
 * Shows a paged list of bill rows from the prefixed _bill table, with each bill's status, vote
 * counts and action links. On first load, Page_Load reads the page size and removal window from
 * configuration, resolves up to two moderator user ids through GetModerator, fills the ordering
 * dropdown, and stores the query pieces in ViewState through sqlparam before showing page 1. Each
 * pager button, go-to-page button or ordering change updates CurrentPicListPageIndex or the sort
 * direction and calls ShowList again. ShowList runs a count query, clamps the page index and then
 * fetches that page's rows. The public formatting methods take per-row values and return HTML, and
 * GetBillStatus depends on the moderator ids and removal window that Page_Load saved in ViewState.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.UI.WebControls;
using VELNORIA.Utility;
using VELNORIA.Commons;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
    /// <summary>
    ///	billindex 的摘要说明。
    /// </summary>
    public class billindex : VELNORIA.Web.Mod.mod_page_basic
    {
        /// <summary>
        /// The controls ending in 1 and in 2 form two matching pager bars, and every page change
        /// updates both of them.
        /// </summary>
        protected Label lblMsg;
        protected Label lblCurrentIndex1;
        protected Label lblPageCount1;
        protected LinkButton btnFirstPage1;
        protected LinkButton btnPrevPage1;
        protected LinkButton btnNextPage1;
        protected LinkButton btnLastPage1;
        protected TextBox txtGoPage1;
        protected Repeater dlBill;
        protected Button btnGoPage1;
        protected Label lblPageCount2;
        protected Label lblCurrentIndex2;
        protected LinkButton btnFirstPage2;
        protected LinkButton btnPrevPage2;
        protected LinkButton btnNextPage2;
        protected LinkButton btnLastPage2;
        protected TextBox txtGoPage2;
        protected Button btnGoPage2;
        protected DropDownList ddlOrdertype;
        protected VELNORIA.Web.Mod.mod_header header;

        #region 私有属性

        /// <summary>
        /// Holds the total row count from the latest count query as a string, and reads back as "0"
        /// before ShowList has stored a value.
        /// </summary>
        private string total
        {
            set { ViewState["total"] = value; }
            get { return cMyString.NotNullStr(ViewState["total"], "0"); }
        }

        /// <summary>
        /// Kept in ViewState so the LastPage button can jump to the last page on a postback without
        /// counting again.
        /// </summary>
        private int pageCount
        {
            set { ViewState["pageCount"] = value; }
            get { return cMyString.ToInt(ViewState["pageCount"], 0); }
        }

        /// <summary>
        /// Holds six query pieces in this order: column list, table name, where clause, sort field,
        /// a field name and sort direction. ShowList passes elements 0 to 5 by position. It is
        /// assigned only on the first, non-postback load, and later handlers read the stored list.
        /// </summary>
        private ArrayList sqlparam
        {
            set { ViewState["sqlparam"] = value; }
            get { return (ArrayList)ViewState["sqlparam"]; }
        }
        #endregion 私有属性

        #region 公共属性
        /// <summary>
        /// Stored as a string, and ShowList uses 50 when the value converts to less than 1.
        /// </summary>
        public string sPageSize
        {
            get { return cMyString.NotNullStr(ViewState["sPageSize"], "50"); }
            set { ViewState["sPageSize"] = value; }
        }

        /// <summary>
        /// The value "0" picks the two earliest-registered users with usertype 2, and any other
        /// value picks moderators through the election query in GetModerator.
        /// </summary>
        private string moderatorelection
        {
            set { ViewState["moderatorelection"] = value; }
            get { return cMyString.NotNullStr(ViewState["moderatorelection"], "0"); }
        }

        /// <summary>
        /// The fallback of -10 is not positive, so IsModerator never matches it when no moderator
        /// was found.
        /// </summary>
        private int moderatoruid1
        {
            set { ViewState["moderatoruid1"] = value; }
            get { return cMyString.ToInt(ViewState["moderatoruid1"], -10); }
        }
    
        private int moderatoruid2
        {
            set { ViewState["moderatoruid2"] = value; }
            get { return cMyString.ToInt(ViewState["moderatoruid2"], -10); }
        }

        /// <summary>
        /// Counted in hours. GetBillStatus multiplies it by 60 and compares the result with the
        /// minutes since a bill was posted.
        /// </summary>
        private int removetimewindow
        {
            set { ViewState["removetimewindow"] = value; }
            get { return cMyString.ToInt(ViewState["removetimewindow"], 0); }
        }
        #endregion 公共属性

        #region 当前页面
        private void Page_Load(object sender, System.EventArgs e)
		{
            if (!this.IsPostBack)
            {
                header.selindex = "7";
                //从配置文件读取每页显示多少条
                sPageSize = cMyConf.ReadSetting("pagesize_billlist", "50");

                //读取当前的版务人员
                GetModerator();

                // Convert.ToInt32 throws if the setting is not numeric, and a negative value is
                // clamped to 0.
                string sttime = cMyConf.ReadSetting("timewindow_hour_killdata", "0");
                removetimewindow = Convert.ToInt32(sttime);
                removetimewindow = (removetimewindow < 0) ? 0 : removetimewindow;
                
                // Both options are bound through the Code and Text properties of ManageItem. The
                // ordering handler compares the selected Text, so a label changed here must also
                // be changed there.
                ArrayList items = new ArrayList();
                items.Add(new ManageItem("1", "最新动议"));
                items.Add(new ManageItem("2", "古往今来"));
                ddlOrdertype.DataSource = items;
                ddlOrdertype.DataTextField = "Text";
                ddlOrdertype.DataValueField = "Code";
                ddlOrdertype.DataBind();
                ddlOrdertype.Items[0].Selected = true;

                // AddToWhereSQL starts from an empty string, so the where clause holds only the
                // status condition. The default direction "desc" goes with the first dropdown
                // item, which is selected above.
                string sql = "";
                ArrayList p = new ArrayList();
                p.Add("*");
                p.Add(cMyConf.TNamePrefix + "_bill");
                cMyString.AddToWhereSQL(ref sql, "status>-1", "and");
                p.Add(sql);
                p.Add("posttime");
                p.Add("myfield");
                p.Add("desc");
                p.Add("条");
                this.sqlparam = p;
                // The setter also writes the number into both current-page labels.
                CurrentPicListPageIndex = 1;
                ShowList(CurrentPicListPageIndex, "");
            }
        }
        #endregion 当前页面

        #region Web Form 设计器生成的代码

        /// <summary>
        /// InitializeComponent attaches Page_Load and the control handlers during Init, which comes
        /// before the Load event they depend on.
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

        #region ListAll操作函数
        /// <summary>
        /// Runs two queries through GetMyList with the same pieces. The first, with flag 1, returns
        /// a count. The second, with flag 0, returns the rows of the page after the index has been
        /// clamped. Rows are bound to dlBill through the table's default view.
        /// </summary>
        private void ShowList(int pageIndex, string sSortField)
        {
            int pagesize = Convert.ToInt32(this.sPageSize);
            pagesize = (pagesize < 1) ? 50 : pagesize;
            Account a = new Account();
            DataSet myDataSetCount = a.GetMyList(
                sqlparam[0].ToString(),
                sqlparam[1].ToString(),
                sqlparam[2].ToString(),
                sqlparam[3].ToString(),
                sqlparam[4].ToString(),
                sqlparam[5].ToString(),
                pagesize, pageIndex, 1);
            // The count query (last argument 1) is expected to return the total row count in the
            // first cell of the first table. The second call with 0, made after the clamp below,
            // fetches the rows for the page shown.
            this.total = myDataSetCount.Tables[0].Rows[0][0].ToString();

            //计算出总页数
            pageCount = int.Parse(Math.Ceiling((double)Convert.ToInt32(this.total) / pagesize).ToString());
            // For example, a total of 120 with a page size of 50 gives ceil(2.4) = 3 pages. A
            // total of 0 gives 0 pages, which is raised to 1 so the labels never show zero and the
            // clamp below has a page to fall back to.
            if (pageCount <= 1)
                pageCount = 1;
            this.lblPageCount1.Text = pageCount.ToString();
            this.lblPageCount2.Text = pageCount.ToString();

            //设置按钮状态
            btnFirstPage1.Enabled = true;
            btnPrevPage1.Enabled = true;
            btnNextPage1.Enabled = true;
            btnLastPage1.Enabled = true;
            btnFirstPage2.Enabled = true;
            btnPrevPage2.Enabled = true;
            btnNextPage2.Enabled = true;
            btnLastPage2.Enabled = true;
            // This clamps only the upper bound. Asking for page 7 of 3 turns the index into 3,
            // saves it and disables Next and Last on both bars. The lower bound is left to the
            // callers.
            if (pageIndex >= pageCount || pageCount == 1)
            {
                pageIndex = pageCount;
                CurrentPicListPageIndex = pageIndex;
                btnLastPage1.Enabled = false;
                btnNextPage1.Enabled = false;
                btnLastPage2.Enabled = false;
                btnNextPage2.Enabled = false;
            }
            // Runs after the clamp, so a single-page list ends with all four buttons disabled on
            // each bar.
            if (pageIndex == 1)
            {
                btnFirstPage1.Enabled = false;
                btnPrevPage1.Enabled = false;
                btnFirstPage2.Enabled = false;
                btnPrevPage2.Enabled = false;
            }

            // Uses the clamped pageIndex, so the rows always come from a page that exists, even
            // when the count query was given an index that was out of range.
            DataSet myDataSet = a.GetMyList(
                sqlparam[0].ToString(),
                sqlparam[1].ToString(),
                sqlparam[2].ToString(),
                sqlparam[3].ToString(),
                sqlparam[4].ToString(),
                sqlparam[5].ToString(),
                pagesize, pageIndex, 0);
            DataView myDataView = myDataSet.Tables[0].DefaultView;
            this.dlBill.DataSource = myDataView;
            this.dlBill.DataBind();

            mod_web_utils.refreshonlinedata(Session.SessionID, "表决");
        }

        /// <summary>
        /// The setter writes ViewState and both labels at once. ShowList may set it again after
        /// clamping, and the getter returns 1 when nothing has been stored.
        /// </summary>
        private int CurrentPicListPageIndex
        {
            set
            {
                ViewState["CurrentPicListPageIndex"] = value;
                int v = value;
                lblCurrentIndex1.Text = v.ToString();
                lblCurrentIndex2.Text = v.ToString();
            }
            get { return cMyString.ToInt(ViewState["CurrentPicListPageIndex"], 1); }
        }

        /// <summary>
        /// An unknown CommandArgument leaves the index unchanged and simply redraws the list.
        /// LastPage uses the pageCount saved by the previous ShowList call. Both go-to boxes are
        /// cleared so they cannot show a stale number.
        /// </summary>
        private void PagerButtonClick(object sender, System.EventArgs e)
        {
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
                    currentPageIndex = pageCount;
                    break;
                }
            CurrentPicListPageIndex = currentPageIndex;
            txtGoPage1.Text = "";
            txtGoPage2.Text = "";
            ShowList(CurrentPicListPageIndex, "");
        }

        /// <summary>
        /// The fallback of -1 means text that does not parse, or a typed -1, only clears the box.
        /// Other values of 1 or less, such as 0 or -5, become 1, and values above the page count
        /// are clamped by ShowList.
        /// </summary>
        private void btnGoPage1_Click(object sender, System.EventArgs e)
        {
            int jumpPage = cMyString.ToInt(txtGoPage1.Text, -1);
            if (jumpPage == -1)
                txtGoPage1.Text = "";
            else
            {
                if (jumpPage <= 1)
                    jumpPage = 1;
                CurrentPicListPageIndex = jumpPage;
                ShowList(CurrentPicListPageIndex, "");
            }
        }

        /// <summary>
        /// Works the same way as btnGoPage1_Click, but for the lower pager bar and its own textbox.
        /// </summary>
        private void btnGoPage2_Click(object sender, System.EventArgs e)
        {
            int jumpPage = cMyString.ToInt(txtGoPage2.Text, -1);
            if (jumpPage == -1)
                txtGoPage2.Text = "";
            else
            {
                if (jumpPage <= 1)
                    jumpPage = 1;
                CurrentPicListPageIndex = jumpPage;
                ShowList(CurrentPicListPageIndex, "");
            }
        }

        /// <summary>
        /// Matches on the display text. If neither label matches, the direction stays as it was.
        /// The list goes back to page 1 because page positions change when the order changes.
        /// </summary>
        private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if(ddlOrdertype.SelectedItem.Text == "最新动议")
                sqlparam[5] = "desc";
            else if (ddlOrdertype.SelectedItem.Text == "古往今来")
                sqlparam[5] = "asc";

            CurrentPicListPageIndex = 1;
            ShowList(CurrentPicListPageIndex, "");
        }
        #endregion ListAll操作函数

        #region 页面格式化函数
        /// <summary>
        /// Passes DateTime.Now as the fallback value, and ToShortDateString formats the date in the
        /// current culture.
        /// </summary>
        public string GetShortDT(object objDT)
        {
            string sDT = cMyString.ToDateTime(objDT.ToString(), DateTime.Now).ToShortDateString();
            return sDT;
        }

        /// <summary>
        /// Blank text gives an empty string, and other text is passed to HTMLFormat after trailing
        /// whitespace is trimmed. Only bills with status 0 get the three vote links, whose mindid
        /// values 0, 1 and 2 match the votemind values counted in GetVoteStatics.
        /// </summary>
        public string GetTypesetText(Object billid, Object objText, Object status)
        {
            string sText;

            if (objText.ToString().Trim() == "")
                sText = "";
            else
                sText = cMyString.HTMLFormat(objText.ToString().TrimEnd());
            if (cMyString.ToInt(status) == 0)
            {
                sText += "<br> [<a href='vote.aspx?billid=" + billid.ToString() + "&mindid=0'>同意</a> |";
                sText += " <a href='vote.aspx?billid=" + billid.ToString() + "&mindid=1'>否决</a> |";
                sText += " <a href='vote.aspx?billid=" + billid.ToString() + "&mindid=2'>保留意见</a>]";
            }
            return sText;
        }

        /// <summary>
        /// 得到动议状态
        /// </summary>
        public string GetBillStatus(object status, object billid, object postuid, object posttime)
        {
            string sStatus;
            // The fallback of -1 sends an unparseable status to the same branch as a stored -1.
            switch (cMyString.ToInt(status, -1))
            {
                case -1:
                    sStatus = "系统错误";
                    break;
                case 0:
                    Account a = new Account();
                    // Fewer than 2 votes means the bill is still awaiting a second, and 2 or more
                    // means it is in progress. The poster gets the op=0 link in the first case and
                    // the op=1 link in the second, and the threshold matches the note in
                    // GetVoteStatics.
                    string sqlv = " select count(*) from " + cMyConf.TNamePrefix + "_vote where billid=" + cMyString.ToInt(billid, 0).ToString();
                    int n = a.MyExecuteScalar(sqlv);
                    if (n < 2)
                    {
                        sStatus = "<span class=text-inprogress>待附议</span>";
                        if (cMyString.ToInt(postuid, -100) == this.AccountID)
                            sStatus += "<br>[<a href='billadm.aspx?op=0&billid=" + billid.ToString() + "'>删除</a>]";

                    }
                    else
                    {
                        sStatus = "<span class=text-inprogress>进行中</span>";
                        if (cMyString.ToInt(postuid, -100) == this.AccountID)
                            sStatus += "<br>[<a href='billadm.aspx?op=1&billid=" + billid.ToString() + "'>结议</a>]";
                    }
                    break;
                case 1:
                    sStatus = "<span class=text-votepass>通过</span>";
                    break;
                case 2:
                    sStatus = "<span class=text-votedown>未通过</span>";
                    break;
                case 3:
                    sStatus = "<span class=text-votedown>搁置</span>";
                    break;
                default:
                    sStatus = "错误状态:" + cMyString.ToInt(status);
                    break;
            }

            // The moderator link is added after the status text whatever the status is. With a
            // window of 24 hours (1440 minutes), a bill posted 600 minutes ago shows the link,
            // while one posted 1800 minutes ago does not.
            DateTime dp = cMyString.ToDateTime(posttime.ToString(), DateTime.Now);
            TimeSpan sp = DateTime.Now.Subtract(dp);
            if (IsModerator(this.AccountID) && sp.TotalMinutes <= removetimewindow * 60)
                sStatus += "&nbsp;&nbsp;<span class='action-5'><a href='billadm.aspx?op=k&billid=" + billid.ToString() + "' onclick='return confirm(\"您确认要删除本条动议吗? 您的操作将被记录\")'>k</a></span>";

            return sStatus;
        }

        /// <summary>
        /// Builds one UNION query that returns five tagged counts: all votes, votes for mind 0,
        /// mind 1 and mind 2, and all users. Each row has a different tag in no, so the UNION
        /// cannot merge two equal counts. The rows are read by position 0 to 4.
        /// </summary>
        public string GetVoteStatics(object billid)
        {
            string sStatics;

            Account a = new Account();
            DataSet ds = new DataSet();
            string sBillid = cMyString.ToInt(billid, 0).ToString();
            string sql = " select 1 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where billid=" + sBillid;
            sql += " union (select 2 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where votemind=0 and billid=" + sBillid + ")";
            sql += " union (select 3 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where votemind=1 and billid=" + sBillid + ")";
            sql += " union (select 4 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where votemind=2 and billid=" + sBillid + ")";
            sql += " union (select 5 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_user)";
            ds = a.MyExecuteDataset(sql);
            // Any row count other than five returns the error span instead of the table.
            if (ds.Tables[0].Rows.Count != 5)
            {
                sStatics = "<span class=text-2>数据库读取失败!</span>";
                return sStatics;
            }
            // The counts are doubles so the ratios are not rounded down by integer division.
            // "0.0%" multiplies by 100, so 3 out of 40 becomes 0.075 and is shown as "7.5%".
            double n1 = cMyString.ToInt(ds.Tables[0].Rows[0]["cnt"]);//参与表决人数
            double y1 = cMyString.ToInt(ds.Tables[0].Rows[1]["cnt"]);//同意人数
            double f1 = cMyString.ToInt(ds.Tables[0].Rows[2]["cnt"]);//否决人数
            double s1 = cMyString.ToInt(ds.Tables[0].Rows[3]["cnt"]);//保留意见人数
            double ac = cMyString.ToInt(ds.Tables[0].Rows[4]["cnt"]);//注册总人数

            // Requiring n1 > 0 keeps the divisor of ratios 2 to 4 nonzero. With one vote, the note
            // about needing a second appears above the table.
            if (n1 > 0)
            {

                if (n1 < 2)
                    sStatics = "<span class=text-3>本动议尚无人附议，欢迎投票。（两人投票即表示通过附议转为正式动议）</span><br>";
                else
                    sStatics = "";
                
                sStatics += "<span class=text-2><table border=0><tr><td>1. 参与表决人数(" + n1 + ") / 注册总人数(" + ac + ")</td><td>= " + (n1 / ac).ToString("0.0%");
                sStatics += "</td></tr><tr><td><span class=text-name>2. 同意人数(" + y1 + ") / 参与表决人数(" + n1 + ")</span></td><td><span class=text-name>= " + (y1 / n1).ToString("0.0%") + "</span>";
                sStatics += "</td></tr><tr><td>3. 否决人数(" + f1 + ") / 参与表决人数(" + n1 + ")</td><td>= " + (f1 / n1).ToString("0.0%");
                sStatics += "</td></tr><tr><td>4. 保留意见(" + s1 + ") / 参与表决人数(" + n1 + ")</td><td>= " + (s1 / n1).ToString("0.0%");

                sStatics += "</td></tr><tr><td>5. 同意人数(" + y1 + ") / 注册总人数(" + ac + ")</td><td>= " + (y1 / ac).ToString("0.0%");
                sStatics += "</td></tr><tr><td>6. 否决人数(" + f1 + ") / 注册总人数(" + ac + ")</td><td>= " + (f1 / ac).ToString("0.0%");
                sStatics += "</td></tr><tr><td>7. 保留意见(" + s1 + ") / 注册总人数(" + ac + ")</td><td>= " + (s1 / ac).ToString("0.0%");
                // Abstentions are registered users minus voters. For example, 40 users and 3
                // voters give 37 and 92.5%.
                sStatics += "</td></tr><tr><td>8. 弃权人数(" + (ac - n1) + ") / 注册总人数(" + ac + ")</td><td>= " + ((ac - n1) / ac).ToString("0.0%");
                sStatics += "</td></tr></table></span>";

                sStatics += "[<a href='billdetail.aspx?billid=" + billid.ToString() + "'>投票详情</a>]";
            }
            else
                sStatics =  "<span class=text-2>本动议尚无人附议，欢迎投票。（两人投票即表示通过附议转为正式动议）</span>";

            return sStatics;
        }

        /// <summary>
        /// Ids of zero or less never match, including the -10 default.
        /// </summary>
        public bool IsModerator(int uid)
        {
            if (uid > 0)
                if (uid == moderatoruid1 || uid == moderatoruid2)
                    return true;
            return false;
        }

        /// <summary>
        /// Convert.ToInt32 throws on non-numeric settings, and negative values are clamped to 0. In
        /// election mode, each user is outer-joined with their per-candidate vote counts, and only
        /// users registered at least iTimeWindowHour hours ago are kept. They are sorted by a
        /// string made from the count and the time since the last vote, so higher counts come
        /// first. The top 2 are then filtered by the vote threshold, so fewer than two may remain.
        /// </summary>
        private void GetModerator()
        {
            moderatorelection = cMyConf.ReadSetting("moderatorelection", "0");
            string stthreshold = cMyConf.ReadSetting("votethreshold_moderator", "0");
            int iVoteThreshold = Convert.ToInt32(stthreshold);
            iVoteThreshold = (iVoteThreshold < 0) ? 0 : iVoteThreshold;
            string stwindow = cMyConf.ReadSetting("timewindow_hour_politicalrights", "0");
            int iTimeWindowHour = Convert.ToInt32(stwindow);
            iTimeWindowHour = (iTimeWindowHour < 0) ? 0 : iTimeWindowHour;
            Account a = new Account();
            DataSet ds = new DataSet();
            cMyResult r = new cMyResult();

            string sql = "";
            if (moderatorelection == "0")
                sql = " select top 2 * from " + cMyConf.TNamePrefix + "_user where usertype=2 order by regtime";
            else
            {
                sql = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
                sql += " from "+cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from "+cMyConf.TNamePrefix+"_election group by candiuid) c";
                sql += " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=" + iTimeWindowHour;
                sql += " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
                sql += " where vcnt>=" + iVoteThreshold;
            }
            ds = a.MyExecuteDataset(sql);
            // With no rows, both ids keep their stored values or the -10 default. With one row,
            // only moderatoruid1 is set.
            if (ds.Tables[0].Rows.Count > 0)
            {
                moderatoruid1 = Int32.Parse(ds.Tables[0].Rows[0]["userid"].ToString());
                if (ds.Tables[0].Rows.Count > 1)
                    moderatoruid2 = Int32.Parse(ds.Tables[0].Rows[1]["userid"].ToString());
            }
        }

        /// <summary>
        /// A simple pair of code and text, bound to the ordering dropdown through the Code and Text
        /// property names.
        /// </summary>
        public class ManageItem
        {
            private string mCode;
            private string mText;
            public ManageItem(string code, string text)
            {
                mCode = code; mText = text;
            }
            public string Code
            {
                set { mCode = value; }
                get { return mCode; }
            }
            public string Text
            {
                set { mText = value; }
                get { return mText; }
            }
        }

        #endregion 页面格式化函数
    }
}
