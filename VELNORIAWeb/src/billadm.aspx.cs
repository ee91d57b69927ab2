/*
 * Handles actions on a single bill, which are withdrawing it, closing it, or deleting it as a
 * moderator. On first load Page_Load checks billid, op and AccountRank, then loads the bill joined
 * to its poster. It calls GetModerator to find up to two moderator ids and then acts on op. Op "k"
 * lets a moderator delete the bill inside a configured time window. Op "0" lets the poster delete
 * their own bill while it has at most one vote. Op "1" needs at least two votes and leaves the
 * form up so that btnOk_Click can set the final status. Values needed on postback are kept in
 * ViewState-backed properties, each with a default when absent.
 */
namespace VELNORIA.Web
{
	using System;
	using System.Data;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using VELNORIA.Commons;
    using VELNORIA.Utility;
	using Web.Mod;

	public class billadm : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.RadioButtonList rltBillclose;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// The value is kept in ViewState so that btnOk_Click, which runs on a postback, updates
		/// the same bill. It is -1 when unset.
		/// </summary>
		public int billid
		{
			get { return VELNORIA.Utility.cMyString.ToInt(ViewState["billid"],-1); }
			set { ViewState["billid"] = value;}
		}
		public string op //"0", "1" and "k"
		{
			get { return VELNORIA.Utility.cMyString.NotNullStr(ViewState["op"],"-1"); }
			set { ViewState["op"] = value;}
		}
		public int accountidCopy
		{
			get { return VELNORIA.Utility.cMyString.ToInt(ViewState["accountidCopy"],-1); }
			set { ViewState["accountidCopy"] = value;}
		}
		private string moderatorelection //"0":按加入班级时间 "1":按当选议事时间
		{
			get { return VELNORIA.Utility.cMyString.NotNullStr(ViewState["moderatorelection"],"0"); }
			set { ViewState["moderatorelection"] = value;}
		}
		/// <summary>
		/// The default of -10 can never match an account, because IsModerator rejects any uid that
		/// is not positive.
		/// </summary>
		private int moderatoruid1 //议事员管理权限
		{
			get { return VELNORIA.Utility.cMyString.ToInt(ViewState["moderatoruid1"],-10); }
			set { ViewState["moderatoruid1"] = value;}
		}
		private int moderatoruid2
		{
			get { return VELNORIA.Utility.cMyString.ToInt(ViewState["moderatoruid2"],-10); }
			set { ViewState["moderatoruid2"] = value;}
		}
		private int removetimewindow
		{
			get { return VELNORIA.Utility.cMyString.ToInt(ViewState["removetimewindow"],0); }
			set { ViewState["removetimewindow"] = value;}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				header.selindex = "7";
				billid = VELNORIA.Utility.cMyString.ToInt(Request["billid"],-1);
				op = VELNORIA.Utility.cMyString.NotNullStr(Request["op"],"-1");
				// Response.Redirect(string) ends the response, so nothing after a redirect runs.
				// Each check here therefore stops the request.
				if(billid == -1 || (op!="0" && op!="1" && op!="k"))
					Response.Redirect("eventpage.aspx?code=1");  //non-valid inputs
				if (AccountRank < 1)
					Response.Redirect("enable.aspx?frompage=billindex.aspx");

				Account MyAccount = new Account();
				string strSql;
				DataSet dsTableResult = new DataSet();
				cMyResult MyResult = new cMyResult();

				// The join needs a matching poster row, so the bill is rejected unless exactly one
				// joined row comes back.
				strSql = " select * from " + cMyConf.TNamePrefix + "_bill b," + cMyConf.TNamePrefix + "_user u where b.postuid=u.userid and billid=" + billid;
				dsTableResult = MyAccount.MyExecuteDataset(strSql);
				if (dsTableResult.Tables[0].Rows.Count!= 1)
					Response.Redirect("eventpage.aspx?code=1");
				
				// GetModerator must run before IsModerator, because it fills the ViewState ids
				// that IsModerator compares against.
				GetModerator();
				if (IsModerator(AccountID) && op =="k")
				{
					//curser's power to remove bill and its vote only within settings
					string strTimewindowHour = VELNORIA.Utility.cMyConf.ReadSetting("timewindow_hour_updatedata","0");
					// Convert.ToInt32 throws on a setting that is not numeric, and a negative
					// value is clamped to 0. Example: a setting of "2" gives a 120-minute window.
					// A bill posted 90 minutes ago is deleted, and one posted 121 minutes ago
					// redirects with code 23. If posttime cannot be parsed it falls back to the
					// current time, so the elapsed time is close to zero.
					int iTimewindowHour = System.Convert.ToInt32(strTimewindowHour);
					iTimewindowHour = (iTimewindowHour<0)?0:iTimewindowHour;
					DateTime dtPostTime = cMyString.ToDateTime(dsTableResult.Tables[0].Rows[0]["posttime"].ToString(),DateTime.Now);
					TimeSpan ts = DateTime.Now.Subtract(dtPostTime);
					if (ts.TotalMinutes <= iTimewindowHour*60)
					{
						// Votes are deleted before their bill, and both statements go to the
						// database in one batch.
						strSql = " delete from " + cMyConf.TNamePrefix + "_vote where billid=" + billid;
						strSql += " delete from " + cMyConf.TNamePrefix + "_bill where billid=" + billid;
						string strSiteMasterMail = VELNORIA.Utility.cMyConf.ReadSetting("webmasteremail","webmaster's email");
						MyResult = MyAccount.MyExecuteNonQuery(strSql);
						if (MyResult.HasError)
							Response.Redirect("eventpage.aspx?code=13");
						else
						{
							// The log text holds only the first 8 characters of the content,
							// shortened by GetMsgBrief, plus the poster's name, id and post time.
							string strAdmLog = "删除动议（billid:"+billid+
								",内容:"+GetMsgBrief(dsTableResult.Tables[0].Rows[0]["content"].ToString(),8)+
								"）及其相关投票, 该动议由成员（"+dsTableResult.Tables[0].Rows[0]["username"].ToString();
							strAdmLog += "（id:"+dsTableResult.Tables[0].Rows[0]["postuid"].ToString()+
								"））发于"+dsTableResult.Tables[0].Rows[0]["posttime"].ToString();
							// Single quotes are doubled so that the log text and nickname fit
							// inside SQL string literals.
							strSql = " insert into " + cMyConf.TNamePrefix + "_admlog (admlog,loguid,loguser,logtime) values ('"+ strAdmLog.Replace("'","''") +
								"',"+AccountID+",'"+cMyString.NotNullStr(AccountNickName,"").Replace("'","''")+"',getdate())";
							MyResult = MyAccount.MyExecuteNonQuery(strSql);
							if (MyResult.HasError)
								Response.Redirect("eventpage.aspx?code=13");
							else
								Response.Redirect("eventpage.aspx?code=29&parm1="+strAdmLog);
						}

					}
					else
						Response.Redirect("eventpage.aspx?code=23");
				}
				
				// Every op "k" request ends here, including one from a non-moderator. For ops "0"
				// and "1" the bill must still be open (status 0) and must have been posted by the
				// current account.
				if (op =="k" || VELNORIA.Utility.cMyString.ToInt(dsTableResult.Tables[0].Rows[0]["status"],-1)!= 0 || VELNORIA.Utility.cMyString.ToInt(dsTableResult.Tables[0].Rows[0]["postuid"],-100)!=AccountID)
					Response.Redirect("eventpage.aspx?code=1");  //curser cannot operate this BILL if it is closed or it is not his (or her) own bill; k is the moderators' alone

				strSql = " select count(*) from " + cMyConf.TNamePrefix + "_vote where billid=" + billid;
				int iCountVote = MyAccount.MyExecuteScalar(strSql);
				if (op =="1")
				{
					// Example: with 1 vote, op "1" redirects with code 7. With 2 or more votes it
					// continues to the close form.
					if (iCountVote<2)
						Response.Redirect("eventpage.aspx?code=7");  //need second-up
					accountidCopy = AccountID;
				}
				else if (op =="0")
				{
					// Once there are 2 or more votes the bill can no longer be withdrawn. The bill
					// delete also filters on postuid as a second ownership check.
					if (iCountVote>1)
						Response.Redirect("eventpage.aspx?code=6");  //already second-up,can't change anything or delete
					strSql = " delete from " + cMyConf.TNamePrefix + "_vote where billid=" + billid;
					strSql += " delete from " + cMyConf.TNamePrefix + "_bill where billid=" + billid + " and postuid=" + AccountID;
					MyResult = MyAccount.MyExecuteNonQuery(strSql);
					if (MyResult.HasError)
						Response.Redirect("eventpage.aspx?code=13");
					else
						Response.Redirect("eventpage.aspx?code=8");
				}									
			}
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
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// An unparseable value becomes -1 and falls into the default branch, the same as
			// choosing 0.
			int selstatus = VELNORIA.Utility.cMyString.ToInt(rltBillclose.SelectedItem.Value.ToString(),-1);
			switch (selstatus) //"0:can't close" "1:pass" "2:notpass"
			{
				// Statuses 1 and 2 share one update, and the status written is the number
				// selected.
				case 1:
				case 2:
					Account MyAccount = new Account();
					cMyResult MyResult = new cMyResult();
					string strSql = "";
					// billid comes from ViewState, which Page_Load set on the first request.
					strSql = " update " + cMyConf.TNamePrefix + "_bill set status=" + selstatus + " where billid=" + billid;
					MyResult = MyAccount.MyExecuteNonQuery(strSql);
					if (MyResult.HasError)
						Response.Redirect("eventpage.aspx?code=13");
					else
						Response.Redirect("billindex.aspx");
					break;
				default:
					lblMsg.Text = "<span class=text-alert>请进行选择！</span><br><br>";
					break;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("billindex.aspx");
		}

		// 判断用户名是否是议事员
		public bool IsModerator(int uid)
		{
			// Any id that is zero or negative is never a moderator, whatever the stored defaults
			// are.
			if(uid > 0)
			{
				if (uid==moderatoruid1 || uid == moderatoruid2 )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the election settings and stores the user ids of up to two moderators in
		/// ViewState. Negative numeric settings are clamped to 0. In mode "0" the moderators are
		/// the two earliest-registered users with usertype 2.
		/// </summary>
		private void GetModerator()
		{
			moderatorelection = VELNORIA.Utility.cMyConf.ReadSetting("moderatorelection","0");
			string strVoteThresholdModerator =  VELNORIA.Utility.cMyConf.ReadSetting("votethreshold_moderator","0");
			int iVoteThresholdModerator = System.Convert.ToInt32(strVoteThresholdModerator);
			iVoteThresholdModerator = (iVoteThresholdModerator<0)?0:iVoteThresholdModerator;
			string strTimewindowHourPoliticalRights =  VELNORIA.Utility.cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
			int iTimewindowHourPoliticalRights = System.Convert.ToInt32(strTimewindowHourPoliticalRights);
			iTimewindowHourPoliticalRights = (iTimewindowHourPoliticalRights<0)?0:iTimewindowHourPoliticalRights;

			Account MyAccount = new Account();
			DataSet ds = new System.Data.DataSet();
			cMyResult MyResult = new cMyResult();
			string strSql = "";
			if (moderatorelection == "0")
			{
				strSql = " select top 2 * from " + cMyConf.TNamePrefix + "_user where usertype=2 order by regtime";
			}
			else
			{
				// Otherwise, candidates must have been registered for at least the configured
				// number of hours. Users with no election rows still appear with vcnt 0 because of
				// the outer join. The top 2 are picked before the vote threshold is applied, so
				// the threshold can remove one or both of them.
				strSql =" select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
				strSql +=" from " + cMyConf.TNamePrefix + "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime"
					+" from " + cMyConf.TNamePrefix + "_election group by candiuid) c";
				strSql +=" where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+iTimewindowHourPoliticalRights;
				// str(1000+count) pads the count to a fixed width, so the string sorts by vote
				// count: a count of 5 becomes "1005" right-aligned. The time since the last vote
				// is added to break ties, and the whole key is sorted descending.
				strSql +=" order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc"+") a";
				strSql +=" where vcnt>="+iVoteThresholdModerator;				
			}
			ds =MyAccount.MyExecuteDataset(strSql);

			if (ds.Tables[0].Rows.Count > 0)
			{
				// The first row becomes moderatoruid1 and the second becomes moderatoruid2. If no
				// rows come back, both keep their -10 defaults.
				moderatoruid1 = int.Parse(ds.Tables[0].Rows[0]["userid"].ToString());
				if (ds.Tables[0].Rows.Count > 1)
					moderatoruid2 = int.Parse(ds.Tables[0].Rows[1]["userid"].ToString());
			}
		}

		//get brief of a text
		public string GetMsgBrief(string strUserDesc,int len)
		{
			// Null, empty or whitespace-only text becomes the empty marker. Longer text is cut to
			// len characters and the truncation marker is added. Example: "abcdefghij" with len 8
			// gives "abcdefgh" followed by the marker.
			string strResult = cMyString.NotNullStr(strUserDesc,"").Trim();
			if (strResult.Trim() == "")
				strResult = "（空）";
			else if (strResult.Length > len)
				strResult = strResult.Substring(0,len) + "（略）";
			return strResult;
		}
	}
}
