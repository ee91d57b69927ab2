/*
 * Drives motions and the guess-who photo pages through SiteClient, which fetches pages and posts
 * their forms back as a fresh member, guest or moderator. Each test then checks the final URL and
 * HTML and, where the page cannot show it, the database through Scalar. NewMotion and NewPhoto
 * create the object under test and return its id: the motion id comes from the URL the post ends
 * on, and the photo id from the poster's newest _whoami row. Every test registers its own members,
 * so nicks and user ids never collide between tests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using VELNORIA.Commons;
using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// motions (表决) and "guess who" (猜猜看), driven through the pages
	public class MotionAndGuessTests
	{
		/// <summary>
		/// Table-name prefix joined to every table named in the SQL below, read once when the class
		/// loads.
		/// </summary>
		static readonly string P = cMyConf.TNamePrefix;

		static int Scalar(string sql)
		{
			// A fresh Account per query; the int it returns serves for counts, ids and status
			// columns alike.
			return new Account().MyExecuteScalar(sql);
		}

		// posts a motion with the author's own vote; the page goes on to vote.aspx, then to the detail
		static int NewMotion(SiteClient c, string text, string mind = "0")
		{
			c.Get("newbill.aspx");
			// Submits the text together with the author's own choice, so every new motion already
			// holds one vote row.
			c.PostBack("txtReg", "txtContent", text, "rltMyvote", mind);
			// If the post did not end on a URL with billid, the group is empty and int.Parse
			// throws a FormatException, failing the test here.
			return int.Parse(Regex.Match(c.Url, "billid=(\\d+)").Groups[1].Value);
		}

		static int NewPhoto(SiteClient c, string fileName = "me.png", byte[] picture = null)
		{
			c.Get("wmipost.aspx");
			// The default upload is a 700 by 40 PNG; the test below expects it stored 600 wide.
			c.PostBackWithFile("btnSave", "fileImage", fileName, picture ?? SiteClient.Png(700, 40));
			// The highest pid of this poster is the photo just saved, because each test uses a
			// newly registered member.
			return Scalar("select top 1 pid from " + P + "_whoami where postuid=" + c.UserId + " order by pid desc");
		}

		[Fact]
		public void MotionWithTwoVotesShowsTheCountsInListAndDetail()
		{
			var a = SiteClient.Member();
			var b = SiteClient.Member();
			// The nick makes the text unique, so the list lookup below finds this motion and not
			// one left by another test.
			int billid = NewMotion(a, "周末聚餐 " + a.Nick);
			// The author voted 0 by default and this second member votes 1, so the list should
			// count two voters, one of each.
			b.Get("vote.aspx?billid=" + billid + "&mindid=1");
			Assert.Contains("billdetail.aspx?billid=" + billid, b.Url);
			Assert.Contains(a.Nick, b.Html);
			Assert.Contains(b.Nick, b.Html);
			Assert.Contains("否决", b.Html);
			Assert.Contains("进行中", b.Html);

			a.Get("billindex.aspx");
			// The search starts at this motion's entry, so the counts asserted below come from it
			// rather than from entries above it.
			string item = a.Html.Substring(a.Html.IndexOf("周末聚餐 " + a.Nick));
			Assert.Contains("参与表决人数(2)", item);
			Assert.Contains("同意人数(1)", item);
			Assert.Contains("否决人数(1)", item);
			// The author is offered the close link (op=1) on their own entry.
			Assert.Contains("billadm.aspx?op=1&billid=" + billid, item);
			// Page 999 lies past the last page, yet the page must still render entries rather than
			// fail.
			a.PostBack("btnGoPage1", "txtGoPage1", "999");
			Assert.Contains("参与表决人数(", a.Html);
		}

		[Fact]
		public void VoterNameAndCommentShowAsText()
		{
			int billid = NewMotion(SiteClient.Member(), "带标记的表决");
			// The nick carries inline markup, so it can only pass the checks below if the detail
			// page HTML-encodes it.
			string name = "<i>" + SiteClient.Unique("v") + "</i>";
			var v = SiteClient.Member(name);
			v.Get("vote.aspx?billid=" + billid + "&mindid=2");
			// The vote page stays open after a vote, so its form can post a comment carrying
			// markup.
			v.PostBack("txtReg", "txtContent", "<b>再议</b>");
			v.Get("billdetail.aspx?billid=" + billid);
			Assert.Contains(System.Web.HttpUtility.HtmlEncode(name), v.Html);
			Assert.Contains("&lt;b&gt;再议&lt;/b&gt;", v.Html);
			Assert.DoesNotContain(name, v.Html);
			Assert.DoesNotContain("<b>再议", v.Html);
		}

		[Fact]
		public void ReservationKeepsTheCommentAndVotingAgainReplacesIt()
		{
			var a = SiteClient.Member();
			// Choice 2 keeps the author on vote.aspx, where a comment can be added.
			int billid = NewMotion(a, "保留意见测试", "2");
			Assert.Contains("vote.aspx", a.Url);
			a.PostBack("txtReg", "txtContent", "再议一下时间");
			Assert.Contains("再议一下时间", a.Html);
			// Voting again with choice 0 must drop the earlier comment from the page.
			a.Get("vote.aspx?billid=" + billid + "&mindid=0");
			Assert.DoesNotContain("再议一下时间", a.Html);
			Assert.Equal(0, Scalar("select votemind from " + P + "_vote where billid=" + billid + " and postuid=" + a.UserId));
			// Still exactly one row: a repeat vote replaces the member's row in place instead of
			// adding a second one.
			Assert.Equal(1, Scalar("select count(*) from " + P + "_vote where billid=" + billid));
		}

		[Fact]
		public void AuthorClosesASecondedMotionAsPassed()
		{
			var a = SiteClient.Member();
			int billid = NewMotion(a, "结议测试");
			// A second member's vote seconds the motion, which closing requires.
			SiteClient.Member().Get("vote.aspx?billid=" + billid + "&mindid=0");
			a.Get("billadm.aspx?op=1&billid=" + billid);
			// Choice 1 closes the motion as passed, giving status 1.
			a.PostBack("btnOk", "rltBillclose", "1");
			Assert.Contains("billindex.aspx", a.Url);
			Assert.Equal(1, Scalar("select status from " + P + "_bill where billid=" + billid));
			// The trailing & stops a longer billid that merely starts with these digits from
			// matching.
			Assert.DoesNotContain("vote.aspx?billid=" + billid + "&", a.Html);
		}

		[Fact]
		public void AuthorDeletesAnUnsecondedMotion()
		{
			var a = SiteClient.Member();
			int billid = NewMotion(a, "删除测试");
			// Only the author's own vote exists, so deletion is allowed.
			a.Get("billadm.aspx?op=0&billid=" + billid);
			Assert.Contains("动议已删除", a.Html);
			Assert.Equal(0, Scalar("select count(*) from " + P + "_bill where billid=" + billid));
			// The author's vote row goes with the motion.
			Assert.Equal(0, Scalar("select count(*) from " + P + "_vote where billid=" + billid));
		}

		[Fact]
		public void ASecondedMotionCannotBeDeleted()
		{
			var a = SiteClient.Member();
			int billid = NewMotion(a, "已附议");
			SiteClient.Member().Get("vote.aspx?billid=" + billid + "&mindid=1");
			// Once another member has voted, the same delete request is refused and the row stays.
			a.Get("billadm.aspx?op=0&billid=" + billid);
			Assert.Contains("本动议已有人附议，无法再删除", a.Html);
			Assert.Equal(1, Scalar("select count(*) from " + P + "_bill where billid=" + billid));
		}

		[Fact]
		public void AnUnsecondedMotionCannotBeClosed()
		{
			var a = SiteClient.Member();
			int billid = NewMotion(a, "无人附议");
			a.Get("billadm.aspx?op=1&billid=" + billid);
			Assert.Contains("本动议无人附议", a.Html);
			// A plain author asking for op=k is sent to eventpage code 1.
			a.Get("billadm.aspx?op=k&billid=" + billid);	// k is the moderators' alone
			Assert.EndsWith("eventpage.aspx?code=1", a.Url);
			Assert.Equal(0, Scalar("select status from " + P + "_bill where billid=" + billid));
		}

		[Fact]
		public void AGuestCannotOpenTheMotionDetail()
		{
			var g = SiteClient.Guest();
			// A guest asking for the detail page is sent to eventpage code 40 with the notice that
			// it is open to logged-in users only.
			g.Get("billdetail.aspx?billid=1");
			Assert.Contains("eventpage.aspx?code=40", g.Url);
			Assert.Contains("内容仅对登陆用户开放", g.Html);
		}

		[Fact]
		public void AModeratorsRemovalOfAMotionIsLogged()
		{
			var a = SiteClient.Member();
			int billid = NewMotion(a, "版主删除测试");
			// MakeModerator gives this new member the only election votes, which makes them the
			// moderator.
			var m = SiteClient.Member().MakeModerator();
			m.Get("billadm.aspx?op=k&billid=" + billid);
			Assert.Contains("eventpage.aspx?code=29", m.Url);
			Assert.Equal(0, Scalar("select count(*) from " + P + "_bill where billid=" + billid));
			// The log text must begin with this billid followed by a comma, so a longer id cannot
			// match.
			Assert.Equal(1, Scalar("select count(*) from " + P + "_admlog where loguid=" + m.UserId + " and admlog like '删除动议（billid:" + billid + ",%'"));
		}

		[Fact]
		public void AnUploadedPhotoIsShownAndItsGuessCountRises()
		{
			var a = SiteClient.Member();
			int pid = NewPhoto(a);
			Assert.Contains("whoami.aspx", a.Url);
			string photo = "w" + pid + ".png";
			Assert.Contains("src='images/whoami/" + photo + "'", a.Html);
			// The link text is the pid less 100000, for example pid 100004 shows as 4, followed by
			// the guess count (0).
			Assert.Contains("guess.aspx?pid=" + pid + "'>" + (pid - 100000) + "号选手</a>&nbsp;(0)", a.Html);
			using (var img = Image.FromFile(Path.Combine(SiteClient.ImagesDir("whoami"), photo)))
				Assert.Equal(600, img.Width);
			// a GIF is held to its own limit (maxwidth_gif 400)
			int gif = NewPhoto(a, "me.gif", SiteClient.Picture(500, 40, ImageFormat.Gif));
			using (var img = Image.FromFile(Path.Combine(SiteClient.ImagesDir("whoami"), "w" + gif + ".gif")))
				Assert.Equal(400, img.Width);

			var b = SiteClient.Member();
			b.Get("guess.aspx?pid=" + pid);
			// After a guess, the page returned shows the count raised to (1).
			b.PostBack("btnFeedBack", "txtFeedBack", "是班长吧");
			Assert.Contains("guess.aspx?pid=" + pid + "'>" + (pid - 100000) + "号选手</a>&nbsp;(1)", b.Html);
			b.Get("guess.aspx?pid=" + pid);
			Assert.Contains("是班长吧", b.Html);
		}

		[Fact]
		public void AnUploadThatIsNotAnImageIsRefused()
		{
			var a = SiteClient.Member();
			a.Get("wmipost.aspx");
			a.PostBackWithFile("btnSave", "fileImage", "notes.txt", Encoding.UTF8.GetBytes("hello"));
			Assert.Contains("上传的图形文件格式不正确", a.Html);
			// named and sent as a picture, but none
			a.Get("wmipost.aspx");
			// A picture name with text bytes is also refused, so the check looks at the content
			// and not only at the extension.
			a.PostBackWithFile("btnSave", "fileImage", "notes.png", Encoding.UTF8.GetBytes("hello"));
			Assert.Contains("上传的图形文件格式不正确", a.Html);
			Assert.Equal(0, Scalar("select count(*) from " + P + "_whoami where postuid=" + a.UserId));
			// No file matching -w* may be left in the folder after either refusal.
			Assert.Empty(Directory.GetFiles(SiteClient.ImagesDir("whoami"), "-w*"));
		}

		[Fact]
		public void TheOwnerDeletesTheirPhoto()
		{
			var a = SiteClient.Member();
			int pid = NewPhoto(a);
			// A bare GET without the token leaves the photo and its row in place.
			a.Get("guess.aspx?pid=" + pid + "&op=0");	// without the page's token
			Assert.Equal(1, Scalar("select count(*) from " + P + "_whoami where pid=" + pid));
			// Follow clicks the page's own link, whose extra query carries the token, and that
			// deletes both the row and the file.
			a.Follow("guess\\.aspx\\?pid=" + pid + "&op=0");
			Assert.Contains("指定项目已删除", a.Html);
			Assert.Equal(0, Scalar("select count(*) from " + P + "_whoami where pid=" + pid));
			Assert.False(File.Exists(Path.Combine(SiteClient.ImagesDir("whoami"), "w" + pid + ".png")));
		}

		[Fact]
		public void AMemberEditsTheirOwnGuess()
		{
			int pid = NewPhoto(SiteClient.Member());
			var b = SiteClient.Member();
			b.Get("guess.aspx?pid=" + pid);
			b.PostBack("btnFeedBack", "txtFeedBack", "是体育委员");
			b.Get("guess.aspx?pid=" + pid);
			// Reads the edit link for this member's guess, with its gid and pid, from the guess
			// page.
			string edit = Regex.Match(b.Html, "editmyguess\\.aspx\\?gid=\\d+&pid=\\d+").Value;
			b.Get(edit);
			// After saving, the member is sent back to the guess page, which must show only the
			// new text.
			b.PostBack("txtReg", "txtContent", "改猜学习委员");
			Assert.Contains("guess.aspx?pid=" + pid, b.Url);
			Assert.Contains("改猜学习委员", b.Html);
			Assert.DoesNotContain("是体育委员", b.Html);
		}
	}
}
