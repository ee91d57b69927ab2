/*
 * Lets a moderator view and replace the site's single `_entguard` record, which holds a question,
 * five answers and a comment. The first load and each save click run the same gates in order: the
 * `entsetopentomoderator` setting must be "true", the visitor must have an account ID of 1 or
 * more, and `GetModerator` must place that ID in one of two moderator slots before `IsModerator`
 * checks it. The first load fills the text boxes from the table's row, or from configuration
 * defaults, and a save deletes the table's rows, inserts one new row and writes an admin log
 * entry. Page state lives in ViewState-backed properties.
 */
namespace VELNORIA.Web.politics
{			
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using VELNORIA.Utility;
	using VELNORIA.Commons;
    using VELNORIA.Web.Mod;


	public class renewentguard : VELNORIA.Web.Mod.mod_page_basic
	{
        /// <summary>
        /// These protected fields are bound by ID to the page's server controls; `txtReg` is the
        /// save button, whose Click is wired in `InitializeComponent`.
        /// </summary>
        protected Label lblMsg;
        protected TextBox txtQuestion;
        protected RequiredFieldValidator rfdQuestion;
        protected TextBox txtAnswer1;
        protected RequiredFieldValidator rfvAnswer1;
        protected RegularExpressionValidator revAnswer1;
        protected TextBox txtAnswer2;
        protected RegularExpressionValidator revAnswer2;
        protected TextBox txtAnswer3;
        protected RegularExpressionValidator revAnswer3;
        protected TextBox txtAnswer4;
        protected RegularExpressionValidator revAnswer4;
        protected TextBox txtAnswer5;
        protected RegularExpressionValidator revAnswer5;
        protected TextBox Textbox1;
        protected RequiredFieldValidator Requiredfieldvalidator1;
        protected Button txtReg;
        protected TextBox txtComment;
        protected RequiredFieldValidator revComment;
        protected mod_header header;
        
        /// <summary>
        /// Holds the `moderatorelection` setting; "0" picks moderators by user type and any other
        /// value picks them by election votes.
        /// </summary>
        private string moderatorelection
        {
            get { return cMyString.NotNullStr(ViewState["moderatorelection"], "0"); }
            set { ViewState["moderatorelection"] = value; }
        }
        /// <summary>
        /// The two moderator slots use -10 as the fallback when ViewState has no value.
        /// </summary>
        private int moderatoruid1
        {
            get { return cMyString.ToInt(ViewState["moderatoruid1"], -10); }
            set { ViewState["moderatoruid1"] = value; }
        }
        private int moderatoruid2
        {
            get { return cMyString.ToInt(ViewState["moderatoruid2"], -10); }
            set { ViewState["moderatoruid2"] = value; }
        }
        /// <summary>
        /// The -1 fallback is below 1, so a missing value is treated like an anonymous visitor by
        /// the checks that follow.
        /// </summary>
        private int accountidCopy
        {
            get { return cMyString.ToInt(ViewState["accountidCopy"], -1); }
            set { ViewState["accountidCopy"] = value; }
        }
        public string accountnameCopy
        {
            get { return cMyString.NotNullStr(ViewState["accountnameCopy"],""); }
            set { ViewState["accountnameCopy"] = value; }
        }
        /// <summary>
        /// Set only when the feature switch is on; it holds an HTML fragment with a separator and
        /// the page title.
        /// </summary>
        public string entguardsetlink
        {
            get { return cMyString.NotNullStr(ViewState["entguardsetlink"], ""); }
            set { ViewState["entguardsetlink"] = value; }
        }
       		
		private void Page_Load(object sender, System.EventArgs e)
		{
            // Runs only on the first request, so postback values typed by the moderator are not
            // overwritten by stored ones.
            if (!this.IsPostBack)
            {
                this.header.selindex = "12";
                
                // The test is an exact string match, so a value such as "True" counts as off and
                // redirects.
                string entsetopentomoderator = cMyConf.ReadSetting("entsetopentomoderator", "false");
                                
                if (entsetopentomoderator=="true") 
                    entguardsetlink = "&nbsp;|&nbsp;门禁设置";
                else
                    Response.Redirect("../eventpage.aspx?code=1");


                accountidCopy = this.AccountID;
                accountnameCopy = this.AccountNickName;
                if (accountidCopy < 1)
                    Response.Redirect("../eventpage.aspx?code=41&parm1=politics/setentguard.aspx");

                // `GetModerator` must run first, because `IsModerator` only compares against the
                // slots it fills.
                GetModerator();
                if (!IsModerator(accountidCopy))
                    Response.Redirect("../eventpage.aspx?code=18");

	            Account a=new Account();
	            DataSet ds=new DataSet();
	            cMyResult re=new cMyResult();

			    string strSQL="select * from "+cMyConf.TNamePrefix+"_entguard";
				ds=a.MyExecuteDataset(strSQL);
				// Only exactly one row is used; zero rows or several rows fall back to the
				// configuration defaults below.
				if (ds.Tables[0].Rows.Count==1)
				{
                    this.txtQuestion.Text = ds.Tables[0].Rows[0]["question"].ToString();
                    this.txtAnswer1.Text = ds.Tables[0].Rows[0]["answer1"].ToString();
                    this.txtAnswer2.Text = ds.Tables[0].Rows[0]["answer2"].ToString();
                    this.txtAnswer3.Text = ds.Tables[0].Rows[0]["answer3"].ToString();
                    this.txtAnswer4.Text = ds.Tables[0].Rows[0]["answer4"].ToString();
                    this.txtAnswer5.Text = ds.Tables[0].Rows[0]["answer5"].ToString();
                    this.txtComment.Text = ds.Tables[0].Rows[0]["comment"].ToString();
				}
				else
				{
                    // The defaults supply only three answers, so answers 4 and 5 start empty.
                    string loginquestion = cMyConf.ReadSetting("loginquestion", "");
                    string loginanswer1 = cMyConf.ReadSetting("loginanswer1", "");
                    string loginanswer2 = cMyConf.ReadSetting("loginanswer2", "");
                    string loginanswer3 = cMyConf.ReadSetting("loginanswer3", "");
                    string logincomment = cMyConf.ReadSetting("logincomment", "");

                    this.txtQuestion.Text = loginquestion.Trim();
                    this.txtAnswer1.Text = loginanswer1.Trim();
                    this.txtAnswer2.Text = loginanswer2.Trim();
                    this.txtAnswer3.Text = loginanswer3.Trim();
                    this.txtAnswer4.Text = "";
                    this.txtAnswer5.Text = "";
                    this.txtComment.Text = logincomment.Trim();
				}
                // Records this session's current page for the online-user data.
                mod_web_utils.refreshonlinedata(Session.SessionID, "门禁设置");
			}
		}

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// `InitializeComponent` attaches the Load and Click handlers before `base.OnInit`, so they
		/// are in place when those events fire.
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
		///		设计器支持所需的方法 - 不要使用代码编辑器修改
		///		此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
            this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void txtReg_Click(object sender, System.EventArgs e)
		{
            // The gates are checked again here because a postback goes straight to this handler
            // without the first-load branch of `Page_Load`.
            string entsetopentomoderator = cMyConf.ReadSetting("entsetopentomoderator", "false");
            if (entsetopentomoderator != "true")
                Response.Redirect("../eventpage.aspx?code=1");

            accountidCopy = this.AccountID;
            accountnameCopy = this.AccountNickName;
            if (accountidCopy < 1)
                Response.Redirect("../eventpage.aspx?code=41&parm1=politics/setentguard.aspx");

            GetModerator();
            if (!IsModerator(accountidCopy))
                Response.Redirect("../eventpage.aspx?code=18");

            Account account = new Account();
            cMyResult re = new cMyResult();

            // The delete and insert are sent as one batch, so after a successful save the table
            // holds the single row that `Page_Load` expects. Text values pass through `ToDBStr`,
            // the account ID is an int, and the time comes from the database server.
            string strSQL = " delete " + cMyConf.TNamePrefix + "_entguard";
            strSQL += " insert " + cMyConf.TNamePrefix + "_entguard (question,answer1,answer2,answer3,answer4,answer5,comment,renewuid,renewtime)";
            strSQL += " values ('" + cMyString.ToDBStr(this.txtQuestion.Text.Trim());
            strSQL += "','" + cMyString.ToDBStr(this.txtAnswer1.Text.Trim());
            strSQL += "','" + cMyString.ToDBStr(this.txtAnswer2.Text.Trim());
            strSQL += "','" + cMyString.ToDBStr(this.txtAnswer3.Text.Trim());
            strSQL += "','" + cMyString.ToDBStr(this.txtAnswer4.Text.Trim());
            strSQL += "','" + cMyString.ToDBStr(this.txtAnswer5.Text.Trim());
            strSQL += "','" + cMyString.ToDBStr(this.txtComment.Text.Trim());
            strSQL += "'," + this.accountidCopy + ",getdate())";
            re = account.MyExecuteNonQuery(strSQL);
            if (re.HasError)
                Response.Redirect("../eventpage.aspx?code=13");
            else
            {
                // The log line holds at most the first 20 characters of the question, as cut by
                // `getmsgleftstr`.
                string logstr = "更新门禁问答（问:" + mod_web_utils.getmsgleftstr(this.txtQuestion.Text.Trim(), 20) + "）";
                strSQL = " insert into " + cMyConf.TNamePrefix + "_admlog (admlog,loguid,loguser,logtime) values ('"
                    + cMyString.ToDBStr(logstr) + "'," + this.accountidCopy + ",'" + cMyString.ToDBStr(this.accountnameCopy) + "',getdate())";

                re = account.MyExecuteNonQuery(strSQL);
                if (re.HasError)
                    Response.Redirect("../eventpage.aspx?code=13");

                // The success redirect comes only after both the save and the log insert finish
                // without error.
                Response.Redirect("../eventpage.aspx?code=42");
            }
            mod_web_utils.refreshonlinedata(Session.SessionID, "门禁设置");
			
		}


        /// <summary>
        /// Returns true only for a positive uid that equals one of the two slots filled by
        /// `GetModerator`.
        /// </summary>
        public bool IsModerator(int uid)
        {
            
            if (uid > 0)
                if (uid == this.moderatoruid1 || uid == this.moderatoruid2)
                    return true;

            return false;
        }

        private void GetModerator()
        {

            this.moderatorelection = cMyConf.ReadSetting("moderatorelection", "0");
            string tempstr = cMyConf.ReadSetting("votethreshold_moderator", "0");
            // A setting that is not numeric makes `Convert.ToInt32` throw; negative values are
            // clamped to 0.
            int votethreshold_moderator = System.Convert.ToInt32(tempstr);
            if (votethreshold_moderator < 0) votethreshold_moderator = 0;

            tempstr = cMyConf.ReadSetting("timewindow_hour_politicalrights", "0");
            int timewindow_hour_politicalrights = System.Convert.ToInt32(tempstr);
            if (timewindow_hour_politicalrights < 0) timewindow_hour_politicalrights = 0;


            Account a = new Account();
            DataSet ds = new DataSet();
            cMyResult re = new cMyResult();


            string strSQL = "";
            // Without elections, the moderators are the two earliest-registered users with
            // usertype 2.
            if (this.moderatorelection == "0")
                strSQL = " select top 2 * from " + cMyConf.TNamePrefix + "_user where usertype=2 order by regtime";
            else
            {
                // With elections, vote counts and the last vote time per candidate are
                // outer-joined to users, so users with no votes get vcnt 0. Only users registered
                // at least the configured number of hours ago are kept.
                strSQL = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
                strSQL += " from " + cMyConf.TNamePrefix + "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from " + cMyConf.TNamePrefix + "_election group by candiuid) c";
                strSQL += " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=" + timewindow_hour_politicalrights;
                // The sort key is a string: `str(1000+votes)` gives fixed-width digits, so the
                // text order follows the vote count. For example, 12 votes gives "1012", which
                // sorts above "1005" for 5 votes. Ties are ordered by the time since the last
                // vote, largest first.
                strSQL += " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
                // The threshold filters the two rows after they are chosen. With a threshold of 3
                // and top counts of 5 and 2, only one moderator is found and the second slot stays
                // -10.
                strSQL += " where vcnt>=" + votethreshold_moderator;

            }
            ds = a.MyExecuteDataset(strSQL);
            // A slot with no matching row is set back to -10, so a uid kept in ViewState from an
            // earlier request does not stay a moderator. IsModerator never matches -10, because
            // it only accepts uid > 0.
            this.moderatoruid1 = -10;
            this.moderatoruid2 = -10;
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Row order from the query decides the slots: the first row fills slot 1 and the
                // second row, if there is one, fills slot 2.
                this.moderatoruid1 = int.Parse(ds.Tables[0].Rows[0]["userid"].ToString());
                if (ds.Tables[0].Rows.Count > 1)
                    this.moderatoruid2 = int.Parse(ds.Tables[0].Rows[1]["userid"].ToString());
            }
        }
	}
}
