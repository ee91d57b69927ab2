/*
 * Shows pinned board messages 50 to a page and lets either of two moderator accounts reorder the
 * pins. On the first request Page_Load finds the moderators, applies any move asked for in the
 * query string, saves the list query in ViewState and shows page 1. On later postbacks the two
 * pager bars call ShowList again with that saved query. Pin order comes from the posttime column
 * of _msgfocus, newest first, and every move swaps the target's posttime with a neighbour's. The
 * public helpers take row values as object and return HTML or URL strings.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using VELNORIA.Commons;
using VELNORIA.Utility;
using VELNORIA.Web;
using VELNORIA.Web.Mod;

namespace VELNORIA.Web
{
	/// <summary>
	/// msgfocus 的摘要说明。
	/// </summary>
	public class msgfocus :mod_page_basic
	{
		/// <summary>
		/// Controls ending in 1 and 2 form two identical pager bars; ShowList and the
		/// CurrentPicListPageIndex setter update both, so they always show the same page and button
		/// states.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Label lblPageCount2;
		protected System.Web.UI.WebControls.Label lblCurrentIndex2;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage2;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage2;
		protected System.Web.UI.WebControls.LinkButton btnNextPage2;
		protected System.Web.UI.WebControls.LinkButton btnLastPage2;
		protected System.Web.UI.WebControls.TextBox txtGoPage2;
		protected System.Web.UI.WebControls.Button btnGoPage2;
		protected System.Web.UI.WebControls.Repeater dlMsgboard;
		protected System.Web.UI.WebControls.Label lblPageCount1;
		protected System.Web.UI.WebControls.Label lblCurrentIndex1;
		protected System.Web.UI.WebControls.LinkButton btnFirstPage1;
		protected System.Web.UI.WebControls.LinkButton btnPrevPage1;
		protected System.Web.UI.WebControls.LinkButton btnNextPage1;
		protected System.Web.UI.WebControls.LinkButton btnLastPage1;
		protected System.Web.UI.WebControls.TextBox txtGoPage1;
		protected System.Web.UI.WebControls.Button btnGoPage1;
		protected VELNORIA.Web.Mod.mod_header header;	

		public string total
		{
			// Record count from the last ShowList call, kept as text; it reads "0" until a list
			// has been loaded.
			get {return cMyString.NotNullStr(ViewState["total"],"0");}
			set	{ViewState["total"] = value;}
		}
		private int pageCount
		{
			// Number of pages worked out by ShowList, kept in ViewState so the LastPage button can
			// use it on a postback.
			get	{return cMyString.ToInt(ViewState["pageCount"],0);}
			set	{ViewState["pageCount"] = value;}
		}
		private System.Collections.ArrayList sqlparam
		{
			// Query parts built once by Page_Load and reused on every paging postback; the getter
			// returns null until Page_Load has set it.
			get {return (ArrayList)ViewState["sqlparam"];}
			set {ViewState["sqlparam"]=value;}
		}
		
		public string wordtitle
		{
			get {return cMyString.NotNullStr(ViewState["wordtitle"],"");}
			set {ViewState["wordtitle"]=value;}
		}

		public string wheresqlcopy
		{
			get {return cMyString.NotNullStr(ViewState["wheresqlcopy"],"");}
			set {ViewState["wheresqlcopy"]=value;}
		}

		public int accountidCopy
		{
			// Reads -1 when unset; Page_Load sets it only for accounts whose AccountRank is above
			// 1.
			get {return cMyString.ToInt(ViewState["accountidCopy"],-1);}
			set {ViewState["accountidCopy"]=value;}
		}

		private string moderatorelection
		{
			get  {return cMyString.NotNullStr(ViewState["moderatorelection"],"0");}
			set  {ViewState["moderatorelection"] = value;}
		}

		private int moderatoruid1
		{
			// The default of -10 can never equal a positive user ID, so IsModerator is false for
			// everyone while no moderator was found.
			get  { return cMyString.ToInt(ViewState["moderatoruid1"],-10); }
			set  { ViewState["moderatoruid1"] = value; }
		}

		private int moderatoruid2
		{
			get  { return cMyString.ToInt(ViewState["moderatoruid2"],-10); }
			set  { ViewState["moderatoruid2"] = value; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				header.selindex = "1";

				// A missing or non-numeric msgid or op falls back to the -1 default passed here,
				// and movemessage then returns without doing anything.
				int msgid = cMyString.ToInt(Request["msgid"],-1);
				int op = cMyString.ToInt(Request["op"],-1);

				// Must run before movemessage, because both the move and the later move bars check
				// the caller with IsModerator against the IDs stored here.
				GetModerator();
				// Done before the list is read, so the first page shown already reflects the move.
				movemessage(msgid,op);

				if (this.AccountRank>1) this.accountidCopy = this.AccountID;

				string wheresql = "";
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				// Entries 0 to 5 are passed to GetMyList in this order: select list, tables, where
				// clause, order field, key field and sort direction; ShowList reads only these
				// six, not the seventh.
				list.Add("m.*,u.username,u.photo as userlogo,convert(varchar(23),fc.posttime,21) as movetime");
				list.Add(cMyConf.TNamePrefix+"_msgboard m,"+cMyConf.TNamePrefix+"_user u,"+cMyConf.TNamePrefix+"_msgfocus fc");
				// The joins keep only messages that have both a poster row in _user and a pin row
				// in _msgfocus.
				cMyString.AddToWhereSQL(ref wheresql,"m.postuid=u.userid and m.msgid=fc.msgid","and");

				list.Add(wheresql);
				this.wheresqlcopy = wheresql;

				list.Add("fc.posttime");
				list.Add("myfield");
				list.Add("desc");
				list.Add("条");
				this.sqlparam=list;			
				
				CurrentPicListPageIndex = 1;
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
			// InitializeComponent runs before base.OnInit so the pager handlers and Page_Load are
			// attached before any load or postback events fire.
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
			this.btnFirstPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnPrevPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnNextPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnLastPage1.Click += new System.EventHandler(this.PagerButtonClick);
			this.btnGoPage1.Click += new System.EventHandler(this.btnGoPage1_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		
		private void ShowList(int pageIndex,string sSortField)
		{
			// Each page holds 50 rows, so 120 rows give Ceiling(120/50) = 3 pages, and 0 rows give
			// 0, which is raised to 1 below.
			int pageSize =50; //文字列表每页条数设置，不宜设置太大。注意，要与前台页面一致。

			VELNORIA.Commons.Account ws = new VELNORIA.Commons.Account();
			// Called with 1 as the last argument, the result is read as a count in its first cell;
			// the call below with 0 returns the rows for the page.
			DataSet ds = ws.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),sqlparam[2].ToString(),sqlparam[3].ToString(),
				sqlparam[4].ToString(),sqlparam[5].ToString(),pageSize,pageIndex,1);
			total = ds.Tables[0].Rows[0][0].ToString();

			
			pageCount=int.Parse(Math.Ceiling(1.0*Convert.ToInt32(total)/pageSize).ToString());
			if(pageCount<=1) pageCount=1;

			lblPageCount1.Text = pageCount.ToString();
			lblPageCount2.Text = pageCount.ToString();

			btnFirstPage1.Enabled=true;
			btnPrevPage1.Enabled=true;
			btnNextPage1.Enabled=true;
			btnLastPage1.Enabled=true;

			btnFirstPage2.Enabled=true;
			btnPrevPage2.Enabled=true;
			btnNextPage2.Enabled=true;
			btnLastPage2.Enabled=true;

			// An index past the end is pulled back to the last page, and the stored index and
			// labels change with it. Indexes below 1 are not handled here; the go-to handlers
			// raise them to 1.
			if(pageIndex>=pageCount||pageCount == 1)
			{
				pageIndex=pageCount;
				CurrentPicListPageIndex = pageIndex;
				btnLastPage1.Enabled=false;
				btnNextPage1.Enabled=false;

				btnLastPage2.Enabled=false;
				btnNextPage2.Enabled=false;


			}
			// Tested after the clamp, so with a single page all four buttons on both bars end up
			// disabled.
			if(pageIndex==1)
			{
				btnFirstPage1.Enabled=false;
				btnPrevPage1.Enabled=false;

				btnFirstPage2.Enabled=false;
				btnPrevPage2.Enabled=false;
			}
			
			DataSet MyDataSet = ws.GetMyList(sqlparam[0].ToString(),sqlparam[1].ToString(),sqlparam[2].ToString(),sqlparam[3].ToString(),
				sqlparam[4].ToString(),sqlparam[5].ToString(),pageSize,pageIndex,0);
			DataView dv = MyDataSet.Tables[0].DefaultView;

			dlMsgboard.DataSource=dv;
			dlMsgboard.DataBind();

			// Passes the session ID and a fixed area label so the session's location is recorded
			// on each list refresh.
			VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"置顶区");
		}

		private int CurrentPicListPageIndex
		{
			get	{return cMyString.ToInt(ViewState["CurrentPicListPageIndex"],1);}
			// Besides saving the index, the setter writes it to both page labels, so any
			// assignment keeps the display in step.
			set
			{	ViewState["CurrentPicListPageIndex"] = value;
				int pi = value;
				lblCurrentIndex1.Text = pi.ToString();
				lblCurrentIndex2.Text = pi.ToString();}
		}

		private void PagerButtonClick(object sender, EventArgs e)
		{
			string arg = ((LinkButton)sender).CommandArgument;
			// The local copy shadows the property; the property is written once, after the switch,
			// which also updates the labels.
			int CurrentPicListPageIndex = this.CurrentPicListPageIndex;

			switch(arg)
			{
				case "NextPage":
					CurrentPicListPageIndex++;
					break;
				case "PrevPage":
					CurrentPicListPageIndex--;
					break;
				case "FirstPage":
					CurrentPicListPageIndex = 1;
					break;
				case "LastPage":
					// Uses the page count from the last ShowList; Next is not bounded here,
					// because ShowList clamps any index beyond pageCount.
					CurrentPicListPageIndex = pageCount;
					break;
			}
			this.CurrentPicListPageIndex = CurrentPicListPageIndex;
			txtGoPage1.Text="";
			txtGoPage2.Text="";
			ShowList(CurrentPicListPageIndex,"");
		}

		private void btnGoPage1_Click(object sender, System.EventArgs e)
		{
			// Text that is not a number gives -1, which only clears the box; 0 and negative values
			// become page 1, and values that are too large are clamped by ShowList.
			int gopage = cMyString.ToInt(txtGoPage1.Text,-1);
			if(gopage==-1) txtGoPage1.Text="";
			else
			{
				if(gopage<=1) gopage=1;//最厚以最小的为准
				this.CurrentPicListPageIndex = gopage;
				ShowList(CurrentPicListPageIndex,"");
			}
		}

		private void btnGoPage2_Click(object sender, System.EventArgs e)
		{
			int gopage = cMyString.ToInt(txtGoPage2.Text,-1);
			if(gopage==-1) txtGoPage2.Text="";
			else
			{
				if(gopage<=1) gopage=1;//最厚以最小的为准
				this.CurrentPicListPageIndex = gopage;
				ShowList(CurrentPicListPageIndex,"");
			}
		}

		public string GetDes(object objMsgid,object objDes, object objPhoto, object objAccountid, object objPosttime)
		{
			string strResult;

			// An empty text gives a fixed placeholder instead of the body; the edit link check
			// below still runs either way.
			if (objDes.ToString()=="")
			{
				strResult="<此帖已被作者删除>";
			}
			else
			{
				strResult=ShowMsgImage(objPhoto);
				// The picture HTML comes first, then the HTML-formatted text with trailing spaces
				// removed, and url_enable is applied to the joined string.
				strResult=strResult+cMyString.HTMLFormat(objDes.ToString().TrimEnd());

				strResult = mod_web_utils.url_enable(strResult);
			}

			if(objAccountid.ToString()==this.AccountID.ToString())
			{
					DateTime msgtime = cMyString.ToDateTime(objPosttime.ToString(),DateTime.Now);
					// Compared with midnight today, so a post from the 1st at 23:00 (+3 days is
					// the 4th at 23:00) still gets the edit link all day on the 4th, but not on
					// the 5th. If the time can't be read, the DateTime.Now fallback passed above
					// always qualifies.
					if (msgtime.AddDays(3) >= DateTime.Today)
					{
						strResult = strResult+"&nbsp;&nbsp;" + "[<span class='action-1'><a href='editmsg.aspx?mid="+objMsgid.ToString()+"'" 
							+"onclick='return confirm(\"您确认要修订本条笔记吗？\")'>修订</a></span>]";
					}
			}
			return strResult;
		}

		public string ShowMsgImage(object objImageFileName)
		{
			// A null or empty name gives no HTML; otherwise a missing or zero-length file on disk
			// is replaced by noimg.jpg, so the link always points at a file name.
			string strPicFileName = cMyString.NotNullStr(objImageFileName,"");
			if(strPicFileName=="")
			{
				return "";
			}
			else
			{
				string aurl = Server.MapPath(Request.ApplicationPath + "/images/msgboard/"+strPicFileName);
				FileInfo f = new FileInfo(aurl);
				if(!f.Exists || f.Length==0)
				{
					strPicFileName = "noimg.jpg";
				}
				// The markup uses paths relative to the page, while the existence check above maps
				// the path from the application root.
				return "<a href='images/msgboard/" + strPicFileName + "' target=_blank><img class='img-msgboard' src='images/msgboard/" + strPicFileName + "'></a>";
			}
		}

		public string GetUserImageUrl(object objImageFileName)
		{
			// Unlike ShowMsgImage, this never returns an empty value: an empty name and a missing
			// or empty file both give the noimg.jpg URL.
			string strPicFileName = cMyString.NotNullStr(objImageFileName,"");
			if(strPicFileName=="")
				strPicFileName = "noimg.jpg";

			string aurl = Server.MapPath(Request.ApplicationPath + "/images/member/"+strPicFileName);
			FileInfo f = new FileInfo(aurl);
			if(!f.Exists || f.Length==0)
			{
				strPicFileName = "noimg.jpg";
			}
			return "images/member/" + strPicFileName;
		}

		public string GetResponseCNT(object msgid)
		{
			Account ws = new Account();
			DataSet MyDataSet = new DataSet();

			string sql="";
			// msgid passes through ToInt, so the query always gets a number and not raw text.
			sql=" select count(*) from "+cMyConf.TNamePrefix+"_feedback where msgid="+cMyString.ToInt(msgid);
			
			return ws.MyExecuteScalar(sql).ToString();
		}

		public string GetMoveBar(object msgid,object posttime)
		{
			Account ws = new Account();
			DataSet MyDataSet = new DataSet();

			string sql="";
			string strresult="";
			int uppos,downpos;

			// Rank counts the pins, with a live _msgboard row, whose posttime is later than this
			// one, plus one, so the newest pin is No.1, matching the descending posttime order of
			// the list.
			sql=" select count(*) from "+cMyConf.TNamePrefix+"_msgfocus where msgid in (select msgid from "+cMyConf.TNamePrefix+"_msgboard)"
				+" and posttime>'"+SqlText(posttime.ToString())+"'";
			uppos = ws.MyExecuteScalar(sql) + 1;
			strresult = "&nbsp;&nbsp;<span class=text-focusno>No."+uppos+"</span>";
			
			// Everyone except the two moderators sees only the rank number.
			if(!IsModerator(this.AccountID)) return strresult;

			sql=" select count(*) from "+cMyConf.TNamePrefix+"_msgfocus where msgid in (select msgid from "+cMyConf.TNamePrefix+"_msgboard) " 
				+" and posttime<'"+SqlText(posttime.ToString())+"'";
			// Counts the pins that are older than this one; 0 means it is already at the bottom.
			downpos = ws.MyExecuteScalar(sql);

			strresult = strresult +"<br><span class=action-move>" ;
			// Actions that would change nothing are shown as plain text, not links. Example: with
			// 5 pins, the third newest gets uppos 3 and downpos 2, so all four links (op 1 top, 2
			// up, 3 down, 4 bottom) appear.
			if(uppos==1 && downpos==0)
			{
				strresult = strresult + "置顶 上移 下移 置底" ;
			}
			else if(uppos==1)
			{
				strresult = strresult + "置顶 上移 " 
					+ "<a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=3'>下移</a> "
					+ "<a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=4'>置底</a>" ;
			}
			else if(downpos==0)
			{
				strresult = strresult + "<a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=1'>置顶</a> "
					+"<a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=2'>上移</a>";
				strresult = strresult + " 下移 置底";
			}
			else 
			{
				strresult = strresult + "<a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=1'>置顶</a> "
					+"<a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=2'>上移</a>";
				strresult = strresult +" <a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=3'>下移</a> "
					+ "<a href='msgfocus.aspx?msgid="+ msgid.ToString() +"&op=4'>置底</a>" ;
			}

			strresult = strresult + "</span>";

			return strresult;
		}

		private static string SqlText(string value)
		{
			// Doubles single quotes so a value can be placed inside a quoted SQL literal; null
			// becomes an empty string.
			return value==null ? "" : value.Replace("'","''");
		}

		private void movemessage(int msgid,int op)
		{
			VELNORIA.Commons.Account ws = new VELNORIA.Commons.Account();

			DataSet ds_msgcontents = new DataSet();
			DataSet ds_msgactions = new DataSet();
			cMyResult rst = new cMyResult();
			string sql = "";

			string opstr;

			// Only msgid of 1 or more and op 1 to 4 are acted on, and only for a moderator;
			// anything else returns without any query.
			if (msgid<1 || op <1 || op>4) return;
			if (!IsModerator(this.AccountID)) return;

			// Reads the message text and its pin time as a style 21 string (yyyy-mm-dd
			// hh:mi:ss.mmm); no row means the message is not pinned or has no board row, and
			// nothing moves.
			sql=" select content,convert(varchar(23),fc.posttime,21) as pttime from "
				+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m"
				+" where fc.msgid=m.msgid and fc.msgid="+msgid;
					 
			ds_msgcontents = ws.MyExecuteDataset(sql);
			if (ds_msgcontents.Tables[0].Rows.Count <1) return;

			// neighbours are looked for among the pins whose message still exists, as GetMoveBar counts them
			string pinned = cMyConf.TNamePrefix+"_msgfocus where msgid in (select msgid from "+cMyConf.TNamePrefix+"_msgboard)";

			switch(op)
			{
				case 1:
					// Top: the neighbour is the newest pin, and swapping times with it makes the
					// target newest.
					sql=" select m.msgid,convert(varchar(23),fc.posttime,21) as pttime from "+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m";
						sql = sql +	" where fc.msgid=m.msgid and fc.posttime in"
						+" (select convert(varchar(23),max(posttime),21) from "+pinned+")";
					ds_msgactions=ws.MyExecuteDataset(sql);
					
					// Equal times mean the target already holds the extreme slot for this op, so
					// nothing is written or logged; so does a neighbour query that finds no row.
					// Both times are style-21 strings, so the swap keeps the milliseconds.
					if(ds_msgactions.Tables[0].Rows.Count>0 && ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()!=ds_msgactions.Tables[0].Rows[0]["pttime"].ToString())
					{
						// The two updates are sent in one batch, and both use times read before
						// any write, so their order does not matter; all other pins keep their
						// times.
						sql=" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgactions.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							msgid;
						sql = sql+	" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							ds_msgactions.Tables[0].Rows[0]["msgid"].ToString();
					
						rst = ws.MyExecuteNonQuery(sql);
						if(rst.HasError)
						{
							// Any failure sends the user to the event page with code 13; a failed
							// log insert does the same, even though the swap has already been
							// saved.
							Response.Redirect("eventpage.aspx?code=13");
						}
						else
						{
							// The log text holds the msgid and the content shortened by
							// getmsgleftstr with 8, and the nickname is quoted through SqlText
							// before the insert.
							opstr = "上移置顶区留言（msgid:" + msgid + "," +"内容:"
								+ VELNORIA.Web.Mod.mod_web_utils.getmsgleftstr(ds_msgcontents.Tables[0].Rows[0]["content"].ToString(),8) + "）";
							sql=" insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"
								+SqlText(opstr)+"',"+AccountID+",'"+SqlText(cMyString.NotNullStr(AccountNickName,""))+"',getdate())";
							rst = ws.MyExecuteNonQuery(sql);
							if(rst.HasError)
							{
								Response.Redirect("eventpage.aspx?code=13");
							}
						}
					}
					break;
				case 2:
					sql=" select m.msgid,convert(varchar(23),fc.posttime,21) as pttime from "+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m";
					// Up: the neighbour has the smallest time later than the target's. Example:
					// pins A 10:00, B 11:00, C 12:00 show as C, B, A; moving A up swaps it with B,
					// giving A 11:00 and B 10:00, shown as C, A, B.
					sql = sql
						+" where fc.msgid=m.msgid and fc.posttime in"
						+" (select convert(varchar(23),min(posttime),21) from "+pinned+" and posttime>'"
						+ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString() + "')" ;
					ds_msgactions=ws.MyExecuteDataset(sql);
					
					if(ds_msgactions.Tables[0].Rows.Count>0 && ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()!=ds_msgactions.Tables[0].Rows[0]["pttime"].ToString())
					{
						sql=" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgactions.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							msgid;
						sql = sql+	" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							ds_msgactions.Tables[0].Rows[0]["msgid"].ToString();
					
						rst = ws.MyExecuteNonQuery(sql);
						if(rst.HasError)
						{
							Response.Redirect("eventpage.aspx?code=13");
						}
						else
						{
							opstr = "上移置顶区留言（msgid:" + msgid + "," +"内容:"
								+ VELNORIA.Web.Mod.mod_web_utils.getmsgleftstr(ds_msgcontents.Tables[0].Rows[0]["content"].ToString(),8) + "）";
							sql=" insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"
								+SqlText(opstr)+"',"+AccountID+",'"+SqlText(cMyString.NotNullStr(AccountNickName,""))+"',getdate())";
							rst = ws.MyExecuteNonQuery(sql);
							if(rst.HasError)
							{
								Response.Redirect("eventpage.aspx?code=13");
							}
						}
					}
					break;
				case 3:
					sql=" select m.msgid,convert(varchar(23),fc.posttime,21) as pttime from "+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m";
					// Down: the neighbour has the largest time earlier than the target's; with no
					// older pin no row comes back, so nothing changes.
					sql = sql
						+" where fc.msgid=m.msgid and fc.posttime in"
						+" (select convert(varchar(23),max(posttime),21) from "+pinned+" and posttime<'"
						+ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString() + "')" ;
					ds_msgactions=ws.MyExecuteDataset(sql);
					
					if(ds_msgactions.Tables[0].Rows.Count>0 && ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()!=ds_msgactions.Tables[0].Rows[0]["pttime"].ToString())
					{
						sql=" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgactions.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							msgid;
						sql = sql+	" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							ds_msgactions.Tables[0].Rows[0]["msgid"].ToString();
					
						rst = ws.MyExecuteNonQuery(sql);
						if(rst.HasError)
						{
							Response.Redirect("eventpage.aspx?code=13");
						}
						else
						{
							opstr = "下移置顶区留言（msgid:" + msgid + "," +"内容:"
								+ VELNORIA.Web.Mod.mod_web_utils.getmsgleftstr(ds_msgcontents.Tables[0].Rows[0]["content"].ToString(),8) + "）";
							sql=" insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"
								+SqlText(opstr)+"',"+AccountID+",'"+SqlText(cMyString.NotNullStr(AccountNickName,""))+"',getdate())";
							rst = ws.MyExecuteNonQuery(sql);
							if(rst.HasError)
							{
								Response.Redirect("eventpage.aspx?code=13");
							}
						}
					}
					break;
				case 4:
					// Bottom: the neighbour is the oldest pin; after the swap the target holds the
					// smallest time.
					sql=" select m.msgid,convert(varchar(23),fc.posttime,21) as pttime from "+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m";
					sql = sql +	" where fc.msgid=m.msgid and fc.posttime in"
						+" (select convert(varchar(23),min(posttime),21) from "+pinned+")";
					ds_msgactions=ws.MyExecuteDataset(sql);
					
					if(ds_msgactions.Tables[0].Rows.Count>0 && ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()!=ds_msgactions.Tables[0].Rows[0]["pttime"].ToString())
					{
						sql=" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgactions.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							msgid;
						sql = sql+	" update "+cMyConf.TNamePrefix+"_msgfocus set posttime='"+
							ds_msgcontents.Tables[0].Rows[0]["pttime"].ToString()+"' where msgid="+ 
							ds_msgactions.Tables[0].Rows[0]["msgid"].ToString();
					
						rst = ws.MyExecuteNonQuery(sql);
						if(rst.HasError)
						{
							Response.Redirect("eventpage.aspx?code=13");
						}
						else
						{
							opstr = "下移置顶区留言（msgid:" + msgid + "," +"内容:"
								+ VELNORIA.Web.Mod.mod_web_utils.getmsgleftstr(ds_msgcontents.Tables[0].Rows[0]["content"].ToString(),8) + "）";
							sql=" insert into "+cMyConf.TNamePrefix+"_admlog (admlog,loguid,loguser,logtime) values ('"
								+SqlText(opstr)+"',"+AccountID+",'"+SqlText(cMyString.NotNullStr(AccountNickName,""))+"',getdate())";
							rst = ws.MyExecuteNonQuery(sql);
							if(rst.HasError)
							{
								Response.Redirect("eventpage.aspx?code=13");
							}
						}
					}
					break;
			}
		}

		public bool IsModerator(int uid)
		{
			// IDs of 0 or below are never moderators, which also covers an AccountID that is not
			// set.
			if(uid <=0) return false;
			if(uid==moderatoruid1||uid==moderatoruid2) return true;
			return false;
		}

		private void GetModerator()
		{
			moderatorelection = cMyConf.ReadSetting("moderatorelection","0");
			string votethreshold = cMyConf.ReadSetting("votethreshold_moderator","0");
			int nVotethreshold=Convert.ToInt32(votethreshold);
			// Negative settings are treated as 0; a setting that is not numeric makes
			// Convert.ToInt32 throw.
			nVotethreshold=nVotethreshold<0?0:nVotethreshold;

			string politicalrightsthreshold = cMyConf.ReadSetting("timewindow_hour_politicalrights","0");
			int nPoliticalrightsthreshold=Convert.ToInt32(politicalrightsthreshold);
			nPoliticalrightsthreshold=nPoliticalrightsthreshold<0?0:nPoliticalrightsthreshold;

			VELNORIA.Commons.Account ws = new VELNORIA.Commons.Account();
			DataSet MyDataSet = new DataSet();
			cMyResult rst = new cMyResult();
			string sql="";

			if(moderatorelection=="0")
			{
				// Without election, the moderators are the two type-2 users who registered first.
				sql=" select top 2 * from "+cMyConf.TNamePrefix+"_user where usertype=2 order by regtime";
			}
			else
			{
				sql=" select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt";
					sql = sql+" from "+cMyConf.TNamePrefix+"_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime";
						sql = sql+" from "+cMyConf.TNamePrefix+"_election group by candiuid) c";
						// The *= operator is SQL Server's old left outer join, so users with no
						// votes stay in, with vcnt read as 0; only users registered at least the
						// set number of hours ago qualify.
						sql = sql+" where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>="+nPoliticalrightsthreshold;
					// Sorts by vote count as fixed-width text (1000 plus the count), then by the
					// time since the last vote written as text, both descending.
					sql = sql+" order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a";
				// The vote threshold is applied after TOP 2 has picked, so it can only remove
				// those two and never bring in a third user.
				sql=sql+" where vcnt>="+nVotethreshold;
			}
		
			MyDataSet = ws.MyExecuteDataset(sql);
			if(MyDataSet.Tables[0].Rows.Count>0)
			{		
				// With one row only the first slot is filled; with none, both keep the -10
				// default, and the values last in ViewState for the postbacks that follow.
				moderatoruid1 = int.Parse(MyDataSet.Tables[0].Rows[0]["userid"].ToString());
				if(MyDataSet.Tables[0].Rows.Count>1)
					moderatoruid2 = int.Parse(MyDataSet.Tables[0].Rows[1]["userid"].ToString());
			}

		}

	}
}
