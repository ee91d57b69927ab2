/*
 * Deletes a message-board post together with its feedback, silkvote and msgfocus rows and its
 * photo file, then writes an entry to the admlog table. Page_Load does all the work in order: it
 * validates the mid parameter, requires a signed-in account, loads the two moderators through
 * GetModerator and tests the caller with IsModerator, loads the post joined to its poster, and
 * checks the kill-data time window. Each failed check ends in a redirect to eventpage with a code.
 * GetModerator must run before IsModerator, because IsModerator compares against the ids that
 * GetModerator stores in ViewState.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
using VELNORIA.Utility;
using VELNORIA.Commons;

namespace VELNORIA.Web
{
    /// <summary>
    /// 删除留言板留言（及其相关的回应）
    /// </summary>
    public class delmsg : VELNORIA.Web.Mod.mod_page_basic
    {
      /// <summary>
      /// Election mode read by GetModerator: "0" picks fixed moderators by usertype, and any other
      /// value picks them by votes.
      /// </summary>
      private string moderatorelection
        {

            get { return cMyString.NotNullStr(ViewState["moderatorelection"], "0"); }
            set { ViewState["moderatorelection"] = value; }
        }
        /// <summary>
        /// First moderator's user id, filled by GetModerator; the -10 default is below 1, so when
        /// no moderator is loaded no account can match in IsModerator.
        /// </summary>
        private int moderatoruid1
        {

            get { return cMyString.ToInt(ViewState["moderatoruid1"], -10); }
            set { ViewState["moderatoruid1"] = value; }
        }
        /// <summary>
        /// Second moderator's id; it keeps its -10 default when GetModerator finds fewer than two
        /// rows.
        /// </summary>
        private int moderatoruid2
        {

            get { return cMyString.ToInt(ViewState["moderatoruid2"], -10); }
            set { ViewState["moderatoruid2"] = value; }
        }
        /// <summary>
        /// Copy of AccountID kept in ViewState; a value below 1 means there is no signed-in
        /// account.
        /// </summary>
        private int accountidCopy
        {

            get { return cMyString.ToInt(ViewState["accountidCopy"], -1); }
            set { ViewState["accountidCopy"] = value; }
        }
        private void Page_Load(object sender, System.EventArgs e)
        {
          // 在此处放置用户代码以初始化页面
          int msgid = cMyString.ToInt(Request["mid"], -1);
          // Response.Redirect with only a URL ends the request, so each failed check below stops
          // the page and later steps run only after it passes. A missing or non-numeric mid
          // becomes -1 and is rejected here.
          if (msgid < 1)
            Response.Redirect("../eventpage.aspx?code=1");
		  
          accountidCopy = AccountID;
          // Visitors without an account are sent to the enable page, whose frompage value carries
          // the message id.
          if (accountidCopy < 1)
              Response.Redirect("../enable.aspx?frompage=response.aspx1p1p1pmsgid2p2p2p" + msgid);

          GetModerator();
          if (!IsModerator(AccountID))
            Response.Redirect("../eventpage.aspx?code=1");
		  
          Account myaccount = new Account();
          DataSet mydataset = new DataSet();
          cMyResult result=new cMyResult();
          string sql;

          // The inner join with the user table means a post whose poster has no user row is
          // treated as not found; the row also supplies username for the log.
          sql = "select * from " + cMyConf.TNamePrefix + "_msgboard m," + cMyConf.TNamePrefix + "_user u where m.postuid=u.userid and msgid=" + msgid;
          mydataset = myaccount.MyExecuteDataset(sql);
		  
          if (mydataset.Tables[0].Rows.Count < 1)
            Response.Redirect("../eventpage.aspx?code=1");
		 
          // The window is read in hours and compared in minutes; a negative setting counts as 0,
          // and a non-numeric one makes Convert.ToInt32 throw.
          string mytimewindow = cMyConf.ReadSetting("timewindow_hour_killdata", "0");
          int mytimewindowhour = Convert.ToInt32(mytimewindow);
          mytimewindowhour = (mytimewindowhour < 0 ? 0 : mytimewindowhour);
          // An unparsable posttime falls back to now, giving an elapsed time near zero, which lies
          // inside any window.
          DateTime poststime = cMyString.ToDateTime( mydataset.Tables[0].Rows[0]["posttime"].ToString(),DateTime.Now );
          TimeSpan elapsed = DateTime.Now.Subtract(poststime);
          // Example: a 24-hour setting allows 1440 minutes, so a post 1441 minutes old gets code
          // 23. With the default 0, only a post with zero or negative elapsed minutes qualifies.
          if (elapsed.TotalMinutes <= mytimewindowhour * 60)//黑洞时段
          {
            // The statements are sent as one batch, which deletes the feedback, silkvote and
            // msgfocus rows for the message before the message row itself.
            sql = " delete " + cMyConf.TNamePrefix + "_feedback where msgid=" + msgid;
            sql = sql + " delete " + cMyConf.TNamePrefix + "_silkvote where msgid=" + msgid;
            sql = sql + " delete " + cMyConf.TNamePrefix + "_msgfocus where msgid=" + msgid;
            sql = sql + " delete " + cMyConf.TNamePrefix + "_msgboard where msgid=" + msgid;
            string photofilepath = Server.MapPath(Request.ApplicationPath + "/images/msgboard/");
            // The photo name comes from the row read before the delete, because that row is gone
            // once the batch runs.
            string filename=mydataset.Tables[0].Rows[0]["photo"].ToString();
            result = myaccount.MyExecuteNonQuery(sql);
            if (result.HasError)
              Response.Redirect("../eventpage.aspx?code=13");
            else
            {
              // The file is removed only after the database delete succeeds, and only when the
              // post names a photo.
              if(filename!="")
              {
                 string fullname=photofilepath+filename;
                 File.Delete(fullname);//删除图片
              }

              // The log quotes at most the first 8 characters of the content, through GetMsgBrief,
              // plus the poster's name, id and post time.
              string admlog = "删除留言板留言（msgid:" + msgid + ",内容:" + GetMsgBrief(mydataset.Tables[0].Rows[0]["content"].ToString(), 8) + "）及其相关回应, 该留言由成员（" + mydataset.Tables[0].Rows[0]["username"].ToString();
              admlog = admlog + "（id:" + mydataset.Tables[0].Rows[0]["postuid"].ToString() + "））发于" + mydataset.Tables[0].Rows[0]["posttime"].ToString();
              // Single quotes are doubled so the log text and nickname stay inside their SQL
              // string literals; getdate() stamps the entry with the database server's time.
              sql = " insert into " + cMyConf.TNamePrefix + "_admlog (admlog,loguid,loguser,logtime) values ('" + admlog.Replace("'", "''") + "'," + AccountID + ",'" + cMyString.NotNullStr(AccountNickName, "").Replace("'", "''") + "',getdate())";
              result = myaccount.MyExecuteNonQuery(sql);
              if (result.HasError)
                Response.Redirect("../eventpage.aspx?code=13");
              else
                Response.Redirect("../eventpage.aspx?code=24&parm1="+Server.UrlEncode(admlog));
            }
          }
          else
            Response.Redirect("../eventpage.aspx?code=23");
        }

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
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {    
          this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// 判断是否有权限删除消息
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public bool IsModerator(int uid)
        {
          // Only ids above 0 count, so the -10 defaults of unset moderator slots never match.
          if (uid > 0)
          {
            if (uid == moderatoruid1 || uid == moderatoruid2)
              return true;// 版主可以删除消息
          }
          return false;
        }

        /// <summary>
        /// 获取版主列表
        /// </summary>
        private void GetModerator()
        {
          moderatorelection = cMyConf.ReadSetting("moderatorelection", "0");
          // Both the vote threshold and the hour window are clamped to at least 0; a non-numeric
          // setting makes Convert.ToInt32 throw.
          string myvotethreshold = cMyConf.ReadSetting("votethreshold_moderator", "0");
          int votecntthreshold = Convert.ToInt32(myvotethreshold);
          votecntthreshold = (votecntthreshold < 0 ? 0 : votecntthreshold);
          string mywindowhours = cMyConf.ReadSetting("timewindow_hour_politicalrights", "0");
          int windowhours = Convert.ToInt32(mywindowhours);
          windowhours = (windowhours < 0 ? 0 : windowhours);


          Account myaccount = new Account();
          DataSet mydataset = new DataSet();
          cMyResult result=new cMyResult();
          string sql = "";
          if (moderatorelection == "0")
          {
            // Without elections, the two earliest-registered users with usertype 2 are the
            // moderators.
            sql = " select top 2 * from " + cMyConf.TNamePrefix + "_user where usertype=2 order by regtime";
          }
          else
          {

            // With elections, the inner query ranks users by votes and keeps two of them. The vote
            // threshold in the outer where is applied after that, so a ranked user below it drops
            // out and no lower-ranked user takes the place.
            sql = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
            sql = sql + " from " + cMyConf.TNamePrefix + "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from " + cMyConf.TNamePrefix +"_election group by candiuid) c";
            // *= is the left outer join, so users with no election rows stay in with votecnt null,
            // which is counted as 0; only users registered at least windowhours hours ago qualify.
            sql = sql + " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=" + windowhours;
            // The sort key is text compared in descending order: the count plus 1000,
            // right-justified by str, followed by the time since the last vote. Example: 12 votes
            // gives "      1012", which sorts above the "      1009" of 9 votes; between equal
            // counts, the longer time since the last vote sorts first.
            sql = sql + " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a"; 
            sql = sql + " where vcnt>=" + votecntthreshold;
          }
          mydataset = myaccount.MyExecuteDataset(sql);
          // Rows fill the slots in query order; a single row sets only moderatoruid1.
          if (mydataset.Tables[0].Rows.Count > 0)
          {
            moderatoruid1 = int.Parse(mydataset.Tables[0].Rows[0]["userid"].ToString());
            if (mydataset.Tables[0].Rows.Count > 1)
              moderatoruid2 = int.Parse(mydataset.Tables[0].Rows[1]["userid"].ToString());
          }
        }

        /// <summary>
        /// 取得留言内容的摘要
        /// </summary>
        /// <param name="strUserDesc"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public string GetMsgBrief(string strUserDesc, int len)
        {
          // Example with len 8: a 10-character text becomes its first 8 characters plus the （略）
          // marker, a text of exactly 8 stays whole, and blank or null text becomes （空）.
          string strtmp = cMyString.NotNullStr(strUserDesc, "").Trim();
          if (strtmp == "")
            strtmp = "（空）";
          else if (strtmp.Length > len)
            strtmp = strtmp.Substring(0, len) + "（略）";

          return strtmp;
        }
    }


}
