/*
 * Lists all registered members with a member count and a sort selector. The first load fills the
 * sort dropdown, binds every user row with the newest registration first, and refreshes the
 * session's online status. A later selection change reruns the user query in the chosen order and
 * rebinds. The public Get* methods turn raw row values into display text, and hide profile text
 * and contact details when AccountID is not positive.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using VELNORIA.Utility;
using VELNORIA.Commons;

using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
	/// <summary>
	/// addressbook 的摘要说明。
	/// </summary>
	public class addressbook : mod_page_basic
	{
        protected System.Web.UI.WebControls.Repeater dlAddress;
        protected System.Web.UI.WebControls.Label lblStatinfo;
        protected System.Web.UI.WebControls.DropDownList ddlOrdertype;
        protected VELNORIA.Web.Mod.mod_header header;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // 在此处放置用户代码以初始化页面
            if (!IsPostBack)
            {
                header.selindex = "2";

                // 绑定下拉列表
                System.Collections.ArrayList alManage = new System.Collections.ArrayList();
                // The change handler picks the sort order by comparing the item Text, not the
                // Code, so a label edited here must be edited there too; otherwise that choice
                // gets no ORDER BY.
                alManage.Add(new ManageItem("1", "最新注册"));
                alManage.Add(new ManageItem("2", "最近登陆"));
                alManage.Add(new ManageItem("3", "成员名称"));
                ddlOrdertype.DataSource = alManage;
                ddlOrdertype.DataTextField = "Text";
                ddlOrdertype.DataValueField = "Code";
                ddlOrdertype.DataBind();
                ddlOrdertype.Items[0].Selected = true;

                // 开始
                Account act = new Account();
                DataSet myds = new DataSet();

                string strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_user";
                int itotalcnt = act.MyExecuteScalar(strSQL);
                lblStatinfo.Text = "<span class=text-2>当前注册成员总计</span><span class=text-3>" + itotalcnt +
                    "</span><span class=text-2>人</span>";

                strSQL = " select * from " + cMyConf.TNamePrefix + "_user order by regtime desc";
                myds = act.MyExecuteDataset(strSQL);
                DataView dvModeList1 = myds.Tables[0].DefaultView;
                dlAddress.DataSource = dvModeList1;
                dlAddress.DataBind();

                // 更新在线状态===
                VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(this.Session.SessionID, "电话本");
            }
        }
        /// <summary>
        /// Code/text pair used as the dropdown's data source; DataBind reads the properties named
        /// in DataTextField and DataValueField, so renaming Text or Code breaks the binding.
        /// </summary>
        public class ManageItem
        {
            public ManageItem(string code, string text)
            {
                mCode = code;
                mText = text;
            }
            private string mCode;
            private string mText;
            public string Code
            {
                get
                {
                    return mCode;
                }
                set
                {
                    mCode = value;
                }
            }
            public string Text
            {
                get
                {
                    return mText;
                }
                set
                {
                    mText = value;
                }
            }
        }

		#region Web 窗体设计器生成的代码
		protected override void OnInit(EventArgs e)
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
            this.ddlOrdertype.SelectedIndexChanged += new System.EventHandler(this.ddlOrdertype_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        /// <summary>
        /// Rebuilds the whole member list on each selection change, because this class keeps no
        /// DataSet from the first load.
        /// </summary>
        private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Account act = new Account();
            DataSet myds = new DataSet();
            cMyResult myret = new cMyResult();

            string strSQL = " select * from " + cMyConf.TNamePrefix + "_user";
            // Newest registration and latest login sort descending. Member name sorts ascending on
            // the name with lastlogin appended as a 23-character style-21 string, so equal names
            // are ordered by earlier login first. A text matching none of the three leaves the
            // query unsorted.
            if (ddlOrdertype.SelectedItem.Text == "最新注册")
                strSQL = strSQL + " order by regtime desc";
            else if (ddlOrdertype.SelectedItem.Text == "最近登陆")
                strSQL = strSQL + " order by lastlogin desc";
            else if (ddlOrdertype.SelectedItem.Text == "成员名称")
                strSQL = strSQL + " order by username+convert(varchar(23),lastlogin,21) asc";
            myds = act.MyExecuteDataset(strSQL);
            DataView dvModeList1 = myds.Tables[0].DefaultView;
            dlAddress.DataSource = dvModeList1;
            dlAddress.DataBind();
            
            // 更新在线状态===
            VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(this.Session.SessionID, "电话本");
        }
        /// <summary>
        /// The value's string form is parsed with the current time as the fallback, so an
        /// unparseable value shows today's date, in the server culture's short format.
        /// </summary>
        public string GetShortDT(object objDT)
        {
            string rstr = cMyString.ToDateTime(objDT.ToString(), DateTime.Now).ToShortDateString();
            return rstr;
        }
        /// <summary>
        /// Falls back to noimg.jpg when the row has no file name and also when that file is missing
        /// or zero bytes on disk. For example, an empty a.jpg yields "images/member/noimg.jpg". The
        /// check uses the physical path, while the return value is relative.
        /// </summary>
        public string GetUserImageUrl(object objImageFileName)
        {
            string filename = cMyString.NotNullStr(objImageFileName, "");
            if (filename == "")
                filename = "noimg.jpg";
            string fullpathfilename = Server.MapPath(Request.ApplicationPath + "/images/member/" + filename);
            System.IO.FileInfo tfile = new System.IO.FileInfo(fullpathfilename);
            if (!tfile.Exists || tfile.Length == 0)
                filename = "noimg.jpg";
            return "images/member/" + filename;
        }
        public string GetFormatText(object objText)
        {
            string rstr;
            // Visitors with AccountID 0 or less get the login-only notice. For others, blank text
            // gets a fixed placeholder, and any other text is end-trimmed, then passed through
            // HTMLFormat and url_enable.
            if (AccountID > 0)
                if (objText.ToString().Trim() == "")
                    rstr = "一句两句说不清楚。";
                else
                    rstr = mod_web_utils.url_enable(cMyString.HTMLFormat(objText.ToString().TrimEnd()));
            else
                rstr = "<span class=text-dark>仅对登陆用户开放</span>";
            return rstr;
        }
        /// <summary>
        /// Email and IM account are HTML-encoded, and each gets a break only when non-empty; the
        /// encoded phone follows with no break. For example, "x", "" and "123" give
        /// "x&lt;br&gt;123".
        /// </summary>
        public string GetContactInfo(object email, object imaccount, object tel)
        {
            string rstr = "";
            if (AccountID > 0)
            {
                rstr = HttpUtility.HtmlEncode(email.ToString().Trim());
                if (email.ToString().Trim() != "")
                    rstr = rstr + "<br>";
                rstr = rstr + HttpUtility.HtmlEncode(imaccount.ToString().Trim());
                if (imaccount.ToString().Trim() != "")
                    rstr = rstr + "<br>";
                rstr = rstr + HttpUtility.HtmlEncode(tel.ToString().Trim());
            }
            else
                rstr = "<span class=text-dark>仅对登陆用户开放</span>";
            return rstr;
        }
    }
}
