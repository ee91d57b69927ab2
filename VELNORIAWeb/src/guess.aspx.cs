/*
 * Shows one posted photo with its guess responses, lets members add a response, and lets the
 * poster or a moderator delete within configured hour windows. On first load Page_Load reads PID,
 * GID and op from the query string and loads both time windows and the two moderator ids into view
 * state through GetModerator. It then routes any delete request to DeletePicture or
 * DeleteResponse, renders the photo, and binds the responses. GetDes and the delete methods read
 * the same view-state windows and moderator ids, so those must be set before either runs.
 * btnFeedBack_Click inserts a response on postback, using the PID kept in view state.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing.Imaging;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.OleDb;

using VELNORIA.Utility;
using VELNORIA.Commons;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
	public class guess : mod_page_basic
	{
		protected System.Web.UI.WebControls.DataList dlGuess;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvFeedBack;
		protected System.Web.UI.WebControls.TextBox txtFeedBack;
		protected System.Web.UI.WebControls.Button btnFeedBack;
		protected System.Web.UI.WebControls.Label lblInfo;
		protected System.Web.UI.WebControls.Label lblImage;
		protected mod_header header;
		#region PROPERTY DEFINATION

		/// <summary>
		/// Kept in ViewState because Page_Load only reads the query string on the first request,
		/// and postbacks such as btnFeedBack_Click still need the photo id; falls back to -1.
		/// </summary>
		public int PID
		{
			get{ return cMyString.ToInt(ViewState["PID"],-1); }
			set{ ViewState["PID"]=value; }
		}
		public int GID
		{
			get{ return cMyString.ToInt(ViewState["GID"],-1); }
			set{ ViewState["GID"]=value; }
		}
		/// <summary>
		/// "0" makes GetModerator pick fixed moderators by registration order; any other value
		/// makes it use the vote-count query.
		/// </summary>
		private string moderatorelection
		{
			get{ return cMyString.NotNullStr(ViewState["moderatorelection"],"0"); }
			set{ ViewState["moderatorelection"]=value; }
		}
		/// <summary>
		/// The -10 fallback can never match, because IsModerator accepts only ids above zero, so no
		/// one is a moderator until GetModerator stores a row.
		/// </summary>
		private int moderatoruid1
		{
			get{ return cMyString.ToInt(ViewState["moderatoruid1"],-10); }
			set{ ViewState["moderatoruid1"]=value; }
		}
		private int moderatoruid2
		{
			get{ return cMyString.ToInt(ViewState["moderatoruid2"],-10); }
			set{ ViewState["moderatoruid2"]=value; }
		}
		/// <summary>
		/// Hours, compared against elapsed minutes as window*60; for example, 2 gives a 120-minute
		/// window for the poster's delete and edit links.
		/// </summary>
		private int updatedatatimewindow
		{
			get{ return cMyString.ToInt(ViewState["updatedatatimewindow"],0); }
			set{ ViewState["updatedatatimewindow"]=value; }
		}
		/// <summary>
		/// Hours within which a moderator may delete a photo or response, using the same minutes
		/// conversion as updatedatatimewindow.
		/// </summary>
		private int killdatatimewindow
		{
			get{ return cMyString.ToInt(ViewState["killdatatimewindow"],0); }
			set{ ViewState["killdatatimewindow"]=value; }
		}
    	#endregion
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				PID=cMyString.ToInt(Request["PID"],-1);
				GID=cMyString.ToInt(Request["GID"],-1);
				string op=cMyString.NotNullStr(Request["op"],"-1");
				
				// Without a valid photo id there is nothing to show, so the user is sent back to
				// the photo list page.
				if (PID<1) Response.Redirect("whoami.aspx");

				string IsDetailOnlyForRegMember=cMyConf.ReadSetting("detailonlyopentoreguser","false");
				// The setting must be exactly the string "true"; AccountID below 1 counts as a
				// visitor who is not signed in.
				if (AccountID<1 && IsDetailOnlyForRegMember=="true")
				{
					//注册用户方可浏览详细
					Response.Redirect("eventpage.aspx?code=40&parm1=6&parm2=回应&parm3=guess.aspx1p1p1ppid2p2p2p"+PID);   		
				}

				string updatedatatimewindowstr=cMyConf.ReadSetting("timewindow_hour_updatedata","0");
				// Convert.ToInt32 throws on a non-numeric setting; negative values are clamped to
				// 0.
				updatedatatimewindow = Convert.ToInt32(updatedatatimewindowstr);
				updatedatatimewindow = (updatedatatimewindow<0)?0:updatedatatimewindow;
				
				updatedatatimewindowstr=cMyConf.ReadSetting("timewindow_hour_killdata","0");
				killdatatimewindow = Convert.ToInt32(updatedatatimewindowstr);
				killdatatimewindow = (killdatatimewindow<0)?0:killdatatimewindow;
				
				// Must run before the delete routing below and before any IsModerator call, since
				// those read the moderator ids it stores.
				GetModerator();

				// op "0" comes from the poster's link and "k" from the moderator's link; only
				// requests carrying the action token that those links append as tk are acted on.
				if((op=="0" || op=="k") && HasActionToken) 
				{
					// op only routes the request here; DeletePicture re-checks ownership,
					// moderator status and the time window itself.
					if (GID<1) DeletePicture(PID, op);
				}
				// A moderator's "k" link with a response id deletes only that response, not the
				// photo.
				if (op=="k" && GID>0 && HasActionToken) DeleteResponse(PID, GID, op);
				

				header.selindex = "6";
				txtFeedBack.Attributes.Add("onblur", "isOver(this,1000);");
				Account cacct=new Account();
				DataSet ds=new DataSet();

				string strSQL, strImageFilePath;
				// Only a photo with status 0 is shown, and exactly one row is required; otherwise
				// the user is redirected.
				strSQL=" select * from " + cMyConf.TNamePrefix + "_whoami where status=0 and pid=" + PID;
				ds=cacct.MyExecuteDataset(strSQL);
				if (ds.Tables[0].Rows.Count!=1) Response.Redirect("eventpage.aspx?code=1");
                strImageFilePath = GetWmiImageUrl(ds.Tables[0].Rows[0]["photo"].ToString());
                lblImage.Text = "<a href='" + strImageFilePath + "' target=_blank><img class=img-guess src='" + strImageFilePath + "'></a>";

                lblInfo.Text = "<span class=text-1>本照片发于 " + ds.Tables[0].Rows[0]["posttime"].ToString() + "</span>";

				//短时间内发帖时，可执行删除操作
				DateTime postDT;
				TimeSpan theDtSpan;
				// An unparseable posttime falls back to now, so the span is near zero and falls
				// inside any non-zero window.
				postDT = cMyString.ToDateTime(ds.Tables[0].Rows[0]["posttime"].ToString(), System.DateTime.Now);
				theDtSpan = System.DateTime.Now.Subtract(postDT);
				// Ids are compared as strings because postuid comes from a DataRow.
				if (ds.Tables[0].Rows[0]["postuid"].ToString()==AccountID.ToString()
					&& theDtSpan.TotalMinutes<=updatedatatimewindow*60)
				{
					// The link carries the action token so that the follow-up request passes the
					// HasActionToken check in Page_Load.
					lblInfo.Text +="&nbsp;&nbsp;[<span class='action-1'><a href='guess.aspx?pid="+PID.ToString()+"&op=0&tk="+ActionToken+"'";
					lblInfo.Text +="onclick='return confirm(\"您确认要删除本照片及其所有回应吗？\")'>删除</a></span>]";
				}

				// Checked separately from the owner test, so a moderator who also posted the photo
				// can see both links.
				if (IsModerator(AccountID) 
					&& theDtSpan.TotalMinutes<=killdatatimewindow*60)
				{
					lblInfo.Text +="&nbsp;&nbsp;<span class='action-5'><a href='guess.aspx?pid="+PID.ToString()+"&op=k&tk="+ActionToken+"'";
					lblInfo.Text +="onclick='return confirm(\"您确认要删除本照片及其所有回应吗?  您的操作将被记录!\")'>k</a></span>";
				}


				// An inner join with the user table, so a response whose poster has no user row is
				// not listed; the newest responses come first.
				strSQL=" select g.*,u.username,u.photo as userlogo from " + cMyConf.TNamePrefix + "_myguess g," + cMyConf.TNamePrefix + "_user u where g.postuid=u.userid";
				strSQL+=" and g.pid="+PID;
				strSQL+=" order by posttime desc";

				ds=cacct.MyExecuteDataset(strSQL);
				DataView dvdata=ds.Tables[0].DefaultView;
				dlGuess.DataSource=dvdata;
				dlGuess.DataBind();
	
				mod_web_utils.refreshonlinedata(Session.SessionID, "猜猜看回应");
			}
		}

		#region Web Control ReSet

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web Form 设计器所必需的。
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so that the Load and Click handlers are
			// attached before those events fire.
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnFeedBack.Click += new System.EventHandler(this.btnFeedBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public string GetShortDT(object objDT)
		{
			// An unparseable value falls back to today's date.
			string ret=cMyString.ToDateTime(objDT.ToString(), System.DateTime.Now).ToShortDateString();
			return ret;
		}
		
		/// <summary>
		/// An empty name becomes noimg.jpg and is then checked on disk; a missing or zero-length
		/// file is replaced by guessnoimg.jpg. For example, "" gives noimg.jpg, and if that file is
		/// absent the method returns images/whoami/guessnoimg.jpg.
		/// </summary>
		public string GetWmiImageUrl(object objImageFileName)
		{
            string ret = cMyString.NotNullStr(objImageFileName, "");
            if (ret == "") ret = "noimg.jpg";

            string curImage = Server.MapPath(Request.ApplicationPath + "/images/whoami/" + ret);
            FileInfo f = new FileInfo(curImage);
            if (!f.Exists || f.Length == 0) ret = "guessnoimg.jpg";
            return "images/whoami/" + ret;
		}

        /// <summary>
        /// Same disk check as GetWmiImageUrl but for member photos, and every fallback stays
        /// noimg.jpg.
        /// </summary>
        public string GetUserImageUrl(object objImageFileName)
		{
            string ret = cMyString.NotNullStr(objImageFileName, "");
            if (ret == "") ret = "noimg.jpg";

            string curImage = Server.MapPath(Request.ApplicationPath + "/images/member/" + ret);
            FileInfo f = new FileInfo(curImage);
            if (!f.Exists || f.Length == 0) ret = "noimg.jpg";
            return "images/member/" + ret;
		}
 
		public string GetDes(object objPhotoid,object objGuessid,object objDes,object objAccountid, object objPosttime)
		{
			string rv;
			// Empty content is shown as a deleted-by-author marker instead of blank text.
			if (objDes.ToString()=="") rv="<此帖已被作者删除>";
			else
			{
				rv=cMyString.HTMLFormat(objDes.ToString().TrimEnd());
				rv=mod_web_utils.url_enable(rv);
			}

			//短时间内发帖时，可执行删除操作
			DateTime postDT;
			TimeSpan theDtSpan;
			postDT = cMyString.ToDateTime(objPosttime.ToString(), System.DateTime.Now);
			theDtSpan = System.DateTime.Now.Subtract(postDT);
			// The owner gets an edit link to editmyguess.aspx within the update window; the
			// moderator link below points back to this page with gid and op=k, so Page_Load routes
			// it to DeleteResponse.
			if (objAccountid.ToString()==AccountID.ToString()
				&& theDtSpan.TotalMinutes<=updatedatatimewindow*60)
			{
				rv+="&nbsp;&nbsp;[<span class='action-1'><a href='editmyguess.aspx?gid="+objGuessid.ToString()+"&pid="+objPhotoid+"'";
				rv+="onclick='return confirm(\"您确认要修订本条评论吗？\")'>修订</a></span>]";
			}

			if (IsModerator(AccountID) 
				&& theDtSpan.TotalMinutes<=killdatatimewindow*60)
			{
				rv+="&nbsp;&nbsp;<span class='action-5'><a href='guess.aspx?op=k&gid="+objGuessid.ToString()+"&pid="+objPhotoid+"&tk="+ActionToken+"'";
				rv+="onclick='return confirm(\"您确认要删除本条评论吗? 您的操作将被记录!\")'>k</a></span>";
			}
			return rv;
		}

		private void btnFeedBack_Click(object sender, System.EventArgs e)
		{
			// Visitors below member rank are sent to enable.aspx instead of posting.
			if (AccountRank<(int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=guess.aspx1p1p1ppid2p2p2p" + PID);

			Account cacct=new Account();
			VELNORIA.Utility.cMyResult objResult=new VELNORIA.Utility.cMyResult();
			string strSQL=" insert into " + cMyConf.TNamePrefix + "_myguess (pid,content,postuid,posttime,status) values (";
			// Text passes through cMyString.ToDBStr before it is placed in the SQL literal;
			// posttime comes from the database clock through getdate().
			strSQL += PID + ",'" + cMyString.ToDBStr(txtFeedBack.Text.Trim()) + "'," + AccountID + ",getdate(),0)"; 
      
			objResult=cacct.MyExecuteNonQuery(strSQL);
			// On success the user goes to whoami.aspx, not back to this page; on failure the error
			// is shown in lblMsg.
			if (!objResult.HasError) Response.Redirect("whoami.aspx");
			else
			{
				string webmasteremail=cMyConf.ReadSetting("webmasteremail", "webmaster's email");
				lblMsg.Text="<br>提交猜测信息时系统发生异常：<br><br>" + objResult.Message + "<br>";
				lblMsg.Text+="<br>烦请将以上信息发送至 " + webmasteremail + "，以便尽快解决问题，谢谢！<br>";
			}


		}

		private void DeletePicture(int pid, string op)
		{
			// The owner row is joined with the user table so that the admin log below can name the
			// poster.
			if (pid<1) return;
			if (AccountRank<(int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=guess.aspx1p1p1ppid=" + pid);

			Account cacct=new Account();
			DataSet ds=new DataSet();
			VELNORIA.Utility.cMyResult objResult=new VELNORIA.Utility.cMyResult();

			string strSQL="";
			strSQL=" select * from " + cMyConf.TNamePrefix + "_whoami w," + cMyConf.TNamePrefix	
				+ "_user u where w.postuid=u.userid and pid=" + pid;
			ds=cacct.MyExecuteDataset(strSQL);
			// An unknown pid returns silently, so the page then redirects from its own status=0
			// lookup.
			if (ds.Tables[0].Rows.Count==0) return;


			DateTime postDT;
			TimeSpan theDtSpan;
			postDT = cMyString.ToDateTime(ds.Tables[0].Rows[0]["posttime"].ToString(), System.DateTime.Now);
			theDtSpan = System.DateTime.Now.Subtract(postDT);
			//短时间内帖子发布者或版主可执行删除操作
			if ((AccountID.ToString()==ds.Tables[0].Rows[0]["postuid"].ToString()
				&& theDtSpan.TotalMinutes<=updatedatatimewindow*60)
				|| (IsModerator(AccountID) && theDtSpan.TotalMinutes<=killdatatimewindow*60))
			{
				// Both statements go in one batch: the responses first, then the photo itself.
				strSQL=" delete " + cMyConf.TNamePrefix + "_myguess where pid=" + pid;
				strSQL+=" delete " + cMyConf.TNamePrefix + "_whoami where pid=" + pid;

				objResult=cacct.MyExecuteNonQuery(strSQL);
				if (objResult.HasError) 
				{
					string webmasteremail=cMyConf.ReadSetting("webmasteremail", "webmaster's email");
					lblMsg.Text="<br>删除数据时发生异常：<br><br>" + objResult.Message;
					lblMsg.Text+="<br><br>烦请将以上信息发送至 " + webmasteremail + "，以便尽快解决问题．谢谢！<br><br>";
					
				}
				else
				{
					// The image file is removed only after the database delete succeeds; an empty
					// photo name skips the file delete.
					string imageFolder=Server.MapPath(Request.ApplicationPath + "/images/whoami/");
                    string imagefilename = ds.Tables[0].Rows[0]["photo"].ToString();
                    if (imagefilename != "") File.Delete(imageFolder + imagefilename);

					//版主在时间窗口内删帖时，记录此操作
					if (IsModerator(AccountID) && theDtSpan.TotalMinutes<=killdatatimewindow*60)
					{
						//record this event
						string AdmLog="删除猜猜看贴图（pid:" + pid + "）及其相关回应, 该贴图由成员（"
							+ ds.Tables[0].Rows[0]["username"].ToString() + "（id:"+ ds.Tables[0].Rows[0]["postuid"].ToString()
							+ "））发于" + ds.Tables[0].Rows[0]["posttime"].ToString() + "";

						strSQL=" insert into " + cMyConf.TNamePrefix + "_admlog (admlog,loguid,loguser,logtime)"
							+ " values ('" + cMyString.ToDBStr(AdmLog) + "'," + AccountID + ",'" + cMyString.ToDBStr(AccountNickName) + "',getdate())";
						objResult=cacct.MyExecuteNonQuery(strSQL);

						string webmasteremail=cMyConf.ReadSetting("webmasteremail", "webmaster's email");
						if (objResult.HasError) 
						{
							lblMsg.Text="<br>删除用户时发生异常：<br><br>" + objResult.Message; 
							lblMsg.Text+="<br><br>strSQL is: " + strSQL;
							lblMsg.Text+="<br><br>烦请将以上信息发送至 " + webmasteremail + "，以便尽快解决问题．谢谢！<br><br>";
						}
						else Response.Redirect("eventpage.aspx?code=26&parm1="+Server.UrlEncode(AdmLog)); 						
					}
					else Response.Redirect("eventpage.aspx?code=16");
				}
			}
			else if (AccountID.ToString()==ds.Tables[0].Rows[0]["postuid"].ToString() 
				|| IsModerator(AccountID))
			{
				// The poster or a moderator outside the window is told the window has passed;
				// anyone else gets no message and the page renders normally.
				Response.Redirect("eventpage.aspx?code=23");
			}
		}

		private void DeleteResponse(int pid, int gid, string op)
		{
			// Only the moderator "k" operation with both ids is handled here.
			if (pid<1 || gid<1 || op!="k") return;
			if (AccountRank<(int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=guess.aspx1p1p1ppid=" + pid);

			Account cacct=new Account();
			DataSet ds=new DataSet();
			VELNORIA.Utility.cMyResult objResult=new VELNORIA.Utility.cMyResult();

			string strSQL="";
			strSQL=" select * from " + cMyConf.TNamePrefix + "_myguess g," + cMyConf.TNamePrefix	
				+ "_user u where g.postuid=u.userid and pid=" + pid + " and gid=" + gid;
			ds=cacct.MyExecuteDataset(strSQL);
			if (ds.Tables[0].Rows.Count==0) return;
            
			// The moderator check comes after the lookup, so a response that does not exist
			// returns silently even for non-moderators.
			if (!IsModerator(AccountID)) Response.Redirect("eventpage.aspx?code=1");
			DateTime postDT;
			TimeSpan theDtSpan;
			postDT = cMyString.ToDateTime(ds.Tables[0].Rows[0]["posttime"].ToString(), System.DateTime.Now);
			theDtSpan = System.DateTime.Now.Subtract(postDT);

			//短时间内请核心成员可执行删除操作
			if (theDtSpan.TotalMinutes<=killdatatimewindow*60)
			{
				// The row is deleted by gid alone; the pid was only used in the lookup above.
				strSQL=" delete " + cMyConf.TNamePrefix + "_myguess where gid=" + gid;

				objResult=cacct.MyExecuteNonQuery(strSQL);
				if (objResult.HasError) 
				{
					string webmasteremail=cMyConf.ReadSetting("webmasteremail", "webmaster's email");
				lblMsg.Text="<br>删除数据时发生异常：<br><br>" + objResult.Message;
					lblMsg.Text+="<br><br>烦请将以上信息发送至 " + webmasteremail + "，以便尽快解决问题．谢谢！<br><br>";
					
				}
				else
				{
					//record this event
					string AdmLog="删除猜猜看回应（fid:" + gid + ",内容:"
						+ mod_web_utils.getmsgleftstr(ds.Tables[0].Rows[0]["content"].ToString(),8)
						+ "）, 该回应由成员（"
						+ ds.Tables[0].Rows[0]["username"].ToString() + "（id:"+ ds.Tables[0].Rows[0]["postuid"].ToString()
						+ "））针对贴图（pid:"+ ds.Tables[0].Rows[0]["pid"].ToString()+ "）发于" + ds.Tables[0].Rows[0]["posttime"].ToString() + "";

					strSQL=" insert into " + cMyConf.TNamePrefix + "_admlog (admlog,loguid,loguser,logtime)"
						+ " values ('" + cMyString.ToDBStr(AdmLog) + "'," + AccountID + ",'" + cMyString.ToDBStr(AccountNickName) + "',getdate())";
					objResult=cacct.MyExecuteNonQuery(strSQL);

					string webmasteremail=cMyConf.ReadSetting("webmasteremail", "webmaster's email");
					if (objResult.HasError) 
					{
						lblMsg.Text="<br>删除用户时发生异常：<br><br>" + objResult.Message; 
						lblMsg.Text+="<br><br>strSQL is: " + strSQL;
						lblMsg.Text+="<br><br>烦请将以上信息发送至 " + webmasteremail + "，以便尽快解决问题．谢谢！<br><br>";
					}
					else Response.Redirect("eventpage.aspx?code=27&parm1="+Server.UrlEncode(AdmLog)+"&parm2="+pid); 						
				}
			}
			else
			{
				Response.Redirect("eventpage.aspx?code=23");
			}
		}

		public bool IsModerator(int uid)
		{
			// Ids of zero or below are never moderators, which also keeps the -10 defaults from
			// ever matching.
			if (uid>0)
			{
				if (uid==moderatoruid1 || uid==moderatoruid2) return true;
			}
			return false;
		}


		private void GetModerator()
		{
			moderatorelection=cMyConf.ReadSetting("moderatorelection", "0");
			
			string votethresholdstr=cMyConf.ReadSetting("votethreshold_moderator","0");
			int votethreshold = Convert.ToInt32(votethresholdstr);
			votethreshold = (votethreshold<0)?0:votethreshold;

			string politicalrightstimewindowstr=cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
			int politicalrightstimewindow=Convert.ToInt32(politicalrightstimewindowstr);
			politicalrightstimewindow = (politicalrightstimewindow<0)?0:politicalrightstimewindow;
			
			Account cacct=new Account();
			DataSet ds=new DataSet();
			VELNORIA.Utility.cMyResult objResult=new VELNORIA.Utility.cMyResult();

			string strSQL="";
			// With elections off, the two oldest-registered users of usertype 2 are the
			// moderators.
			if (moderatorelection=="0")
			{
				strSQL=" select top 2 * from " + cMyConf.TNamePrefix	
					+ "_user where usertype=2 order by regtime";
			}
			else
			{
				// Users registered at least politicalrightstimewindow hours ago are outer-joined
				// to their vote counts and sorted descending by a string built from 1000 plus the
				// count, then the time since the last vote. The top two are taken, and only then
				// is the vote threshold applied. For example, counts 5 and 3 with a threshold of 4
				// leave a single moderator.
				strSQL =" select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
				strSQL+=" from " + cMyConf.TNamePrefix	+ "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from " + cMyConf.TNamePrefix	+ "_election group by candiuid) c";
				strSQL+=" where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=" + politicalrightstimewindow;
				strSQL+=" order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
				strSQL+=" where vcnt>=" +votethreshold;
			}

			ds=cacct.MyExecuteDataset(strSQL);
			
			// No rows leaves both ids at -10, so no one is a moderator; one row sets only
			// moderatoruid1.
			if (ds.Tables[0].Rows.Count>0)
			{
				moderatoruid1=Int32.Parse(ds.Tables[0].Rows[0]["userid"].ToString());
				if (ds.Tables[0].Rows.Count>1)
					moderatoruid2=Int32.Parse(ds.Tables[0].Rows[1]["userid"].ToString());
			}

		}
	}
}
