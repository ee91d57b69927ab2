/*
 * Lists guessing-game picture posts in pages of a configured size, with two mirrored pagers and a
 * choice of four orderings. The first request builds the query pieces into the sqlparam list in
 * ViewState and shows page 1. Every later pager click, page jump or ordering change alters the
 * current index or the query pieces, then calls ShowList again. ShowList reads the row count,
 * derives and stores the page count, clamps the index and sets which pager buttons work, then
 * fetches and binds the page rows. The public Get methods format single row values into HTML, URLs
 * or text.
 */
namespace VELNORIA.Web
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using System.Net.Mail;

	using VELNORIA.Commons; 
	using VELNORIA.Utility;
	using VELNORIA.Web.Mod;

	/// <summary>
	/// whoami 的摘要说明。
	/// </summary>
	public class whoami : VELNORIA.Web.Mod.mod_page_basic
	{

		/// <summary>
		/// Code/text pair used as the data source of the ordering drop-down; binding finds the Code
		/// and Text properties by name, so renaming them breaks DataValueField and DataTextField.
		/// </summary>
		public class ManageItem
		{
			private string mCode;
			private string mText;

			public ManageItem( string code, string text)
			{
				this.mCode = code;
				this.mText = text;
			}

			public string Code
			{

				get{ return this.mCode;}
				set{ this.mCode=value;}
			}

			public string Text
			{

				get{return this.mText;}
				set{this.mText=value;}	

			}
		}

		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.DataList dlWhoami;

		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
		protected System.Web.UI.WebControls.Button btnGoPage1;

		protected System.Web.UI.WebControls.DropDownList ddlOrdertype;

		protected System.Web.UI.WebControls.Label lblPageCount2;
		protected System.Web.UI.WebControls.Label lblCurrentIndex2;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage2;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage2;
		protected System.Web.UI.WebControls.LinkButton btnNextPage2;
		protected System.Web.UI.WebControls.LinkButton btnLastPage2;
		protected System.Web.UI.WebControls.TextBox txtGoPage2;
		protected System.Web.UI.WebControls.Button btnGoPage2;

		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Row count read by the last ShowList, kept as a string in ViewState; "0" until the first
		/// fetch.
		/// </summary>
		private string total
		{
			get{return cMyString.NotNullStr(ViewState["total"],"0");}
			set{ViewState["total"]=value;}
		}

		/// <summary>
		/// Page count stored by the last ShowList, raised to at least 1 there; the LastPage button
		/// reads it before ShowList recomputes it.
		/// </summary>
		private int pageCount
		{	
			get{return cMyString.ToInt(ViewState["pageCount"],0);}
			set{ViewState["pageCount"]=value;}
		}

		/// <summary>
		/// Query pieces passed by position to GetMyList: slot 1 is the table expression, slot 2 the
		/// condition, slot 3 the ordering column and slot 5 the direction, which the ordering
		/// handler overwrites by index. Kept in ViewState so postbacks reuse them.
		/// </summary>
		private System.Collections.ArrayList sqlparam
		{
			get{return (System.Collections.ArrayList)ViewState["sqlparam"];}
			set{ViewState["sqlparam"]=value;}
		}

		/// <summary>
		/// Page size as text; ShowList falls back to 60 when it converts to less than 1.
		/// </summary>
		public string sPageSize
		{
			get {return cMyString.NotNullStr(ViewState["sPageSize"],"60");} 
			set {	ViewState["sPageSize"] =value;}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
			   header.selindex = "6";


			    // The configured size is read only on the first request; postbacks use the
			    // ViewState copy.
			    sPageSize=cMyConf.ReadSetting("pagesize_whoami","60");

  			    ArrayList orderItems=new ArrayList();
				orderItems.Add(new ManageItem("1","最新张贴"));
				orderItems.Add(new ManageItem("2","最新回应"));
				orderItems.Add(new ManageItem("3","最多回应"));
				orderItems.Add(new ManageItem("4","最早张贴"));

				ddlOrdertype.DataSource = orderItems;
				ddlOrdertype.DataTextField = "Text";
				ddlOrdertype.DataValueField = "Code";
				ddlOrdertype.DataBind();
	 
			    // The first item is shown as selected while the list starts ordered by pid
			    // descending.
			    ddlOrdertype.Items[0].Selected=true;  

				string sqlCondition="";
				ArrayList my_sqlparam=new ArrayList();
				
				// Slot order matters: ShowList passes slots 0 to 5 to GetMyList by position.
				my_sqlparam.Add("*");
				my_sqlparam.Add(cMyConf.TNamePrefix + "_whoami");
				cMyString.AddToWhereSQL(ref sqlCondition,"status=0","and");
				my_sqlparam.Add(sqlCondition);
				my_sqlparam.Add("pid");
				my_sqlparam.Add("myfield");
				my_sqlparam.Add("desc");	

				my_sqlparam.Add("条");		
				sqlparam=my_sqlparam;

				// Setting the index also writes it into both pager labels.
				CurrentPicListPageIndex=1;  
  				ShowList(CurrentPicListPageIndex,"");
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
  
		/// <summary>
		/// Runs two GetMyList calls with the same pieces: the one with final argument 1 is read as
		/// a count, the one with 0 as the page's rows, and the index is clamped between them.
		/// </summary>
		private void ShowList (int pageIndex,string sSortField)
		{
			int pageSize=Convert.ToInt32(sPageSize);
			// A configured size of 0 or less becomes 60.
			pageSize=pageSize<1?60:pageSize;
					
			VELNORIA.Commons.Account objAccount=new VELNORIA.Commons.Account();

			System.Data.DataSet TotalDataSet=objAccount.GetMyList(sqlparam[0].ToString(),
															sqlparam[1].ToString(),
															sqlparam[2].ToString(),
															sqlparam[3].ToString(),
															sqlparam[4].ToString(),
															sqlparam[5].ToString(),
															pageSize,
															pageIndex,
															1);
 				
			// The count sits in the first cell of the first table.
			total=TotalDataSet.Tables[0].Rows[0][0].ToString();   
			   
			//计算出总页数
			pageCount=int.Parse(Math.Ceiling(1.0*Convert.ToInt32(total)/pageSize).ToString());

			if(pageCount<=1) 
				pageCount=1;
			lblPageCount1.Text=pageCount.ToString();
			lblPageCount2.Text=pageCount.ToString();
			// All eight buttons are re-enabled first, so each call sets their state from scratch
			// before the two tests below disable the ends.
			btnFirstPage1.Enabled=true;
			btnPrevPage1.Enabled=true;
			btnNextPage1.Enabled=true;
			btnLastPage1.Enabled=true; 

			btnFirstPage2.Enabled=true;
			btnPrevPage2.Enabled=true;
			btnNextPage2.Enabled=true;
			btnLastPage2.Enabled=true; 			

			// On the last or only page, Next and Last are disabled on both pagers.
			if(pageIndex>=pageCount||pageCount==1)
			{
				// The rows are fetched after this clamp, so they are those of the last page.
				pageIndex=pageCount;
				CurrentPicListPageIndex=pageIndex;
				btnLastPage1.Enabled=false;
				btnNextPage1.Enabled=false;
				
				btnLastPage2.Enabled=false;
				btnNextPage2.Enabled=false;
			}
			// On page 1, First and Prev are disabled; with a single page both tests hold and all
			// four buttons of each pager are off.
			if(pageIndex==1)
			{
				btnFirstPage1.Enabled=false;
				btnPrevPage1.Enabled=false; 

				btnFirstPage2.Enabled=false;
				btnPrevPage2.Enabled=false; 
			}
  
			DataSet mydataset=objAccount.GetMyList(sqlparam[0].ToString(),
				sqlparam[1].ToString(),
				sqlparam[2].ToString(),
				sqlparam[3].ToString(),
				sqlparam[4].ToString(),
				sqlparam[5].ToString(),	
				pageSize,
				pageIndex,
				0); 
			DataView dataview=mydataset.Tables[0].DefaultView;
			 
			dlWhoami.DataSource=dataview;	  
			dlWhoami.DataBind(); 
			
			mod_web_utils.refreshonlinedata(Session.SessionID,"猜猜看");  

		}

		//当前页
		private int CurrentPicListPageIndex
		{
			// Defaults to 1 when nothing is stored; the setter also writes the value to both pager
			// labels so they show the stored index.
			get{return cMyString.ToInt(ViewState["CurrentPicListPageIndex"],1);}
			set
			{ 
				ViewState["CurrentPicListPageIndex"]=value;
				int currentPage=value; 
				lblCurrentIndex1.Text=currentPage.ToString();
				lblCurrentIndex2.Text=currentPage.ToString();
			}
		}
		//控制页按钮点击 
		private void PagerButtonClick(object sender, System.EventArgs e)
		{
			// Each pager link names its step in CommandArgument; an unmatched argument leaves the
			// index unchanged and just reloads the page.
			string arg=((LinkButton)sender).CommandArgument;
			int cpIndex=CurrentPicListPageIndex;   
			switch (arg)
			{ 
				case ("NextPage"):
					cpIndex++;
					break;
				case ("PrevPage"):
					cpIndex--;
					break;
				case ("FirstPage"):
					cpIndex=1; 
					break;
				case ("LastPage"):
					// Uses the page count stored by the previous ShowList.
					cpIndex=pageCount;
					break; 
			}  
			// An index above the count is pulled back to the last page by ShowList, and Prev and
			// First are disabled on page 1.
			CurrentPicListPageIndex=cpIndex;
			// Clearing both jump boxes keeps them from showing a stale target.
			txtGoPage1.Text="";
			txtGoPage2.Text="";
			ShowList(CurrentPicListPageIndex,"");
		}

		//GotoPage
		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{
			
			// Text that does not convert gives -1, which empties the box and keeps the current
			// page; numbers below 1 become 1, and numbers past the end are clamped by ShowList.
			int i=cMyString.ToInt(txtGoPage1.Text,-1);
			if (i==-1) 
			{
				txtGoPage1.Text="";
				return;
			}
			
			if(i<=1) 
				i=1;
			CurrentPicListPageIndex=i;

			ShowList(CurrentPicListPageIndex,"");			
		}

		//GotoPage
		private void btnGoPage2_Click(object sender, System.EventArgs e)
		{
			
			// Same handling as the top jump box, for the bottom pager.
			int i=cMyString.ToInt(txtGoPage2.Text,-1);
			if (i==-1) 
			{
				txtGoPage2.Text="";
				return;
			}
			
			if(i<=1) 
				i=1;
			CurrentPicListPageIndex=i;

			ShowList(CurrentPicListPageIndex,"");			
		}

		public string GetShortDT(object objDT)
		{
			// objDT must not be null, as ToString is called on it; the date is written in the
			// current culture's short date form.
			DateTime dt=cMyString.ToDateTime(objDT.ToString(),System.DateTime.Now);
			string strShortDT=dt.ToShortDateString();
			return strShortDT;

		}

		public string GetWmiImageUrl(object objImageFileName)
		{
		    // Example: an empty photo name becomes noimg.jpg; if images/whoami/noimg.jpg is
		    // missing or empty on disk, wminoimg.jpg is used instead, and that file is not checked
		    // in turn.
		    string sContent= cMyString.NotNullStr(objImageFileName,"");
			if (sContent=="")
			   sContent="noimg.jpg";

			string strPhotoPath=Server.MapPath(Request.ApplicationPath + "/images/whoami/" +  sContent  );
			System.IO.FileInfo objFileInfo=new System.IO.FileInfo(strPhotoPath);
						  
				  
			if(objFileInfo.Exists==false || objFileInfo.Length==0)     
                sContent ="wminoimg.jpg";

			// The URL has no leading slash, so it resolves against the requesting page's folder.
			string strUrl="images/whoami/" + sContent;
			return strUrl;
		}
   
		public string GetWmiImageLink(object pid,object photo)
		{                    
			string strLink="";

			strLink="<A href='guess.aspx?pid=" + pid.ToString() + "'><img class='img-whoami' src='";

			strLink=strLink + GetWmiImageUrl(photo)  + "'></A>";

			return  strLink;
		}

		public string GetGuessCount(object pid)
		{                    
			Account objAccount=new Account();

			// Int32.Parse turns the pid into a number before it joins the SQL, throwing on
			// non-numeric text.
			string sql=" select count(*) from " + cMyConf.TNamePrefix  + "_myguess where pid=" + Int32.Parse(pid.ToString());


			int mycount=objAccount.MyExecuteScalar(sql);

			// The shown number is the pid less 100000: pid 100042 shows as 42.
			int mypid=Int32.Parse(pid.ToString()) - 100000;

			return "<a href='guess.aspx?pid=" + pid.ToString() + "'>" + mypid +"号选手</a>&nbsp;(" + mycount.ToString() +")";
			 
		}

      
		private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		    // Branches match the selected caption text, not the item value, so a caption changed
		    // in Page_Load falls through all four and only resets to page 1.
		    if (ddlOrdertype.SelectedItem.Text=="最新张贴")
			{
				sqlparam[1]=cMyConf.TNamePrefix + "_whoami";
	 			sqlparam[2]="status=0";
				sqlparam[3]="posttime";
				sqlparam[5]="desc"; 
			}
			else if (ddlOrdertype.SelectedItem.Text=="最早张贴")
			{				
				sqlparam[1]=cMyConf.TNamePrefix + "_whoami";
	 			sqlparam[2]="status=0";
				sqlparam[3]="posttime";
				sqlparam[5]="asc "; 
			}
			else if (ddlOrdertype.SelectedItem.Text=="最新回应")
			{				
				// Comma join with the latest guess time per pid; posts with no guesses have no g
				// row and drop out of this ordering.
				sqlparam[1]=cMyConf.TNamePrefix + "_whoami w,(select pid,max(posttime) as lastrsptime from " +  cMyConf.TNamePrefix + "_myguess group by pid) g";
	 			sqlparam[2]="w.pid=g.pid and w.status=0";
				sqlparam[3]="lastrsptime";
				sqlparam[5]="desc"; 
			}
			else if (ddlOrdertype.SelectedItem.Text=="最多回应")
			{
				sqlparam[1]=cMyConf.TNamePrefix + "_whoami w,(select pid,count(*) as cnt from " +  cMyConf.TNamePrefix + "_myguess group by pid) g";
	 			sqlparam[2]="w.pid=g.pid and w.status=0";
				// The sort key is text: STR pads 1000+cnt to a fixed width and style 21 appends
				// the post time, so descending order goes by guess count, then newer post first.
				// For example, counts 5 and 12 give 1005 and 1012, which compare in numeric order
				// while counts stay below 9000.
				sqlparam[3]="str(1000+cnt)+convert(varchar(23),posttime,21)";
				sqlparam[5]="desc"; 
			}
			
			// A new ordering restarts at page 1.
			CurrentPicListPageIndex=1;
			ShowList(CurrentPicListPageIndex,"");

		}

	
	}
}
