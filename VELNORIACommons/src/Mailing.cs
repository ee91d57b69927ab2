/*
 * Sends one email through the CDO COM objects using an authenticated SMTP server, and reports the
 * outcome both as a bool and through the caller's cMyResult. The first Send overload takes the
 * SMTP user, password and server as arguments. The second reads them from configuration and falls
 * back to a fixed host when no server is set. The remaining overloads, SendWebMail and
 * SendAttMail, fill in a sender or defaults and hand off to that configuration-based overload with
 * HTML formatting on.
 */
using System;
using VELNORIA.Utility;
using System.Web.Mail;

namespace VELNORIA.Commons
{
	/// <summary>
	/// Mailing 的摘要说明。
	/// 邮件类
	/// </summary>
	public class Mailing:cMyDataOptBase
	{
		//邮件信息
		MailMessage mMailMsg;

		public Mailing()
		{
			mMailMsg=new MailMessage();
		}
		/// <summary>
		/// 发送邮件
		/// </summary>
		/// <param name="fromMail">发送方</param>
		/// <param name="toMail">接收方</param>
		/// <param name="retValue">返回</param>
		public bool Send(string senduser,string sendpwd,string smtpsvr,string fromMail,string toMail,string subject,string attpath,string content,bool useHtmlFormat,cMyResult retValue)
		{
			CDO.Message oMsg;
			
			// Apart from where the credentials and server come from, this overload builds and
			// configures the message the same way as the next one.
			oMsg=new CDO.Message();
			oMsg.From=fromMail;
			oMsg.To=toMail;
			oMsg.Subject=subject;
			// When useHtmlFormat is set, content goes through cMyString.MyHTMLFormat into
			// HTMLBody; otherwise it goes unchanged into TextBody.
			if(useHtmlFormat)
				oMsg.HTMLBody=cMyString.MyHTMLFormat(content);
			else
				oMsg.TextBody=content;
			oMsg.CC="" ;
			oMsg.BCC="";
			//加附件

			string oUser;
			string oPwd;
			string oSmtpSvr;
			oUser=senduser ;
			oPwd=sendpwd  ;
			oSmtpSvr=smtpsvr;
			
			// An attachment is added only when a path is given and that file exists on this
			// machine; an empty or missing path sends the mail without it. The SMTP user and
			// password are also passed to AddAttachment.
			if(attpath!="" && System.IO.File.Exists(attpath))
				oMsg.AddAttachment(attpath,oUser,oPwd);
			//设置SMTP服务器等。

			CDO.Configuration iConfg ;
			ADODB.Fields oFields;
			iConfg= oMsg.Configuration ;
			oFields= iConfg.Fields ;
			// sendusing 2 sends through a network SMTP server, and smtpauthenticate 1 selects
			// basic authentication with the sendusername and sendpassword fields. The from address
			// also fills the sender, reply and account-name fields.
			oFields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value=2;
			oFields["http://schemas.microsoft.com/cdo/configuration/sendemailaddress"].Value=fromMail;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpuserreplyemailaddress"].Value=fromMail;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpaccountname"].Value=fromMail ;
			oFields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value=oUser;
			oFields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value=oPwd;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value=1;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value=oSmtpSvr;
			// Update commits the field values to the message configuration so that Send uses them.
			oFields.Update();
			// Only Send is inside the try, so exceptions raised while building or configuring the
			// message propagate to the caller instead of being reported through retValue.
			try
			{			
				//发送

				oMsg.Send();
				oMsg = null;
				retValue.HasError=false;
				retValue.Message="发送邮件到["+toMail+"]成功！";
				return true;
			}
			catch(Exception ex)
			{
				// On failure this overload stores only ex.Message, while the configuration-based
				// overload stores the full ex.ToString().
				retValue.HasError=true;
				retValue.Message=ex.Message;
				return false;
			}	
		}
		public bool Send(string fromMail,string toMail,string subject,string attpath,string content,bool useHtmlFormat,cMyResult retValue)
		{
			CDO.Message oMsg;
			oMsg=new CDO.Message();
			oMsg.From=fromMail;
			oMsg.To=toMail;
			oMsg.Subject=subject;
			if(useHtmlFormat)
				oMsg.HTMLBody=cMyString.MyHTMLFormat(content);
			else
				oMsg.TextBody=content;
			oMsg.CC="" ;
			oMsg.BCC="";
			//加附件

			string oUser;
			string oPwd;
			string oSmtpSvr;
			// Credentials come from the App.Mail.SendUser and App.Mail.SendPassword settings,
			// defaulting to empty; an empty configured SMTP server falls back to the built-in
			// host.
			oUser=cMyConf.ReadSetting("App.Mail.SendUser","") ;
			oPwd=cMyConf.ReadSetting("App.Mail.SendPassword","")  ;
			oSmtpSvr=cMyConf.MailSmtpServer;
			if (oSmtpSvr=="") 
				oSmtpSvr="smtp.163.com";
			if(attpath!="" && System.IO.File.Exists(attpath))
				oMsg.AddAttachment(attpath,oUser,oPwd);
			//设置SMTP服务器等。

			CDO.Configuration iConfg ;
			ADODB.Fields oFields;
			iConfg= oMsg.Configuration ;
			oFields= iConfg.Fields ;
			oFields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value=2;
			oFields["http://schemas.microsoft.com/cdo/configuration/sendemailaddress"].Value=fromMail;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpuserreplyemailaddress"].Value=fromMail;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpaccountname"].Value=fromMail ;
			oFields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value=oUser;
			oFields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value=oPwd;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value=1;
			oFields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value=oSmtpSvr;
			oFields.Update();
			try
			{			
				//发送

				oMsg.Send();
				oMsg = null;
				retValue.HasError=false;
				retValue.Message="发送邮件到["+toMail+"]成功！";
				return true;
			}
			catch(Exception ex)
			{
				retValue.HasError=true;
				retValue.Message=ex.ToString();
				return false;
			}	
		}
		/// <summary>
		/// 发送邮件
		/// </summary>
		/// <param name="fromMail">发送方</param>
		/// <param name="toMail">接收方</param>
		/// <param name="subject">抬头</param>
		/// <param name="content">内容</param>
		/// <param name="retValue">返回</param>
		public bool Send(string fromMail,string toMail,string subject,string content,cMyResult retValue)
		{
			// Delegates with no attachment and HTML formatting on, so content always passes
			// through MyHTMLFormat.
			return Send(fromMail,toMail,subject,"",content,true,retValue);
		}

		
		/// <summary>
		/// 验证邮箱地址是否合格
		/// </summary>
		public static bool ValidateMailAddress(string mailAddress)
		{
			return true;
		}
		
		/// <summary>
		/// 发送邮件
		/// </summary>
		/// <param name="toEmail">接收方</param>
		/// <param name="subject">抬头</param>
		/// <param name="content">内容</param>
		public void SendWebMail(string fromEmail,string toEmail,string subject,string content,cMyResult retValue)
		{
			string webname=cMyConf.WebDomain;
			System.Text.StringBuilder builder=new System.Text.StringBuilder();
			builder.Append(content);
			// The builder holds only content, so the text is forwarded unchanged with HTML on and
			// no attachment. The bool result is dropped, so callers must read retValue.HasError.
			Send(fromEmail,toEmail,subject,"",builder.ToString(),true,retValue);			
		}
		public bool SendAttMail(string toEmail,string attpath,string subject,string content,cMyResult retValue)
		{
			// The sender comes from the App.Mail.WebmasterEmail setting, with a built-in default
			// address when the setting is absent.
			string fromEmail=cMyConf.ReadSetting("App.Mail.WebmasterEmail","support@site.example");
			return Send(fromEmail,toEmail,subject,attpath,content,true,retValue);			
		}

		/// <summary>
		/// 发送迅邮通
		/// </summary>
		public void SendWebMail(string toEmail,string subject,string content,cMyResult retValue)
		{
			// The sender is cMyConf.WebmasterEmail, a different source from the
			// App.Mail.WebmasterEmail setting that SendAttMail reads.
			SendWebMail(cMyConf.WebmasterEmail,toEmail,subject,content,retValue);			
		}
	}
}
