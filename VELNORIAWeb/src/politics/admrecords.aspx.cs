/*
 * Shows the admlog table as a paged list with two matching pager bars and a sort selector. The
 * first Page_Load, which is not a postback, builds the query description in sqlparam, sets the
 * page size and shows page 1. After that, each pager button, go-to box and sort change updates
 * CurrentPicListPageIndex or sqlparam and calls ShowList again. ShowList counts the rows, derives
 * the page count, clamps the index, sets which pager buttons are enabled and binds the rows of
 * that page to the repeater. This state lives in ViewState, so it carries across postbacks.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Web.UI.WebControls;
using VELNORIA.Utility;
using VELNORIA.Commons;
namespace VELNORIA.Web.politics
{    
    public class admrecords : VELNORIA.Web.Mod.mod_page_basic
    {
        protected Label lblMsg;
        /// <summary>
        /// Controls ending in 1 and 2 form two pager bars, which ShowList and the page-index setter
        /// keep in step.
        /// </summary>
        protected Label lblPageCount2;
        protected Label lblCurrentIndex2;
        protected LinkButton btnFirstPage2;
        protected LinkButton btnPrevPage2;
        protected LinkButton btnNextPage2;
        protected LinkButton btnLastPage2;
        protected TextBox txtGoPage2;
        protected Button btnGoPage2;
        protected DropDownList ddlOrdertype;
        protected Repeater dlAdmlog;
        protected Label lblPageCount1;
        protected Label lblCurrentIndex1;
        protected LinkButton btnFirstPage1;
        protected LinkButton btnPrevPage1;
        protected LinkButton btnNextPage1;
        protected LinkButton btnLastPage1;
        protected TextBox txtGoPage1;
        protected Button btnGoPage1;

       #region 代码生成器保留代码

    /// <summary>
    /// total
    /// </summary>
    private string total
    {

        // Total row count as text, taken from the counting call in ShowList.
        get { return cMyString.NotNullStr(ViewState["total"], "0"); }
        set { ViewState["total"] = value; }
    }
    /// <summary>
    /// pageCount
    /// </summary>
    private int pageCount
    {

        // Page count from the last ShowList, at least 1; the LastPage button jumps to it.
        get { return cMyString.ToInt(ViewState["pageCount"], 0); }
        set { ViewState["pageCount"] = value; }
    }
    /// <summary>
    /// myqueryparam
    /// </summary>
    private ArrayList sqlparam
    {

        // Query description that ShowList passes to GetMyList by position: 0 fields, 1 table, 2
        // filter, 3 sort column, 4 a fixed "myfield" value, 5 direction. It is null until the
        // first load sets it.
        get { return (ArrayList)ViewState["sqlparam"]; }
        set { ViewState["sqlparam"] = value; }
    }
    public string sPageSize //每页记录数
    {

        // Page size as text; ShowList treats any value below 1 as 100.
        get { return cMyString.NotNullStr(ViewState["sPageSize"], "100"); }
        set { ViewState["sPageSize"] = value; }
    }

      
    public string entguardsetlink
    {

        // HTML link to setentguard.aspx, left empty unless entsetopentomoderator is "true".
        get { return cMyString.NotNullStr(ViewState["entguardsetlink"], ""); }
        set { ViewState["entguardsetlink"] = value; }
    }

    #endregion

    //• 页面载入
        //------------------------------------------------
        //功能：页面载入
        //输入：sender,e
        //输出：无
        //------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {



            // Setup runs only on the first request; postbacks keep the ViewState values it stores
            // and are handled by the control events.
            if (!Page.IsPostBack) //若第一次进入页面
	        {
                header.selindex = "12";

                //entsetopentomoderator为true时显示门禁设置链接
                string entsetopentomoderator = cMyConf.ReadSetting("entsetopentomoderator", "false");
                // The setting is compared with the exact text "true", so any other spelling leaves
                // the link empty.
                if (entsetopentomoderator == "true")
                    entguardsetlink = "&nbsp;|&nbsp;<a href='setentguard.aspx'>门禁设置</a>";
                
                string detailonlyopentoreguser = cMyConf.ReadSetting("detailonlyopentoreguser", "false");
                // Anonymous visitors are redirected away only when detailonlyopentoreguser is
                // "true"; otherwise the list is open to everyone.
                if (AccountID < 1 && detailonlyopentoreguser == "true")
                    Response.Redirect("../eventpage.aspx?code=40&parm1=12&parm2=站务知情&parm3=politics/admrecords.aspx");

                // The page size comes from the pagesize_songlist setting, with 100 as the default.
                sPageSize = cMyConf.ReadSetting("pagesize_songlist", "100");

                
    		
                //按照录入时间排序的来描述sqlparam

                ArrayList items = new ArrayList();
                // These display texts must match the tests in ddlOrdertype_SelectedIndexChanged,
                // which picks the sort by the item's Text rather than its Code.
                items.Add(new ManageItem("1","最新操作"));
                items.Add(new ManageItem("2","最早操作"));
                items.Add(new ManageItem("3", "版主(成员名)"));
                items.Add(new ManageItem("4", "版主(成员ID)"));
                items.Add(new ManageItem("5", "操作类型"));
                ddlOrdertype.DataSource = items;
                ddlOrdertype.DataTextField = "Text";
                ddlOrdertype.DataValueField = "Code";
                ddlOrdertype.DataBind();
                // The first item, newest first, agrees with the logtime desc order set in sqlparam
                // below.
                ddlOrdertype.Items[0].Selected = true;

                string myfilter = "";
                ArrayList myparam =new ArrayList();
                // The entries, by position, are: all fields, the admlog table, an empty filter,
                // sort column logtime, a fixed myfield value and direction desc.
                myparam.Add("*");
                myparam.Add(cMyConf.TNamePrefix + "_admlog");
                myparam.Add(myfilter);
                myparam.Add("logtime");
                myparam.Add("myfield");
                myparam.Add("desc");
                myparam.Add("条");


 
                sqlparam=myparam;
                
                
                // Setting the index also writes it to both current-page labels; ShowList may clamp
                // it again.
                CurrentPicListPageIndex = 1;
                ShowList(CurrentPicListPageIndex, "");
            }
        }


	protected Web.Mod.mod_header header;
        //• 代码生成器生成代码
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
        /// 设计器支持所需的方法 - 不要使用代码编辑器
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {

            //下页
            this.btnFirstPage2.Click += new System.EventHandler(this.PagerButtonClick);

            this.btnPrevPage2.Click += new System.EventHandler(this.PagerButtonClick);
            this.btnNextPage2.Click += new System.EventHandler(this.PagerButtonClick);
            this.btnLastPage2.Click += new System.EventHandler(this.PagerButtonClick);
            this.btnGoPage2.Click += new System.EventHandler(this.btnGoPage2_Click);



            this.ddlOrdertype.SelectedIndexChanged += new System.EventHandler(this.ddlOrdertype_SelectedIndexChanged);

            //上页
            this.btnFirstPage1.Click += new System.EventHandler(this.PagerButtonClick);
            this.btnPrevPage1.Click += new System.EventHandler(this.PagerButtonClick);
            this.btnNextPage1.Click += new System.EventHandler(this.PagerButtonClick);
            this.btnLastPage1.Click += new System.EventHandler(this.PagerButtonClick);
            this.btnGoPage1.Click += new System.EventHandler(this.btnGoPage1_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region 绑定列表
        /// <summary>
        /// 绑定列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="sSortField"></param>
        private void ShowList(int pageIndex, string sSortField)
        {

            // A non-numeric page size makes Convert.ToInt32 throw; values below 1 fall back to
            // 100.
            int iPageSize = Convert.ToInt32(sPageSize);
            iPageSize = (iPageSize < 1 ? 100 : iPageSize);
            Account myaccount = new Account();

            // This call, with final argument 1, is read for a single value: the total row count in
            // row 0, column 0.
            DataSet ds = myaccount.GetMyList(sqlparam[0].ToString(), sqlparam[1].ToString(), sqlparam[2].ToString(),
                sqlparam[3].ToString(), sqlparam[4].ToString(), sqlparam[5].ToString(), iPageSize, pageIndex, 1);
            total = ds.Tables[0].Rows[0][0].ToString();

            //计算页数
            pageCount = int.Parse(Math.Ceiling((1.0 * Convert.ToInt32(total)) / iPageSize).ToString());
            if (pageCount <= 1)
                pageCount = 1;
            lblPageCount1.Text = pageCount.ToString();
            lblPageCount2.Text = pageCount.ToString();




            // All eight buttons are re-enabled first, so the checks below only need to disable
            // those that don't apply.
            btnFirstPage1.Enabled = true;
            btnPrevPage1.Enabled = true; btnNextPage1.Enabled = true; btnLastPage1.Enabled = true;
            btnFirstPage2.Enabled = true;
            btnPrevPage2.Enabled = true; btnNextPage2.Enabled = true; btnLastPage2.Enabled = true;




            // A page index past the end, from the go-to box or Next, is clamped to the last page,
            // and Next and Last are disabled. The data set is fetched after this, with the clamped
            // index, so the rows shown are those of the last page.
            if (pageIndex >= pageCount || pageCount == 1)
            {
                pageIndex = pageCount;
                CurrentPicListPageIndex = pageIndex;

                btnLastPage1.Enabled = false; btnNextPage1.Enabled = false;
                btnLastPage2.Enabled = false; btnNextPage2.Enabled = false;
            }



            // On a single page both this branch and the one above apply, so all eight buttons end
            // up disabled.
            if (pageIndex == 1)
            {
                btnFirstPage1.Enabled = false; btnPrevPage1.Enabled = false;
                btnFirstPage2.Enabled = false; btnPrevPage2.Enabled = false;
            }

            //设置控件数据
            DataSet mydataset = myaccount.GetMyList(sqlparam[0].ToString(), sqlparam[1].ToString(), sqlparam[2].ToString(),
                sqlparam[3].ToString(), sqlparam[4].ToString(), sqlparam[5].ToString(), iPageSize, pageIndex, 0);
            // The second call, with final argument 0, returns the rows of the clamped page; its
            // default view is bound to the repeater.
            DataView mydataview = mydataset.Tables[0].DefaultView;
            dlAdmlog.DataSource = mydataview;
            dlAdmlog.DataBind();

            // Each list display reports this session under the 站务知情 label through
            // refreshonlinedata.
            Mod.mod_web_utils.refreshonlinedata(Session.SessionID, "站务知情");
        }

        #endregion
    
        /// <summary>
        /// 当前页码
        /// </summary>
        private int CurrentPicListPageIndex
        {
            get
            {
                // Defaults to 1 when ViewState holds no value.
                return cMyString.ToInt(ViewState["CurrentPicListPageIndex"], 1);
            }
            set
            {
                // The setter also writes both current-page labels, so the two pager bars always
                // show the stored index.
                ViewState["CurrentPicListPageIndex"] = value;
                int myvalue = value;
                lblCurrentIndex1.Text = myvalue.ToString();
                lblCurrentIndex2.Text = myvalue.ToString();
            }
        }

        //翻页
        private void PagerButtonClick(object sender, EventArgs e)
        {
            // The action comes from the button's CommandArgument; an unknown value leaves the
            // index unchanged and shows the same page again.
            string myCommandArgument = ((LinkButton)sender).CommandArgument;
            int myCurrentIndex = CurrentPicListPageIndex;
            switch (myCommandArgument)
            {
                case "NextPage":
                    // Prev is disabled on page 1 and Next on the last page, so these steps
                    // normally stay in range; ShowList also clamps an index past the end.
                    myCurrentIndex++; break;
                case "PrevPage":
                    myCurrentIndex--; break;
                case "FirstPage":
                    myCurrentIndex = 1; break;
                case "LastPage":
                    myCurrentIndex = pageCount; break;
            }
            CurrentPicListPageIndex = myCurrentIndex;
            // Both go-to boxes are cleared after a button move so that no old number is left in
            // them.
            txtGoPage1.Text = "";
            txtGoPage2.Text = "";
            ShowList(CurrentPicListPageIndex, "");
        }

        private void btnGoPage1_Click(object sender, System.EventArgs e)
        {
            // Text that isn't a number becomes -1, which only clears the box and doesn't reload.
            // Zero and other negatives become page 1, and numbers past the end are clamped in
            // ShowList. Example: "-5" shows page 1, while "abc" leaves the page as it is.
            int curPageIndex = cMyString.ToInt(txtGoPage1.Text, -1);
            if (curPageIndex == -1)
                txtGoPage1.Text = "";
            else
            {
                if (curPageIndex <= 1)
                    curPageIndex = 1;
                CurrentPicListPageIndex = curPageIndex;
                ShowList(CurrentPicListPageIndex, "");
            }
        }

        private void btnGoPage2_Click(object sender, System.EventArgs e)
        {
            // Same handling as btnGoPage1_Click, for the lower box.
            int curPageIndex = cMyString.ToInt(txtGoPage2.Text, -1);
            if (curPageIndex == -1)
                txtGoPage2.Text = "";
            else
            {
                if (curPageIndex <= 1)
                    curPageIndex = 1;
                CurrentPicListPageIndex = curPageIndex;
                ShowList(CurrentPicListPageIndex, "");
            }
        }

        private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The sort is chosen by the item's display text; only entries 3 and 5 of sqlparam
            // change, and the filter stays as it is.
            if (ddlOrdertype.SelectedItem.Text == "最新操作")
            {
                sqlparam[3] = "logtime";
                sqlparam[5] = "desc";

            }
            else if (ddlOrdertype.SelectedItem.Text == "最早操作")
            {
                sqlparam[3] = "logtime";
                sqlparam[5] = "asc";
            }
            else if (ddlOrdertype.SelectedItem.Text == "版主(成员名)")
            {
                sqlparam[3] = "loguser";
                sqlparam[5] = "asc";
            }
            else if (ddlOrdertype.SelectedItem.Text == "版主(成员ID)")
            {
                sqlparam[3] = "loguid";
                sqlparam[5] = "asc";
            }
            else if (ddlOrdertype.SelectedItem.Text == "操作类型")
            {
                sqlparam[3] = "admlog";
                sqlparam[5] = "asc";
            }


            // A new order starts again from page 1, because the old index refers to the old order.
            CurrentPicListPageIndex = 1;
            ShowList(CurrentPicListPageIndex, "");

        }

        /// <summary>
        /// Code and text pair bound to ddlOrdertype through its Code and Text properties.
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
                get { return this.mCode; }
                set { this.mCode = value; }
            }
            public string Text
            {
                get { return this.mText; }
                set { this.mText = value; }
            }
        }
    }
}
