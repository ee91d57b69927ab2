/*
 * Shows one message-board post with a paged list of its replies, and carries out the actions
 * linked from it: posting a reply, casting or taking back either of two vote types, and, for
 * moderators, pinning or unpinning the post. On the first request Page_Load checks the query
 * string, reads the time-window settings, builds the archive list, resolves both vote links (which
 * can insert or delete a vote row), finds the moderators, then loads the post, its vote counts and
 * its pin state in one batched query and writes the post as HTML into a label. Page state lives in
 * ViewState-backed properties so it survives postbacks. The paging handlers reuse the query parts
 * that Page_Load stores in sqlparam and re-render through ShowList.
 */
namespace VELNORIA.Web
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using VELNORIA.Utility;
	using VELNORIA.Commons;
	using System.Collections;
	using VELNORIA.Web.Mod;
	/// <summary>
	/// Summary description for response.
	/// </summary>
	public class response : mod_page_basic
	{
		/// <summary>
		/// Holds the account id written as postuid of a new reply; btnFeedBack_Click copies
		/// AccountID into it just before building the insert, and it reads -1 if never set.
		/// </summary>
		public int accountidCopy //用于前台匿名
		{
			get{return(cMyString.ToInt(this.ViewState["accountidCopy"],-1));}
			set{this.ViewState["accountidCopy"]=value;}
		}

		/// <summary>
		/// Reads 0 until set; Page_Load stores the query value (fallback -1) and redirects when it
		/// is below 1, so a page that renders always has a positive id here.
		/// </summary>
		private int msgid
		{
			get{return(cMyString.ToInt(this.ViewState["msgid"],0));}
			set{this.ViewState["msgid"]=value;}
		}
		private int pageCount
		{
			get{return(cMyString.ToInt(this.ViewState["pageCount"],0));}
			set{this.ViewState["pageCount"]=value;}
		}
		/// <summary>
		/// Seven items in a fixed order: select list, from clause, where clause, sort field, then
		/// "myfield", "asc" and "条". ShowList reads indexes 0 to 5. It is null until the first
		/// Page_Load fills it, and postbacks get it back from ViewState.
		/// </summary>
		private ArrayList sqlparam
		{
			get {return((ArrayList)this.ViewState["sqlparam"]);}
			set {this.ViewState["sqlparam"]=value;}
		}
		public string datetitle
		{
			get {return(cMyString.NotNullStr(this.ViewState["datetitle"],""));}
			set {this.ViewState["datetitle"]=value;}
		}
		public string HisCatalog
		{
			get {return(cMyString.NotNullStr(this.ViewState["HisCatalog"],""));}
			set {this.ViewState["HisCatalog"]=value;}
		}
		public string VoteLink1
		{
			get {return(cMyString.NotNullStr(this.ViewState["VoteLink1"],""));}
			set {this.ViewState["VoteLink1"]=value;}
		}
		public string VoteLink2
		{
			get {return(cMyString.NotNullStr(this.ViewState["VoteLink2"],""));}
			set {this.ViewState["VoteLink2"]=value;}
		}
		public int VoteTotal1
		{
			get {return(cMyString.ToInt(this.ViewState["VoteTotal1"],0));}
			set {this.ViewState["VoteTotal1"]=value;}
		}
		public int VoteTotal2
		{
			get {return(cMyString.ToInt(this.ViewState["VoteTotal2"],0));}
			set {this.ViewState["VoteTotal2"]=value;}
		}
		/// <summary>
		/// Page_Load accepts only 1 or 2; the value decides which of the two vote links receives
		/// the votecode from the query string.
		/// </summary>
		public int ArchiveType
		{
			get {return(cMyString.ToInt(this.ViewState["ArchiveType"],1));}
			set {this.ViewState["ArchiveType"]=value;}
		}
		private string moderatorelection
		{
			get {return(cMyString.NotNullStr(this.ViewState["moderatorelection"],"0"));}
			set {this.ViewState["moderatorelection"]=value;}
		}
		/// <summary>
		/// The -10 default matches no positive user id, so nobody counts as a moderator until
		/// GetModerator has filled this in.
		/// </summary>
		private int moderatoruid1
		{
			get {return(cMyString.ToInt(this.ViewState["moderatoruid1"],-10));}
			set {this.ViewState["moderatoruid1"]=value;}
		}
		private int moderatoruid2
		{
			get {return(cMyString.ToInt(this.ViewState["moderatoruid2"],-10));}
			set {this.ViewState["moderatoruid2"]=value;}
		}
		/// <summary>
		/// Held in hours. GetDes compares a post's age in minutes against this value times 60; for
		/// example, 2 lets the owner's edit link show for posts up to 120 minutes old.
		/// </summary>
		private int updatedatatimewindow
		{
			get {return(cMyString.ToInt(this.ViewState["updatedatatimewindow"],0));}
			set {this.ViewState["updatedatatimewindow"]=value;}
		}
		private int killdatatimewindow
		{
			get {return(cMyString.ToInt(this.ViewState["killdatatimewindow"],0));}
			set {this.ViewState["killdatatimewindow"]=value;}
		}

		/// <summary>
		/// Repeater控件。
		/// </summary>
		protected System.Web.UI.WebControls.Repeater dlResponse;
		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
		protected System.Web.UI.WebControls.Label lblMsgdetail;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvFeedBack;
		protected System.Web.UI.WebControls.TextBox txtFeedBack;
		protected System.Web.UI.WebControls.Button btnFeedBack;
		protected System.Web.UI.WebControls.Button btnGoPage1;
		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Kept as a plain field, not in ViewState, so it holds the reply count only from the
		/// latest ShowList call in the current request.
		/// </summary>
		private string total;

		/// <summary>
		/// All the work here runs only on the first request; postbacks depend on the event handlers
		/// and on the state kept in ViewState.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				header.selindex="1";
				this.msgid=cMyString.ToInt(Request["msgid"],-1);
				this.ArchiveType=cMyString.ToInt(Request["atype"],1);
				int votecode=cMyString.ToInt(Request["votecode"],-1);
				//combit=1代表关注本条留言
				int combit=cMyString.ToInt(Request["fbit"],-1);

				// Response.Redirect(string) ends the response, so an invalid msgid or atype stops
				// processing at this line.
				if(this.msgid<1 || (this.ArchiveType!=1 && this.ArchiveType!=2)) Response.Redirect("default.aspx");
				string detailonlyopentoreguser=cMyConf.ReadSetting("detailonlyopentoreguser","false");
				// The setting is compared to the exact, case-sensitive string "true"; any other
				// value leaves the post open to anonymous visitors.
				if(this.AccountID<1 && detailonlyopentoreguser=="true") Response.Redirect("eventpage.aspx?code=40&parm1=1&parm2=回应&parm3=response.aspx1p1p1pmsgid2p2p2p"+this.msgid);
			
				string ssetting;
				ssetting=cMyConf.ReadSetting("timewindow_hour_updatedata","0");
				// Convert.ToInt32 throws on a setting that is not a number; a negative number is
				// clamped to 0 on the next line.
				updatedatatimewindow=Convert.ToInt32(ssetting);	//设置为负数则被当成0处理
				updatedatatimewindow=updatedatatimewindow<0?0:updatedatatimewindow;
				
				ssetting=cMyConf.ReadSetting("timewindow_hour_killdata","0");
				killdatatimewindow=Convert.ToInt32(ssetting);	//设置为负数则被当成0处理
				killdatatimewindow=killdatatimewindow<0?0:killdatatimewindow;

				// GetCatalog runs one count query per period, so this cost grows with the age of
				// the board.
				HisCatalog=GetCatalog();

				// Adds a client-side onblur handler that passes the value 200 to the script
				// function isOver.
				this.txtFeedBack.Attributes.Add("onblur","isOver(this,200);");
				// Only the link matching atype gets the votecode; the other link is built with 0
				// and only reflects the current vote. For example, atype=2&votecode=1 toggles the
				// type 2 vote, while link 1 just shows the existing state.
				if(this.ArchiveType==1)
				{
					this.VoteLink1=GetVoteLink(msgid,votecode,1);
					this.VoteLink2=GetVoteLink(msgid,0,2);
				}
				else if(this.ArchiveType==2)
				{
					this.VoteLink1=GetVoteLink(msgid,0,1);
					this.VoteLink2=GetVoteLink(msgid,votecode,2);
				}
				// Must run before IsModerator at the pin check and before GetDes builds the post
				// HTML, because both compare against the moderator ids it sets.
				GetModerator();
				
				Account myAccount=new Account();
				cMyResult mycr=new cMyResult();
				DataSet ds=new DataSet();
				string sql="";

				// Four SELECTs are sent as one batch and come back as Tables[0] to Tables[3]: the
				// post joined to its poster, the vote counts for archive types 1 and 2, and the
				// pin rows. The batch runs after GetVoteLink, so the counts already include a vote
				// toggled in this request.
				sql=" select m.*,u.username,u.photo as userlogo from "+cMyConf.TNamePrefix+"_msgboard m,"+cMyConf.TNamePrefix+"_user u where m.postuid=u.userid and msgid="+msgid;
				sql+=" select count(*) as cnt1 from "+cMyConf.TNamePrefix+"_silkvote where msgid="+msgid+" and archivetype=1";
				sql+=" select count(*) as cnt2 from "+cMyConf.TNamePrefix+"_silkvote where msgid="+msgid+" and archivetype=2";
				sql+=" select count(*) as cnt3 from "+cMyConf.TNamePrefix+"_msgfocus where msgid="+msgid;
				ds=myAccount.MyExecuteDataset(sql);
				// An inner join on the poster is used, so a missing msgid or a post whose poster
				// row is gone both give zero rows and cause a redirect.
				if(ds.Tables[0].Rows.Count!=1) Response.Redirect("default.aspx");
				bool is_focus=false;
				if(cMyString.ToInt(ds.Tables[3].Rows[0]["cnt3"])>0) is_focus=true;

				// For a moderator, fbit=1 toggles the pin. With no pin row it inserts one, logs
				// the action and goes to msgfocus.aspx; otherwise it deletes every pin row for the
				// msgid, logs the action and reloads this page. For a non-moderator, fbit=1 has no
				// effect.
				if(combit==1 && this.IsModerator(this.AccountID))
				{
					//msgfocus
					if(cMyString.ToInt(ds.Tables[3].Rows[0]["cnt3"])<1)
					{
						sql=" insert "+cMyConf.TNamePrefix+"_msgfocus (msgid,postuid,posttime) values ("+msgid+","+this.AccountID+",getdate())";
						mycr=myAccount.MyExecuteNonQuery(sql);
						if(mycr.HasError) Response.Redirect("eventpage.aspx?code=13");
						else
						{
							string adminnotesstr;
							// The log entry records the msgid, the content shortened by
							// getmsgleftstr with length 8, the poster's name and id, and the post
							// time; ToDBStr is applied to it when the insert is built.
							adminnotesstr="置顶留言（msgid:"+msgid+",内容:"+mod_web_utils.getmsgleftstr(ds.Tables[0].Rows[0]["content"].ToString(),8)+"）, 该留言由成员（"+ds.Tables[0].Rows[0]["username"].ToString()+"（id:"+ds.Tables[0].Rows[0]["postuid"].ToString()+"））发于"+ds.Tables[0].Rows[0]["posttime"].ToString();
							sql=" insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"+cMyString.ToDBStr(adminnotesstr)+"',"+this.AccountID+",'"+cMyString.ToDBStr(this.AccountNickName)+"',getdate())";
							mycr=myAccount.MyExecuteNonQuery(sql);
							if(mycr.HasError) Response.Redirect("eventpage.aspx?code=13");
							else
							{
								is_focus=true;
								Response.Redirect("msgfocus.aspx");
							}
						}
					}
					else
					{
						sql=" delete "+cMyConf.TNamePrefix+"_msgfocus where msgid="+msgid;
						mycr=myAccount.MyExecuteNonQuery(sql);
						if(mycr.HasError) Response.Redirect("eventpage.aspx?code=13");
						else
						{
							string adminnotesstr;
							adminnotesstr="取消置顶留言（msgid:"+msgid+",内容:"+mod_web_utils.getmsgleftstr(ds.Tables[0].Rows[0]["content"].ToString(),8)+"）, 该留言由成员（"+ds.Tables[0].Rows[0]["username"].ToString()+"（id:"+ds.Tables[0].Rows[0]["postuid"].ToString()+"））发于"+ds.Tables[0].Rows[0]["posttime"].ToString();
							sql=" insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"+cMyString.ToDBStr(adminnotesstr)+"',"+this.AccountID+",'"+cMyString.ToDBStr(this.AccountNickName)+"',getdate())";
							mycr=myAccount.MyExecuteNonQuery(sql);
							if(mycr.HasError) Response.Redirect("eventpage.aspx?code=13");
							else
							{
								is_focus=false;
								Response.Redirect("response.aspx?msgid="+msgid);
							}
						}
					}
				}

				// Builds the post block: the poster image linked to itself, the text and action
				// links from GetDes with operatecode 1, then the HTML-encoded poster name linked
				// to the poster's message list.
				this.lblMsgdetail.Text="";
				this.lblMsgdetail.Text+="<table border=0 cellpadding=0 cellspacing=0 width=100%><tr><td>";
				this.lblMsgdetail.Text+="<A href='"+GetUserImageUrl(ds.Tables[0].Rows[0]["userlogo"])+"' target=_blank>";
				this.lblMsgdetail.Text+="<img class='img-poster' src='"+GetUserImageUrl(ds.Tables[0].Rows[0]["userlogo"])+"'></A>";
				this.lblMsgdetail.Text+=GetDes(ds.Tables[0].Rows[0]["msgid"],ds.Tables[0].Rows[0]["content"],ds.Tables[0].Rows[0]["photo"],ds.Tables[0].Rows[0]["postuid"],ds.Tables[0].Rows[0]["posttime"],1,is_focus);
				this.lblMsgdetail.Text+="</td></tr></table>";
				this.lblMsgdetail.Text+="<table border=0 width=100%><tr><td align=right><a href='getmsglist.aspx?uid="+ds.Tables[0].Rows[0]["postuid"]+"'>"+Server.HtmlEncode(ds.Tables[0].Rows[0]["username"].ToString())+"</a>";
				// The totals must be set before GetVoteTotal is called two lines below, which
				// reads them. This also replaces any change GetVoteLink made to them earlier.
				VoteTotal1=cMyString.ToInt(ds.Tables[1].Rows[0]["cnt1"]);
				VoteTotal2=cMyString.ToInt(ds.Tables[2].Rows[0]["cnt2"]);
				lblMsgdetail.Text+="&nbsp;发于<span title='msgid:"+ds.Tables[0].Rows[0]["msgid"].ToString()+"'>"+ds.Tables[0].Rows[0]["posttime"]+"</span>"+GetVoteTotal()+"</td></tr></table>";

				//get feedbacklist
				string feedbackwhere="";
				// Builds the reply query parts once; the paging handlers read them back from
				// ViewState instead of rebuilding them.
				sqlparam=new ArrayList();
				sqlparam.Add("f.*,u.username,u.photo as userlogo");
				sqlparam.Add(cMyConf.TNamePrefix+"_feedback f,"+cMyConf.TNamePrefix+"_user u");
				// Both conditions go through AddToWhereSQL with "and", which accumulates the where
				// text in feedbackwhere.
				cMyString.AddToWhereSQL(ref feedbackwhere,"f.postuid=u.userid","and");
				cMyString.AddToWhereSQL(ref feedbackwhere,"f.msgid="+msgid,"and");
				sqlparam.Add(feedbackwhere);
				sqlparam.Add("posttime");
				sqlparam.Add("myfield");
				sqlparam.Add("asc");
				sqlparam.Add("条");	//datetitle

				// The setter also writes the page number into lblCurrentIndex1.
				CurrentPicListPageIndex=1;
				ShowList(CurrentPicListPageIndex,"");
			}
		}

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the click and Load handlers are attached
		/// before any of those events can fire.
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
			this.btnFirstPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage1.Click += new System.EventHandler(this.btnGoPage1_Click);
			this.btnFeedBack.Click += new System.EventHandler(this.btnFeedBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		/// <summary>
		/// Calls GetMyList twice with the same query parts and page size, once with 1 as the last
		/// argument and once with 0. The first result is read as the total row count and the second
		/// as the rows bound to the repeater.
		/// </summary>
		private void ShowList(int pageIndex,string sSortField)
		{  
			int intPageSize=50;
			Account myAccount=new Account();
			DataSet ds,dsPage;
			
			ds=myAccount.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),sqlparam[2].ToString(),sqlparam[3].ToString(),sqlparam[4].ToString(),sqlparam[5].ToString(),intPageSize,pageIndex,1);
			//得到记录总数
			this.total=ds.Tables[0].Rows[0][0].ToString();

			dsPage=myAccount.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),sqlparam[2].ToString(),sqlparam[3].ToString(),sqlparam[4].ToString(),sqlparam[5].ToString(),intPageSize,pageIndex,0);
			//总页数
			this.pageCount=Int32.Parse(Math.Ceiling(((double)System.Convert.ToInt32(total))/intPageSize).ToString());
			if(pageCount<=1) pageCount=1;
			this.lblPageCount1.Text=this.pageCount.ToString();	//显示总页数
			//首先让前、后等按钮全部有效、然后再根据实际情况判断
			this.btnFirstPage1.Enabled=true;
			this.btnPrevPage1.Enabled=true;			
			this.btnNextPage1.Enabled=true;
			this.btnLastPage1.Enabled=true;
			// An index at or past the last page is set to the last page for the label and buttons.
			// For example, asking for page 9 of 3 shows page 3 with next and last disabled.
			if(pageIndex>=pageCount || pageCount==1)	//页大于等于总数，或总数只有一页
			{
				pageIndex=pageCount;
				this.CurrentPicListPageIndex=pageIndex;	//限定pageindex非法
				this.btnLastPage1.Enabled=false;
				this.btnNextPage1.Enabled=false;
			}
			// On a one-page list this and the branch above together disable all four pager
			// buttons.
			if(pageIndex==1)	//首页
			{
				this.btnFirstPage1.Enabled=false;
				this.btnPrevPage1.Enabled=false;
			}

			//下面开始填装数据列dsShow
			DataView myDataView=dsPage.Tables[0].DefaultView;
			this.dlResponse.DataSource=myDataView;
			this.dlResponse.DataBind();
			// Runs after every list render, passing the session id and a location label to
			// refreshonlinedata.
			mod_web_utils.refreshonlinedata(Session.SessionID,"留言板回应");
		}
		//当前页,首次载入界面为1
		private int CurrentPicListPageIndex
		{
			// Defaults to 1 when ViewState has no value; the setter keeps the label in step with
			// the stored index.
			get {return(cMyString.ToInt(this.ViewState["CurrentPicListPageIndex"],1));}
			set 
			{
				ViewState["CurrentPicListPageIndex"]=value;
				int myCurrentPageIndex=value;
				this.lblCurrentIndex1.Text=myCurrentPageIndex.ToString();
			}
		}
		//包括4个，首页、上页、下页和尾页。
		private void PagerButtonClick(object sender, System.EventArgs e)
		{
			// CommandArgument comes from each button's markup; an argument that matches no case
			// leaves the index unchanged and just re-renders the current page.
			string strArgu=((LinkButton)sender).CommandArgument;
			int tempPageIndex=CurrentPicListPageIndex;
			switch(strArgu)
			{
				case "NextPage":
					tempPageIndex++;
					break;
				case "PrevPage":
					tempPageIndex--;
					break;
				case "FirstPage":
					tempPageIndex=1;
					break;
				case "LastPage":
					// Uses the page count saved by the last ShowList call, which reached this
					// postback through ViewState.
					tempPageIndex=this.pageCount;
					break;
			}
			// 确定当前页
			this.CurrentPicListPageIndex=tempPageIndex;
			this.txtGoPage1.Text="";
			// 绑定数据
			this.ShowList(this.CurrentPicListPageIndex,"");
		}
		//页跳转
		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{
			// Text that is not a number gives -1, which clears the box and skips the reload;
			// typing -1 itself does the same.
			int gotoPageIndex=cMyString.ToInt(this.txtGoPage1.Text,-1);
			if(gotoPageIndex==-1) this.txtGoPage1.Text="";
			else
			{
				// Values of 1 or less go to page 1; values above the page count are capped later
				// by ShowList.
				if(gotoPageIndex<=1) gotoPageIndex=1;	//跳出边界
				
				// 确定当前页
				this.CurrentPicListPageIndex=gotoPageIndex;

				// 绑定数据
				this.ShowList(this.CurrentPicListPageIndex,"");
			}
		}
	
		private void btnFeedBack_Click(object sender, System.EventArgs e)
		{
			if(this.AccountRank<(int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=response.aspx1p1p1pmsgid2p2p2p"+this.msgid);
			this.accountidCopy=this.AccountID;

			Account myAccount=new Account();
			cMyResult mycr=new cMyResult();
			//插入feedback操作
			string sql=" declare "+
				"@mytime datetime set @mytime=getdate()" +
				" insert into "+cMyConf.TNamePrefix+"_feedback (msgid,feedback,postuid,posttime,status) values ("+this.msgid+",'"+cMyString.ToDBStr(this.txtFeedBack.Text)+"',"+this.accountidCopy+",@mytime,0)"+
				" update "+cMyConf.TNamePrefix+"_msgboard set lastrsptime=@mytime where msgid="+this.msgid;
			mycr=myAccount.MyExecuteNonQuery(sql);
			if(mycr.HasError) Response.Redirect("eventpage.aspx?code=13");
			else Response.Redirect("response.aspx?msgid="+this.msgid);
		}
		/// <summary>
		/// operatecode 1 marks the post itself (edit, pin and delete links to the post pages), and
		/// 2 marks a reply (edit and delete links to the reply pages). Empty content is replaced by
		/// a placeholder; otherwise the text is the image HTML, the formatted text, and links made
		/// by Url_Rewrite.
		/// </summary>
		public string GetDes(object objMsgid,object objDes,object objPhoto,object objAccountid,object objPosttime,int operatecode,bool isfocus)
		{
			string strres;
			if(objDes.ToString()=="") strres="<此帖已被作者删除>";
			else
			{
				strres=ShowMsgImage(objPhoto);
				strres+=cMyString.HTMLFormat(objDes.ToString().TrimEnd());
				/* 将链接转换可点击状态 */
				strres = Url_Rewrite(strres);
			}
			
			// Posttime that cannot be parsed falls back to now, so the age is zero and the
			// time-window links show even when a window is 0.
			DateTime posttime = cMyString.ToDateTime(objPosttime.ToString(),DateTime.Now );
			TimeSpan sp = DateTime.Now.Subtract(posttime);

			// Ids are compared as strings; only the author gets the edit link, and only inside the
			// update window.
			if(objAccountid.ToString()==this.AccountID.ToString())
			{
				if(operatecode==1 && sp.TotalMinutes<=updatedatatimewindow*60) strres+="&nbsp;&nbsp;[<span class='action-1'><a href='editmsg.aspx?mid="+objMsgid.ToString()+"'"+"onclick='return confirm(\"您确认要修订本条留言吗？\")'>修订</a></span>]";
				if(operatecode==2 && sp.TotalMinutes<=updatedatatimewindow*60) strres+="&nbsp;&nbsp;[<span class='action-1'><a href='editresponse.aspx?fid="+objMsgid.ToString()+"'"+"onclick='return confirm(\"您确认要修订本条回应吗？\")'>修订</a></span>]";
			}

			// The pin link points back to this page with fbit=1, which Page_Load's pin toggle
			// handles; the delete links also need the post to be inside the kill window.
			if(this.IsModerator(this.AccountID))
			{
				if(operatecode==1) //留言
				{ 
					if(isfocus) strres+="&nbsp;&nbsp;<span class='action-5' title='将此帖移出置顶区'><a href='response.aspx?fbit=1&msgid="+objMsgid.ToString()+"'"+"onclick='return confirm(\"您确认要将此帖移出置顶区吗? 您的操作将被记录!\")'>取消置顶</a></span>";
					else strres+="&nbsp;&nbsp;<span class='action-5' title='将此帖列入置顶区'><a href='response.aspx?fbit=1&msgid="+objMsgid.ToString()+"'"+"onclick='return confirm(\"您确认要将此帖列入置顶区吗? 您的操作将被记录!\")'>置顶</a></span>";
				}

				//必须时间小于k窗口值
				if(operatecode==1 && sp.TotalMinutes<=killdatatimewindow*60) strres+="&nbsp;&nbsp;<span class='action-5'><a href='politics/delmsg.aspx?mid="+objMsgid.ToString()+"'"+"onclick='return confirm(\"您确认要删除本条留言及其所有回应吗? 您的操作将被记录!\")'>k</a></span>";  //留言
				if(operatecode==2 && sp.TotalMinutes<=killdatatimewindow*60) strres+="&nbsp;&nbsp;<span class='action-5'><a href='politics/delresponse.aspx?fid="+objMsgid.ToString()+"'"+"onclick='return confirm(\"您确认要删除本条回应吗? 您的操作将被记录!\")'>k</a></span>";  //回应
			}
			return(strres);
		}
		/// <summary>
		/// Returns "" when no file name is stored. Otherwise it checks the file under
		/// images/msgboard on disk, and a missing or zero-length file is swapped for noimg.jpg in
		/// the returned link and image.
		/// </summary>
		public string ShowMsgImage(object objImageFileName)
		{
			string imageFileName = cMyString.NotNullStr(objImageFileName,"");
			if(imageFileName=="") return("");
			else
			{
				//代码必须处理文件不存在的问题！
				string filepath=Server.MapPath(Request.ApplicationPath+"/images/msgboard/"+imageFileName);
				System.IO.FileInfo fi=new System.IO.FileInfo(filepath);
				if(!fi.Exists || fi.Length==0) imageFileName="noimg.jpg";
				return("<a href='images/msgboard/"+imageFileName+"' target=_blank><img class='img-msgboard' src='images/msgboard/"+imageFileName+"'></a>");
			}
		}
		/// <summary>
		/// Always returns a relative path. An empty name or a missing or zero-length file under
		/// images/member becomes noimg.jpg.
		/// </summary>
		public string GetUserImageUrl(object objImageFileName)
		{
			string imageFileName = cMyString.NotNullStr(objImageFileName,"");
			if(imageFileName=="") imageFileName="noimg.jpg";
			
			//代码必须处理文件不存在的问题！
			string filepath=Server.MapPath(Request.ApplicationPath+"/images/member/"+imageFileName);
			System.IO.FileInfo fi=new System.IO.FileInfo(filepath);
			if(!fi.Exists || fi.Length==0) imageFileName="noimg.jpg";

			return("images/member/"+imageFileName);
		}
		/// <summary>
		/// Lists periods newest first, from the posttime of the lowest msgid up to the database's
		/// current time. Each line links to default.aspx with the year and month range and shows
		/// that period's post count; an empty board yields one period for the current month.
		/// </summary>
		public string GetCatalog()
		{
			Account myAccount=new Account();
			DataSet ds=new DataSet();
			string sql="";

			//detecting time range
			sql=" select top 1 getdate() as now,posttime as start from "+cMyConf.TNamePrefix+"_msgboard order by msgid";
			ds=myAccount.MyExecuteDataset(sql);
			DateTime start,now;
			if(ds.Tables[0].Rows.Count==0)
			{
				start=System.DateTime.Now;
				now=System.DateTime.Now;
			}
			else
			{
				start=Convert.ToDateTime(ds.Tables[0].Rows[0]["start"].ToString());
				now=Convert.ToDateTime(ds.Tables[0].Rows[0]["now"].ToString());
			}
			string dlog="";
			// Aligns a month to the start of its cyc-month period. With cyc=2, month 8 gives
			// (7)/2*2+1 = 7, so the period is 7-8.
			int m1start=(start.Month-1)/cyc*cyc+1;
			int m1now=(now.Month-1)/cyc*cyc+1;
			for(int y=now.Year;y>=start.Year;y--)
			{
				// The last period start of a full year; with cyc=2 it is (6-1)*2+1 = 11, so
				// earlier years begin at 11-12.
				int m1=(12/cyc-1)*cyc+1;
				if(y==now.Year) m1=m1now;
				int m1low=1;
				if(y==start.Year) m1low=m1start;
				for(int m=m1;m>=m1low;m-=cyc)
				{   
					int m2=m+cyc-1;
					sql=" select count(*) from "+cMyConf.TNamePrefix+"_msgboard where year(posttime)="+y+" and month(posttime)>="+m;
					sql+=" and month(posttime)<="+m2;
					int cnt=myAccount.MyExecuteScalar(sql);
					dlog=dlog+y+"年"+m+"-"+m2+"月(<a href='default.aspx?y="+y+"&m1="+m+"&m2="+m2+"'>"+cnt+"</a>)<br>";
				}
			}
			return(dlog);
		}
		/// <summary>
		/// With vcode 1 it toggles the current account's vote of the given type, inserting or
		/// deleting one row, after sending non-members to enable.aspx. With any other code it only
		/// reads the state. Both link texts carry votecode=1, so each click toggles the vote.
		/// </summary>
		public string GetVoteLink(int mid,int vcode,int linktype)
		{
			if(vcode==1 && this.AccountRank<(int)AccountRanks.Member) Response.Redirect("enable.aspx?frompage=response.aspx1p1p1pmsgid2p2p2p"+this.msgid);
			
			Account myAccount=new Account();
			cMyResult mycr=new cMyResult();
			string sql="";

			//先查询是否已存在
			sql=" select count(*) from "+cMyConf.TNamePrefix+"_silkvote where msgid="+mid+" and voteuid="+this.AccountID+" and archivetype="+linktype;
			int any_vote=myAccount.MyExecuteScalar(sql);

			if(vcode==1)
			{
				if(any_vote>0)
				{
					sql=" delete "+cMyConf.TNamePrefix+"_silkvote where msgid="+mid+" and voteuid="+this.AccountID+" and archivetype="+linktype;
					any_vote=0;

					if(linktype==1) VoteTotal1--;
					else VoteTotal2--;
				}
				else
				{
					sql=" insert into "+cMyConf.TNamePrefix+"_silkvote (msgid,voteuid,votetime,archivetype) values ("+mid+","+this.AccountID+",getdate(),"+linktype+")";
					any_vote=1;

					if(linktype==1) VoteTotal1++;
					else VoteTotal2++;
				}
				
				mycr=myAccount.MyExecuteNonQuery(sql);
				if(mycr.HasError) Response.Redirect("eventpage.aspx?code=13");
			}

			string LinkDes="";
			if(linktype==1)
			{
				// Only a count of exactly 1 shows the take-back text; any other count shows the
				// vote-for text.
				if(any_vote==1) LinkDes="<a href='response.aspx?atype=1&msgid="+mid+"&votecode=1'>收回丝刊投票</a>";
				else LinkDes="<a href='response.aspx?atype=1&msgid="+mid+"&votecode=1'>赞成选入丝刊</a>";
			}
			else if(linktype==2)
			{
				if(any_vote==1) LinkDes="<a href='response.aspx?atype=2&msgid="+mid+"&votecode=1'>收回精华投票</a>";
				else LinkDes="<a href='response.aspx?atype=2&msgid="+mid+"&votecode=1'>赞成收入精华</a>";
			}
			return(LinkDes);
		}
		
		#region 功能函数（自动转换网上文章中出现的网址为超链接。）
		public static string Url_Rewrite(string Text)
		{
			System.Text.RegularExpressions.Regex reg_url = new System.Text.RegularExpressions.Regex(@"(http://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?)",System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture);
			// each address is replaced where it stands, once
			Text = reg_url.Replace(Text, "<a href=\"$0\" target=\"_blank\">$0</a>");
			System.Text.RegularExpressions.Regex reg_email = new System.Text.RegularExpressions.Regex(@"([a-zA-Z_0-9.-]+\@[a-zA-Z_0-9.-]+\.\w+)",System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture);
			Text = reg_email.Replace(Text, "<a href=mailto:$0>$0</a>");
			return Text;
		}
		#endregion

		/// <summary>
		/// Shows only the nonzero totals. For example, 3 and 0 give 选票(丝刊(3)), 0 and 2 give
		/// 选票(精华(2)), 3 and 2 show both, and 0 and 0 give an empty string.
		/// </summary>
		public string GetVoteTotal()
		{
			string GetVote="";
			if(this.VoteTotal1>0)
			{
				GetVote="&nbsp;<span class='text-4'>选票(丝刊("+this.VoteTotal1+")";
				if(this.VoteTotal2>0) GetVote+=",精华("+this.VoteTotal2+"))</span>";
				else GetVote+=")</span>";
			}
			else
			{
				GetVote="";
				if(this.VoteTotal2>0) GetVote="&nbsp;<span class='text-4'>选票(精华("+this.VoteTotal2+"))</span>";
				else GetVote="";
			}
			return(GetVote);
		}

		/// <summary>
		/// Requires a positive id equal to one of the two stored moderator ids; before GetModerator
		/// runs, the -10 defaults match no one.
		/// </summary>
		public bool IsModerator(int uid)
		{
			if(uid>0 && (uid==this.moderatoruid1 || uid==this.moderatoruid2)) return(true);
			return(false);
		}
		/// <summary>
		/// With moderatorelection "0", takes the two earliest-registered users of usertype 2.
		/// Otherwise it ranks users registered at least the configured hours ago by vote count,
		/// then by time since their last vote, keeps the top two, and only then drops those below
		/// the vote threshold, so fewer than two can remain.
		/// </summary>
		private void GetModerator()
		{
			//根据选举机制得到管理员列表
			this.moderatorelection=cMyConf.ReadSetting("moderatorelection","0");
			string ssetting;
			ssetting=cMyConf.ReadSetting("votethreshold_moderator","0");
			int votethreshold=Convert.ToInt32(ssetting);	//设置为负数则被当成0处理
			votethreshold=votethreshold<0?0:votethreshold;

			ssetting=cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
			int timewindow_hour=Convert.ToInt32(ssetting);	//设置为负数则被当成0处理
			timewindow_hour=timewindow_hour<0?0:timewindow_hour;

			Account myAccount=new Account();
			DataSet ds=new DataSet();
			cMyResult mycr=new cMyResult();
			string sql="";
			if(this.moderatorelection=="0") sql=" select top 2 * from "+cMyConf.TNamePrefix+"_user where usertype=2 order by regtime";
			else
			{
				sql=" select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
				sql+=" from "+cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from "+cMyConf.TNamePrefix+"_election group by candiuid) c";
				// *= is the old SQL Server outer-join syntax, so users without election rows stay
				// in the list with a vote count of 0 from isnull.
				sql+=" where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+timewindow_hour;
				// The sort key joins a text form of 1000 plus the vote count with the formatted
				// time since the last vote, so the descending order compares the vote count first.
				sql+=" order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
				sql+=" where vcnt>="+votethreshold;
			}
			ds=myAccount.MyExecuteDataset(sql);
			// Zero rows leave both ids at -10; one row sets only the first id.
			if(ds.Tables[0].Rows.Count>0)
			{
				this.moderatoruid1=int.Parse(ds.Tables[0].Rows[0]["userid"].ToString());
				if(ds.Tables[0].Rows.Count>1) this.moderatoruid2=int.Parse(ds.Tables[0].Rows[1]["userid"].ToString());
			}
		}
		//得到精华化的数量
		public string GetJinghuaCNT()
		{
			Account myAccount=new Account();
			DataSet ds=new DataSet();
			string sql="";

			string ssetting;
			ssetting=cMyConf.ReadSetting("votethreshold_excerption","5");
			int votethreshold=Convert.ToInt32(ssetting);	//设置为负数则被当成0处理
			votethreshold=votethreshold<0?0:votethreshold;

			// Counts messages whose type 2 votes reach the threshold (default 5, negatives treated
			// as 0).
			sql="select count(*) from (select msgid,count(*) as cnt from "+cMyConf.TNamePrefix+"_silkvote where archivetype=2 group by msgid) a where cnt>="+votethreshold;
			
			return(myAccount.MyExecuteScalar(sql).ToString());
		}
		//得到置顶的数量
		public string GetFocusCNT()
		{
			Account myAccount=new Account();
			DataSet ds=new DataSet();
			string sql="";
			// The join drops pin rows whose message no longer exists in the message board.
			sql="select count(*) from "+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m where fc.msgid=m.msgid";
			return(myAccount.MyExecuteScalar(sql).ToString());
		}
		//查询历史留言所用的参数
		private int cyc=2;
	}
}
