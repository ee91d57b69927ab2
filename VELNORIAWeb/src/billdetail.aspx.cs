/*
 * Shows one bill read-only: its post date, its status, its formatted content and a table of the
 * votes cast. On first load Page_Load checks billid and the optional login requirement, then loads
 * the bill. It builds lblBill from GetShortDT, GetBillStatus, GetTypesetText and GetVoteList, then
 * refreshes the online statistics. GetBillStatus reads billid from ViewState, so Page_Load must
 * set billid before it calls GetBillStatus. GetVoteStatics reports percentages against a fixed
 * class size of 30.
 */
namespace VELNORIA.Web
{
	using System;
	using System.Data;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.IO;
	using VELNORIA.Commons;
	using VELNORIA.Utility;
	using Web.Mod;

	public class billdetail : mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Label lblBill;
		protected System.Web.UI.WebControls.Button btnReturn;
		protected VELNORIA.Web.Mod.mod_header header;


		public int billid
		{
			get { return VELNORIA.Utility.cMyString.ToInt(ViewState["billid"],-1); }
			set { ViewState["billid"] = value;}
		}



		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				header.selindex = "7";
				billid = VELNORIA.Utility.cMyString.ToInt(Request["billid"],-1);
				// A missing or unparseable billid becomes -1, so it is caught here as well.
				if (billid < 1)
					Response.Redirect("billindex.aspx");

				string strOpenToRegUser = VELNORIA.Utility.cMyConf.ReadSetting("detailonlyopentoreguser","false");
				// Login is required only when the setting equals "true" exactly and nobody is
				// logged in. The return page and billid are carried in parm3, joined by the
				// separator tokens as written.
				if (AccountID < 1 && strOpenToRegUser == "true")
					Response.Redirect("eventpage.aspx?code=40&parm1=7&parm2=投票"+"&parm3=billdetail.aspx"+"1p1p1pbillid"+"2p2p2p"+billid);
				
				Account MyAccount = new Account();
				DataSet ds = new System.Data.DataSet();
				string strSql;

				strSql = " select * from " + cMyConf.TNamePrefix + "_bill where billid=" + billid;
				ds = MyAccount.MyExecuteDataset(strSql);
				if (ds.Tables[0].Rows.Count == 0)
					Response.Redirect("eventpage.aspx?code=1");

				lblBill.Text = "提议日期："+GetShortDT(ds.Tables[0].Rows[0]["posttime"]);
				lblBill.Text += "<br>动议状态："+GetBillStatus(ds.Tables[0].Rows[0]["status"]);
				lblBill.Text += "<br>动议内容："+GetTypesetText(ds.Tables[0].Rows[0]["content"]);
				lblBill.Text += "<br><br><span class=title-1>投票情况</span>";
				lblBill.Text += "<br><br>"+GetVoteList(billid);

				//刷新在线统计
				VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"动议详情");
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
			this.btnReturn.Click += new System.EventHandler(this.btnReturn_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion


		public string GetShortDT(object objDT)
		{
			// A DBNull value gives an empty string, so its date falls back to today.
			string strResult = cMyString.ToDateTime(objDT.ToString(),System.DateTime.Now).ToShortDateString();
			return strResult;
		}

		public string GetTypesetText(object objText)
		{
			string strResult;
			// Content that is only whitespace shows as nothing. Otherwise trailing whitespace is
			// removed and the text is formatted by HTMLFormat.
			if (objText.ToString().Trim() == "")
				strResult = "";
			else
				strResult = cMyString.HTMLFormat(objText.ToString().TrimEnd());

			return strResult;
		}

		public string GetBillStatus(object status)
		{
			string strResult;
			// Status -1 covers both a stored -1 and a value that cannot be parsed.
			switch (VELNORIA.Utility.cMyString.ToInt(status,-1))
			{
				case -1:
					strResult = "系统错误";
					break;
				case 0:
					Account MyAccount = new Account();
					string strSql;
					int billvotecount;
					strSql = " select count(*) from " + cMyConf.TNamePrefix + "_vote where billid=" + billid;
					billvotecount = MyAccount.MyExecuteScalar(strSql);
					// An open bill with fewer than 2 votes is shown as awaiting a second. With 2
					// or more it is shown as in progress.
					if (billvotecount < 2)
						strResult = "<span class=text-inprogress>待附议</span>&nbsp;&nbsp;(两人参与投票即通过附议)";
					else
						strResult = "<span class=text-inprogress>进行中</span>";
					break;
				case 1:
					strResult = "<span class=text-votepass>通过</span>";
					break;
				case 2:
					strResult = "<span class=text-votedown>未通过</span>";
					break;
				case 3:
					strResult = "<span class=text-votedown>搁置</span>";
					break;
				default:
					strResult = "错误状态:" + VELNORIA.Utility.cMyString.ToInt(status);
					break;
			}
			return strResult;
		}

		public string GetVoteMind(object votemind)
		{
			string strResult;
			// Vote kinds 0, 1 and 2 each get their own styled label. Any other value is shown as
			// an error together with its number.
			switch (VELNORIA.Utility.cMyString.ToInt(votemind,-1))
			{
				case 0:
					strResult = "<span class=text-votepass>同意</span>";
					break;
				case 1:
					strResult = "<span class=text-votedown>否决</span>";
					break;
				case 2:
					strResult = "<span class=text-votedown>保留意见</span>";
					break;
				default:
					strResult = "错误状态:" + VELNORIA.Utility.cMyString.ToInt(votemind);
					break;
			}
			return strResult;
		}

		public string GetVoteStatics(object billid)
		{
			string strResult;
			Account MyAccount = new Account();
			DataSet ds = new System.Data.DataSet();
			// The constant no column keeps the four rows distinct, so UNION does not merge counts
			// that happen to be equal.
			string strSql = " select 1 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where billid=" + billid.ToString();
			int countAll,countMind0  ,countMind1  ,countMind2  ;
			strSql +=" union (select 2 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where votemind=0 and billid=" + billid.ToString() + ")";
			strSql +=" union (select 3 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where votemind=1 and billid=" + billid.ToString() + ")";
			strSql +=" union (select 4 as no,count(*) as cnt from " + cMyConf.TNamePrefix + "_vote where votemind=2 and billid=" + billid.ToString() + ")";
			ds = MyAccount.MyExecuteDataset(strSql);
			if (ds.Tables[0].Rows.Count !=4)
			{
				strResult = "数据库读取失败!";
				return strResult;
			}
			else
			{
				// The rows are read by position as the total, then the counts for votemind 0, 1
				// and 2.
				countAll   = VELNORIA.Utility.cMyString.ToInt(ds.Tables[0].Rows[0]["cnt"]);
				countMind0 = VELNORIA.Utility.cMyString.ToInt(ds.Tables[0].Rows[1]["cnt"]);
				countMind1 = VELNORIA.Utility.cMyString.ToInt(ds.Tables[0].Rows[2]["cnt"]);
				countMind2 = VELNORIA.Utility.cMyString.ToInt(ds.Tables[0].Rows[3]["cnt"]);
				// The countAll > 0 check guards the division by countAll. Example: countAll 6 and
				// countMind0 4 give 6*100/30 = 20% turnout, 4*100/6 = 66% approval after integer
				// division, and 24/30 = 80% abstaining.
				if (countAll > 0)
				{
					strResult   = "<table border=0><tr><td>参与表决人数/ 班级总人数</td><td>= "+countAll+"/ 30 = "+cMyString.ToInt(countAll*100/30) +"%";
					strResult +="</td></tr><tr><td>同意/ 参与表决人数</td><td>= "+countMind0+"/ "+countAll+" = "+cMyString.ToInt(countMind0*100/countAll) +"%";
					strResult +="</td></tr><tr><td>否决/ 参与表决人数</td><td>= "+countMind1+"/ "+countAll+" = "+cMyString.ToInt(countMind1*100/countAll) +"%";
					strResult +="</td></tr><tr><td>保留意见/ 参与表决人数</td><td>= "+countMind2+"/ "+countAll+" = "+cMyString.ToInt(countMind2*100/countAll) +"%";
					strResult +="</td></tr><tr><td>同意/ 班级总人数</td><td>= "+countMind0+"/ 30 = "+cMyString.ToInt(countMind0*100/30) +"%";
					strResult +="</td></tr><tr><td>否决/ 班级总人数</td><td>= "+countMind1+"/ 30 = "+cMyString.ToInt(countMind1*100/30) +"%";
					strResult +="</td></tr><tr><td>保留意见/ 班级总人数</td><td>= "+countMind2+"/ 30 = "+cMyString.ToInt(countMind2*100/30) +"%";
					strResult +="</td></tr><tr><td>弃权/ 班级总人数</td><td>= "+(30-countAll)+"/ 30 = "+cMyString.ToInt((30-countAll)*100/30) +"%";
					strResult += "</td></tr></table>";
				}
				else
					strResult = "<span class=text-1>目前尚无人参与表决</span>";
				return strResult;
			}
		}

		public string GetVoteComment(object votemind,object comment)
		{
			string strResult = "";
			// Only a vote of kind 2 shows its comment.
			if (cMyString.ToInt(votemind) == 2)
				strResult = cMyString.NotNullStr(comment.ToString());
			return strResult;
		}
		public string GetVoteList(int billid)
		{
			string strResult = "";
			Account MyAccount = new Account();
			DataSet ds = new System.Data.DataSet();
			string strSql;
			int i;
			strSql = " select u.username,u.photo,v.* from " + cMyConf.TNamePrefix + "_user u," + cMyConf.TNamePrefix + "_vote v where u.userid=v.postuid and v.billid=" + billid;
			// Sorting on votemind first and then on posttime in format 21 groups the votes by kind
			// and lists each group in time order.
			strSql += " order by str(v.votemind)+convert(varchar(23),v.posttime,21)";
			ds = MyAccount.MyExecuteDataset(strSql);
			if (ds.Tables[0].Rows.Count < 1)
			{
				strResult = "没有投票记录";
				return strResult;
			}
			else
			{
				strResult  = "<center><div class=block-4><table class=table-4>";
				for (i=0;i<ds.Tables[0].Rows.Count;i++)
				{
					// Rows are numbered from 1. The same photo URL is used for both the link and
					// the thumbnail.
					strResult += "<tr><td valign=top width=20px>"+(i+1)+"</td><td valign=top width=160px><a href='"+GetUserImageUrl(ds.Tables[0].Rows[i]["photo"])
						+"' target=_blank><img class=img-member src='"+GetUserImageUrl(ds.Tables[0].Rows[i]["photo"])+"'></a>";
					strResult += "&nbsp; &nbsp;<a href='addressbook.aspx'>"+Server.HtmlEncode(ds.Tables[0].Rows[i]["username"].ToString())+"</a></td>";
					strResult += "<td valign=top align=left>" +GetVoteMind(ds.Tables[0].Rows[i]["votemind"]);
					// Both the comment and the username are HTML-encoded before they are placed in
					// the table.
					strResult += "&nbsp; &nbsp;"+Server.HtmlEncode(GetVoteComment(ds.Tables[0].Rows[i]["votemind"],ds.Tables[0].Rows[i]["comment"]))+"</td>";
					strResult += "<td valign=top width=70px>"+GetShortDT(ds.Tables[0].Rows[i]["posttime"])+"</td></tr>";
				}
				strResult += "</table></div></center>";
				return strResult;
			}
		}

		public string GetUserImageUrl(object objImageFileName)
		{
			// The photo falls back to noimg.jpg if the stored name is empty, or if the file on
			// disk is missing or zero bytes long. The path returned is relative to the
			// application.
			string strImageFileName  = cMyString.NotNullStr(objImageFileName,"");
			if (strImageFileName == "")
				strImageFileName = "noimg.jpg";			
			string strImgSrc = @"" + Server.MapPath(@"" + Request.ApplicationPath + @"/images/member/" + strImageFileName);
			FileInfo fi = new FileInfo(strImgSrc);
			if (!fi.Exists || fi.Length == 0)
				strImageFileName = "noimg.jpg";
			return "images/member/" + strImageFileName;
		}

		private void btnReturn_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("billindex.aspx");
		}
	}
}
