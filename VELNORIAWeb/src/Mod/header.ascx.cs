/*
 * Builds the site header HTML on a page's first request and keeps it in ViewState-backed
 * properties. Page_Load reads site and election settings, counts users, and for the configured
 * cycle decides whether today is an election day, deleting earlier votes then and showing a
 * countdown just before. It then queries up to two leading vote-getters as moderators, highlights
 * the menu entry chosen by selindex, and assembles title, login links and menu into headinfo.
 * Visitors who are not logged in or have rank 0 or below are redirected, as is every visitor when
 * elections are switched off.
 */
namespace VELNORIA.Web.Mod
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using VELNORIA.Utility;
    using VELNORIA.Commons;
    public class mod_header : mod_basic
    {
        protected System.Web.UI.WebControls.Label lbl1;
        protected System.Web.UI.WebControls.Label lbl2;
        protected System.Web.UI.WebControls.Label lbl3;
        protected System.Web.UI.WebControls.Label lbl5;
        protected System.Web.UI.WebControls.Label lbl6;
        protected System.Web.UI.WebControls.Label lbl4;
        protected System.Web.UI.WebControls.Label lbl8;
        protected System.Web.UI.WebControls.Label lbl7;

        /// <summary>
        /// Can be set by the hosting page before Load to pick the highlighted menu entry. Values
        /// "1" to "12" match the switch in Page_Load, and any other value highlights nothing.
        /// </summary>
        public string selindex = "1";
        /// <summary>
        /// These settings live in ViewState because Page_Load skips the rebuild on postback. The
        /// settings-backed getters fall back to the same defaults that the configuration reads
        /// below use.
        /// </summary>
        private string websitetitle1 { get { return cMyString.NotNullStr(ViewState["websitetitle1"], "网站标题1"); } set { ViewState["websitetitle1"] = value; } }
        private string websitetitle2 { get { return cMyString.NotNullStr(ViewState["websitetitle2"], "网站标题2"); } set { ViewState["websitetitle2"] = value; } }
        private string moderatorelection { get { return cMyString.NotNullStr(ViewState["moderatorelection"], "0"); } set { ViewState["moderatorelection"] = value; } }
        private string moderatorinfo { get { return cMyString.NotNullStr(ViewState["moderatorinfo"], ""); } set { ViewState["moderatorinfo"] = value; } }
        private string electioncycle { get { return cMyString.NotNullStr(ViewState["electioncycle"], "w"); } set { ViewState["electioncycle"] = value; } }
        private int electionday { get { return cMyString.ToInt(ViewState["electionday"],5); } set { ViewState["electionday"] = value; } }
        private string electionclear { get { return cMyString.NotNullStr(ViewState["electionclear"], "false"); } set { ViewState["electionclear"] = value; } }
        public string headinfo { get { return cMyString.NotNullStr(ViewState["headinfo"], ""); } set { ViewState["headinfo"] = value; } }
        public string regcode { get { return cMyString.NotNullStr(ViewState["regcode"], ""); } set { ViewState["regcode"] = value; } }
        /// <summary>
        /// Row count of the user table, later compared with the licensed count to decide whether
        /// the banner frame is added.
        /// </summary>
        private int curusercount { get { return cMyString.ToInt(ViewState["curusercount"], 0); } set { ViewState["curusercount"] = value; } }
        private void Page_Load(object sender, System.EventArgs e)
        {
            // All work runs on the first request only; on postback headinfo and the other
            // properties come back from ViewState.
            if (!IsPostBack)
            {
                string logininfo = "";
                // Every menu entry starts with class button1, and the selindex switch below swaps
                // exactly one of them to button2.
                string forgetpwdbutton = "button1";
                string enablebutton = "button1";
                string registbutton = "button1";
                string msgboardbutton = "button1";
                string menuinfo = "";
                string guessbutton = "button1";
                string contactsbutton = "button1";
                string songlistbutton = "button1";
                string selfdescbutton = "button1";
                string silkmagzbutton = "button1";
                string billindexbutton = "button1";
                string glossarybutton = "button1";
                string electionbutton = "button1";
                websitetitle1 = VELNORIA.Utility.cMyConf.ReadSetting("websitetitle1", "网站标题1");
                websitetitle2 = VELNORIA.Utility.cMyConf.ReadSetting("websitetitle2", "网站标题2");
                moderatorelection = VELNORIA.Utility.cMyConf.ReadSetting("moderatorelection", "0");
                string votethreshold_str = VELNORIA.Utility.cMyConf.ReadSetting("votethreshold_moderator","0");
                // Convert.ToInt32 throws on non-numeric text, so the setting must be an integer.
                // Negatives are clamped to 0, which means no minimum vote count.
                int votethreshold = Convert.ToInt32(votethreshold_str);
                votethreshold = (votethreshold < 0) ? 0 : votethreshold;
                string regexistreshold_str = VELNORIA.Utility.cMyConf.ReadSetting("timewindow_hour_politicalrights", "0");
                // Hours a user must have been registered to appear as a moderator. A negative
                // setting becomes 0, letting every user qualify.
                int regexistreshold = Convert.ToInt32(regexistreshold_str);
                regexistreshold = (regexistreshold < 0) ? 0 : regexistreshold;
                regcode = VELNORIA.Utility.cMyConf.ReadSetting("registrationcode", "");
                electionclear = VELNORIA.Utility.cMyConf.ReadSetting("electionclear", "false");
                electioncycle = VELNORIA.Utility.cMyConf.ReadSetting("electioncycle", "w");
                string electionday_str = VELNORIA.Utility.cMyConf.ReadSetting("electionday", "5");
                // This value is clamped to 1..7 only inside the weekly branch; the monthly cycles
                // ignore it.
                electionday = Convert.ToInt32(electionday_str);
                string electiontip = "";
                string electionday_for_date = "";
                int lastday=0;
                // The licensed user count drives both the colour of the registration mark and,
                // further down, whether the banner frame is shown.
                int lic_user_cnt = mod_web_utils.getlicusernumber(this.regcode, this.websitetitle1);
                string reg_info5title = "";
                string reg_info5tip = "";
                reg_info5title = "晨光同学录(v081014)";
                reg_info5title += ": ";
                // A positive count puts text like ": 50-user License" in the tooltip with a green
                // mark. Zero or less shows the free-software text with a black mark.
                if (lic_user_cnt > 0)
                {
                    reg_info5title += lic_user_cnt;
                    reg_info5title += "-user License";
                    reg_info5tip = "<span title='"+reg_info5title+"' style='font-size:14px;color:#0c0'><sup> &reg;</sup></span>";
                }
                else
                {
                    reg_info5title += "免费Web2.0软件";
                    reg_info5tip = "<span title='"+reg_info5title+"' style='font-size:14px;color:#000'><sup> &reg;</sup></span>";
                }

                VELNORIA.Commons.Account loginactdb = new VELNORIA.Commons.Account();
                              
                DataSet loginactds = new DataSet();

                cMyResult loginactret = new cMyResult();

                string sqlstr = "";

                // TNamePrefix is the table-name prefix shared by every query here, so a prefix "x"
                // gives tables x_user and x_election.
                sqlstr = " select count(*) from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user";
                this.curusercount = loginactdb.MyExecuteScalar(sqlstr);
                   

                   // "0" disables moderator elections. Any other value enables them, and the else
                   // branch below redirects to event code 34.
                   if (moderatorelection != "0")
                    {
                        if (electioncycle == "m" || electioncycle == "1m")
                        {
                            // Election days are the days after lastday. If GetLastdayOfMonth
                            // returns 30, lastday is 27 and days 28 to 30 are election days.
                            lastday = mod_web_utils.GetLastdayOfMonth() - 3;
                            if (System.DateTime.Now.Day > lastday)
                            {
                                electiontip = "&nbsp;&nbsp;" + "(<a href='" + PathPrefix + "/politics/election.aspx'><span class=text-electionday>今天选举日</span></a>)";
                                // Adding lastday + 1 - Day days lands on the first election day
                                // from anywhere in the window. On day 29 with lastday 27 it adds
                                // -1, giving day 28's date, so only votes cast before the window
                                // are older than this cutoff.
                                electionday_for_date = System.DateTime.Now.AddDays(lastday + 1 - System.DateTime.Now.Day).ToString("yyyy-MM-dd");
                                // "true" clears every earlier vote. Any other value clears only
                                // votes for candidates whose user row has usertype 0, leaving
                                // votes for other user types in place.
                                if (electionclear == "true")
                                {
                                    sqlstr = "select count(*) from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                    // Counting first skips the delete once the old votes are gone,
                                    // so later loads within the window run only the count.
                                    if (loginactdb.MyExecuteScalar(sqlstr) > 0)
                                    {
                                        sqlstr = "delete " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                        loginactret = loginactdb.MyExecuteNonQuery(sqlstr);
                                        // A failed delete sends the visitor to event code 13.
                                        // Response.Redirect ends the response, so the header is
                                        // not built.
                                        if (loginactret.HasError)
                                            Response.Redirect(PathPrefix + "/eventpage.aspx?code=13");
                                    }

                                }
                                else
                                {
                                    sqlstr = " select count(*) from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                    sqlstr = sqlstr + " and candiuid in (select userid from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user where usertype=0)";
                                    if (loginactdb.MyExecuteScalar(sqlstr) > 0)
                                    {
                                        sqlstr = "delete " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                        sqlstr = sqlstr + " and candiuid in (select userid from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user where usertype=0)";
                                        loginactret = loginactdb.MyExecuteNonQuery(sqlstr);
                                        if (loginactret.HasError)
                                            Response.Redirect(PathPrefix + "/eventpage.aspx?code=13");
                                    }
                                }


                            }
                            else
                            {
                                // The countdown shows in the three days before the window. With
                                // lastday 27, days 25, 26 and 27 show 3, 2 and 1 days, and day 24
                                // shows nothing.
                                if (lastday- System.DateTime.Now.Day <3)
                                    electiontip = "&nbsp;&nbsp;" + "(距选举日<span class=text-alert>" + (lastday - System.DateTime.Now.Day +1) + "</span>天</a>)";
                            }
                        }
                        else if (electioncycle == "2m")
                        {
                            //2月份，4月份，6月份，8月份，10月份，12月份为复数月份
                            int ind = System.DateTime.Now.Month;
                            lastday = mod_web_utils.GetLastdayOfMonth() - 3;
                            // Odd months get neither a tip nor any vote cleanup.
                            if ((ind % 2) == 0)
                            {
                                if (System.DateTime.Now.Day > lastday)
                                {
                                    electiontip = "&nbsp;&nbsp;" + "(<a href='" + PathPrefix + "/politics/election.aspx'><span class=text-electionday>今天选举日</span></a>)";
                                    electionday_for_date = System.DateTime.Now.AddDays(lastday +1- System.DateTime.Now.Day).ToString("yyyy-MM-dd");
                                    if (electionclear == "true")
                                    {
                                        sqlstr = "select count(*) from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                        if (loginactdb.MyExecuteScalar(sqlstr) > 0)
                                        {
                                            sqlstr = "delete " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                            loginactret = loginactdb.MyExecuteNonQuery(sqlstr);
                                            if (loginactret.HasError)
                                                Response.Redirect(PathPrefix + "/eventpage.aspx?code=13");
                                        }

                                    }
                                    else
                                    {
                                        sqlstr = "select count(*) from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                        sqlstr = sqlstr + " and candiuid in (select userid from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user where usertype=0)";
                                        if (loginactdb.MyExecuteScalar(sqlstr) > 0)
                                        {
                                            sqlstr = "delete " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                            sqlstr = sqlstr + " and candiuid in (select userid from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user where usertype=0)";
                                            loginactret = loginactdb.MyExecuteNonQuery(sqlstr);
                                            if (loginactret.HasError)
                                                Response.Redirect(PathPrefix + "/eventpage.aspx?code=13");
                                        }
                                    }
                                }
                                else if (lastday - System.DateTime.Now.Day < 3)
                                    electiontip = "&nbsp;&nbsp;" + "(距选举日<span class=text-alert>" + (lastday - System.DateTime.Now.Day +1) + "</span>天</a>)";
                            }
                        }
                        else if (electioncycle == "w" || electioncycle == "1w")
                        {
                            // The clamp keeps electionday within 1..7 before the modular distance
                            // below.
                            electionday = (electionday < 1) ? 1 : electionday;
                            electionday = (electionday > 7) ? 7 : electionday;
                            // cntday is (electionday minus today's number) wrapped into 0..6,
                            // where GetDayOfWeek supplies today's number from the DayOfWeek name.
                            // With electionday 5 and today numbered 3 it is (12 - 3) % 7 = 2;
                            // today numbered 6 gives 6. Adding 7 keeps the left side non-negative
                            // before the %.
                            int cntday = ((electionday + 7) - mod_web_utils.GetDayOfWeek(System.DateTime.Now.DayOfWeek.ToString())) % 7;
                            if (cntday == 0)
                            {
                                electiontip = "&nbsp;&nbsp;" + "(<a href='" + PathPrefix + "/politics/election.aspx'><span class=text-electionday>今天选举日</span></a>)";
                                // In the weekly cycle the election lasts one day, so the cutoff is
                                // today and votes from any earlier day are cleared.
                                electionday_for_date = System.DateTime.Now.ToString("yyyy-MM-dd");
                                if (electionclear == "true")
                                {
                                    sqlstr = "select count(*) from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                    if (loginactdb.MyExecuteScalar(sqlstr) > 0)
                                    {
                                        sqlstr = "delete " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                        loginactret = loginactdb.MyExecuteNonQuery(sqlstr);
                                        if (loginactret.HasError)
                                            Response.Redirect(PathPrefix + "/eventpage.aspx?code=13");
                                    }

                                }
                                else
                                {
                                    sqlstr = "select count(*) from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                    sqlstr = sqlstr + " and candiuid in (select userid from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user where usertype=0)";
                                    if (loginactdb.MyExecuteScalar(sqlstr) > 0)
                                    {
                                        sqlstr = "delete " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election where votetime<'" + electionday_for_date + "'";
                                        sqlstr = sqlstr + " and candiuid in (select userid from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user where usertype=0)";
                                        loginactret = loginactdb.MyExecuteNonQuery(sqlstr);
                                        if (loginactret.HasError)
                                            Response.Redirect(PathPrefix + "/eventpage.aspx?code=13");
                                    }
                                }

                            }
                            else
                            {
                                // The tip shows only when the election is 1 or 2 days ahead.
                                if (cntday <= 2)
                                    electiontip = "&nbsp;&nbsp;" + "(距选举日<span class=text-alert>" + cntday + "</span>天</a>)";
                            }
                        }

                        // Takes the top two users by the ordering below, then keeps only those
                        // with at least votethreshold votes, so the result holds at most two rows
                        // and possibly none.
                        sqlstr = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
                        // Derived table c holds each candidate's vote count and latest vote time.
                        sqlstr = sqlstr + " from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from " + VELNORIA.Utility.cMyConf.TNamePrefix + "_election group by candiuid) c";
                        // *= is SQL Server's old left outer join, so users with no votes still
                        // appear, with vcnt 0 via isnull. They must also have been registered for
                        // at least regexistreshold hours.
                        sqlstr =sqlstr+ " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+regexistreshold;
                        // str(1000 + count) gives fixed-width, right-aligned text, so the text
                        // ordering follows the vote count (1005 sorts above 1002). The appended
                        // style-21 time since the last vote then orders users with equal counts.
                        sqlstr = sqlstr + " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
                        sqlstr = sqlstr + " where vcnt>=" + votethreshold;
                    }

                    else
                    {
                        // With elections off, every first request redirects to event code 34, so
                        // the header is never built in that configuration.
                        Response.Redirect(PathPrefix + "/eventpage.aspx?code=34");
                    }
                    // Execution only reaches this line with the moderator query in sqlstr, because
                    // the other path redirects.
                    loginactds = loginactdb.MyExecuteDataset(sqlstr);
            
         
              
              
                
                // Row 0 and, if present, row 1 become moderator links in query order, with names
                // HTML-encoded.
                if (loginactds.Tables[0].Rows.Count > 0)
                {
                    moderatorinfo = "<span class=text-banzhu1>版主:&nbsp;</span>";
                    moderatorinfo += "<a href='" + PathPrefix + "/getmsglist.aspx?uid=" + loginactds.Tables[0].Rows[0]["userid"].ToString() + "'><span class='text-banzhu1'>" + Server.HtmlEncode(loginactds.Tables[0].Rows[0]["username"].ToString()) + "</span></a>";
                    if (loginactds.Tables[0].Rows.Count > 1)
                        moderatorinfo += "<span class=text-banzhu1>,&nbsp;</span><a href='" + PathPrefix + "/getmsglist.aspx?uid=" + loginactds.Tables[0].Rows[1]["userid"].ToString() + "'><span class='text-banzhu1'>" + Server.HtmlEncode(loginactds.Tables[0].Rows[1]["username"].ToString()) + "</span></a>";
                    moderatorinfo = "&nbsp;&nbsp;&nbsp;" + moderatorinfo;
                }

                // The election tip is appended even when no moderator row came back, so the
                // countdown still shows.
                if (moderatorelection != "0")
                    moderatorinfo += electiontip;



                    switch (selindex)
                    {
                        case "1":
                            msgboardbutton = "button2";
                            break;
                        case "2":
                            contactsbutton = "button2";
                            break;
                        case "3":
                            registbutton = "button2";
                            break;
                        case "4":
                            enablebutton = "button2";
                            break;
                        case "5":
                            selfdescbutton = "button2";
                            break;
                        case "6":
                            guessbutton = "button2";
                            break;
                        case "7":
                            billindexbutton = "button2";
                            break;
                        case "8":
                            silkmagzbutton = "button2";
                            break;
                        case "9":
                            songlistbutton = "button2";
                            break;
                        case "10":
                            glossarybutton = "button2";
                            break;
                        case "11":
                            forgetpwdbutton = "button2";
                            break;
                        case "12":
                            electionbutton = "button2";
                            break;
                        default:
                            break;

                    }
                    // Visitors without a login are redirected to the login page and get no header.
                    if (HasLogin)
                    {
                        string interval_online = VELNORIA.Utility.cMyConf.ReadSetting("timeout_minute_online", "5");
                        // int.Parse throws on a non-numeric setting. Values below 1 become 1
                        // minute before online users are counted.
                        int interval = int.Parse(interval_online);
                        interval = (interval < 1) ? 1 : interval;
                        string onlineinfo = "<span class=action-online><a href='" + PathPrefix + "/useronline.aspx'><span class=text-dark>在线</span><span class=text-alert>" + mod_web_utils.getonlineusercnt(interval) + "</span><span class=text-dark>人</span></a></span>&nbsp;&nbsp;";
                        // Rank 1 gets login, register, forgot-password and leave links. A rank
                        // above 1 gets a link to the user's own message list showing the encoded
                        // nickname, plus settings and logout. Rank 0 or below is sent to the login
                        // page.
                        if (AccountRank == 1)
                            logininfo = onlineinfo + "<span class="+enablebutton+"><a href='" + PathPrefix + "/enable.aspx'>登陆</a></span> 或 <span class="+registbutton+"><a href='" + PathPrefix + "/regist.aspx'>注册</a></span>·<span class="+forgetpwdbutton+"><a href='" + PathPrefix + "/eventpage.aspx?code=15'>忘记密码</a></span>·<span class=button1><a href='" + PathPrefix + "/logout.aspx'>离开</a></span>";
                        else if (AccountRank > 1)
                            logininfo = onlineinfo + "<span class='text-dark'>[</span><a href='" + PathPrefix + "/getmsglist.aspx?uid=" + AccountID + "'><span class='text-name'>" + Server.HtmlEncode(AccountNickName) + "</span></a><span class='text-dark'>]</span>&nbsp;<span class="+selfdescbutton+"><a href='" + PathPrefix + "/editmybrief.aspx'>个人设置</a></span>·<span class='button1'><a href='" + PathPrefix + "/logout.aspx'>退出</a></span>";
                        else
                            Response.Redirect(PathPrefix + "/login.aspx");
                        // The moderator names and election tip follow the login links on the same
                        // line.
                        logininfo += moderatorinfo;
                        // Each menu entry's class is the button1 or button2 value chosen by the
                        // selindex switch.
                        menuinfo = "<span class="+msgboardbutton+"><a href='" + PathPrefix + "/default.aspx'>留言板</a></span>&nbsp;|&nbsp;";
                        menuinfo += "<span class="+contactsbutton+"><a href='" + PathPrefix + "/addressbook.aspx'>电话本</a></span>&nbsp;|&nbsp;";
                        menuinfo += "<span class="+guessbutton+"><a href='" + PathPrefix + "/whoami.aspx'>猜猜看</a></span>&nbsp;|&nbsp;";
                        menuinfo += "<span class="+songlistbutton+"><a href='" + PathPrefix + "/songlist.aspx'>音乐厅</a></span>&nbsp;|&nbsp;";
                        menuinfo += "<span class="+silkmagzbutton+"><a href='" + PathPrefix + "/silkmagz.aspx'>丝刊</a></span>&nbsp;|&nbsp;";
                        menuinfo += "<span class="+billindexbutton+"><a href='" + PathPrefix + "/billindex.aspx'>表决</a></span>&nbsp;|&nbsp;";
                        menuinfo += "<span class="+glossarybutton+"><a href='" + PathPrefix + "/glossary.aspx'>词汇表</a></span>&nbsp;|&nbsp;";
                        menuinfo += "<span class="+electionbutton+"><a href='" + PathPrefix + "/politics/election.aspx'>站务</a></span>";
                        headinfo = "";
                        // A banner frame is added above the header when the user count exceeds the
                        // licensed count, so with a licensed count of 0 any site with users shows
                        // it.
                        if (this.curusercount > lic_user_cnt)
                        {
                            headinfo += "<table style='margin-top:10px;' border=1 bordercolor=#666677 width=758 height=80 cellpadding=3 cellspacing=0><tr><td>";
                            headinfo += "<iframe border=0 frameborder=0 align=middle scrolling=no marginheight=0 marginwidth=0 width=752 height=74 src='http://www.classbook.example/ad' name=ad></iframe>";
                            headinfo += "</td></tr></table>";
                        }
                        // The header table puts the titles and registration mark on the left and
                        // the login line and menu on the right.
                        headinfo += "<table id=pageheader><tr><td>";
                        headinfo += "<div class=block-logoword>";
                        headinfo += "<span class=websitetitle1>" + websitetitle1 + "</span>" + reg_info5tip + "<br>";
                        headinfo += "<span class=websitetitle2>" + websitetitle2 + "</span>";
                        headinfo += "</div></td><td>";
                        headinfo += "<div class=block-pagemenu>";
                        headinfo += "<span class=text-5>" + logininfo + "</span><br>";
                        headinfo += menuinfo;
                        headinfo += "</div></td></tr></table>";
                    }
                    else
                        Response.Redirect(PathPrefix + "/login.aspx");
                
            }

        }
        /// <summary>
        /// Runs InitializeComponent during Init so that Page_Load is attached to Load.
        /// </summary>
        override protected void OnInit(System.EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
