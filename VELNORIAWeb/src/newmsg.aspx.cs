/*
 * Lets a member post a message-board entry with an optional image, and builds an archive index
 * that groups entries into month ranges. On first load, Page_Load reads size limits and the
 * archive cycle from configuration into ViewState-backed properties, builds the archive HTML
 * through GetCatalog, and stores the account id. The two image buttons switch the file input on
 * and off, and UploadImage treats a visible load button as meaning no image was asked for. On
 * submit, txtReg_Click inserts the row, reads back this poster's newest msgid, and passes it to
 * UploadImage. It redirects on success and deletes the row again if the upload fails.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using VELNORIA.Web.Mod;
using VELNORIA.Commons;
using VELNORIA.Utility;
using System.IO;
using System.Web.Mail;
using System.Drawing.Imaging;

namespace VELNORIA.Web
{
	public class newmsg : mod_page_basic
	{
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvContent;
		protected System.Web.UI.WebControls.TextBox txtContent;
		protected System.Web.UI.WebControls.Button txtReg;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Button btnLoadimg;
		protected System.Web.UI.WebControls.Button btnDelimg;
		protected System.Web.UI.HtmlControls.HtmlInputFile fileImage;
		protected VELNORIA.Web.Mod.mod_header header;

		public string HisCatalog
		{
			// Holds the archive HTML in ViewState, so it outlives postbacks without rerunning
			// GetCatalog's count queries.
			get { return cMyString.NotNullStr(this.ViewState["HisCatalog"],""); }
			set { this.ViewState["HisCatalog"] = value; }
		}
		private int cyc
		{
			// Number of months in each archive group, clamped to 1..12 in Page_Load; 2 when
			// nothing is stored yet.
			get { return cMyString.ToInt(this.ViewState["cyc"],2); }
			set { this.ViewState["cyc"] = value; }
		}
		public int accountidCopy
		{
			// -1 until Page_Load stores the logged-in account id.
			get { return cMyString.ToInt(this.ViewState["accountidCopy"],-1); }
			set { this.ViewState["accountidCopy"] = value; }
		}
		public int timewindow
		{
			// Clamped to zero or more in Page_Load; 0 when unset.
			get { return cMyString.ToInt(this.ViewState["timewindow"],0); }
			set { this.ViewState["timewindow"] = value; }
		}
		public int maxwidth_photo
		{
			// Images wider than this many pixels are resized in UploadImage; 8000 when unset.
			get { return cMyString.ToInt(this.ViewState["maxwidth_photo"],8000); }
			set { this.ViewState["maxwidth_photo"] = value; }
		}
		public int maxwidth_gif
		{
			get { return cMyString.ToInt(this.ViewState["maxwidth_gif"],8000); }
			set { this.ViewState["maxwidth_gif"] = value; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!IsPostBack)
			{
				//验证登录帐号下是否有修改权限
				if(AccountRank<(int)AccountRanks.Member)
					Response.Redirect("enable.aspx?frompage=newmsg.aspx");
				header.selindex = "1";

				string strTimeWindow = cMyConf.ReadSetting("timewindow_hour_updatedata","0");
				string strMaxWidthPhoto = cMyConf.ReadSetting("maxwidth_photo","0");
				string strMaxWidthGif = cMyConf.ReadSetting("maxwidth_gif","0");
				// Convert.ToInt32 throws on non-numeric setting text; a missing setting reads as
				// "0".
				this.timewindow=Convert.ToInt32(strTimeWindow);
				this.timewindow = this.timewindow<0 ? 0:this.timewindow;
				this.maxwidth_photo = Convert.ToInt32(strMaxWidthPhoto);
				// Values below 8, including the "0" fallback, become 8000; for example "5" gives
				// 8000 and "600" stays 600.
				this.maxwidth_photo = this.maxwidth_photo<8 ? 8000:this.maxwidth_photo;
				this.maxwidth_gif = Convert.ToInt32(strMaxWidthGif);
				this.maxwidth_gif = this.maxwidth_gif<8 ? 8000:this.maxwidth_gif;

				string strConfCyc = cMyConf.ReadSetting("archivecycle_msgboard","2");
				this.cyc=Convert.ToInt32(strConfCyc);
				// Clamping keeps GetCatalog's month arithmetic in range and prevents division by
				// zero; for example 24 becomes 12 and 0 becomes 1.
				this.cyc=this.cyc>12?12:this.cyc;
				this.cyc=this.cyc<1?1:this.cyc;	
		
				// Must run after cyc is set, because the grouping depends on it.
				this.HisCatalog = GetCatalog();

				// Calls the page's isOver script with 3980 when the content box loses focus.
				txtContent.Attributes.Add("onblur","isOver(this,3980);");
				//sql语句中不能重复使用同名参数
				this.accountidCopy = AccountID;

				// Starts with no image requested; UploadImage checks btnLoadimg.Visible to tell
				// whether to look at the file input.
				btnLoadimg.Visible = true;	//常态为可用状态
				btnDelimg.Visible = false;	//常态为不可见
				fileImage.Visible = false;	//常态为不可见

				mod_web_utils.refreshonlinedata(Session.SessionID,"写留言");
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
			this.btnLoadimg.Click += new System.EventHandler(this.btnLoadimg_Click);
			this.btnDelimg.Click += new System.EventHandler(this.btnDelimg_Click);
			this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// 图片上传
		/// </summary>
		private cMyResult UploadImage(int msgid)
		{
			// Returns HasError false when no image was requested or no file was named, so the
			// caller keeps the message; bad extension, bad content type, over 5M or an unreadable
			// image return an error instead.
			cMyResult ok = new cMyResult();

			//如果未点击上传按钮
			if(btnLoadimg.Visible)
			{
				ok.HasError=false;
				return ok;
			}
				
			string virpath=Server.MapPath(Request.ApplicationPath+"/images/msgboard/");
			string fullname="";
			string fileName="";
			//转换用户文件名
			fullname=this.fileImage.PostedFile.FileName.Trim();
			//如未指定则返回
			if(fullname=="")
			{
				ok.HasError=false;
				return ok;
			}
			//校验图片的格式
			int i=fullname.LastIndexOf(".");
			// Takes the text from the last dot and lowercases it, so "Photo.JPG" gives ".jpg"; a
			// name without a dot gives "" and is rejected.
			string extention= i<0 ? "" : fullname.Substring(i).ToLower();
			if(extention!=".gif" && extention!=".jpg" && extention!=".jpeg" && extention!=".bmp" && extention!=".png")
			{
				ok.HasError=true;
				ok.Message = "上传的图形文件格式不正确!";
				return ok;
			}
			//校验文件类型
			string contentType = fileImage.PostedFile.ContentType; 
			// The browser-reported content type must also pass, separately from the extension;
			// image/pjpeg and image/x-png are accepted alongside the standard types.
			if(contentType!="image/bmp" && contentType!="image/gif" 
				&& contentType!="image/pjpeg" && contentType!="image/x-png"
				&& contentType!="image/jpeg" && contentType!="image/png")
			{
				ok.HasError=true;
				ok.Message = "上传的图形文件格式不正确! ("+contentType+")";
				return ok;
			}

			//定义存储的文件名
			fileName = "m"+msgid.ToString()+extention;

			//判断文件大小，太大则拒绝
			if(fileImage.PostedFile.ContentLength > 5242880)
			{
				// 5242880 bytes is 5 × 1024 × 1024, the 5M named in the message.
				ok.HasError=true;
				ok.Message = "您上传的图片大小超过了5M,上传失败！";
				return ok;
			}

			//保存图片
			string tmpPath = virpath+"-"+fileName;
			// The final name is built from the message id, for example msgid 42 with ".png" gives
			// "m42.png"; the upload goes to a temporary "-" name first.
			string newPath = virpath+@"/"+fileName;
			fileImage.PostedFile.SaveAs(tmpPath);

			//缩小图片
			System.Drawing.Image image;
			try
			{
				// Loading the file with GDI+ confirms the bytes form a readable image; on failure
				// the temporary file is removed and txtReg_Click deletes the row.
				image = System.Drawing.Image.FromFile(tmpPath);
			}
			catch
			{
				//不是图片：删除临时文件，留言由调用者清除
				File.Delete(tmpPath);
				ok.HasError=true;
				ok.Message = "上传的图形文件格式不正确!";
				return ok;
			}
			int sourceWidth = image.Width;
			// Disposed before resizing or moving, because Image.FromFile keeps the file locked
			// until disposal.
			image.Dispose();
			// With photo 800 and gif 400, a 600-pixel GIF is resized to 400 wide, a 600-pixel JPEG
			// is moved unchanged, and anything over 800 is resized to 800.
			if(sourceWidth>maxwidth_photo)
			{
				//不进行等比缩放
				mod_web_utils.MakeThumbnail(tmpPath,newPath,maxwidth_photo,0,"W");
				File.Delete(tmpPath);
			}
			else if(contentType=="image/gif"
				&& sourceWidth>maxwidth_gif)
			{
				//对gif图片不进行等比缩放
				mod_web_utils.MakeThumbnail(tmpPath,newPath,maxwidth_gif,0,"W");
				File.Delete(tmpPath);
			}
			else
			{
				File.Move(tmpPath,newPath);
			}

			Account m = new Account();

			//更新数据记录
			string strSQL = " update " + cMyConf.TNamePrefix + @"_msgboard set photo='"+fileName+"'"+
				" where msgid="+msgid;
			// Only the file name is stored in the photo column; ok now carries the update's
			// result.
			ok = m.MyExecuteNonQuery(strSQL);

			//添加错误信息
			if(ok.HasError)
			{
				string SwebmasterEmail = cMyConf.ReadSetting("webmasteremail","webmaster's email");
				ok.Message += "<br><br>烦请将以上信息发送至 "+SwebmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
			}
			return ok;

		}


		/// <summary>
		/// Inserts the message, then attaches the image to the new msgid; the row is removed if the
		/// image step fails, so no half-posted entry remains.
		/// </summary>
		private void txtReg_Click(object sender, System.EventArgs e)
		{
			lblMsg.Text="";
			Account c=new Account();
			cMyResult ok=new cMyResult() ;
			//将留言信息插入留言表

			string strSQL=" insert into " + cMyConf.TNamePrefix + @"_msgboard "+
				"(content,postuid,posttime,lastrsptime,status) values ('"+
				cMyString.ToDBStr(txtContent.Text)+"',"+
				this.accountidCopy+",getdate(),getdate(),0)";
			// Content passes through ToDBStr; posttime and lastrsptime both take the database
			// time, and status starts at 0.
			ok=c.MyExecuteNonQuery(strSQL);
			if(ok.HasError)
			{
				string SwebmasterEmail = cMyConf.ReadSetting("webmasteremail","webmaster's email");
				lblMsg.Text="<br>发布留言时发生异常：<br><br>"+ok.Message;
				// On failure the database message and the SQL text are both shown to the user.
				lblMsg.Text+="<br><br>strSQL is: "+strSQL;
				lblMsg.Text+="<br><br>烦请将以上信息发送至 "+SwebmasterEmail+"，以便尽快解决问题．谢谢！<br><br>";
			}
			else
			{
				//刚写入的留言id
				strSQL = " select top 1 msgid from "+cMyConf.TNamePrefix+
					"_msgboard where postuid="+accountidCopy+"order by msgid desc";
				// Treats the highest msgid for this poster as the row just inserted.
				int msgid = c.MyExecuteScalar(strSQL);
				//上传图片处理
				cMyResult ok2 = this.UploadImage(msgid);
				if(!ok2.HasError)
				{	
					//留言发布成功后返回到留言首页
					Response.Redirect("default.aspx");
				}
				else
				{
					//清除已发布的数据
					lblMsg.Text="图片上传失败：<br><br>"+ok2.Message +"<br><br>";
					// The row inserted above is deleted, and lblMsg keeps the upload error.
					strSQL = " delete from " + cMyConf.TNamePrefix + @"_msgboard"+
						" where msgid="+msgid;
					c.MyExecuteNonQuery(strSQL);
				}
			}
		}

		/// <summary>
		/// Builds one HTML line per month group, newest first, each linking to default.aspx with
		/// the year and month range. For example, with cyc 3, a first post in May 2020 and now in
		/// Feb 2022, it gives 2022 1-3; 2021 10-12, 7-9, 4-6, 1-3; and 2020 10-12, 7-9, 4-6.
		/// </summary>
		public string GetCatalog()
		{
			Account a=new Account();
			DataSet ds=new DataSet();
			string strSQL="";
			
			// The oldest row by msgid supplies the start, and the database clock supplies "now".
			strSQL=" select top 1 getdate() as now,posttime as start from " + cMyConf.TNamePrefix + 
				"_msgboard order by msgid";
			ds=a.MyExecuteDataset(strSQL);
			
			DateTime dtStart,dtNow;
			// With no rows, both dates are the current time, so only the current group is listed.
			if(ds.Tables[0].Rows.Count==0)
			{
				dtStart = DateTime.Now;
				dtNow = DateTime.Now;
			}
			else
			{
				dtStart = Convert.ToDateTime(ds.Tables[0].Rows[0]["start"].ToString()); 
				dtNow = Convert.ToDateTime(ds.Tables[0].Rows[0]["now"].ToString());
			}
			string stre="";
			//分组的起点,年内月份1~n
			int nDivStart=(dtStart.Month-1)/this.cyc * this.cyc + 1;
			//分组的终点
			int nDivEnd=(dtNow.Month-1)/this.cyc * this.cyc + 1;
			//由近及远年份
			for(int yyyy=dtNow.Year;yyyy>=dtStart.Year;yyyy--)
			{
				// Start month of the year's last full group; with cyc 3 this is (4-1)*3+1 = 10.
				int e = (12/cyc-1) * cyc + 1;
				if(yyyy==dtNow.Year) e=nDivEnd;
				int s = 1;
				if(yyyy==dtStart.Year) s=nDivStart;
				for(int mm1=e;mm1>=s;mm1-=cyc)
				{		
					//mm1-mm2:此组之内的月份
					int mm2 = mm1+cyc-1;
					//此组内的留言数
					int cnt=0;			
					strSQL=" select count(*) from " + cMyConf.TNamePrefix + 
						"_msgboard where year(posttime)="+yyyy +
						" and month(posttime)>="+mm1+" and month(posttime)<="+mm2;
					// Each group costs one count query.
					cnt=a.MyExecuteScalar(strSQL);
					// When cyc is 1 the range collapses to a single month label.
					if(mm2==mm1)
						stre=stre+yyyy+"年"+mm2+"月(<a href='default.aspx?y="+yyyy+"&m1="+mm1+"&m2="+mm2+"'>"+cnt+"</a>)"+"<br>";		
					else
						stre=stre+yyyy+"年"+mm1+"-"+mm2+"月(<a href='default.aspx?y="+yyyy+"&m1="+mm1+"&m2="+mm2+"'>"+cnt+"</a>)"+"<br>";		
				}
			}
			return(stre);
		}

		/// <summary>
		/// Shows the file input; UploadImage then reads it on submit.
		/// </summary>
		private void btnLoadimg_Click(object sender, EventArgs e)
		{
			lblMsg.Text="";
			btnDelimg.Visible = true;
			btnLoadimg.Visible = false;
			fileImage.Visible = true;
		}

		/// <summary>
		/// Hides the file input again, so UploadImage skips the image.
		/// </summary>
		private void btnDelimg_Click(object sender, EventArgs e)
		{
			lblMsg.Text="";
			btnDelimg.Visible = false;
			btnLoadimg.Visible = true;
			fileImage.Visible = false;
		}

		/// <summary>
		/// Counts msgids with archivetype 2 in _silkvote that have at least the configured number
		/// of votes (default 5, negatives treated as 0).
		/// </summary>
		public string GetJinghuaCNT()
		{
			Account a=new Account();
			DataSet ds=new DataSet();
			string strSQL="";
			string stre="";
			
			string strMinThr = cMyConf.ReadSetting("votethreshold_excerption","5");
			int minThr = Convert.ToInt32(strMinThr);
			minThr = minThr<0?0:minThr;
			strSQL="select count(*) from (select msgid,count(*) as cnt from "+cMyConf.TNamePrefix+"_silkvote where archivetype=2 group by msgid) a where cnt>="+minThr;
			stre=a.MyExecuteScalar(strSQL).ToString();
			return(stre);
		}
		/// <summary>
		/// Counts _msgfocus rows whose msgid still exists in _msgboard.
		/// </summary>
		public string GetFocusCNT()
		{
			Account a=new Account();
			DataSet ds=new DataSet();
			string strSQL="";
			string stre="";
			
			strSQL="select count(*) from "+cMyConf.TNamePrefix+"_msgfocus fc,"+cMyConf.TNamePrefix+"_msgboard m where fc.msgid=m.msgid";
			stre=a.MyExecuteScalar(strSQL).ToString();
			return(stre);
		}

	}
}
