/*
 * Plays a song for a logged-in member. On first load it looks up the song and its poster by the
 * sid query value, builds an embedded-player snippet, records this member as the latest requester,
 * and lists each requester once by their most recent time. Lyrics and poster info are kept in
 * ViewState, so lbOpen and lbClose can switch lblLyric on postback without querying again. Guests
 * and unknown song ids get a message, and the player panel is hidden.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Web.Mod;
using VELNORIA.Commons;
using VELNORIA.Utility;
using System.IO;

namespace VELNORIA.Web
{
	public class playsong : mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Panel panelMusicbox;
		protected System.Web.UI.WebControls.DataList dlOrderuser;
		protected System.Web.UI.WebControls.LinkButton lbOpen;
		protected System.Web.UI.WebControls.LinkButton lbClose;
		protected System.Web.UI.WebControls.Label lblLyric;
		protected System.Web.UI.WebControls.Label lblMusicbox;

		private string SongLyric
		{
			// Encoded lyrics with two leading breaks; shown only after lbOpen.
			get { return cMyString.NotNullStr(this.ViewState["SongLyric"],""); }
			set { this.ViewState["SongLyric"] = value; }
		}
		private string PostInfo
		{
			// Poster link and post time, shown whether the lyrics are open or closed.
			get { return cMyString.NotNullStr(this.ViewState["PostInfo"],""); }
			set { this.ViewState["PostInfo"] = value; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			//在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				//验证登录帐号下是否有修改权限
				if(AccountRank<(int)AccountRanks.Member)
				{
					panelMusicbox.Visible=false;
					lblMsg.Text="<br><br>为便于相互间知道谁在在线听同一首歌<br>请以注册用户身份登录！<br><br><br>";
				}
				else
				{
					//获取歌曲id，在数据库中创建面板记录
					int iSongid = cMyString.ToInt(Request["sid"],0);

					Account a = new Account();
					DataSet ds=new DataSet();
					cMyResult ok=new cMyResult() ;

					string strSQL="";
					strSQL = " select * from "+cMyConf.TNamePrefix + "_song s,"+cMyConf.TNamePrefix + "_user u";
					strSQL += " where s.postuid=u.userid";
					// A missing or non-numeric sid becomes 0, which the not-found branch below
					// then handles.
					strSQL += " and songid="+iSongid;
					ds=a.MyExecuteDataset(strSQL);

					if(ds.Tables[0].Rows.Count==0)
					{
						panelMusicbox.Visible = false;
						lblMsg.Text="<br><br>所点播歌曲不存在.<br><br><br>";
					}
					else
					{
						string playerLeft = cMyConf.ReadSetting("embedplayerleft","");
						string playerRight = cMyConf.ReadSetting("embedplayerright","");
						// If either fragment is missing, both fall back to the built-in pair, so
						// the pieces always come from the same source; the tag is put together as
						// "<" + left + url + right + ">".
						if(playerLeft=="" || playerRight=="")
						{
							playerLeft = "EMBED SRC='";
							playerRight = "' autoplay=true loop=true width=290 height=40";
						}

						lblMusicbox.Text="";
						lblMusicbox.Text+="<b>"+cMyString.HTMLFormat(ds.Tables[0].Rows[0]["songname"].ToString().Trim())+"</b>";
						// Encoded once and reused for both the download link and the player
						// source, which both sit inside single-quoted attributes.
						string songUrl = EncodeAttribute(ds.Tables[0].Rows[0]["songurl"].ToString());
						lblMusicbox.Text+="&nbsp;<span class=text-2>[<a href='"+songUrl+"'>下载</a>]</span>";
						lblMusicbox.Text+="<br>";
						lblMusicbox.Text+="<"+playerLeft;
						lblMusicbox.Text+=songUrl;
						lblMusicbox.Text+=playerRight+">";
						lblMusicbox.Text+="<br>"+"演唱："+cMyString.HTMLFormat(ds.Tables[0].Rows[0]["singer"].ToString())+"&nbsp;&nbsp;";

						SongLyric = "<br><br>"+cMyString.HTMLFormat(ds.Tables[0].Rows[0]["lyric"].ToString().TrimEnd());
						PostInfo = "<br><br><span class=text-2>本曲目由<a href='"+GetUserImageUrl(ds.Tables[0].Rows[0]["photo"].ToString())+"' target=_blank>";
						PostInfo+= cMyString.HTMLFormat(ds.Tables[0].Rows[0]["username"].ToString().TrimEnd())+"</a>添加于";
						PostInfo+= ds.Tables[0].Rows[0]["posttime"].ToString()+"</span>";
						// The lyrics start collapsed, showing only the poster info.
						lblLyric.Text= PostInfo;
						lbOpen.Visible = true;
						lbClose.Visible = false;

						//开是播放，记录存盘
						strSQL =" declare @mytime datetime";
						strSQL+=" set @mytime=getdate()";
						strSQL+=" update "+cMyConf.TNamePrefix + "_song";
						strSQL+=" set lastorderuid="+AccountID+",lastordertime=@mytime where songid="+iSongid;
						strSQL+=" insert into "+cMyConf.TNamePrefix + "_songorder (songid,orderuid,ordertime) values (";
						strSQL+=iSongid+","+AccountID+",@mytime)";
						ok=a.MyExecuteNonQuery(strSQL);

						// Groups _songorder by user and keeps each user's latest time, then orders
						// newest first, so each user appears once.
						strSQL =" select orderuid,username,photo,ordertime from " + cMyConf.TNamePrefix + "_user u";
						strSQL+=" ,(select orderuid,max(ordertime) as ordertime from "+cMyConf.TNamePrefix + "_songorder ";
						strSQL+=" where songid="+iSongid+" group by orderuid) o";
						strSQL+=" where u.userid=o.orderuid order by ordertime desc";
						ds=a.MyExecuteDataset(strSQL);

						DataView dvUser=ds.Tables[0].DefaultView;
						dlOrderuser.DataSource=dvUser;
						dlOrderuser.DataBind();
						
						mod_web_utils.refreshonlinedata(Session.SessionID,"听音乐");
					}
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
			this.lbOpen.Click += new System.EventHandler(this.lbOpen_Click);
			this.lbClose.Click += new System.EventHandler(this.lbClose_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private static string EncodeAttribute(string value)
		{
			// HtmlEncode is followed by replacing apostrophes with &#39;, so the value also fits
			// inside single-quoted attributes.
			return HttpUtility.HtmlEncode(value).Replace("'","&#39;");
		}

		//显示用户形象地址
		public string GetUserImageUrl(object objImageFileName)
		{
			// Falls back to noimg.jpg when the name is empty or the file is missing or zero bytes;
			// returns a relative path under images/member.
			string toReturn = cMyString.NotNullStr(objImageFileName,"");
			if(toReturn == "")
				toReturn="noimg.jpg";
			string strname=Server.MapPath(Request.ApplicationPath+"/images/member/"+toReturn);
			FileInfo fi=new FileInfo(strname);

			if(!fi.Exists || fi.Length==0)
				toReturn="noimg.jpg";
			toReturn="images/member/"+toReturn;
			return(toReturn);
		}
				
		private void lbOpen_Click(object sender, EventArgs e)
		{
			lbOpen.Visible = false;
			lbClose.Visible = true;
			lblLyric.Text = SongLyric + PostInfo;
		}

		private void lbClose_Click(object sender, EventArgs e)
		{
			lbOpen.Visible = true;
			lbClose.Visible = false;
			lblLyric.Text = PostInfo;
		}

		public string GetSubString(object name, int limitlen)
		{
			return cMyString.Forepart(name,limitlen,true);
		}
		public string GetUserImageLink(object photo) 
		{
			string strURL="";
			// Calls GetUserImageUrl twice, so the file system is checked twice for each link.
			strURL="<a href='"+GetUserImageUrl(photo)+"' target=_blank><img class='img-member' src='";
			strURL+=GetUserImageUrl(photo)+"'></a>";
			return(strURL); 
		} 
		public string GetOrdertime(object ordertime)
		{
			string stre="";

			// An ordertime that cannot be parsed shows as the current time; date and time are
			// split by a line break.
			DateTime dtCmy = cMyString.ToDateTime(ordertime.ToString(),DateTime.Now);
			stre=dtCmy.ToShortDateString()+"<br>"+dtCmy.ToLongTimeString();

			return(stre);
		}
	}
}
