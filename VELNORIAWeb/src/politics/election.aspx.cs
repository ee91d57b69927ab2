/*
 * Runs a moderator election page: on first load it reads the election settings, carries out at
 * most one ballot or candidacy action taken from the query string, and lists users with activity
 * counts and per-row action links. Settings and the signed-in id are kept in ViewState, because
 * postbacks skip Page_Load and the sort handler and the link helpers still need them. Page_Load
 * must run before the list is bound, since GetModerator and the stored window values feed
 * IsModerator and GetActionLink. Every write goes through Account to the prefixed election and
 * user tables, and any successful action redirects back here so the list is rebuilt from fresh
 * data.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using VELNORIA.Utility;
using VELNORIA.Commons;

using VELNORIA.Web.Mod;

namespace VELNORIA.Web.politics
{
	/// <summary>
	/// election 的摘要说明。
	/// </summary>
	public class election : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Label lblStatinfo;
		/// <summary>
		/// Bound to the candidate listing on first load and again whenever the sort order changes.
		/// </summary>
		protected System.Web.UI.WebControls.Repeater dlCandidate;
		protected System.Web.UI.WebControls.DropDownList ddlOrdertype;

		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Raw setting text for the eligibility window in hours; timewindow holds the clamped
		/// integer form of it.
		/// </summary>
		public string sTimewindow_politicalrights
		{
			get{return cMyString.NotNullStr(this.ViewState["sTimewindow_politicalrights"],"0");}
			set{this.ViewState["sTimewindow_politicalrights"]=value;}
		}
		public int accountidCopy
		{
			// Signed-in account id copied into ViewState on first load, so it survives postbacks;
			// GetActionLink writes it into the vuid of the links it builds, which Page_Load then
			// compares with the current AccountID.
			get{return cMyString.ToInt(this.ViewState["accountidCopy"],-1);}
			set{this.ViewState["accountidCopy"]=value;}
		}
		public int votethreshold_banzhuzige
		{
			get{return cMyString.ToInt(this.ViewState["votethreshold_banzhuzige"],0);}
			set{this.ViewState["votethreshold_banzhuzige"]=value;}
		}
		public int removetimewindow
		{
			get{return cMyString.ToInt(this.ViewState["removetimewindow"],0);}
			set{this.ViewState["removetimewindow"]=value;}
		}
		private string electioncycle
		{
			get{return cMyString.NotNullStr(this.ViewState["electioncycle"],"w");}
			set{this.ViewState["electioncycle"]=value;}
		}
		public int electionday
		{
			// Defaults to 5; it is clamped to 1..7 only in weekly mode, and monthly modes ignore
			// it.
			get{return cMyString.ToInt(this.ViewState["electionday"],5);}
			set{this.ViewState["electionday"]=value;}
		}
		public string strelectioncycle
		{
			get{return cMyString.NotNullStr(this.ViewState["strelectioncycle"],"");}
			set{this.ViewState["strelectioncycle"]=value;}
		}
		public string strelectionday
		{
			get{return cMyString.NotNullStr(this.ViewState["strelectionday"],"");}
			set{this.ViewState["strelectionday"]=value;}
		}
		private string moderatorelection
		{
			get{return cMyString.NotNullStr(this.ViewState["moderatorelection"],"0");}
			set{this.ViewState["moderatorelection"]=value;}
		}
		private int moderatoruid1
		{
			// The -10 default can never match, because IsModerator only compares positive ids.
			get{return cMyString.ToInt(this.ViewState["moderatoruid1"],-10);}
			set{this.ViewState["moderatoruid1"]=value;}
		}
		private int moderatoruid2
		{
			get{return cMyString.ToInt(this.ViewState["moderatoruid2"],-10);}
			set{this.ViewState["moderatoruid2"]=value;}
		}
		private int dangkuiuid
		{
			get{return cMyString.ToInt(this.ViewState["dangkuiuid"],-10);}
			set{this.ViewState["dangkuiuid"]=value;}
		}
		public int timewindow
		{
			get{return cMyString.ToInt(this.ViewState["timewindow"],0);}
			set{this.ViewState["timewindow"]=value;}
		}
		private string electionclear
		{
			// Kept as text; only the exact string "true" turns off ballot withdrawal.
			get{return cMyString.NotNullStr(this.ViewState["electionclear"],"false");}
			set{this.ViewState["electionclear"]=value;}
		}
		public string entguardsetlink
		{
			get{return cMyString.NotNullStr(this.ViewState["entguardsetlink"],"");}
			set{this.ViewState["entguardsetlink"]=value;}
		}

		/// <summary>
		/// Does all of its work on the first request only, so postbacks such as sort changes depend
		/// on the ViewState values stored here.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if ( ! this.IsPostBack )
			{
				header.selindex="12";
				// The access-setting link is added only when the setting is exactly "true";
				// otherwise entguardsetlink stays empty.
				string entsetopentomoderator=cMyConf.ReadSetting("entsetopentomoderator","false");
				if(entsetopentomoderator=="true")
					entguardsetlink="&nbsp;|&nbsp;<a href='setentguard.aspx'>门禁设置</a>";

				this.moderatorelection=cMyConf.ReadSetting("moderatorelection","0");
				this.electionclear=cMyConf.ReadSetting("electionclear","false");
				// Used only in the error texts shown after a failed database write.
				string admemail=cMyConf.ReadSetting("webmasteremail","webmaster's email");

				//如果不参加选举，则转向宣告版主页面
				if(this.moderatorelection=="0")
					Response.Redirect("assignadm.aspx");

				// Response.Redirect with a single argument ends the request, so each redirect in
				// this method stops the rest of it; getting here means elections are enabled.
				string strRemovetimewindow=cMyConf.ReadSetting("timewindow_hour_killdata","0");
				// Convert.ToInt32 throws on non-numeric setting text, and negative values are
				// raised to 0.
				this.removetimewindow=System.Convert.ToInt32(strRemovetimewindow);
				this.removetimewindow=(this.removetimewindow<0)?0:this.removetimewindow;

				string strVotethreshold=cMyConf.ReadSetting("votethreshold_moderator","0");
				this.votethreshold_banzhuzige=System.Convert.ToInt32(strVotethreshold);

				//获得被选举权字符串
				this.sTimewindow_politicalrights=cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
				// Minimum age in hours since registration that a user needs before voting or being
				// listed as eligible; 0 lets any registered user qualify.
				this.timewindow=System.Convert.ToInt32(this.sTimewindow_politicalrights);
				this.timewindow=(this.timewindow<0)?0:this.timewindow;

				string strElectionday;
				this.electioncycle=cMyConf.ReadSetting("electioncycle","w");
				strElectionday=cMyConf.ReadSetting("electionday","5");
				this.electionday=System.Convert.ToInt32(strElectionday);
				// The cycle setting picks both the display text and the date rule that the action
				// block applies later; any unrecognised value redirects to event code 34.
				if(this.electioncycle=="m" || this.electioncycle=="1m")
				{
					this.strelectioncycle="一个月";
					this.strelectionday="每月最后三天";
				}
				else if(this.electioncycle=="2m")
				{
					this.strelectioncycle="两个月";
					this.strelectionday="每个双月最后三天";
				}
				else if(this.electioncycle=="w" || this.electioncycle=="1w")	//分析周
				{
					this.strelectioncycle="7天";

					// Example: electionday 0 becomes 1 and 9 becomes 7, so it always names a
					// weekday.
					this.electionday=(this.electionday<1)?1:this.electionday;
					this.electionday=(this.electionday>7)?7:this.electionday;

					this.strelectionday="每"+mod_web_utils.GetWeekdayInCN(this.electionday.ToString());
				}
				else
					Response.Redirect("../eventpage.aspx?code=34");

				Account account=new Account();
				DataSet ds = new DataSet();
				cMyResult res=new cMyResult();

				string strSQL;

				int countvote=-1;

				// Missing or non-numeric query values become -1, which skips the action block
				// below and simply shows the list.
				int candiuid=cMyString.ToInt(Request["uid"],-1);
				int voteuid=cMyString.ToInt(Request["vuid"],-1);
				int opcode=cMyString.ToInt(Request["op"],-1);
				accountidCopy=this.AccountID;

				// An action runs only with a positive candidate, non-negative voter and opcode,
				// and a valid action token; the links from GetActionLink carry the token as tk.
				if(candiuid>0 && voteuid>=0 && opcode>=0 && HasActionToken)
				{
					//只有得到确认的userid发送投票/辞职才可能是真的
					if(accountidCopy<=0)
						Response.Redirect("../enable.aspx?frompage=politics/election.aspx");

					//如果不是辞职动作
					if(opcode!=2)
					{
						//检查表单真伪
						if(accountidCopy!=voteuid)
							Response.Redirect("../eventpage.aspx?code=1");
					}

					//不允许用户提交表单和恶意提交
					if(!this.HasPoliticalRight(voteuid) && opcode!=2)
						Response.Redirect("../eventpage.aspx?code=31");
					// The candidate must pass the age check even for opcode 2, where the voter
					// check above is skipped.
					if(!this.HasPoliticalRight(candiuid))
						Response.Redirect("../eventpage.aspx?code=32");

					// Inside the election window ballots are allowed and candidacy changes are
					// refused (code 38); outside it ballots are refused (code 35) and candidacy
					// changes are allowed.
					if(this.electioncycle=="w" || this.electioncycle=="1w")	//分析周
					{
						int inttoday=mod_web_utils.GetDayOfWeek((System.DateTime.Now.DayOfWeek.ToString()));
						if(inttoday!=this.electionday)
						{
							if(opcode!=2)
								Response.Redirect("../eventpage.aspx?code=35");
						}
						else
						{
							if(opcode==2)
								Response.Redirect("../eventpage.aspx?code=38");
						}
					}
					else if(this.electioncycle=="m" || this.electioncycle=="1m")	//分析月
					{
						// Days left in the month; in a 31-day month day 29 gives 2, which is
						// inside the window, and day 28 gives 3, which is outside.
						int todayslastday=mod_web_utils.GetLastdayOfMonth()-System.DateTime.Now.Day;
						if(todayslastday>=3)
						{
							if(opcode!=2)
								Response.Redirect("../eventpage.aspx?code=35");
						}
						else
						{
							if(opcode==2)
								Response.Redirect("../eventpage.aspx?code=38");
						}
					}
					else if(this.electioncycle=="2m")	//分析双月
					{
						int thismonth=System.DateTime.Now.Month;
						// Odd months are always outside the two-month window; even months use the
						// same last-three-days rule.
						if(thismonth%2!=0)
						{
							if(opcode!=2)
								Response.Redirect("../eventpage.aspx?code=35");
						}
						else
						{
							int todayslastday=mod_web_utils.GetLastdayOfMonth()-System.DateTime.Now.Day;
							if(todayslastday>=3)
							{
								if(opcode!=2)
									Response.Redirect("../eventpage.aspx?code=35");
							}
							else
							{
								if(opcode==2)
									Response.Redirect("../eventpage.aspx?code=38");
							}
						}
					}

					// Opcode 2 switches the caller's own usertype between 1 and 0.
					if(opcode==2)	//选民要求辞职,竞选者要求退出下次选举
					{
						// If the candidate is not the caller, or the user row is missing, nothing
						// changes and the page renders normally.
						if(candiuid==this.AccountID)
						{
							strSQL=" select usertype from "+cMyConf.TNamePrefix+"_user where userid="+candiuid;
							ds = account.MyExecuteDataset(strSQL);
							if(ds.Tables[0].Rows.Count==1)
							{
								// Example: usertype 1 becomes 0 and 0 becomes 1; any other type
								// redirects to event code 1.
								if(ds.Tables[0].Rows[0]["usertype"].ToString()=="1")
									strSQL=" update "+cMyConf.TNamePrefix+"_user set usertype=0 where userid="+candiuid;
								else if(ds.Tables[0].Rows[0]["usertype"].ToString()=="0")
									strSQL=" update "+cMyConf.TNamePrefix+"_user set usertype=1 where userid="+candiuid;
								else
									Response.Redirect("../eventpage.aspx?code=1");

								res=account.MyExecuteNonQuery(strSQL);
								if(res.HasError==true)
								{
									lblMsg.Text="<br>修改用户竞选状态时发生异常：<br><br>"+res.Message;
									lblMsg.Text+="<br><br>strSQL is: "+strSQL;
									lblMsg.Text+="<br><br>烦请将以上信息发送至 "+ admemail +"，以便尽快解决问题．谢谢！<br><br>";
								}
								else
								{
									Response.Redirect("election.aspx");
								}
							}
						}
					}
					else //投票,改选,扔掉上次选票
					{
						// Counts this account's ballots. With two already cast, any opcode above 0
						// goes to event code 17, even a repeat vote for the same candidate, while
						// withdrawals pass on.
						strSQL="select count(*) from "+cMyConf.TNamePrefix+"_election where voteuid="+accountidCopy;
						countvote=account.MyExecuteScalar(strSQL);

						//账号无选票则不返回(撤回选票和改选时判断)
						if(countvote>=2 && opcode>0)
							Response.Redirect("../eventpage.aspx?code=17");

						if(opcode==0)	//收回选票
						{
							// With electionclear set to "true" a withdrawal request does nothing
							// and falls through to the listing.
							if(this.electionclear!="true")
							{
								strSQL="select * from "+cMyConf.TNamePrefix+"_election where candiuid="+candiuid+" and voteuid="+this.accountidCopy;
								ds = account.MyExecuteDataset(strSQL);
								if(ds.Tables[0].Rows.Count<1)
									Response.Redirect("../eventpage.aspx?code=1");
								// An unparsable votetime falls back to now, so the elapsed time is
								// about zero and the withdrawal is refused.
								DateTime votetime=cMyString.ToDateTime(ds.Tables[0].Rows[0]["votetime"].ToString(),System.DateTime.Now);
								TimeSpan ts=System.DateTime.Now.Subtract(votetime);
								// 3*24*60 is 4320 minutes: a ballot cast two days ago is refused
								// with its vote time passed along, and one cast four days ago is
								// deleted.
								if(ts.TotalMinutes<=3*24*60)
									Response.Redirect("../eventpage.aspx?code=33&parm1="+ds.Tables[0].Rows[0]["votetime"].ToString());

								strSQL="delete from "+cMyConf.TNamePrefix+"_election where candiuid="+candiuid+" and voteuid="+this.accountidCopy;
								res=account.MyExecuteNonQuery(strSQL);
								if(res.HasError==true)
								{
									lblMsg.Text="<br>收回选票时发生异常：<br><br>"+res.Message;
									lblMsg.Text+="<br><br>strSQL is: "+strSQL;
									lblMsg.Text+="<br><br>烦请将以上信息发送至 "+ admemail +"，以便尽快解决问题．谢谢！<br><br>";
								}
								else
								{
									Response.Redirect("election.aspx");
								}
							}
						}
						else	//投票和改选
						{
							// The candidate's usertype is read as an integer, and 0 (withdrawn
							// from candidacy) redirects to event code 39.
							strSQL=" select usertype from "+cMyConf.TNamePrefix+"_user where userid="+candiuid;
							countvote=account.MyExecuteScalar(strSQL);
							if(countvote==0)
								Response.Redirect("../eventpage.aspx?code=39");

							// Delete and insert are sent as one batch, so voting again for the
							// same candidate leaves a single row with a fresh votetime.
							strSQL=" delete from "+cMyConf.TNamePrefix+"_election where candiuid="+candiuid+" and voteuid="+this.accountidCopy;
							strSQL+=" insert into "+cMyConf.TNamePrefix+"_election (candiuid,voteuid,votetime) values ("+candiuid+","+this.accountidCopy+",getdate())";
							res=account.MyExecuteNonQuery(strSQL);
							if(res.HasError==true)
							{
								lblMsg.Text="<br>投票时发生异常：<br><br>"+res.Message;
								lblMsg.Text+="<br><br>strSQL is: "+strSQL;
								lblMsg.Text+="<br><br>烦请将以上信息发送至 "+ admemail +"，以便尽快解决问题．谢谢！<br><br>";
							}
							else
							{
								Response.Redirect("election.aspx");
							}
						}
					}
				}

				// The sort handler matches on item Text and never reads Code; the first item is
				// preselected because it matches the vote order used by the first listing.
				ArrayList arrList = new ArrayList();
				arrList.Add(new ManageItem("1", "选票(XP)"));
				arrList.Add(new ManageItem("2", "留言(LY)"));
				arrList.Add(new ManageItem("3", "回应(HY)"));
				arrList.Add(new ManageItem("4", "猜图(CT)"));
				arrList.Add(new ManageItem("5", "猜应(CY)"));
				arrList.Add(new ManageItem("6", "动议(DY)"));
				arrList.Add(new ManageItem("7", "表决(BJ)"));
				arrList.Add(new ManageItem("8", "发歌(FG)"));
				arrList.Add(new ManageItem("19", "点播(DB)"));
				arrList.Add(new ManageItem("10", "词汇(CH)"));
				arrList.Add(new ManageItem("11", "词注(CZ)"));
				arrList.Add(new ManageItem("12", "最近登陆"));
				arrList.Add(new ManageItem("13", "成员名称"));
				ddlOrdertype.DataSource = arrList;
				ddlOrdertype.DataTextField = "Text";
				ddlOrdertype.DataValueField = "Code";
				ddlOrdertype.DataBind();
				ddlOrdertype.Items[0].Selected = true;

				// Fills the two moderator ids before binding, so IsModerator has values while rows
				// render.
				GetModerator();

				//被选举权的显示
				strSQL=" select count(*) from "+cMyConf.TNamePrefix+"_user where datediff(hh,regtime,getdate())>="+this.timewindow;
				// Counts users registered at least timewindow hours ago; datediff(hh) counts hour
				// boundaries crossed, not full hours.
				countvote=account.MyExecuteScalar(strSQL);
				this.lblStatinfo.Text="<span class=text-2>当前有被选举权成员总计</span><span class=text-3>"+countvote+"</span><span class=text-2>人</span>";

				// One row per user, with totals from each activity table; the isnull calls turn
				// missing totals into 0.
				strSQL =  "select userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(depiaocnt,0) as dp,isnull(liuyancnt,0) as ly";
				strSQL += ",isnull(huiyingcnt,0) as hy,isnull(caiyingcnt,0) as cy,isnull(caitucnt,0) as ct,isnull(dongyicnt,0) as dy";
				strSQL += ",isnull(biaojuecnt,0) as bj,isnull(fagecnt,0) as fg,isnull(dianbocnt,0) as db,isnull(toupiaocnt,0) as tp";
				strSQL += ",isnull(cihuicnt,0) as ch,isnull(cizhucnt,0) as cz";

				strSQL += " from "+cMyConf.TNamePrefix+"_user u";
				strSQL += ",(select postuid,count(*) as liuyancnt from "+cMyConf.TNamePrefix+"_msgboard group by postuid) m";
				strSQL += ",(select postuid,count(*) as huiyingcnt from "+cMyConf.TNamePrefix+"_feedback group by postuid) f";
				strSQL += ",(select postuid,count(*) as caitucnt from "+cMyConf.TNamePrefix+"_whoami group by postuid) w";
				strSQL += ",(select postuid,count(*) as caiyingcnt from "+cMyConf.TNamePrefix+"_myguess group by postuid) g";
				strSQL += ",(select postuid,count(*) as dongyicnt from "+cMyConf.TNamePrefix+"_bill group by postuid) b";
				strSQL += ",(select postuid,count(*) as biaojuecnt from "+cMyConf.TNamePrefix+"_vote group by postuid) v";
				strSQL += ",(select postuid,count(*) as fagecnt from "+cMyConf.TNamePrefix+"_song group by postuid) s";
				strSQL += ",(select orderuid,count(*) as dianbocnt from "+cMyConf.TNamePrefix+"_songorder group by orderuid) o";
				strSQL += ",(select reguid,count(*) as cihuicnt from "+cMyConf.TNamePrefix+"_glossary group by reguid) gl";
				strSQL += ",(select postuid,count(*) as cizhucnt from "+cMyConf.TNamePrefix+"_gloref group by postuid) gr";
				strSQL += ",(select candiuid,count(*) as depiaocnt,max(votetime) as lastvotetime from "+cMyConf.TNamePrefix+"_election group by candiuid) c";
				strSQL += ",(select voteuid,count(*) as toupiaocnt from "+cMyConf.TNamePrefix+"_election group by voteuid) e";
				// The *= operator is the legacy SQL Server left outer join, so users with no rows
				// in a counted table still appear.
				strSQL += " where u.userid*=c.candiuid and u.userid*=m.postuid and u.userid*=f.postuid and u.userid*=g.postuid";
				strSQL += " and u.userid*=w.postuid and u.userid*=b.postuid and u.userid*=v.postuid and u.userid*=s.postuid";
				strSQL += " and u.userid*=o.orderuid and u.userid*=gl.reguid and u.userid*=gr.postuid and u.userid*=e.voteuid";
				// str pads the offset count to a fixed width so that string order follows number
				// order, for example 1005 before 1012 in descending order; equal counts then fall
				// back to the latest login, since style 21 text sorts in time order.
				strSQL += " order by str(1000+isnull(depiaocnt,0))+convert(varchar(23),lastlogin,21) desc";

				ds = account.MyExecuteDataset(strSQL);
				DataView dv = ds.Tables[0].DefaultView;

				dlCandidate.DataSource=dv;
				dlCandidate.DataBind();

				//更新在线表
				mod_web_utils.refreshonlinedata(Session.SessionID,"版主选举");
			}
		}

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// Handlers are attached here so the Load and SelectedIndexChanged events are wired before
		/// they fire.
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
			ddlOrdertype.SelectedIndexChanged += new System.EventHandler(this.ddlOrdertype_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Runs on a postback, where Page_Load does nothing, so the listing is rebuilt from values
		/// restored from ViewState, such as timewindow.
		/// </summary>
		private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Account account=new Account();
			DataSet ds = new DataSet();
			cMyResult res=new cMyResult();

			string strSQL =  "select userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(depiaocnt,0) as dp,isnull(liuyancnt,0) as ly";
			strSQL += ",isnull(huiyingcnt,0) as hy,isnull(caiyingcnt,0) as cy,isnull(caitucnt,0) as ct,isnull(dongyicnt,0) as dy";
			strSQL += ",isnull(biaojuecnt,0) as bj,isnull(fagecnt,0) as fg,isnull(dianbocnt,0) as db,isnull(toupiaocnt,0) as tp";
			strSQL += ",isnull(cihuicnt,0) as ch,isnull(cizhucnt,0) as cz";

			strSQL += " from "+cMyConf.TNamePrefix+"_user u";
			strSQL += ",(select postuid,count(*) as liuyancnt from "+cMyConf.TNamePrefix+"_msgboard group by postuid) m";
			strSQL += ",(select postuid,count(*) as huiyingcnt from "+cMyConf.TNamePrefix+"_feedback group by postuid) f";
			strSQL += ",(select postuid,count(*) as caitucnt from "+cMyConf.TNamePrefix+"_whoami group by postuid) w";
			strSQL += ",(select postuid,count(*) as caiyingcnt from "+cMyConf.TNamePrefix+"_myguess group by postuid) g";
			strSQL += ",(select postuid,count(*) as dongyicnt from "+cMyConf.TNamePrefix+"_bill group by postuid) b";
			strSQL += ",(select postuid,count(*) as biaojuecnt from "+cMyConf.TNamePrefix+"_vote group by postuid) v";
			strSQL += ",(select postuid,count(*) as fagecnt from "+cMyConf.TNamePrefix+"_song group by postuid) s";
			strSQL += ",(select orderuid,count(*) as dianbocnt from "+cMyConf.TNamePrefix+"_songorder group by orderuid) o";
			strSQL += ",(select reguid,count(*) as cihuicnt from "+cMyConf.TNamePrefix+"_glossary group by reguid) gl";
			strSQL += ",(select postuid,count(*) as cizhucnt from "+cMyConf.TNamePrefix+"_gloref group by postuid) gr";
			strSQL += ",(select candiuid,count(*) as depiaocnt,max(votetime) as lastvotetime from "+cMyConf.TNamePrefix+"_election group by candiuid) c";
			strSQL += ",(select voteuid,count(*) as toupiaocnt from "+cMyConf.TNamePrefix+"_election group by voteuid) e";
			strSQL += " where u.userid*=c.candiuid and u.userid*=m.postuid and u.userid*=f.postuid and u.userid*=g.postuid";
			strSQL += " and u.userid*=w.postuid and u.userid*=b.postuid and u.userid*=v.postuid and u.userid*=s.postuid";
			strSQL += " and u.userid*=o.orderuid and u.userid*=gl.reguid and u.userid*=gr.postuid and u.userid*=e.voteuid";
			// Unlike the first listing, this one keeps only users past the eligibility window.
			strSQL += " and datediff(hh,regtime,getdate())>="+this.timewindow;

			// The choice is made by the displayed text, so a text that matches nothing leaves the
			// result unordered.
			if(ddlOrdertype.SelectedItem.Text == "成员名称")
				strSQL += " order by username+convert(varchar(23),lastlogin,21) asc";
			else if(ddlOrdertype.SelectedItem.Text == "最近登陆")
				strSQL += " order by lastlogin desc";
			else if(ddlOrdertype.SelectedItem.Text == "选票(XP)")
				strSQL += " order by str(1000+isnull(depiaocnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "留言(LY)")
				strSQL += " order by str(100000+isnull(liuyancnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "回应(HY)")
				strSQL += " order by str(100000+isnull(huiyingcnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "猜图(CT)")
				strSQL += " order by str(100000+isnull(caitucnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "猜应(CY)")
				strSQL += " order by str(100000+isnull(caiyingcnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "动议(DY)")
				strSQL += " order by str(100000+isnull(dongyicnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "表决(BJ)")
				strSQL += " order by str(100000+isnull(biaojuecnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "发歌(FG)")
				strSQL += " order by str(100000+isnull(fagecnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "点播(DB)")
				strSQL += " order by str(100000+isnull(dianbocnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "词汇(CH)")
				strSQL += " order by str(100000+isnull(cihuicnt,0))+convert(varchar(23),lastlogin,21) desc";
			else if(ddlOrdertype.SelectedItem.Text == "词注(CZ)")
				strSQL += " order by str(100000+isnull(cizhucnt,0))+convert(varchar(23),lastlogin,21) desc";
			ds = account.MyExecuteDataset(strSQL);
			DataView dv = ds.Tables[0].DefaultView;

			dlCandidate.DataSource=dv;
			dlCandidate.DataBind();

			//更新在线表
			mod_web_utils.refreshonlinedata(Session.SessionID,"版主选举");
		}

		/// <summary>
		/// Returns a dash for ids below 1; otherwise an online label when the user was active
		/// within the configured timeout.
		/// </summary>
		public string GetUserStatus(object userid)
		{
			string retstr="<span class=text-outline>-</span>";
			int uid=System.Convert.ToInt32(userid);
			if(uid<1)
				return retstr;

			// int.Parse throws on non-numeric setting text, and a timeout below one minute is
			// raised to 1.
			string strVal=cMyConf.ReadSetting("timeout_minute_online","5");
			int timeout=int.Parse(strVal);
			timeout=timeout<1?1:timeout;

			if(mod_web_utils.checkonline(uid,timeout)==true)
				retstr="<span class=text-online>在线</span>";

			return retstr;
		}

		/// <summary>
		/// Builds the action cell for one row: a newcomer label, a vote or withdraw link, or a
		/// status label, followed by the toggle link on the caller's own row.
		/// </summary>
		public string GetActionLink(object userid)
		{
			Account account=new Account();
			DataSet ds = new DataSet();

			string retstr="";

			string actionlink="";
			string strSQL = "";

			strSQL=" select * from "+cMyConf.TNamePrefix+"_user where userid="+cMyString.ToInt(userid);
			strSQL=strSQL+" and datediff(hh,regtime,getdate())>="+this.timewindow;
			ds = account.MyExecuteDataset(strSQL);
			// Users not yet past the eligibility window, or not found at all, get only the
			// newcomer label.
			if(ds.Tables[0].Rows.Count==1)
			{
				// Compared as strings because userid arrives as an untyped data value.
				if(this.accountidCopy.ToString()==userid.ToString())
				{
					if(ds.Tables[0].Rows[0]["usertype"].ToString()=="0")	//选民
					{
						// vuid=0 with op=2 passes the voteuid>=0 check, and opcode 2 skips the
						// voter-identity check in Page_Load.
						actionlink="&nbsp;<span class='action-6' title='Return:恢复竞选状态'><a href='election.aspx?uid="+cMyString.ToInt(userid);
						actionlink+="&vuid=0&op=2&tk="+ActionToken+"' onclick='return confirm(\"您确认恢复竞选状态吗(Return)?\")'>R</a></span>";
					}
					else if(ds.Tables[0].Rows[0]["usertype"].ToString()=="1") //竞选者
					{
						actionlink="&nbsp;<span class='action-6' title='Quit:不参与下次竞选'><a href='election.aspx?uid="+cMyString.ToInt(userid);
						actionlink+="&vuid=0&op=2&tk="+ActionToken+"' onclick='return confirm(\"您确认不参与下次竞选吗(Quit)?\")'>Q</a></span>";
					}
				}

				//已投过票
				strSQL=" select count(*) from "+cMyConf.TNamePrefix+"_election where candiuid="+cMyString.ToInt(userid);
				// Counts ballots from the signed-in account to this row's user.
				strSQL=strSQL+" and voteuid="+this.AccountID;
				int countvote=account.MyExecuteScalar(strSQL);
				if(countvote>0)
				{
					//退选第一阶段，选民只取消已投的选票
					if(this.electionclear=="true")
						retstr="<span class='action-1'>已投</span>";
					else
					{
						// Carries accountidCopy as vuid, so the identity check in Page_Load passes
						// for the same user.
						retstr="<span class='action-1'><a href='election.aspx?uid="+cMyString.ToInt(userid);
						retstr+="&vuid="+this.accountidCopy;
						retstr+="&op=0&tk="+ActionToken+"' onclick='return confirm(\"您确认要收回选票吗?\")'>收回选票</a></span>";
					}
					retstr+=actionlink;
				}
				else
				{
					// Any usertype other than "0" gets a vote link, not only type 1.
					if(ds.Tables[0].Rows[0]["usertype"].ToString()!="0")	//不是平民可投票
					{
						retstr="<span class='action-1'><a href='election.aspx?uid="+cMyString.ToInt(userid);
						retstr+="&vuid="+this.accountidCopy;
						retstr+="&op=1&tk="+ActionToken+"' onclick='return confirm(\"所投选票本届选期内不可撤销,确认要投票吗？\")'>投票</a></span>";
						retstr+=actionlink;
					}
					else	//已放弃竞选
					{
						retstr="<span class='action-1'>弃选</span>&nbsp;"+actionlink;
					}
				}
			}
			else
			{
				retstr="<span class='action-1'>新人</span>";
			}

			return retstr;
		}

		/// <summary>
		/// True only for a positive id equal to one of the two ids set by GetModerator.
		/// </summary>
		public bool IsModerator(int uid)
		{
			if(uid>0)
			{
				if(uid==this.moderatoruid1 || uid==this.moderatoruid2)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Reads its settings again instead of using the ViewState copies, then stores up to two
		/// moderator ids in ViewState.
		/// </summary>
		private void GetModerator()
		{
			this.moderatorelection=cMyConf.ReadSetting("moderatorelection","0");
			string strVal=cMyConf.ReadSetting("votethreshold_moderator","0");
			int votethreshold_moderator=System.Convert.ToInt32(strVal);
			votethreshold_moderator=votethreshold_moderator<0?0:votethreshold_moderator;

			strVal=cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
			int timewindow_hour_politicalrights=System.Convert.ToInt32(strVal);
			timewindow_hour_politicalrights=timewindow_hour_politicalrights<0?0:timewindow_hour_politicalrights;

			Account account=new Account();
			DataSet ds = new DataSet();
			cMyResult res=new cMyResult();

			//当moderatorelection=0时获取最早加入的两个版主用户
			//否则按得票数获取前两名候选人
			string strSQL="";
			if(this.moderatorelection=="0")
			{
				// Without elections, the two earliest-registered users with usertype 2 are the
				// moderators.
				strSQL = " select top 2 * from "+cMyConf.TNamePrefix+"_user where usertype=2 order by regtime";
			}
			else
			{
				// The inner query takes the top two by votes; on equal counts the longer time
				// since the last ballot sorts higher. The vote threshold is applied only after
				// that, so fewer than two may remain.
				strSQL =  " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
				strSQL += " from "+cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from ";
				strSQL += cMyConf.TNamePrefix+"_election group by candiuid) c";
				strSQL += " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+timewindow_hour_politicalrights;
				strSQL += " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
				strSQL += " where vcnt>="+votethreshold_moderator;
			}
			ds = account.MyExecuteDataset(strSQL);
			// Example: threshold 3 with top counts 5 and 2 keeps only the first, so moderatoruid2
			// keeps its previous ViewState value or -10.
			if(ds.Tables[0].Rows.Count>0)
			{
				//获取版主id
				this.moderatoruid1=int.Parse(ds.Tables[0].Rows[0]["userid"].ToString());
				if(ds.Tables[0].Rows.Count>1)
					this.moderatoruid2=int.Parse(ds.Tables[0].Rows[1]["userid"].ToString());
			}
		}

		/// <summary>
		/// True only when exactly one user row has this id and was registered at least timewindow
		/// hours ago.
		/// </summary>
		private bool HasPoliticalRight(int uid)
		{
			Account account=new Account();
			string strSQL;
			int countvote;

			strSQL="select count(*) from "+cMyConf.TNamePrefix+"_user where userid="+uid;
			strSQL=strSQL+" and datediff(hh,regtime,getdate())>="+this.timewindow;
			countvote=account.MyExecuteScalar(strSQL);
			//是否有被选举权鉴定
			if(countvote==1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Code and text pair bound to the sort drop-down through DataValueField and DataTextField.
		/// </summary>
		public class ManageItem
		{
			private string mCode;
			private string mText;
			public ManageItem( string code, string text ) { mCode = code; mText = text; }
			public string Code { get { return mCode; } set { mCode = value; } }
			public string Text { get { return mText; } set { mText = value; } }
		}
	}
}
