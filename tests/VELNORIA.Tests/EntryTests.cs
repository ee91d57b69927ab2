/*
 * Drives the site as a browser through SiteClient, then checks the address it lands on, the page
 * text and, through Account, the stored user rows. The flows covered are the entry gate,
 * registration, login and logout, password and profile changes, photo upload, the board and the
 * keyword filter. Guest() gives a client past the gate and Member() a logged-in one. Tests name
 * their members with Unique, so each can find its own rows without depending on others.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.Security;
using VELNORIA.Commons;
using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// entry and member jobs (login, enable, regist, logout, updatepwd, editmybrief, usericon, addressbook,
	// useronline, default) and the keyword filter's alert, over HTTP
	public class EntryTests
	{
		// read the settings before any request: once the HTTP client has run first, this process finds no appSettings
		readonly string P = cMyConf.TNamePrefix + "_";

		/// <summary>
		/// Registers a member from a fresh guest, loading regist.aspx first so the postback submits
		/// that form; the client is returned on whatever page the site answers with.
		/// </summary>
		static SiteClient Register(string email, string name)
		{
			var c = SiteClient.Guest();
			c.Get("regist.aspx");
			c.PostBack("txtReg", "txtEmail", email, "txtUsername", name, "txtPwd", SiteClient.Password,
				"txtPwdConfirm", SiteClient.Password, "txtLocation", "上海", "txtTel", "555", "txtImaccount", "qq9");
			return c;
		}

		[Fact]
		public void GateAnswerMakesGuest()
		{
			var c = SiteClient.Guest();
			// The right gate answer lands a guest on default.aspx, where a link to register shows.
			Assert.EndsWith("/default.aspx", c.Url);
			Assert.Contains("/regist.aspx'>注册</a>", c.Html);
		}

		[Fact]
		public void WrongGateAnswerStaysAtGate()
		{
			var c = new SiteClient();
			c.Get("login.aspx");
			// A wrong answer is echoed with a refusal, and default.aspx still sends the client
			// back to login.aspx.
			c.PostBack("btnGo", "txtAnswer", "不知道");
			Assert.Contains("不知道&nbsp;? 不对喔", c.Html);
			c.Get("default.aspx");
			Assert.EndsWith("/login.aspx", c.Url);
		}

		[Fact]
		public void GateAnswersStayOnTheServer()
		{
			var c = new SiteClient();
			c.Get("login.aspx");
			string viewState = System.Text.RegularExpressions.Regex.Match(c.Html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
			// The page state is base64; once decoded it must not hold the gate answer, so the
			// answer can't be read out of the form.
			Assert.DoesNotContain(SiteClient.GateAnswer, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(viewState)));
		}

		[Fact]
		public void InvalidRegistrationIsNotStored()
		{
			string name = SiteClient.Unique("v");
			var c = SiteClient.Guest();
			c.Get("regist.aspx");
			// Two bad posts, one with a mismatched confirmation and one with an empty email;
			// neither may leave a user row under this name.
			c.PostBack("txtReg", "txtEmail", name + "@example.com", "txtUsername", name, "txtPwd", SiteClient.Password, "txtPwdConfirm", "other22");
			c.PostBack("txtReg", "txtEmail", "", "txtUsername", name, "txtPwd", SiteClient.Password, "txtPwdConfirm", SiteClient.Password);
			Assert.Equal(0, new Account().MyExecuteScalar("select count(*) from " + P + "user where username='" + name + "'"));
		}

		[Fact]
		public void RegisterStoresMember()
		{
			string name = SiteClient.Unique("r");
			var c = Register(name + "@Example.com", name);
			// Success ends on eventpage code 3; the row is then looked up with the email's domain
			// in lower case.
			Assert.Contains("eventpage.aspx?code=3", c.Url);
			DataRow row = new Account().MyExecuteDataset("select * from " + P + "user where email='" + name + "@example.com'").Tables[0].Rows[0];
			Assert.Equal(name, row["username"]);
			Assert.Equal("上海", row["location"]);
			Assert.Equal(1, Convert.ToInt32(row["usertype"]));
			// The password is stored as the MD5 hash FormsAuthentication gives for it, not as
			// typed.
			Assert.Equal(FormsAuthentication.HashPasswordForStoringInConfigFile(SiteClient.Password, "MD5"), row["pws"]);
		}

		[Fact]
		public void DuplicateEmailIsRefused()
		{
			var m = SiteClient.Member();
			// Registering again with an existing member's email shows the refusal and leaves
			// exactly one row for that email.
			var c = Register(m.Email, "dup");
			Assert.Contains("所输入email地址已注册过", c.Html);
			Assert.Equal(1, new Account().MyExecuteScalar("select count(*) from " + P + "user where email='" + m.Email + "'"));
		}

		[Fact]
		public void LoginShowsMemberInHeader()
		{
			var m = SiteClient.Member();
			Assert.EndsWith("/default.aspx", m.Url);
			Assert.Contains("getmsglist.aspx?uid=" + m.UserId + "'><span class='text-name'>" + m.Nick + "</span>", m.Html);
			Assert.Contains("/logout.aspx'>退出</a>", m.Html);
		}

		[Fact]
		public void ReturnPageAfterLoginStaysOnTheSite()
		{
			var m = SiteClient.Member();
			var c = SiteClient.Guest();
			// frompage here is a full address under BaseUrl, yet the login ends on default.aspx
			// rather than on that address.
			c.Get("enable.aspx?frompage=" + Uri.EscapeDataString(SiteClient.BaseUrl + "bye.htm"));
			c.PostBack("btnLogin", "txtEmail", m.Email, "txtPwd", SiteClient.Password);
			Assert.EndsWith("/default.aspx", c.Url);
		}

		// a member whose name holds markup: the header (own name, moderators) and the pages show it as text
		[Fact]
		public void NameWithMarkupShowsAsText()
		{
			string name = "<i>" + SiteClient.Unique("n") + "</i>";
			var c = SiteClient.Member(name).MakeModerator();
			int msgid = c.PostMessage("有标记的名字");
			c.Get("response.aspx?msgid=" + msgid);
			Assert.Contains("<span class='text-name'>" + HttpUtility.HtmlEncode(name) + "</span>", c.Html);
			Assert.Contains("<span class='text-banzhu1'>" + HttpUtility.HtmlEncode(name) + "</span>", c.Html);
			// Checking that the raw name is absent shows that no spot on the page renders it as
			// markup.
			Assert.DoesNotContain(name, c.Html);
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			var m = SiteClient.Member();
			var c = SiteClient.Guest();
			c.Email = m.Email;
			// Login goes through enable.aspx; with a wrong password the client stays there and
			// sees the apology.
			c.Login("wrong-pw");
			Assert.Contains("enable.aspx", c.Url);
			Assert.Contains("sorry :-(", c.Html);
		}

		[Fact]
		public void ChangedPasswordLogsIn()
		{
			var m = SiteClient.Member();
			m.Get("updatepwd.aspx");
			// eventpage code 2 confirms the change, and a fresh guest then logs in with the new
			// password.
			m.PostBack("txtReg", "txtOldPwd", SiteClient.Password, "txtPwd", "newpw22", "txtPwdConfirm", "newpw22");
			Assert.Contains("eventpage.aspx?code=2", m.Url);
			var c = SiteClient.Guest();
			c.Email = m.Email;
			c.Login("newpw22");
			Assert.Contains("<span class='text-name'>" + m.Nick + "</span>", c.Html);
		}

		[Fact]
		public void EditedProfileShowsInPhoneBook()
		{
			var m = SiteClient.Member();
			m.Get("editmybrief.aspx");
			m.PostBack("btnSave", "txtLocation", "杭州西湖", "txtIntroduction", "我的博客 http://127.0.0.1/blog");
			Assert.EndsWith("/addressbook.aspx", m.Url);
			Assert.Contains("杭州西湖", m.Html);
			// The address inside the introduction is turned into a link that opens a new window.
			Assert.Contains("<a href=\"http://127.0.0.1/blog\" target=\"_blank\">", m.Html);
			// an empty email, posted past the browser's check, is not saved
			m.Get("editmybrief.aspx");
			m.PostBack("btnSave", "txtEmail", "");
			// The row is still found by the old email, so the blank value was not written.
			Assert.Equal(1, new Account().MyExecuteScalar("select count(*) from " + P + "user where email='" + m.Email + "'"));
		}

		[Fact]
		public void UploadedPhotoShowsInPhoneBook()
		{
			var m = SiteClient.Member();
			m.Get("usericon.aspx");
			// Uploads a 500 by 300 PNG; the phone book then shows it as u plus the user id plus
			// .png under images/member.
			m.PostBackWithFile("btnSave", "fileImage", "me.png", SiteClient.Png(500, 300));
			Assert.Contains("上传成功", m.Html);
			m.Get("addressbook.aspx");
			Assert.Contains("images/member/u" + m.UserId + ".png", m.Html);
		}

		[Fact]
		public void MemberSeesThemselfOnline()
		{
			var m = SiteClient.Member();
			m.Get("useronline.aspx");
			// Choosing sort order 1 posts back the dropdown; the member's row shows their page as
			// 在线列表, their address with the last part masked, and 本机 as the place.
			m.PostBack("target:ddlOrdertype", "ddlOrdertype", "1");
			Assert.Contains("getmsglist.aspx?uid=" + m.UserId + "'>" + m.Nick + "</a></td>\n<td valign=top>在线列表", m.Html);
			Assert.Contains("<td valign=top>127.0.0.*</td><td valign=top>本机</td>", m.Html);
		}

		[Fact]
		public void LogoutEndsAtBye()
		{
			var m = SiteClient.Member();
			m.Get("logout.aspx");
			Assert.EndsWith("/bye.htm", m.Url);
			// After logout, default.aspx sends the client back to the gate, not merely to a guest
			// view.
			m.Get("default.aspx");
			Assert.EndsWith("/login.aspx", m.Url);
		}

		[Fact]
		public void BoardShowsMessageWithReplyCount()
		{
			var m = SiteClient.Member();
			string text = SiteClient.Unique("留言");
			int msgid = m.PostMessage(text);
			m.Get("response.aspx?msgid=" + msgid);
			m.PostBack("btnFeedBack", "txtFeedBack", "re");
			m.Get("default.aspx");
			// With sort order 3 the message shows, and its reply link is followed by (1) for the
			// single reply.
			m.PostBack("target:ddlOrdertype", "ddlOrdertype", "3");
			Assert.Contains(text, m.Html);
			Assert.Contains("response.aspx?msgid=" + msgid + "'>回应</a>(1)", m.Html);
			// Asking for page 999 still lists messages, so a page past the end shows the last
			// page.
			m.PostBack("btnGoPage1", "txtGoPage1", "999");
			Assert.Contains("response.aspx?msgid=", m.Html);
		}

		[Fact]
		public void KeywordFilterShowsNoticeFromAnyFolder()
		{
			var c = SiteClient.Guest();
			c.Get("regist.aspx");
			// A user name containing the word delete sends the request to alert.aspx code 2, which
			// shows the word spelt out with dashes.
			c.PostBack("txtReg", "txtUsername", "please delete me");
			Assert.EndsWith("/alert.aspx?code=2", c.Url);
			Assert.Contains("d-e-l-e-t-e", c.Html);
			c.Get(SiteClient.BaseUrl + "politics/election.aspx?w=update");
			// A request under politics/ is sent to the alert page at the site root, not to one in
			// that folder.
			Assert.Equal(SiteClient.BaseUrl + "alert.aspx?code=2", c.Url);
		}
	}
}
