/*
 * Shows a status or error message selected by the code query value, with a link or back button,
 * and sets which header entry is highlighted. The optional parm1 to parm3 values are HTML-encoded,
 * with single quotes as &#39;, before any of them goes into the markup. This lets them sit in text
 * and in single-quoted attributes. parm2 is also screened by LinkTarget to build the code 50 link.
 * A missing code defaults to "0", which, like any unknown code, leaves the message empty.
 */
using System;
using System.Web;
using System.Web.UI;

using VELNORIA.Commons;
using VELNORIA.Utility;

namespace VELNORIA.Web
{
	public class eventpage: VELNORIA.Web.Mod.mod_page_basic
	{
		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
		
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		protected System.Web.UI.WebControls.Label lblMsg;
		protected VELNORIA.Web.Mod.mod_header header;

		private void Page_Load(object sender, System.EventArgs e)
		{
			string code = VELNORIA.Utility.cMyString.NotNullStr(Request["code"],"0");
			string p1 = VELNORIA.Utility.cMyString.NotNullStr(Request["parm1"],"");
			string p2 = VELNORIA.Utility.cMyString.NotNullStr(Request["parm2"],"");
			string p3 = VELNORIA.Utility.cMyString.NotNullStr(Request["parm3"],"");
			// link is computed from the raw parm2 before p2 is encoded, so LinkTarget sees the
			// unencoded scheme text, and the accepted result is then encoded for the href.
			string link = HtmlText(LinkTarget(p2));
			p1 = HtmlText(p1);
			p2 = HtmlText(p2);
			p3 = HtmlText(p3);

			// Zero is the default highlight; several cases below override it, and code 40 takes it
			// from parm1.
			header.selindex = "0";
			#region 判断处理
			// Codes are compared as exact strings, so "01" or " 1" fall through to the default
			// branch.
			switch(code)
			{
				case "1": //非正常访问
					lblMsg.Text = "<br><br><br>非正常访问!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;

				case "2":	//修改口令成功
					lblMsg.Text = "<br><br><br>密码修改成功!";
					lblMsg.Text += "<br><br><a href='editmybrief.aspx'>返回</a>";	
					break;
				case "3": //注册成功
					// The login link carries no frompage, so a login from here ends on
					// default.aspx through LoginSucessPageUrl's empty-value rule.
					lblMsg.Text = "<br><table border=0><tr><td align=left>注册成功!<br><br>请 <a href='enable.aspx'>登录</a> 后进入个人设置页面继续如下操作：";
					lblMsg.Text +="<br>(1)上传个人最新形象照<br>(2)补充一下个人简介</td></tr></table>";	
					break;

				case "4": //选票只能投给本届选期内的用户
					lblMsg.Text = "<br><br><br>仅对届内成员有效。";
					lblMsg.Text += "<br><br><a href='billindex.aspx'>返回</a>";	
					break;
				case "5": //已关闭议案
					lblMsg.Text = "<br><br><br>该动议已关闭。";
					lblMsg.Text += "<br><br><a href='billindex.aspx'>返回</a>";	
					break;
				case "6": //撤销动议
					lblMsg.Text = "<br><br><br>本动议已有人附议，无法再删除。";
					lblMsg.Text += "<br><br><a href='billindex.aspx'>返回</a>";	
					break;
				case "7": //没有附议
					lblMsg.Text = "<br><br><br>本动议无人附议，因此还不是正式动议，不能结议，但可以选择删除。";
					lblMsg.Text += "<br><br><a href='billindex.aspx'>返回</a>";	
					break;
				case "8": //动议删除成功
					lblMsg.Text = "<br><br><br>动议已删除。";
					lblMsg.Text += "<br><br><a href='billindex.aspx'>返回</a>";	
					break;

				case "9": //登记歌曲成功
					lblMsg.Text = "<br><br><br>歌曲登记成功!请进入<a href='songlist.aspx?otype=2'>音乐厅</a>点播试听,如网速质量不佳,请更换MP3链接或删除所登记曲目！<br><br>";
					break;
				case "10": //删除曲目成功
					lblMsg.Text = "<br><br><br>指定曲目已删除。";
					lblMsg.Text += "<br><br><a href='songlist.aspx'>返回</a>";	
					break;
				case "11": //删除词条成功
					lblMsg.Text = "<br><br><br>指定词汇已删除。";
					lblMsg.Text += "<br><br><a href='glossary.aspx'>返回</a>";	
					break;
				case "12": //添加词汇成功
					// parm1 is placed into the wid query value of the link, after HTML encoding.
					lblMsg.Text = "<br><br><br>词汇登记成功!请为其<a href='wordsource.aspx?wid=" + p1 + "'>添加词源索引</a>！";	
					break;

				case "13": //数据库操作失败
					lblMsg.Text = "<br><br><br>数据库操作失败!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "14": //非本人删除词条
					lblMsg.Text = "<br><br><br>你无权删除此词条！";
					lblMsg.Text += "<br><br><a href='glossary.aspx'>返回</a>";	
					break;
				case "15": //未检入动态
					this.header.selindex = "11";
					lblMsg.Text = "<br><br><br><span class=text-dark>请和版主联系重置密码！</span>";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "16": //删除自述内容成功（版主级/普通用户自删）
					lblMsg.Text = "<br><br><br>指定项目已删除。";
					lblMsg.Text += "<br><br><a href='whoami.aspx'>返回</a>";	
					break;
				case "17": //配额已满
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>每人最多仅能推选两人，请回收一张往届选票后再继续操作！";
					lblMsg.Text += "<br><br><a href='politics/election.aspx'>返回</a>";	
					break;
				case "18": //非版主级用户非法调用相关接口
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>本功能仅对版主开放！";
					lblMsg.Text += "<br><br><a href='politics/election.aspx'>返回</a>";	
					break;
				case "19": //目标用户为版主
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>此成员是版主,禁止操作！";
					lblMsg.Text += "<br><br><a href='politics/useradm.aspx'>返回</a>";	
					break;
				case "20": //密码重置成功
					this.header.selindex = "12";
					// The member label and the password text both come from the caller's parm1 and
					// parm2, shown as given after encoding.
					lblMsg.Text = "<br><br><br>成员[" + p1 + "]密码被重置为<span class=text-3>" + p2 + "</span>，请通知其登陆后修改！";
					lblMsg.Text += "<br><br><a href='politics/useradm.aspx'>返回</a>";	
					break;
				case "21"://该登录帐号已注册，请更换
					// Codes 21 and 24 to 30 share this layout, showing parm1 after a fixed prefix
					// and differing only in the return link; 25 and 27 also put parm2 into that
					// link's query.
					lblMsg.Text = "<br><br><br><table border=0 width=80%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='politics/useradm.aspx'>返回</a>";	
					break;
				case "22"://系统未在一级管理模式
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>此功能要求系统运行在一级管理模式下，请联络网站管理员。";
					lblMsg.Text += "<br><br><a href='politics/useradm.aspx'>返回</a>";	
					break;
				case "23"://检查提交时间
					lblMsg.Text = "<br><br><br>可操作时间已过期!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "24": //修改口令成功
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='default.aspx'>返回</a>";	
					break;
				case "25": //修改回复成功
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='response.aspx?msgid=" + p2 + "'>返回</a>";	
					break;
				case "26": //删除回复成功
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='whoami.aspx'>返回</a>";	
					break;
				case "27": //更新评分成功
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='guess.aspx?pid=" + p2 + "'>返回</a>";	
					break;
				case "28": //曲目更新成功
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='songlist.aspx'>返回</a>";	
					break;
				case "29": //动议更新成功
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='billindex.aspx'>返回</a>";	
					break;
				case "30": //词条更新成功
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>已" + p1 + "</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='glossary.aspx'>返回</a>";	
					break;
				case "31": //用户无选举权
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>您目前没有选举权！";
					lblMsg.Text += "<br><br><a href='politics/election.aspx'>返回</a>";	
					break;
				case "32"://被投票用户无被选资格
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>指定用户目前没有被选举权！";
					lblMsg.Text += "<br><br><a href='politics/election.aspx'>返回</a>";	
					break;
				case "33"://选票投于本届且不可回收
					this.header.selindex = "12";
					// parm1 supplies the text naming when the vote was cast.
					lblMsg.Text = "<br><br><br><table border=0 width=70%><tr><td><span class=text-dark>此选票投于" + p1 + "，本届选期内不可回收！</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='politics/election.aspx'>返回</a>";	
					break;
				case "34"://选期设置异常
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>系统选举相关参数设置不当,请通知网站管理员修正!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "35": //今天不是选举日
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>今天不是选举日!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "36": //注册满指定时间的用户不能自删
					this.header.selindex = "12";
					// Codes 36 and 37 insert parm1 as the time span in the message.
					lblMsg.Text = "<br><br><br>用户注册满"+p1+"后不可删除!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "37": //注册满指定时间后不能归并
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br><table border=0 width=60%><tr><td><span class=text-dark>用户注册满"+p1+"后不可合并数据至其它用户,如另一用户注册不满"+p1+",可转由该用户发起合并!</span></td></tr></table>";
					lblMsg.Text += "<br><br><a href='politics/useradm.aspx'>返回</a>";	
					break;
				case "38": //选举日禁用
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>选举日期间此功能禁用!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "39": //被选人为未报名者
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br>该用户无意参选!";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "40":
					// This is the only case that takes the header index from the request. parm2
					// names the content, and parm3 is passed to enable.aspx as frompage without
					// URL encoding. A raw & in it would split the query, so the return page has to
					// arrive in the 1p1p1p, 2p2p2p and 3p3p3p marker form.
					this.header.selindex = p1;
					lblMsg.Text = "<br><br><br><span class=text-dark>" + p2 + "内容仅对登陆用户开放！继续请&nbsp;<a href='enable.aspx?frompage=" + p3 + "'>登陆</a></span>" ;
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "41":
					this.header.selindex = "12";
					// Same login prompt as code 40, with parm1 as the frompage value and a fixed
					// header index.
					lblMsg.Text = "<br><br><br><span class=text-dark>此功能仅限版主使用！继续请&nbsp;<a href='enable.aspx?frompage=" + p1 + "'>登陆</a></span>";
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "42"://门禁设置成功
					this.header.selindex = "12";
					lblMsg.Text = "<br><br><br><span class=text-dark>门禁设置成功! &nbsp;操作已 <a href='politics/admrecords.aspx'>记录</a></span>" ;
					break;
				case "43"://在线列表需登录
					this.header.selindex = "0";
					lblMsg.Text = "<br><br><br><span class=text-dark>在线列表仅对登陆用户开放！继续请&nbsp;<a href='enable.aspx?frompage=useronline.aspx'>登陆</a></span>" ;
					lblMsg.Text += "<br><br><input onclick=javascript:window.history.back(-2) type=button value=返回>";	
					break;
				case "50":
					// Shows parm1, then a link to the screened parm2 labelled with parm3; a
					// rejected target leaves the href empty.
					lblMsg.Text = p1 + "&nbsp;&nbsp;<a href='" + link + "'>" + p3 + "</a>" ;
					break;
				default:
					lblMsg.Text = "";
					break;
			}
			#endregion
		}

		private static string HtmlText(string s)
		{
			// The Replace catches any single quote HtmlEncode leaves, because the markup uses
			// single-quoted href values; for example a'b<c becomes a&#39;b&lt;c.
			return HttpUtility.HtmlEncode(s).Replace("'", "&#39;");
		}

		/// <summary>
		/// Accepts a URL with no colon, or one whose first colon comes after a /, ? or #, so it is
		/// a path or query rather than a scheme. Otherwise only http or https pass, and anything
		/// else returns an empty string. For example, page.aspx?t=a:b passes, Https:x passes after
		/// trimming and lowercasing, and javascript:x returns empty.
		/// </summary>
		private static string LinkTarget(string url)
		{
			int colon = url.IndexOf(':');
			if (colon < 0) return url;
			int stop = url.IndexOfAny(new char[]{'/','?','#'});
			if (stop >= 0 && stop < colon) return url;
			string scheme = url.Substring(0, colon).Trim().ToLower();
			return (scheme == "http" || scheme == "https") ? url : "";
		}

	}
}
