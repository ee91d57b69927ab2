/*
 * Handles a member uploading a profile picture. btnSave_Click calls UploadImage, which checks the
 * file's extension, declared content type and size. It then saves the file under a temporary name
 * in images/member and crops or copies it to its final name, u<AccountID><ext>. After the photo
 * column is updated, the relative path is kept in UserImg so the click handler can show the new
 * picture. Any failure comes back as a cMyResult whose message is shown instead.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Utility;
using VELNORIA.Commons;
using VELNORIA.Web.Mod;
namespace VELNORIA.Web
{
	public class usericon : VELNORIA.Web.Mod.mod_page_basic
	{
		#region 控件声明
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.HtmlControls.HtmlInputFile fileImage;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnback;
		protected VELNORIA.Web.Mod.mod_header header;
		#endregion
		public string UserImg
		{
			get{return cMyString.NotNullStr(this.ViewState["UserImg"],"");}
			set{this.ViewState["UserImg"]=value;}
		}
		/// <summary>
		/// AccountID is captured on the first request, so the later photo update uses the id kept
		/// in ViewState.
		/// </summary>
		public int accountidCopy
		{
			get{return cMyString.ToInt(this.ViewState["accountidCopy"],-1);}
			set{this.ViewState["accountidCopy"]=value;}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				// Response.Redirect ends the request here, so the following lines run only for
				// members.
				if (AccountRank < (int)AccountRanks.Member)	
					Response.Redirect("enable.aspx?frompage=editmybrief.aspx");
				header.selindex="5";
				accountidCopy=AccountID;
				VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"个人设置");
			}
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.btnSave.Click+= new System.EventHandler(this.btnSave_Click);
			this.btnback.Click += new System.EventHandler(this.btnback_Click);
			this.Load += new System.EventHandler(this.Page_Load);
        }
		private cMyResult UploadImage()
		{
			cMyResult myresult=new cMyResult();
			// An account id of zero or less returns a success result with an empty message and
			// writes nothing.
			if (AccountID<=0)
			{
				myresult.HasError=false;
				myresult.Message="";
				return myresult;
			}
			string imgpath=Server.MapPath(Request.ApplicationPath+"/images/member/");
			string filePath;
			string ufile="";
			Account account=new Account();
			string mysql="";

			try
			{
				//取得客户端上传的图片文件的路径
				filePath=fileImage.PostedFile.FileName.Trim();
				if (filePath=="")
				{
					myresult.HasError=true;
					myresult.Message="请选择您想要上传的图片文件!";
					return myresult;
				}
				//取得文件的扩展名
				int pos=filePath.LastIndexOf(".");
				// Takes everything from the last dot on, so C:\pics\me.JPG gives .jpg. A name with
				// no dot makes Substring throw, and the catch turns that into an error result.
				string fext=filePath.Substring(pos).ToLower();
				if (fext!=".gif" && fext!=".jpg" && fext!=".jpeg" && fext!=".bmp" && fext!=".png")
				{
					myresult.HasError=true;
					myresult.Message="您上传的文件格式不正确!";
					return myresult;
				}
				string ContentType=fileImage.PostedFile.ContentType;
				if (ContentType!="image/bmp" && ContentType!="image/gif" && ContentType!="image/pjpeg" && ContentType!="image/jpeg" && ContentType!="image/x-png" && ContentType!="image/png")
				{
					myresult.HasError=true;
					myresult.Message="您上传的文件格式不正确! ("+ContentType+")";
					return myresult;
				}
				ufile="u"+AccountID.ToString()+fext;
				// 3145728 is 3 × 1024 × 1024 bytes, which matches the 3M in the message.
				if (fileImage.PostedFile.ContentLength>3145728)
				{
					myresult.HasError=true;
					myresult.Message="您上传的图片大小超过了3M,更新失败！";
					return myresult;
				}
				// The upload is first saved with a leading dash, e.g. -u42.jpg, so its width can
				// be read before the final u42.jpg is written.
				string tempfile=imgpath+"-"+ufile;
				string thumbfile=imgpath+ufile;
				fileImage.PostedFile.SaveAs(tempfile);
				//检查文件高宽
				System.Drawing.Image img=System.Drawing.Image.FromFile(tempfile); 
				int w=img.Width;
				int h=img.Height;
				// Disposing here releases the lock Image.FromFile holds on the temporary file, so
				// it can be copied and deleted below.
				img.Dispose();
				// Images wider than 400 pixels are cut to 400×400, and GIFs wider than 100 are cut
				// to a w×w square. Everything else is copied unchanged, overwriting any earlier
				// picture with the same name.
				if (w>400)
				{
					mod_web_utils.MakeThumbnail(tempfile,thumbfile,400,400,"Cut");
					System.IO.File.Delete(tempfile);
				}
				else if (ContentType=="image/gif" && w>100)
				{
					mod_web_utils.MakeThumbnail(tempfile,thumbfile,w,w,"Cut");
					System.IO.File.Delete(tempfile);
				}
				else
				{
					System.IO.File.Copy(tempfile,thumbfile,true);
					System.IO.File.Delete(tempfile);
				}
				
				mysql=" update "+cMyConf.TNamePrefix+"_user set photo='"+ufile+"' where userid="+accountidCopy;
				account.MyExecuteNonQuery(mysql);
				myresult.HasError=false;
				myresult.Message="上传图片成功";
				UserImg="images/member/"+ufile;
			}
			catch(Exception ex)
			{
				myresult.HasError=true;
				myresult.Message=ex.Message;
			}
			return myresult;
	
		}
		#region 提交
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			lblMsg.Text="";
			cMyResult result=UploadImage();
			if (!result.HasError)
			{
				this.lblMsg.Text="<img border=0 src='"+(this.UserImg)+"'><br><br>上传成功！如图片显示不变，请刷新。";
				this.lblMsg.Text+="<a href='editmybrief.aspx'>返回</a><br><br>";
				this.btnSave.Enabled=false;
				this.btnback.Enabled=false;
			}
			else
				this.lblMsg.Text="<br>图片上传失败：<br><br>"+result.Message+"<br><br>";
		}
		#endregion
		#region 返回
		private void btnback_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("editmybrief.aspx");
		}
		#endregion
	}
}
