/*
 * Lets a moderator merge one member's content into another member and then delete the first. The
 * first load reads "from" and "to" from the query and redirects away unless four things hold: the
 * caller is logged in and is one of the moderators found by GetModerator, the source exists and
 * registered within the configured hour window, and managementmode is "1". With a positive "to"
 * and an action token, it counts the source's rows, moves or deletes them in one batch, logs the
 * merge and redirects. Otherwise it lists every other member with per-table counts and merge
 * links. Values needed while binding are kept in ViewState-backed properties.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using VELNORIA.Utility;
using VELNORIA.Commons;

using VELNORIA.Web.Mod;

namespace VELNORIA.Web.politics
{
	/// <summary>
	/// usermigrate 的摘要说明。
	/// </summary>
	public class usermigrate : mod_page_basic
	{
        protected System.Web.UI.WebControls.Label lblMsg;
        protected System.Web.UI.WebControls.Label lblStatinfo;
        protected System.Web.UI.WebControls.Repeater dlUserlist;
        protected VELNORIA.Web.Mod.mod_header header;

        /// <summary>
        /// Reads "0" until GetModerator copies the moderatorelection setting here. "0" means the
        /// moderators are the two earliest registered usertype 2 members; any other value means
        /// they are chosen by election votes.
        /// </summary>
        private string moderatorelection
        {
            get
            {
                return cMyString.NotNullStr(ViewState["moderatorelection"], "0");
            }
            set
            {
                ViewState["moderatorelection"] = value;
            }
        }
        /// <summary>
        /// Defaults to -10 when no moderator was found, which IsModerator can never match since it
        /// only compares positive uids; moderatoruid2 works the same way.
        /// </summary>
        private int moderatoruid1
        {
            get
            {
                return cMyString.ToInt(ViewState["moderatoruid1"], -10);
            }
            set
            {
                ViewState["moderatoruid1"] = value;
            }
        }
        private int moderatoruid2
        {
            get
            {
                return cMyString.ToInt(ViewState["moderatoruid2"], -10);
            }
            set
            {
                ViewState["moderatoruid2"] = value;
            }
        }

        /// <summary>
        /// Source member's name and id are set in Page_Load before the list is bound, because
        /// GetActionLink reads both for every row; fromuid reads -1 when unset.
        /// </summary>
        private string fromuser
        {
            get
            {
                return cMyString.NotNullStr(ViewState["fromuser"], "");
            }
            set
            {
                ViewState["fromuser"] = value;
            }
        }
        private int fromuid
        {
            get
            {
                return cMyString.ToInt(ViewState["fromuid"], -1);
            }
            set
            {
                ViewState["fromuid"] = value;
            }
        }
        /// <summary>
        /// Number of hours after the source member's registration during which a merge is allowed.
        /// It is read from timewindow_hour_killuser and clamped to 0 or more.
        /// </summary>
        private int rmusertimewindow
        {
            get
            {
                return cMyString.ToInt(ViewState["rmusertimewindow"], 0);
            }
            set
            {
                ViewState["rmusertimewindow"] = value;
            }
        }
        private int accountidCopy
        {
            get
            {
                return cMyString.ToInt(ViewState["accountidCopy"], -1);
            }
            set
            {
                ViewState["accountidCopy"] = value;
            }
        }

        /// <summary>
        /// Empty unless the entsetopentomoderator setting is exactly "true", in which case
        /// Page_Load stores an extra menu link here as raw HTML.
        /// </summary>
        public string entguardsetlink
        {
            get
            {
                return cMyString.NotNullStr(ViewState["entguardsetlink"], "");
            }
            set
            {
                ViewState["entguardsetlink"] = value;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // 在此处放置用户代码以初始化页面
            if (!IsPostBack)
            {
                // 初始化系统菜单
                header.selindex = "12";

                // 初始化后台管理公用菜单
                string entsetopentomoderator = cMyConf.ReadSetting("entsetopentomoderator", "false");
                if (entsetopentomoderator == "true")
                    entguardsetlink = "&nbsp;|&nbsp;<a href='setentguard.aspx'>门禁设置</a>";
        
                // 获取可操作性时间窗口
                accountidCopy = AccountID;
                // Response.Redirect with only a URL ends the current response, so each redirect in
                // this method stops the checks after it.
                if (accountidCopy < 1)
                    Response.Redirect("../enable.aspx?frompage=politics/election.aspx");
                string rmusertimewindowraw = cMyConf.ReadSetting("timewindow_hour_killuser", "0");
                // Convert.ToInt32 throws on a non-numeric setting. A negative value becomes 0, and
                // the window check below then rejects nearly every source.
                rmusertimewindow = Convert.ToInt32(rmusertimewindowraw);
                rmusertimewindow = (rmusertimewindow < 0) ? 0 : rmusertimewindow;

                // 开始
                Account act = new Account();
                DataSet myds = new DataSet();
                cMyResult myret = new cMyResult();
                string strSQL;
                int itotalcnt = -1;

                // 从参数获取相关参数
                fromuid = cMyString.ToInt(Request["from"], -1);
                int touid = cMyString.ToInt(Request["to"], -1);
                accountidCopy = AccountID;

                // 如果参数不合法
                if (fromuid < 1)
                    Response.Redirect("../eventpage.aspx?code=1");

                // 获取版主相关信息
                GetModerator();

                // 用户必须符合条件才能操作=>是版主
                if (!IsModerator(accountidCopy))
                    Response.Redirect("../eventpage.aspx?code=18");

                // 源用户存在才能操作
                strSQL = " select * from " + cMyConf.TNamePrefix + "_user where userid=" + fromuid;
                myds = act.MyExecuteDataset(strSQL);
                if (myds.Tables[0].Rows.Count < 1)
                    Response.Redirect("../eventpage.aspx?code=1");
                // 限定时间窗口
                DateTime fromregtime = cMyString.ToDateTime(myds.Tables[0].Rows[0]["regtime"].ToString(), DateTime.Now);
                // An unparseable regtime falls back to now, giving an age near zero that passes.
                // With a 48-hour window, a source registered 50 hours ago gives 3000 minutes >
                // 2880 and is sent to code 37 with the hour count as parm1.
                TimeSpan ts = DateTime.Now.Subtract(fromregtime);
                if (ts.TotalMinutes > rmusertimewindow * 60)
                    Response.Redirect("../eventpage.aspx?code=37&parm1=" + rmusertimewindow + "小时");
                fromuser = myds.Tables[0].Rows[0]["username"].ToString();

                // 用户必须符合条件才能操作=>人工兼容模式
                string managementmode = cMyConf.ReadSetting("managementmode", "2");
                // Only mode "1" passes; an absent setting reads as "2" and also leads to code 22.
                if (managementmode != "1")
                    Response.Redirect("../eventpage.aspx?code=22");

                // The merge runs only when a target id is given and the base page reports an
                // action token. Without them, or after a failed merge, control falls through to
                // the member list.
                if (touid > 0 && HasActionToken)
                {
                    strSQL = " select username,regtime from " + cMyConf.TNamePrefix + "_user where userid=" + touid;
                    myds = act.MyExecuteDataset(strSQL);
                    if (myds.Tables[0].Rows.Count < 1)
                        Response.Redirect("../eventpage.aspx?code=1");
                    // A source that is itself a moderator is never merged away; the target is not
                    // checked against this rule.
                    if (IsModerator(fromuid))
                        Response.Redirect("../eventpage.aspx?code=19");

                    string webmasterEmail = cMyConf.ReadSetting("webmasteremail", "webmaster's email");

                    string touser = myds.Tables[0].Rows[0]["username"].ToString();
                    DateTime toregtime = cMyString.ToDateTime(myds.Tables[0].Rows[0]["regtime"].ToString(), DateTime.Now);

                    // 寻找相关数据---统计一下用户数据数
                    strSQL = "" +
                        "  select 0 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_msgboard where postuid=" + fromuid +
                        "  union (select 1 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_feedback where postuid=" + fromuid +
                        ") union (select 2 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_whoami where postuid=" + fromuid +
                        ") union (select 3 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_myguess where postuid=" + fromuid +
                        ") union (select 4 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_bill where postuid=" + fromuid +
                        ") union (select 5 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where postuid=" + fromuid +
                        ") union (select 6 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_song where postuid=" + fromuid +
                        ") union (select 7 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_songorder where orderuid=" + fromuid +
                        ") union (select 8 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_glossary where reguid=" + fromuid +
                        ") union (select 9 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_gloref where postuid=" + fromuid +
                        ") union (select 10 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_election where candiuid=" + fromuid +
                        ") union (select 11 as item,count(*) as cnt from " + cMyConf.TNamePrefix + "_election where voteuid=" + fromuid + ") order by item";
                    // Counts are read before the batch below changes them. Each SELECT carries a
                    // distinct item number, so UNION drops nothing and the ordered result has 12
                    // rows, with row n being item n: 0 msgboard, 1 feedback, 2 whoami, 3 myguess,
                    // 4 bill, 5 vote, 6 song, 7 songorder, 8 glossary, 9 gloref, 10 votes
                    // received, 11 votes cast.
                    myds = act.MyExecuteDataset(strSQL);

                    // 迁移
                    strSQL =
                        " update " + cMyConf.TNamePrefix + "_feedback set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_msgboard set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_myguess set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_whoami set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_vote set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_bill set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_songorder set orderuid=" + touid + " where orderuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_song set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_gloref set postuid=" + touid + " where postuid=" + fromuid +
                        " update " + cMyConf.TNamePrefix + "_glossary set reguid=" + touid + " where reguid=" + fromuid +
                        " delete " + cMyConf.TNamePrefix + "_election where voteuid=" + fromuid + " or candiuid=" + fromuid +
                        " delete " + cMyConf.TNamePrefix + "_user where userid=" + fromuid;
                    // The batch reassigns the owner column in ten content tables and deletes every
                    // election row where the source voted or was a candidate. It then deletes the
                    // source's user row. If the source registered earlier, the target takes that
                    // time, so the merged member keeps the older date; it is written as DateTime's
                    // string form in the server culture.
                    if (fromregtime < toregtime)
                        strSQL = strSQL + " update " + cMyConf.TNamePrefix + "_user set regtime='" + fromregtime +
                            "' where userid=" + touid;
                    myret = act.MyExecuteNonQuery(strSQL);
                    // On failure, lblMsg shows the error, the full SQL and the configured
                    // webmaster email, and the page goes on to build the member list below.
                    if (myret.HasError)
                    {
                        lblMsg.Text = "<br>合并用户时发生异常：<br><br>" + myret.Message;
                        lblMsg.Text += "<br><br>strSQL is: " + strSQL;
                        lblMsg.Text += "<br><br>烦请将以上信息发送至 " + webmasterEmail + "，以便尽快解决问题．谢谢！<br><br>";
                    }
                    else
                    {
                        // 操作成功 记录日志
                        string optdesc = "合并成员（" + fromuser + "（id:" + fromuid + "））相关数据";
                        // Rows 0 to 9 give the per-table numbers in item order; the election
                        // counts in rows 10 and 11 are not itemised, only described as deleted.
                        optdesc += "（留言:" + myds.Tables[0].Rows[0]["cnt"].ToString();
                        optdesc += ",回应:" + myds.Tables[0].Rows[1]["cnt"].ToString();
                        optdesc += ",猜图:" + myds.Tables[0].Rows[2]["cnt"].ToString();
                        optdesc += ",猜应:" + myds.Tables[0].Rows[3]["cnt"].ToString();
                        optdesc += ",动议:" + myds.Tables[0].Rows[4]["cnt"].ToString();
                        optdesc += ",表决:" + myds.Tables[0].Rows[5]["cnt"].ToString();
                        optdesc += ",发歌:" + myds.Tables[0].Rows[6]["cnt"].ToString();
                        optdesc += ",点播:" + myds.Tables[0].Rows[7]["cnt"].ToString();
                        optdesc += ",词汇:" + myds.Tables[0].Rows[8]["cnt"].ToString();
                        optdesc += ",词注:" + myds.Tables[0].Rows[9]["cnt"].ToString();
                        optdesc += "）至成员（" + touser + "（id:" + touid + "））,前者用户ID及选票数据被删除!";

                        // Single quotes in the description and the caller's nickname are doubled
                        // so they stay inside the SQL string literals; logtime comes from the
                        // database clock.
                        strSQL = " insert into " + cMyConf.TNamePrefix +
                            "_admlog (admlog,loguid,loguser,logtime) values ('" + optdesc.Replace("'", "''") +
                            "'," + accountidCopy + ",'" + cMyString.NotNullStr(AccountNickName, "").Replace("'", "''") + "',getdate())";
                        myret = act.MyExecuteNonQuery(strSQL);
                        if (myret.HasError)
                        {
                            lblMsg.Text = "<br>记录版主操作时发生异常：<br><br>" + myret.Message;
                            lblMsg.Text += "<br><br>strSQL is: " + strSQL;
                            lblMsg.Text += "<br><br>烦请将以上信息发送至 " + webmasterEmail + "，以便尽快解决问题．谢谢！<br><br>";
                        }
                        else
                        {
                            Response.Redirect("../eventpage.aspx?code=21&parm1=" + optdesc);
                        }
                    }
                }

                // Counts every member except the source, the same set the list below shows.
                strSQL = " select count(*) from " + cMyConf.TNamePrefix + "_user where userid!=" + fromuid;
                itotalcnt = act.MyExecuteScalar(strSQL);

                lblStatinfo.Text = "<span class=text-2>点击指定用户的“合并至此”按钮，可将成员</span><span class=text-3>" + HttpUtility.HtmlEncode(fromuser) + "(id:" + fromuid +
                    ")</span><span class=text-2>" +
                    "的录内留言等相关数据合并给该用户，合并后</span><span class=text-3>" + HttpUtility.HtmlEncode(fromuser) + "(id:" + fromuid + ")</span><span class=text-2>将被删除！</span>";

                // Gives one row per member other than the source, with a count from each content
                // table. Each derived table groups one table by its owner column. The *=
                // conditions are older SQL Server outer-join syntax, so members with no rows in a
                // table get NULL there, which isnull turns into 0. Aliases: ly msgboard, hy
                // feedback, ct whoami, cy myguess, dy bill, bj vote, fg song, db songorder, ch
                // glossary, cz gloref, dp votes received, tp votes cast.
                strSQL = "select userid,username,usertype,regtime,lastlogin,isnull(depiaocnt,0) as dp,isnull(liuyancnt,0) as ly";
                strSQL = strSQL + ",isnull(huiyingcnt,0) as hy,isnull(caiyingcnt,0) as cy,isnull(caitucnt,0) as ct,isnull(dongyicnt,0) as dy";
                strSQL = strSQL + ",isnull(biaojuecnt,0) as bj,isnull(fagecnt,0) as fg,isnull(dianbocnt,0) as db,isnull(toupiaocnt,0) as tp";
                strSQL = strSQL + ",isnull(cihuicnt,0) as ch,isnull(cizhucnt,0) as cz";
                strSQL = strSQL + " from " + cMyConf.TNamePrefix + "_user u";
                strSQL = strSQL + ",(select postuid,count(*) as liuyancnt from " + cMyConf.TNamePrefix + "_msgboard group by postuid) m";
                strSQL = strSQL + ",(select postuid,count(*) as huiyingcnt from " + cMyConf.TNamePrefix + "_feedback group by postuid) f";
                strSQL = strSQL + ",(select postuid,count(*) as caitucnt from " + cMyConf.TNamePrefix + "_whoami group by postuid) w";
                strSQL = strSQL + ",(select postuid,count(*) as caiyingcnt from " + cMyConf.TNamePrefix + "_myguess group by postuid) g";
                strSQL = strSQL + ",(select postuid,count(*) as dongyicnt from " + cMyConf.TNamePrefix + "_bill group by postuid) b";
                strSQL = strSQL + ",(select postuid,count(*) as biaojuecnt from " + cMyConf.TNamePrefix + "_vote group by postuid) v";
                strSQL = strSQL + ",(select postuid,count(*) as fagecnt from " + cMyConf.TNamePrefix + "_song group by postuid) s";
                strSQL = strSQL + ",(select orderuid,count(*) as dianbocnt from " + cMyConf.TNamePrefix + "_songorder group by orderuid) o";
                strSQL = strSQL + ",(select reguid,count(*) as cihuicnt from " + cMyConf.TNamePrefix + "_glossary group by reguid) gl";
                strSQL = strSQL + ",(select postuid,count(*) as cizhucnt from " + cMyConf.TNamePrefix + "_gloref group by postuid) gr";
                strSQL = strSQL + ",(select candiuid,count(*) as depiaocnt from " + cMyConf.TNamePrefix + "_election group by candiuid) c";
                strSQL = strSQL + ",(select voteuid,count(*) as toupiaocnt from " + cMyConf.TNamePrefix + "_election group by voteuid) e";
                strSQL = strSQL + " where u.userid!=" + fromuid;
                strSQL = strSQL + " and u.userid*=c.candiuid and u.userid*=m.postuid and u.userid*=f.postuid and u.userid*=g.postuid";
                strSQL = strSQL + " and u.userid*=w.postuid and u.userid*=b.postuid and u.userid*=v.postuid and u.userid*=s.postuid";
                strSQL = strSQL + " and u.userid*=o.orderuid and u.userid*=gl.reguid and u.userid*=gr.postuid and u.userid*=e.voteuid";
                // str(userid) right-aligns the id in ten characters, and padding spaces sort
                // before digits. So two members named "bob" with ids 7 and 12 sort 7 first, as
                // numbers would.
                strSQL = strSQL + " order by u.username+str(userid)";

                myds = act.MyExecuteDataset(strSQL);
                DataView dv = myds.Tables[0].DefaultView;
                dlUserlist.DataSource = dv;
                dlUserlist.DataBind();

                // 更新在线状态===============
                VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID, "成员合并");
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
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        /// <summary>
        /// Builds the per-row link back to this page with from, to and the action token, which are
        /// the values the merge branch of Page_Load reads. The row's userid goes through int.Parse,
        /// so a non-numeric value throws. Both names pass through ScriptStringEncode before
        /// entering the confirm() text inside the single-quoted onclick attribute.
        /// </summary>
        public string GetActionLink(object userid, object username)
        {
            string rstr;
            rstr = "<span class='action-1'><a href='usermigrate.aspx?from=" + fromuid + "&to=" + int.Parse(userid.ToString()) + "&tk=" + ActionToken;
            rstr = rstr + "' onclick='return confirm(\"您确认要将用户[" + ScriptStringEncode(fromuser) + "(id:" + fromuid + ")]的数据合并给" + "[" +
                ScriptStringEncode(username.ToString()) + "(id:" + int.Parse(userid.ToString()) + ")]吗?本操作不可逆,您的操作将被记录!";
            rstr = rstr + " \")'>合并至此</a></span>";
            return rstr;
        }

        private static string ScriptStringEncode(string text)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (char.IsLetterOrDigit(c))
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// True only for a positive uid equal to one of the two stored ids; with no moderator found
        /// both stay at -10, so every uid is rejected.
        /// </summary>
        public bool IsModerator(int uid)
        {
            if (uid > 0)
                if (uid == moderatoruid1 || uid == moderatoruid2)
                    return true;
            return false;
        }

        /// <summary>
        /// Finds up to two moderators and stores their ids. Mode "0" takes the two earliest
        /// registered usertype 2 members. Otherwise, only members registered at least
        /// timewindow_hour_politicalrights hours ago are ranked by votes received, and the top two
        /// are taken. votethreshold_moderator is applied only after that, so zero, one or two
        /// moderators can result.
        /// </summary>
        private void GetModerator()
        {
            moderatorelection = cMyConf.ReadSetting("moderatorelection", "0");
            string votethreshold_moderatorRaw = cMyConf.ReadSetting("votethreshold_moderator", "0");
            // Convert.ToInt32 throws on non-numeric settings; negative thresholds and windows are
            // clamped to 0.
            int votethreshold_moderator = Convert.ToInt32(votethreshold_moderatorRaw);
            votethreshold_moderator = (votethreshold_moderator < 0) ? 0 : votethreshold_moderator;
            string timewindow_hour_politicalrightsRaw = cMyConf.ReadSetting("timewindow_hour_politicalrights", "0");
            int timewindow_hour_politicalrights = Convert.ToInt32(timewindow_hour_politicalrightsRaw);
            timewindow_hour_politicalrights = (timewindow_hour_politicalrights < 0) ? 0 : timewindow_hour_politicalrights;

            Account act = new Account();
            DataSet myds = new DataSet();
            cMyResult myret = new cMyResult();
            string strSQL = "";
            if (moderatorelection == "0")
                strSQL = " select top 2 * from " + cMyConf.TNamePrefix + "_user where usertype=2 order by regtime";
            else
            {
                strSQL = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
                strSQL = strSQL + " from " + cMyConf.TNamePrefix + "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from " + cMyConf.TNamePrefix + "_election group by candiuid) c";
                strSQL = strSQL + " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=" + timewindow_hour_politicalrights;
                // str(1000+votecnt) pads the count to a fixed width so the string sorts like the
                // number: 5 votes gives 1005, which ranks above 1003 for 3 votes. For equal
                // counts, the time since the last vote is appended as a style-21 string, so the
                // longer elapsed time comes first.
                strSQL = strSQL + " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
                strSQL = strSQL + " where vcnt>=" + votethreshold_moderator;
            }
            myds = act.MyExecuteDataset(strSQL);
            if (myds.Tables[0].Rows.Count > 0)
            {
                // The second id is set only when two rows came back; otherwise moderatoruid2 stays
                // at its -10 default on a first load.
                moderatoruid1 = int.Parse(myds.Tables[0].Rows[0]["userid"].ToString());
                if (myds.Tables[0].Rows.Count > 1)
                    moderatoruid2 = int.Parse(myds.Tables[0].Rows[1]["userid"].ToString());
            }
        }
    }
}
