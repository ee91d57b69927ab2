/*
 * Turns the code, parm1 and parm2 query values into one HTML message in lblMsg, picked by the
 * value of code. Page_Load runs through the Load handler that InitializeComponent attaches during
 * OnInit.
 */
namespace VELNORIA.Web
{
	using System;
	using System.Web.UI.WebControls;
	using VELNORIA.Utility;
	using Web.Mod;

	public class alert : mod_page_basic
	{
		protected System.Web.UI.WebControls.Label lblMsg;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// NotNullStr turns a missing parameter into an empty string, so a page with no code
			// reaches the default branch and shows no message.
			string EventCode = cMyString.NotNullStr(Request["code"],"");
			string EventParm1 = cMyString.NotNullStr(Request["parm1"],"");
			string EventParm2 = cMyString.NotNullStr(Request["parm2"],"");
			switch (EventCode)
			{
				case "0":
					lblMsg.Text = "<br><br><br><table border=0 width=90%><tr><td>"; 
					// parm1 is URL-decoded before it is HTML-encoded, so any markup that decoding
					// produces is still shown as text. parm2 is only HTML-encoded.
					lblMsg.Text += Server.HtmlEncode(Server.UrlDecode(EventParm1))+"---"+Server.HtmlEncode(EventParm2); 
					lblMsg.Text += "</td></tr></table><br><br>";
					break;
				case "1":
					lblMsg.Text = "<br><span class=title-nor7hwind>晨星同学录</span><br><br>";
					lblMsg.Text += "30 用户以上需购买使用许可"+ "";
					lblMsg.Text += "<br><br><a href='http://www.pridavex.example' target=_blank>www.pridavex.example</a><br><br>";
					break;
				// This is a fixed notice with no parameters. It lists the restricted SQL keywords
				// and adds a button that goes back in the browser history.
				case "2":
					lblMsg.Text = "<br><br><br><table border=0 width=90%><tr><td>"; 
					lblMsg.Text += "有些单词和数据库系统某些“危险”命令相匹配，为防止sql注入攻击，系统限制对如下单词的直接输入，如需使用，请以类似“d-e-l-e-t-e”的方式进行替代。";
					lblMsg.Text += "<br><br>“exec insert delete update truncate declare”";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";
					lblMsg.Text += "</td></tr></table><br><br>";
					break;
				case "3":
					lblMsg.Text = "<br><span class=title-nor7hwind>晨星同学录</span><br><br>";
					// parm1 is inserted as the user count, and it is HTML-encoded first.
					lblMsg.Text += "用户已多于"+Server.HtmlEncode(EventParm1)+"人，请升级使用许可"+ "";
					lblMsg.Text += "<br><br><a href='http://www.pridavex.example' target=_blank>www.pridavex.example</a><br><br>";
					break;
				// An unknown code leaves lblMsg as it is.
				default:
					break;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion
	} 
} 
