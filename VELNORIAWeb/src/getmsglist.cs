/*
 * Lists one user's message-board posts page by page. On the first request Page_Load looks up the
 * user from the uid query value and builds the title and avatar markup. It also fills the sort
 * list and stores a query description in view state as sqlparam. ShowList passes that description
 * to Account.GetMyList twice: once for a total count and once for the rows of the current page.
 * The paging buttons, the go-to-page boxes and the sort list only change the page index or
 * sqlparam and then call ShowList again, so every postback relies on view-state values written on
 * the first load. The public helpers return HTML or count strings for display.
 */
using System;
using VELNORIA.Utility;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using VELNORIA.Commons;
using System.Collections;
using System.IO;

namespace VELNORIA.Web
{
	/// <summary>
	/// getmsglist 的摘要说明。
	/// </summary>
	public class getmsglist : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label lblTitlecopy;
		protected System.Web.UI.WebControls.Label lblCurrentIndex2;
		protected System.Web.UI.WebControls.Label lblPageCount2;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage2;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage2;
		protected System.Web.UI.WebControls.LinkButton btnNextPage2;
		protected System.Web.UI.WebControls.LinkButton btnLastPage2;
		protected System.Web.UI.WebControls.TextBox txtGoPage2;
		protected System.Web.UI.WebControls.Button btnGoPage2;
		protected System.Web.UI.WebControls.Repeater dlMsgboard;
		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
		protected System.Web.UI.WebControls.Button btnGoPage1;
		protected System.Web.UI.WebControls.DropDownList ddlOrdertype;
		protected VELNORIA.Web.Mod.mod_header header;
		/// <summary>
		/// 归档周期(数据周期)
		/// </summary>
		private int cyc
		{
			// The number of months grouped into one archive period. It defaults to 2 and Page_Load
			// clamps it to 1..12. GetCatalog reads it.
			get
			{
				return cMyString.ToInt(this.ViewState["cyc"],2);
			}
			set
			{
				this.ViewState["cyc"]=value;
			}
		}
		/// <summary>
		/// 记录条数
		/// </summary>
		private string total
		{
			get
			{
				// Holds the count read from the first GetMyList call, kept as a string and
				// defaulting to "0".
				return cMyString.NotNullStr(this.ViewState["total"],"0");
			}
			set
			{
				this.ViewState["total"]=value;
			}
		}
		/// <summary>
		/// 总页数
		/// </summary>
		private int pageCount
		{
			get
			{
				return cMyString.ToInt(this.ViewState["pageCount"],0);
			}
			set
			{
				this.ViewState["pageCount"]=value;
			}
		}
		/// <summary>
		/// 查询参数
		/// </summary>
		private ArrayList sqlparam
		{
			get
			{
				// Slots 0 to 5 hold the select list, table list, where clause, sort field, the
				// literal "myfield" and the sort direction. The slot 6 item is never passed on.
				// ShowList indexes this list, so it must be set before ShowList runs, and
				// Page_Load does that on the first load.
				return (ArrayList)this.ViewState["sqlparam"];
			}
			set
			{
				this.ViewState["sqlparam"]=value;
			}
		}
		/// <summary>
		/// 档期显示范围
		/// </summary>
		public string datetitle
		{
			get
			{
				return cMyString.NotNullStr(this.ViewState["datetitle"],"");
			}
			set
			{
				this.ViewState["datetitle"]=value;
			}
		}
		public string HisCatalog
		{
			get
			{
				return cMyString.NotNullStr(this.ViewState["HisCatalog"],"");
			}
			set
			{
				this.ViewState["HisCatalog"]=value;
			}
		}
		public string UserLogo
		{
			get
			{
				return cMyString.NotNullStr(this.ViewState["UserLogo"],"");
			}
			set
			{
				this.ViewState["UserLogo"]=value;
			}
		}
		/// <summary>
		/// 留言板条件sql语句
		/// </summary>
		public string wheresqlcopy
		{
			get
			{
				// Holds the base condition: the user join plus the uid filter. The sort handler
				// rebuilds slot 2 from this value, so conditions added for one sort order do not
				// pile up when a later sort is chosen.
				return cMyString.NotNullStr(this.ViewState["wheresqlcopy"],"");
			}
			set
			{
				this.ViewState["wheresqlcopy"]=value;
			}
		}
		/// <summary>
		/// 条数
		/// </summary>
		public string sPageSize
		{
			get
			{
				// Page size from configuration. ShowList replaces values below 1 with 50.
				return cMyString.NotNullStr(this.ViewState["sPageSize"],"50");
			}
			set
			{
				this.ViewState["sPageSize"]=value;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				header.selindex="1";
				//归档周期和条数
				string cylesetting="";
				cylesetting=cMyConf.ReadSetting("archivecycle_msgboard","2");
				sPageSize=cMyConf.ReadSetting("pagesize_msgboard","50");
				cyc=System.Convert.ToInt32(cylesetting);
				// The setting is clamped to the range 1..12, so 0 becomes 1 and 24 becomes 12.
				cyc=cyc>12?12:cyc;
				cyc=cyc<1?1:cyc;
				// GetCatalog divides by cyc, so this call must come after cyc has been clamped.
				HisCatalog=GetCatalog();
				int uid=cMyString.ToInt(Request["uid"],-1);
				// A missing or non-numeric uid yields -1 and sends the visitor to the default
				// page.
				if(uid==-1)
					Response.Redirect("default.aspx");
				//防SQL
				Account op=new Account();
				DataSet ds=new DataSet();
				string sql="";
				//加载对应的用户
				sql=" select * from "+cMyConf.TNamePrefix+"_user where userid="+uid;
				ds=op.MyExecuteDataset(sql);
				//用户不存在
				if(ds.Tables[0].Rows.Count!=1)
					Response.Redirect("default.aspx");
				// The username is HTML-encoded before it goes into the label markup.
				lblTitlecopy.Text="<span class=text-1>［</span><span class=text-3>"+Server.HtmlEncode(ds.Tables[0].Rows[0]["username"].ToString())+"</span><span class=text-1> 的留言］</span>";
				lblTitle.Text=lblTitlecopy.Text;
				// The link and the image both use the same path. GetUserImageUrl falls back to
				// noimg.jpg, and AttrEncode makes the path safe to place inside the single-quoted
				// attributes.
				UserLogo="<A href='"+AttrEncode(GetUserImageUrl(ds.Tables[0].Rows[0]["photo"]))+"' target=_blank>";
				UserLogo=UserLogo+"<img class='img-icon1' src='"+AttrEncode(GetUserImageUrl(ds.Tables[0].Rows[0]["photo"]))+"'></A>";
				//加载列表集合
				ArrayList oArray=new ArrayList();
				// The sort handler compares the item Text, not the Code, so changing one of these
				// captions also means changing the matching branch in
				// ddlOrdertype_SelectedIndexChanged.
				oArray.Add(new ManageItem("1","最新留言"));
				oArray.Add(new ManageItem("2","最新回应"));
				oArray.Add(new ManageItem("3","最多回应"));
				oArray.Add(new ManageItem("4","古往今来"));
				this.ddlOrdertype.DataSource=oArray;
				this.ddlOrdertype.DataTextField="Text";
				this.ddlOrdertype.DataValueField="Code";
				this.ddlOrdertype.DataBind();
				this.ddlOrdertype.Items[0].Selected=true;
				//加载指定条件的留言板文章列表
				string strsql="";
				ArrayList alList=new ArrayList();
				alList.Add("m.*,u.username,u.photo as userlogo");
				alList.Add(cMyConf.TNamePrefix+"_msgboard m,"+cMyConf.TNamePrefix+"_user u");
				cMyString.AddToWhereSQL(ref strsql,"m.postuid=u.userid","and");
				cMyString.AddToWhereSQL(ref strsql,"m.postuid="+uid,"and");
				alList.Add(strsql);
				wheresqlcopy=strsql;
				alList.Add("posttime");
				alList.Add("myfield");
				alList.Add("desc");
				alList.Add("条");
				sqlparam=alList;
				// Assigning the index also updates both page-number labels.
				this.CurrentPicListPageIndex=1;
				this.ShowList(CurrentPicListPageIndex,"");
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
			this.btnFirstPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage2.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage2.Click += new System.EventHandler(this.btnGoPage2_Click);
			this.ddlOrdertype.SelectedIndexChanged += new System.EventHandler(this.ddlOrdertype_SelectedIndexChanged);
			this.btnFirstPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage1.Click += new System.EventHandler(this.btnGoPage1_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		//列表显示处理
		private void ShowList(int pageIndex, string sSortField)
		{
			int pagesize=System.Convert.ToInt32(sPageSize);
			pagesize=(pagesize<1)?50:pagesize;
			//获取总记录数
			Account myop=new Account();
			DataSet dsCount=myop.GetMyList((string)sqlparam[0],(string)sqlparam[1],(string)sqlparam[2],(string)sqlparam[3],(string)sqlparam[4],(string)sqlparam[5],pagesize,pageIndex,1);
			this.total=dsCount.Tables[0].Rows[0][0].ToString();
			//计算pageCount
			pageCount = int.Parse(Math.Ceiling((1.0*System.Convert.ToInt32(total)/pagesize)).ToString());
			if(pageCount <=1) 
				pageCount = 1;
			this.lblPageCount1.Text=this.pageCount.ToString();
			this.lblPageCount2.Text=this.pageCount.ToString();
			//处理按钮控件是否可用
			this.btnFirstPage1.Enabled=true;
			this.btnPrevPage1.Enabled=true;
			this.btnNextPage1.Enabled=true;
			this.btnLastPage1.Enabled=true;
			this.btnFirstPage2.Enabled=true;
			this.btnPrevPage2.Enabled=true;
			this.btnNextPage2.Enabled=true;
			this.btnLastPage2.Enabled=true;
			// An index past the end is pulled back to the last page and stored, so going to page 9
			// of 3 shows page 3. Next and Last are disabled on the last page.
			if(pageIndex >= (this.pageCount) || this.pageCount==1) 
			{
				pageIndex = this.pageCount;
				this.CurrentPicListPageIndex=pageIndex;
				this.btnLastPage1.Enabled=false;
				this.btnNextPage1.Enabled=false;
				this.btnLastPage2.Enabled=false;
				this.btnNextPage2.Enabled=false;		
			}
			// On a single page both branches run, so all eight buttons end up disabled.
			if(pageIndex == 1)
			{
				this.btnFirstPage1.Enabled=false;
				this.btnPrevPage1.Enabled=false;
				this.btnFirstPage2.Enabled=false;
				this.btnPrevPage2.Enabled=false;
			}

			// The call with final argument 0 supplies the page rows, while the earlier call with 1
			// is read as one count in Rows[0][0]. This call uses the clamped pageIndex.
			DataSet ds=myop.GetMyList((string)sqlparam[0],(string)sqlparam[1],(string)sqlparam[2],(string)sqlparam[3],(string)sqlparam[4],(string)sqlparam[5],pagesize,pageIndex,0);
			DataView dv=ds.Tables[0].DefaultView;
			this.dlMsgboard.DataSource=dv;
			this.dlMsgboard.DataBind();

			// After each render, the session ID is passed along with a fixed section name.
			Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"留言板");
		}

		/// <summary>
		/// 当前选择的页码
		/// </summary>
		private int CurrentPicListPageIndex
		{
			get
			{
				// The getter defaults to 1 when view state holds nothing. The setter also writes
				// the value into both index labels.
				return cMyString.ToInt(this.ViewState["CurrentPicListPageIndex"],1);
			}
			set
			{
				this.ViewState["CurrentPicListPageIndex"]=value;
				int pageIndex=value;
				this.lblCurrentIndex1.Text=pageIndex.ToString();
				this.lblCurrentIndex2.Text=pageIndex.ToString();
			}
		}

		//按钮转页
		private void PagerButtonClick(object sender, EventArgs e)
		{
			// The CommandArgument comes from the button declaration. An argument not listed below
			// leaves the index unchanged.
			string arg=((LinkButton)sender).CommandArgument;
			int pageIndex=CurrentPicListPageIndex;
			switch (arg)
			{
				case "NextPage":
					pageIndex++;
					break;
				case "PrevPage":
					pageIndex--;
					break;
				case "FirstPage":
					pageIndex = 1;
					break;
				case "LastPage":
					pageIndex = this.pageCount;
					break;
			}
			CurrentPicListPageIndex=pageIndex;
			// The go-to boxes are cleared so a stale number is not shown after button paging.
			this.txtGoPage1.Text = "";
			this.txtGoPage2.Text = "";
			ShowList(CurrentPicListPageIndex,"");
		}

		//转到指定页码
		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{
			// Text that is not a number becomes -1, which clears the box and leaves the list as it
			// was. Numbers of 1 or less become 1, and ShowList clamps the upper end.
			int CurrentIndex=cMyString.ToInt(this.txtGoPage1.Text,-1);
			if(CurrentIndex==-1)
				this.txtGoPage1.Text="";
			else
			{
				if(CurrentIndex<=1)
					CurrentIndex=1;
				CurrentPicListPageIndex=CurrentIndex;
				ShowList(CurrentPicListPageIndex,"");
			}
		}
		private void btnGoPage2_Click(object sender, System.EventArgs e)
		{
			// This mirrors btnGoPage1_Click for the second pager.
			int CurrentIndex=cMyString.ToInt(this.txtGoPage2.Text,-1);
			if(CurrentIndex==-1)
				this.txtGoPage2.Text="";
			else
			{
				if(CurrentIndex<=1)
					CurrentIndex=1;
				CurrentPicListPageIndex=CurrentIndex;
				ShowList(CurrentPicListPageIndex,"");
			}
		}

		/// <summary>
		/// 返回留言内容的显示文字
		/// </summary>
		public string GetDes(object objMsgid,object objDes,object objPhoto,object objAccountid,object objPosttime)
		{
			string sDes;
			// An empty description shows the deleted marker and no image. Otherwise the markup is
			// the image, then the formatted text, then the URL processing from url_enable.
			if(objDes.ToString()=="")
				sDes="<此帖已被作者删除>";
			else
			{
				sDes=ShowMsgImage(objPhoto);
				sDes=sDes+cMyString.HTMLFormat(objDes.ToString().TrimEnd());
				sDes=Mod.mod_web_utils.url_enable(sDes);
			}
			//判断是否允许修改：必须时间为指定时间之内，且帐户id吻合
			if(objAccountid.ToString()==AccountID.ToString())
			{
				string updatewindowsetting=cMyConf.ReadSetting("timewindow_hour_updatedata","0");
				int updatewindow=System.Convert.ToInt32(updatewindowsetting);
				updatewindow=(updatewindow<0)?0:updatewindow;
				//判断时间
				DateTime times=cMyString.ToDateTime(objPosttime.ToString(),System.DateTime.Now);
				TimeSpan span = System.DateTime.Now.Subtract(times); 
				if(span.TotalMinutes<=updatewindow*60)
				{
					sDes=sDes+"&nbsp;&nbsp;[<span class='action-1'><a href='editmsg.aspx?mid="+objMsgid.ToString()+"'";
					sDes+="onclick='return confirm(\"您确认要修订本条笔记吗？\")'>修订</a></span>]";
				}
			}
			return sDes;
		}

		//文章留言图片处理
		public string ShowMsgImage(object objImageFileName)
		{
			string aurl;
			string sImageFileName=cMyString.NotNullStr(objImageFileName,"");
			// An empty file name produces no markup at all.
			if(sImageFileName=="")
				return "";
			else
			{
				string sPhysicalPath=Server.MapPath(Request.ApplicationPath+"/images/msgboard/"+sImageFileName);
				FileInfo fi=new FileInfo(sPhysicalPath);
				// A missing or zero-length file is shown as noimg.jpg from the same folder.
				if(!fi.Exists || fi.Length==0)
					sImageFileName="noimg.jpg";
				string sEncodedName=AttrEncode(sImageFileName);
				aurl="<a href='images/msgboard/"+sEncodedName+"' target=_blank><img class='img-msgboard' src='images/msgboard/"+sEncodedName+"'></a>";
				return aurl;
			}
		}

		//属性值编码
		private string AttrEncode(string s)
		{
			// HtmlEncode is extended with the single quote, because the attributes built here are
			// delimited by single quotes.
			return Server.HtmlEncode(s).Replace("'","&#39;");
		}
		//用户头像处理
		public string GetUserImageUrl(object objImageFileName)
		{
			// The returned relative path is not encoded, so callers run it through AttrEncode.
			string sImageFileName=cMyString.NotNullStr(objImageFileName,"");
			if(sImageFileName=="")
				sImageFileName="noimg.jpg";
			string sPhysicalPath=Server.MapPath(Request.ApplicationPath+"/images/member/"+sImageFileName);
			FileInfo fi=new FileInfo(sPhysicalPath);
			if(!fi.Exists || fi.Length==0)
				sImageFileName="noimg.jpg";
			return "images/member/"+sImageFileName;
		}

		//获取留言板的分档历史
		public string GetCatalog()
		{
			Account myop=new Account();
			DataSet ds=new DataSet();
			string sql="";
			//加载第一条留言和服务器当前时间
			sql=" select top 1 getdate() as now,posttime as start from "+cMyConf.TNamePrefix+"_msgboard order by msgid";
			ds=myop.MyExecuteDataset(sql);
			DateTime dtstart,dtnow;
			if(ds.Tables[0].Rows.Count==0)
			{
				dtstart=DateTime.Now;
				dtnow=DateTime.Now;
			}
			else
			{
				dtstart=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["start"].ToString());
				dtnow=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["now"].ToString());
			}
			//计算起始月，从1，1+cyc-1，1+2*cyc-1。。。上取整
			//计算截止月，从1，1+cyc-1，1+2*cyc-1。。。上取整
			string catalog="";
			// Each month is rounded down to the first month of its period. With cyc 2, month 8
			// gives (7/2)*2+1 = 7. With cyc 3, month 8 gives (7/3)*3+1 = 7.
			int smonth=((dtstart.Month-1)/cyc)*cyc+1;
			int emonth=((dtnow.Month-1)/cyc)*cyc+1;
			// Years are walked from newest to oldest. The current year starts at emonth, and the
			// first year stops at smonth.
			for(int i=dtnow.Year;i>=dtstart.Year;i--)
			{
				// In a full year the walk starts at the cycle start that holds December, e.g. 11
				// for cyc 2, 10 for cyc 3 and 11 for cyc 5, and counts down in steps of cyc.
				int beginmonth=((12-1)/cyc)*cyc+1;
				if(i==dtnow.Year)
					beginmonth=emonth;
				int endmonth=1;
				if(i==dtstart.Year)
					endmonth=smonth;
				for(int j=beginmonth;j>=endmonth;j=j-cyc)
				{
					int cnt;
					// The period ends cyc-1 months after j, so j 7 with cyc 2 covers months 7..8.
					int toj=j+cyc-1;
					// One count query is run per listed period.
					sql=" select count(*) from "+cMyConf.TNamePrefix+"_msgboard where year(posttime)="+i+" and month(posttime)>="+j;
					sql=sql+" and month(posttime)<="+toj;
					cnt=myop.MyExecuteScalar(sql);
					// With cyc 1 the start and end months are the same, so the label names a
					// single month.
					if(toj==j)
						catalog=catalog+i+"年"+toj+"月(<a href='default.aspx?y="+i+"&m1="+j+"&m2="+toj+"'>"+cnt+"</a>)<br>";
					else
						catalog=catalog+i+"年"+j+"-"+toj+"月(<a href='default.aspx?y="+i+"&m1="+j+"&m2="+toj+"'>"+cnt+"</a>)<br>";
				}
			}
			return catalog;
		}

		//获取留言板的回应数
		public string GetResponseCNT(object msgid)
		{
			Account myop=new Account();
			DataSet ds=new DataSet();
			string sql="";
			// The value is converted with ToInt before it is placed into the query.
			sql=" select count(*) from "+cMyConf.TNamePrefix+"_feedback where msgid="+cMyString.ToInt(msgid);
			return (myop.MyExecuteScalar(sql)).ToString();
		}

		private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//重新设置ArrayList
			string strsql="";
			// The condition is rebuilt from the stored base clause instead of from the current
			// slot 2.
			cMyString.AddToWhereSQL(ref strsql,this.wheresqlcopy,"and");
            //最新留言时间
			if(this.ddlOrdertype.SelectedItem.Text=="最新留言")
			{
				sqlparam[1]=cMyConf.TNamePrefix+"_msgboard m,"+cMyConf.TNamePrefix+"_user u";
				sqlparam[2]=strsql;
				sqlparam[3]="posttime";
				sqlparam[5]="desc";
			}
            //发布时间
			else if(this.ddlOrdertype.SelectedItem.Text=="古往今来")
			{
				sqlparam[1]=cMyConf.TNamePrefix+"_msgboard m,"+cMyConf.TNamePrefix+"_user u";
				sqlparam[2]=strsql;
				sqlparam[3]="posttime";
				sqlparam[5]="asc ";
			}
            //最新回应时间
			else if(this.ddlOrdertype.SelectedItem.Text=="最新回应")
			{
				sqlparam[1]=cMyConf.TNamePrefix+"_msgboard m,"+cMyConf.TNamePrefix+"_user u";
				// Only messages whose lastrsptime differs from their posttime are kept.
				cMyString.AddToWhereSQL(ref strsql,"lastrsptime<>posttime","and");
				sqlparam[2]=strsql;
				sqlparam[3]="lastrsptime";
				sqlparam[5]="desc";
			}
            //最多回应
			else if(this.ddlOrdertype.SelectedItem.Text=="最多回应")
			{
				// The derived table counts feedback rows per msgid. The join on m.msgid below
				// keeps only messages that have at least one feedback row.
				sqlparam[1]=cMyConf.TNamePrefix+"_msgboard m,"+cMyConf.TNamePrefix+"_user u,(select msgid,count(*) as cnt from "+cMyConf.TNamePrefix+"_feedback group by msgid) t1";
				cMyString.AddToWhereSQL(ref strsql,"m.msgid=t1.msgid","and");
				sqlparam[2]=strsql;
				// str pads 10000+cnt to a fixed width and style 21 appends the post time, so the
				// descending string order follows count first and then time. For example, 12
				// responses becomes "     10012", which sorts above "     10005".
				sqlparam[3]="str(10000+cnt)+convert(varchar(23),posttime,21)";
				sqlparam[5]="desc";
			}
			// A new sort order always restarts at the first page.
			this.CurrentPicListPageIndex=1;
			this.ShowList(CurrentPicListPageIndex,"");
		}
		//获取留言精华的留言总数
		public string GetJinghuaCNT()
		{
			Account myop=new Account();
			DataSet ds=new DataSet();
			string sql="";
			string jinghuathresholdsetting=cMyConf.ReadSetting("votethreshold_excerption","5");
			int jinghuathreshold=System.Convert.ToInt32(jinghuathresholdsetting);
			// Negative thresholds become 0. The query counts msgids that have at least the
			// threshold number of archivetype 2 votes, 5 by default.
			jinghuathreshold=(jinghuathreshold<0)?0:jinghuathreshold;
			sql="select count(*) from (select msgid,count(*) as cnt from "+cMyConf.TNamePrefix+"_silkvote where archivetype=2 group by msgid) a where cnt>="+jinghuathreshold;
			return (myop.MyExecuteScalar(sql)).ToString();
		}
		//获取全局关注的留言总数
		public string GetFocusCNT()
		{
			Account myop=new Account();
			DataSet ds=new DataSet();
			string sql="";
			// Only focus rows whose msgid still matches a message are counted.
			sql="select count(*) from "+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m where fc.msgid=m.msgid";
			return (myop.MyExecuteScalar(sql)).ToString();
		}

		/// <summary>
		/// 定义排序条目
		/// </summary>
		public class ManageItem
		{
			/// <summary>
			/// The sort list binds through the property names Text and Code, so renaming either
			/// property breaks that binding.
			/// </summary>
			private string mCode;
			private string mText;
			/// <summary>
			/// 排序条目构造函数
			/// </summary>
			/// <param name="code">内部代码</param>
			/// <param name="text">显示文字</param>
			public ManageItem(string code,string text)
			{
				mCode = code;
				mText = text;
			}
			/// <summary>
			/// 排序条目字串 内码
			/// </summary>
			public string Code
			{
				get
				{
					return mCode;
				}
				set
				{
					mCode = value;
				}
			}
			/// <summary>
			/// 排序条目字串 显示
			/// </summary>
			public string Text
			{
				get
				{
					return mText;
				}
				set
				{
					mText = value;
				}
			}
		}
	}
}
