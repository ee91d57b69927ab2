/*
 * Lets a member upload one picture as a new guessing-game post. The first request turns away lower
 * ranks and stores the account id and width limits in ViewState. Saving inserts a post row, reads
 * back the newest pid for that account and hands it to UploadImage. UploadImage names the file
 * after the pid, checks and stores the image, then records the file name on the row. On success
 * the browser goes to whoami.aspx; on failure the message is shown and the new row is deleted.
 */
namespace VELNORIA.Web
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	using VELNORIA.Commons;

	using VELNORIA.Utility;
	using VELNORIA.Web.Mod;

	/// <summary>
	/// wmipost 的摘要说明。
	/// </summary>
	public class wmipost : VELNORIA.Web.Mod.mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnback;

		protected System.Web.UI.HtmlControls.HtmlInputFile fileImage;
		 

		protected VELNORIA.Web.Mod.mod_header header;

		/// <summary>
		/// Account id captured on the first request so postbacks insert under the same id; -1 when
		/// unset.
		/// </summary>
		public int accountidCopy
		{
			get{return cMyString.ToInt(ViewState["accountidCopy"],-1);}
			set{ViewState["accountidCopy"]=value;}
		}

		/// <summary>
		/// Width limits in pixels, defaulting to 8000 when nothing is stored.
		/// </summary>
		public int maxwidth_photo
		{
			get{return cMyString.ToInt(ViewState["maxwidth_photo"],8000);}
			set{ViewState["maxwidth_photo"]=value;}
		}
		public int maxwidth_gif
		{
			get{return cMyString.ToInt(ViewState["maxwidth_gif"],8000);}
			set{ViewState["maxwidth_gif"]=value;}
		}

		public int timewindow
		{
			get{return cMyString.ToInt(ViewState["timewindow"],0);}
			set{ViewState["timewindow"]=value;}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
					// Response.Redirect ends the request here, so the rest of the setup does not
					// run for lower ranks.
					if(this.AccountRank <(int)AccountRanks.Member)
							Response.Redirect("enable.aspx?frompage=wmipost.aspx");   

				    header.selindex = "6";

					accountidCopy=AccountID;
				
					string sTimeWindow=cMyConf.ReadSetting("timewindow_hour_updatedata","0");
					string sMaxWidthPoto=cMyConf.ReadSetting("maxwidth_photo","0");
					string sMaxWidthGif=cMyConf.ReadSetting("maxwidth_gif","0");

					timewindow=Convert.ToInt32(sTimeWindow);
					// A negative window becomes 0.
					timewindow=timewindow<0?0:timewindow;

					maxwidth_photo=Convert.ToInt32(sMaxWidthPoto);
					// Settings below 8, including the default "0", become 8000; "600" stays 600.
					maxwidth_photo=maxwidth_photo<8?8000:maxwidth_photo;
					 
					maxwidth_gif=Convert.ToInt32(sMaxWidthGif);
					maxwidth_gif=maxwidth_gif<8?8000:maxwidth_gif;
 
				    mod_web_utils.refreshonlinedata(Session.SessionID,"猜猜看贴图");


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
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.btnback.Click += new System.EventHandler(this.btnback_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion

		/// <summary>
		/// Returns a result whose HasError tells the caller whether the row may stay; checks run in
		/// order: file name, extension, declared content type, size, then decoding.
		/// </summary>
		private cMyResult UploadImage(int pid)
		{
			cMyResult result=new cMyResult();
			
			string strPhotoBasePath = Server.MapPath(Request.ApplicationPath + "/images/whoami/");

			string strSourceFileName,strTargetFileName="";
			string sContentType; 

			strSourceFileName = this.fileImage.PostedFile.FileName.Trim();

			if (strSourceFileName == "")
			{
				result.HasError=true;
				result.Message="请选择照片文件！";
				return result;
			}
			
			int intIndex=strSourceFileName.LastIndexOf(".");
			// Extension from the last dot, lowercased: photo.JPG gives .jpg, and a name without a
			// dot gives an empty string, which is rejected.
			string strExt=intIndex<0?"":strSourceFileName.Substring(intIndex).ToLower();
 
			if (strExt != ".gif" && strExt != ".jpg" && strExt != ".jpeg" && strExt != ".bmp" && strExt != ".png")
			{
				result.HasError=true;
				result.Message="上传的图形文件格式不正确!";
				return result;
			} 
		 
 			
			sContentType = this.fileImage.PostedFile.ContentType;
 
			// Both the extension and the browser-declared content type have to be in their lists.
			if( sContentType != "image/bmp" && sContentType != "image/gif" && sContentType != "image/pjpeg" && sContentType != "image/jpeg" && sContentType != "image/x-png" && sContentType != "image/png")
			{
				result.HasError=true;
				result.Message="上传的图形文件格式不正确! (" + HttpUtility.HtmlEncode(sContentType) + ")";
				return result;
			}




			// Example: pid 100023 with .jpg gives w100023.jpg, first saved as -w100023.jpg in the
			// same folder.
			strTargetFileName="w" +  pid.ToString() + strExt;
			 
			int n=this.fileImage.PostedFile.ContentLength; 

			// 5242880 is 5 × 1024 × 1024 bytes, the 5M in the message.
			if ( n > 5242880)  
			{
				result.HasError=true;
				result.Message="您上传的图片大小超过了5M,上传失败！";
				return result;
			}
			
			string srcPhotoFile_o=strPhotoBasePath + "-" + strTargetFileName;
			string srcPhotoFile=strPhotoBasePath + "" + strTargetFileName;
			 
			// The upload goes to a temporary name first so it can be checked and resized into the
			// final name.
			this.fileImage.PostedFile.SaveAs(srcPhotoFile_o);//另存临时文件

			//检查图片大小和格式，调整过大的图片
			System.Drawing.Image img;
			try
			{
				img=System.Drawing.Image.FromFile(srcPhotoFile_o);
			}
			catch
			{
				// not an image after all: the temporary file goes, and btnSave_Click removes the row
				System.IO.File.Delete(srcPhotoFile_o);
				result.HasError=true;
				result.Message="上传的图形文件格式不正确!";
				return result;
			}
				 
			int mwidth=img.Width;
			// Image.FromFile keeps the file open until disposal, so disposing before the Move or
			// Delete below is needed.
			img.Dispose();

 			// The photo limit is tested first, so the GIF limit only matters for a GIF within the
 			// photo limit: with limits 800 and 400, a 600-pixel GIF shrinks to 400 but a 900-pixel
 			// one to 800.
 			if(mwidth>maxwidth_photo)
			{
				VELNORIA.Web.Mod.mod_web_utils.MakeThumbnail(srcPhotoFile_o,srcPhotoFile,maxwidth_photo ,0 ,"W");
				System.IO.File.Delete(srcPhotoFile_o);
			}
			else if (sContentType=="image/gif" && mwidth>maxwidth_gif)
			{

				// A GIF wider than its own limit is shrunk to that limit.
				VELNORIA.Web.Mod.mod_web_utils.MakeThumbnail(srcPhotoFile_o,srcPhotoFile,maxwidth_gif ,0 ,"W");
				System.IO.File.Delete(srcPhotoFile_o);
			}
			else
			    System.IO.File.Move(srcPhotoFile_o,srcPhotoFile);
			  
			Account myAccount=new Account();

			// Records the final file name on the post row.
			string sql=" update " + cMyConf.TNamePrefix  + "_whoami set photo='" + strTargetFileName + "' where pid=" + pid;
				 
			result=myAccount.MyExecuteNonQuery(sql);

			// On a failed update the webmaster address from settings is appended so the user can
			// report the message.
			if(result.HasError)
			{
				string hmail=cMyConf.ReadSetting("webmasteremail" ,"webmaster's email");
				result.Message= result.Message + "<br><br>烦请将以上信息发送至 " + hmail + "，以便尽快解决问题．谢谢！<br><br>";
				
			}				
			return result;
		}



		private void btnSave_Click(object sender, System.EventArgs e)
		{
			lblMsg.Text="";
			
			Account objAccount=new Account();
			cMyResult result=new cMyResult();   

			//第一步，数据记录ID加入到数据表
			string sql=" insert into " + cMyConf.TNamePrefix + "_whoami" + " (postuid,posttime,status) values (";
			// The row is inserted first because the file name needs its pid.
			sql = sql + accountidCopy + ",getdate(),0)";
			result=objAccount.MyExecuteNonQuery(sql);
			 
			if (result.HasError)
			{
				string hmail=cMyConf.ReadSetting("webmasteremail" ,"webmaster's email");
				lblMsg.Text="<br>上传照片时发生异常：<br><br>" + result.Message;
				lblMsg.Text+="<br><br>strSQL is: " + sql;
				lblMsg.Text+="<br><br>烦请将以上信息发送至 " + hmail + "，以便尽快解决问题．谢谢！<br><br>";
				return;			
			}

			// The newest pid for this account is taken as the row just inserted.
			sql=" select top 1 pid from " + cMyConf.TNamePrefix + "_whoami" + " where postuid=" +accountidCopy + "order by pid desc";

			int pid=objAccount.MyExecuteScalar(sql);

			cMyResult result2=UploadImage(pid);

			// Response.Redirect ends the request on success, so the lines below run only after a
			// failed upload.
			if(result2.HasError==false)
				Response.Redirect("whoami.aspx");

			lblMsg.Text="图片上传失败：<br><br>" + result2.Message +"<br><br>" ;


			// Drops the row whose image did not store.
			sql=" delete from " + cMyConf.TNamePrefix + "_whoami where pid=" +pid;

			objAccount.MyExecuteNonQuery(sql);




		}

		private void btnback_Click(object sender, System.EventArgs e)
		{
			// Returns to the list without saving.
			Response.Redirect("whoami.aspx");
		}

		 

		 
	}
}
