/*
 * Deletes one response row from the feedback table and records the deletion in admlog. Page_Load
 * validates the fid parameter and loads the response joined to its poster. It then requires a
 * signed-in account and checks the caller against the two moderators that GetModerator stores
 * before IsModerator reads them. A response is deleted only inside the kill-data time window, and
 * each failed check redirects to eventpage with a code. The parent message and its other responses
 * are not touched.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using VELNORIA.Utility;
using VELNORIA.Commons;

namespace VELNORIA.Web.politics
{
    /// <summary>
    /// 删除留言板回应
    /// </summary>
    public class delresponse : VELNORIA.Web.Mod.mod_page_basic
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
        /// Moderator ids filled by GetModerator; the -10 default never matches in IsModerator,
        /// which accepts only ids above 0.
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
        /// ViewState copy of AccountID; a value below 1 means there is no signed-in account.
        /// </summary>
        private int accountidCopy
        {

            get { return cMyString.ToInt(ViewState["accountidCopy"], -1); }
            set { ViewState["accountidCopy"] = value; }
        }
        private void Page_Load(object sender, System.EventArgs e)
        {
          // 在此处放置用户代码以初始化页面
          int fid = cMyString.ToInt(Request["fid"], -1);
          // A missing or non-numeric fid becomes -1. Response.Redirect with only a URL ends the
          // request, so each failed check below stops the page.
          if (fid < 1)
            Response.Redirect("../eventpage.aspx?code=1");
             
             
          Account myaccount = new Account();
          DataSet mydataset = new DataSet();
          cMyResult result=new cMyResult();
          string sql;
          // The response is loaded before the sign-in check because the enable-page redirect needs
          // its msgid; a response whose poster has no user row counts as not found.
          sql = "select * from " + cMyConf.TNamePrefix + "_feedback f," + cMyConf.TNamePrefix + "_user u where f.postuid=u.userid and f.fid=" + fid;
          mydataset = myaccount.MyExecuteDataset(sql);
				
          if (mydataset.Tables[0].Rows.Count < 1)
            Response.Redirect("../eventpage.aspx?code=1");

          accountidCopy = AccountID;
          if (accountidCopy < 1)
            Response.Redirect("../enable.aspx?frompage=response.aspx1p1p1pmsgid2p2p2p" + mydataset.Tables[0].Rows[0]["msgid"].ToString());
			
          GetModerator();
          if (!IsModerator(AccountID))
            Response.Redirect("../eventpage.aspx?code=1");

          // The window is read in hours and compared in minutes; a negative value counts as 0, and
          // a non-numeric one throws. Example: 2 hours allow 120 minutes, so a response 121
          // minutes old gets code 23.
          string mytimewindow = cMyConf.ReadSetting("timewindow_hour_killdata", "0");
          int mytimewindowhour = Convert.ToInt32(mytimewindow);
          mytimewindowhour = (mytimewindowhour < 0 ? 0 : mytimewindowhour);
          // An unparsable posttime falls back to now and so lands inside the window.
          DateTime poststime = cMyString.ToDateTime( mydataset.Tables[0].Rows[0]["posttime"].ToString(),DateTime.Now );
          TimeSpan elapsed = DateTime.Now.Subtract(poststime);
          if (elapsed.TotalMinutes <= mytimewindowhour * 60)//黑洞时段
          {
            // Only this response row is deleted; the log text below is built from the row read
            // before the delete.
            sql = " delete " + cMyConf.TNamePrefix + "_feedback where fid=" + fid;
            result = myaccount.MyExecuteNonQuery(sql);
            if (result.HasError)
              Response.Redirect("../eventpage.aspx?code=13");
            else
            {
              // The log quotes at most 8 characters of the response through GetMsgBrief, along
              // with the poster's name and id, the parent msgid and the post time.
              string logstr = "删除留言板回应（fid:" + fid + ",内容:" + GetMsgBrief(mydataset.Tables[0].Rows[0]["feedback"].ToString(), 8) + "）, 该回应由成员（" + mydataset.Tables[0].Rows[0]["username"].ToString();
              logstr = logstr + "（id:" + mydataset.Tables[0].Rows[0]["postuid"].ToString() + "））针对留言（msgid:" + mydataset.Tables[0].Rows[0]["msgid"].ToString() + "）发于" + mydataset.Tables[0].Rows[0]["posttime"].ToString();
              // Doubled single quotes keep the log text and nickname inside their SQL literals.
              sql = " insert into " + cMyConf.TNamePrefix + "_admlog (admlog,loguid,loguser,logtime) values ('" + logstr.Replace("'", "''") + "'," + AccountID + ",'" + cMyString.NotNullStr(AccountNickName, "").Replace("'", "''") + "',getdate())";
              result = myaccount.MyExecuteNonQuery(sql);
              // On success, code 25 receives the URL-encoded log and the parent msgid.
              if (result.HasError)
                Response.Redirect("../eventpage.aspx?code=13");
              else
                Response.Redirect("../eventpage.aspx?code=25&parm1=" + Server.UrlEncode(logstr) + "&parm2=" + mydataset.Tables[0].Rows[0]["msgid"].ToString());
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
          // The uid > 0 test keeps the -10 defaults of empty moderator slots from ever matching.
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
          // Same moderator lookup as in delmsg. Without elections it takes the two earliest
          // usertype 2 users. With elections it takes the two top-voted users registered at least
          // windowhours hours ago and then filters them by the vote threshold, so fewer than two
          // may remain.
          moderatorelection = cMyConf.ReadSetting("moderatorelection", "0");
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
            sql = " select top 2 * from " + cMyConf.TNamePrefix + "_user where usertype=2 order by regtime";
          }
          else
          {

            sql = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
            sql = sql + " from " + cMyConf.TNamePrefix + "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from " + cMyConf.TNamePrefix +"_election group by candiuid) c";
            sql = sql + " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=" + windowhours;
            sql = sql + " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a"; 
            sql = sql + " where vcnt>=" + votecntthreshold;
          }
          mydataset = myaccount.MyExecuteDataset(sql);
          // A single row fills only moderatoruid1; no rows leaves both at -10, so IsModerator
          // rejects everyone.
          if (mydataset.Tables[0].Rows.Count > 0)
          {
            moderatoruid1 = int.Parse(mydataset.Tables[0].Rows[0]["userid"].ToString());
            if (mydataset.Tables[0].Rows.Count > 1)
              moderatoruid2 = int.Parse(mydataset.Tables[0].Rows[1]["userid"].ToString());
          }
        }

        /// <summary>
        /// 取得回应内容的摘要
        /// </summary>
        /// <param name="strUserDesc"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public string GetMsgBrief(string strUserDesc, int len)
        {
          // Example with len 8: longer text keeps its first 8 characters plus （略）, and blank or
          // null text becomes （空）.
          string strtmp = cMyString.NotNullStr(strUserDesc, "").Trim();
          if (strtmp == "")
            strtmp = "（空）";
          else if (strtmp.Length > len)
            strtmp = strtmp.Substring(0, len) + "（略）";

          return strtmp;
        }
    }


}
