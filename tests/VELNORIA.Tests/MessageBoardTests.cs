/*
 * Drives the message board through SiteClient as members, moderators and guests, then checks the
 * pages and, through Account, the _msgboard, _feedback, _msgfocus and _admlog rows. To reach the
 * 72-hour edit and delete limits, or to control pin order, tests shift posttime values directly in
 * the database before the next request. Each test makes fresh members. Reply and the msgid lookups
 * then take the newest row by that member's user id, which finds the row just written.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using VELNORIA.Commons;
using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// the message board (留言板): post, reply, edit, votes, pin, search and the moderator's deletes
	public class MessageBoardTests
	{
		/// <summary>
		/// Holds the bare prefix; table names below add the underscore themselves.
		/// </summary>
		static readonly string P = cMyConf.TNamePrefix;

		static int Scalar(string sql)
		{
			return new Account().MyExecuteScalar(sql);
		}

		// replies on response.aspx and returns the fid
		static int Reply(SiteClient c, int msgid, string text)
		{
			c.Get("response.aspx?msgid=" + msgid);
			c.PostBack("btnFeedBack", "txtFeedBack", text);
			// The highest fid by this user is the reply just posted, as long as no other reply by
			// the same member runs in between.
			return Scalar("select top 1 fid from " + P + "_feedback where postuid=" + c.UserId + " order by fid desc");
		}

		[Fact]
		public void PostedMessageShowsOnBoardAndInMembersList()
		{
			var m = SiteClient.Member();
			string text = SiteClient.Unique("老同学好 hello ");
			m.PostMessage(text);
			Assert.EndsWith("default.aspx", m.Url);
			Assert.Contains(text, m.Html);
			m.Get("getmsglist.aspx?uid=" + m.UserId);
			Assert.Contains(text, m.Html);
			Assert.Contains(m.Nick + "</span><span class=text-1> 的留言", m.Html);
		}

		[Fact]
		public void PictureIsShrunkAndGoesWhenAuthorBlanksMessage()
		{
			var m = SiteClient.Member();
			byte[] png = SiteClient.Png(800, 100);
			m.Get("newmsg.aspx");
			m.PostBack("btnLoadimg");
			// The file goes up in a second postback after btnLoadimg, together with the message
			// text.
			m.PostBackWithFile("txtReg", "fileImage", "pic.png", png, "txtContent", SiteClient.Unique("带照片 "));
			// The newest msgid by this member is the message just posted with the picture.
			int msgid = Scalar("select top 1 msgid from " + P + "_msgboard where postuid=" + m.UserId + " order by msgid desc");
			string file = Path.Combine(SiteClient.ImagesDir("msgboard"), "m" + msgid + ".png");
			// An 800-pixel-wide upload is stored at 600 pixels wide.
			using (var img = Image.FromFile(file)) Assert.Equal(600, img.Width);	// maxwidth_photo
			m.Get("response.aspx?msgid=" + msgid);
			Assert.Contains("images/msgboard/m" + msgid + ".png", m.Html);

			m.Get("editmsg.aspx?mid=" + msgid);
			// Blanking through txtDel removes the picture file, and the thread then shows the
			// author-deleted notice.
			m.PostBack("txtDel");
			Assert.False(File.Exists(file));
			m.Get("response.aspx?msgid=" + msgid);
			Assert.Contains("此帖已被作者删除", m.Html);
		}

		[Fact]
		public void PictureOfWrongTypeIsRefusedAndMessageDropped()
		{
			var m = SiteClient.Member();
			m.Get("newmsg.aspx");
			m.PostBack("btnLoadimg");
			m.PostBackWithFile("txtReg", "fileImage", "notes.txt", Encoding.UTF8.GetBytes("hello"), "txtContent", "带附件");
			Assert.Contains("上传的图形文件格式不正确", m.Html);
			// A text file is refused and the message itself is not stored, so the member has no
			// rows at all.
			Assert.Equal(0, Scalar("select count(*) from " + P + "_msgboard where postuid=" + m.UserId));
		}

		[Fact]
		public void ReplyRaisesReplyCount()
		{
			var a = SiteClient.Member();
			int msgid = a.PostMessage(SiteClient.Unique("求回应 "));
			var b = SiteClient.Member();
			Reply(b, msgid, "来了 " + b.Nick);
			Assert.Contains("来了 " + b.Nick, b.Html);
			b.Get("getmsglist.aspx?uid=" + a.UserId);
			// A's list shows the reply count as (1) after B's single reply.
			Assert.Contains("response.aspx?msgid=" + msgid + "'>回应(1)", b.Html);
		}

		[Fact]
		public void AuthorRevisesMessage()
		{
			var m = SiteClient.Member();
			int msgid = m.PostMessage(SiteClient.Unique("初稿 "));
			m.Get("editmsg.aspx?mid=" + msgid);
			m.PostBack("txtReg", "txtContent", "定稿 " + m.Nick);
			// Saving returns to the thread, which shows the new text.
			Assert.EndsWith("response.aspx?msgid=" + msgid, m.Url);
			Assert.Contains("定稿 " + m.Nick, m.Html);
		}

		[Fact]
		public void AuthorRevisesThenBlanksReply()
		{
			var m = SiteClient.Member();
			int msgid = m.PostMessage(SiteClient.Unique("帖子 "));
			int fid = Reply(m, msgid, "回应初稿");
			m.Get("editresponse.aspx?fid=" + fid);
			m.PostBack("txtReg", "txtResponse", "回应定稿 " + m.Nick);
			Assert.Contains("回应定稿 " + m.Nick, m.Html);
			m.Get("editresponse.aspx?fid=" + fid);
			m.PostBack("txtDel");
			// Blanking a reply returns to its thread, where the revised text no longer shows.
			Assert.EndsWith("response.aspx?msgid=" + msgid, m.Url);
			Assert.DoesNotContain("回应定稿 " + m.Nick, m.Html);
		}

		[Fact]
		public void EditingOthersOrAgedPostsIsRefused()
		{
			var a = SiteClient.Member();
			int msgid = a.PostMessage(SiteClient.Unique("别动我 "));
			int fid = Reply(a, msgid, "旧回应");
			var b = SiteClient.Member();
			b.Get("editmsg.aspx?mid=" + msgid);
			// Another member opening the edit page is sent to eventpage code 1.
			Assert.EndsWith("eventpage.aspx?code=1", b.Url);

			// past timewindow_hour_updatedata (72)
			new Account().MyExecuteNonQuery("update " + P + "_feedback set posttime=dateadd(hh,-73,posttime) where fid=" + fid);
			a.Get("editresponse.aspx?fid=" + fid);
			// Even the author is refused once the reply is 73 hours old.
			Assert.EndsWith("eventpage.aspx?code=1", a.Url);
		}

		[Fact]
		public void SilkAndBestOfVotesFillTheirAreas()
		{
			var a = SiteClient.Member();
			string text = SiteClient.Unique("投我一票 ");
			int msgid = a.PostMessage(text);
			var b = SiteClient.Member();
			foreach (var c in new[] { a, b })
			{
				// atype 1 is the silk vote and atype 2 the best-of vote; both members cast both,
				// giving two of each.
				c.Get("response.aspx?atype=1&msgid=" + msgid + "&votecode=1");
				c.Get("response.aspx?atype=2&msgid=" + msgid + "&votecode=1");
			}
			Assert.Contains("收回精华投票", b.Html);
			a.Get("silkmagz.aspx");
			Assert.Contains(text, a.Html);
			// Two silk votes meet the threshold, so the message shows in silkmagz with the count
			// 2.
			Assert.Contains("选票(丝刊(2))", a.Html);
			a.Get("silkmagz.aspx?atype=2");
			Assert.Contains(text, a.Html);
			// A page past the end shows the last page of the best-of area.
			a.PostBack("btnGoPage1", "txtGoPage1", "999");
			Assert.Contains("response.aspx?msgid=", a.Html);

			// 最多回应 orders by replies: three here against one reply (but three votes) there
			string fewer = SiteClient.Unique("回应少 ");
			int other = b.PostMessage(fewer);
			// The other message gets three silk votes from three members but only one reply, while
			// the first has two votes and, after the loop below, three replies.
			foreach (var c in new[] { a, b, SiteClient.Member() })
				c.Get("response.aspx?atype=1&msgid=" + other + "&votecode=1");
			Reply(b, other, "一");
			for (int i = 0; i < 3; i++) Reply(b, msgid, "回应" + i);
			a.Get("silkmagz.aspx");
			a.PostBack("target:ddlOrdertype", "ddlOrdertype", "3");
			// Sort order 3 puts the three-reply message before the one-reply message despite its
			// fewer votes.
			Assert.Matches(text + "[\\s\\S]*" + fewer, a.Html);

			b.Get("response.aspx?atype=1&msgid=" + msgid + "&votecode=1");	// withdraws: below the threshold of 2
			// The same vote link again withdraws the vote, leaving one silk vote, so the offer to
			// vote shows again and the message leaves silkmagz.
			Assert.Contains("赞成选入丝刊", b.Html);
			b.Get("silkmagz.aspx");
			Assert.DoesNotContain(text, b.Html);
		}

		[Fact]
		public void ModeratorPinsAndMovesToTop()
		{
			var a = SiteClient.Member();
			string t1 = SiteClient.Unique("置顶一 "), t2 = SiteClient.Unique("置顶二 ");
			int m1 = a.PostMessage(t1), m2 = a.PostMessage(t2);
			var mod = SiteClient.Member().MakeModerator();
			// fbit=1 pins a message, and the moderator ends on msgfocus.aspx.
			mod.Get("response.aspx?fbit=1&msgid=" + m1);
			mod.Get("response.aspx?fbit=1&msgid=" + m2);
			Assert.EndsWith("msgfocus.aspx", mod.Url);
			// The later pin is listed above the earlier one.
			Assert.True(mod.Html.IndexOf(t2) < mod.Html.IndexOf(t1));
			// Each pin writes one _admlog row naming the msgid.
			Assert.Equal(1, Scalar("select count(*) from " + P + "_admlog where loguid=" + mod.UserId + " and admlog like '置顶留言（msgid:" + m1 + ",%'"));

			// pinned a minute earlier: the move writes the neighbour's time back
			new Account().MyExecuteNonQuery("update " + P + "_msgfocus set posttime=dateadd(mi,-1,posttime) where msgid=" + m1);
			// Moving m1, now the older pin, to the top lists it above m2.
			mod.Get("msgfocus.aspx?msgid=" + m1 + "&op=1");
			Assert.True(mod.Html.IndexOf(t1) < mod.Html.IndexOf(t2));
		}

		static string PinTime(int msgid)
		{
			// Style 21 renders the time as yyyy-mm-dd hh:mi:ss.mmm in 23 characters, so the
			// milliseconds can be compared as text.
			return (string)new Account().MyExecuteDataset("select convert(varchar(23),posttime,21) from " + P + "_msgfocus where msgid=" + msgid).Tables[0].Rows[0][0];
		}

		[Fact]
		public void MovesSwapExactTimesAndPassOverDeletedMessages()
		{
			var a = SiteClient.Member();
			int m1 = a.PostMessage(SiteClient.Unique("移一 ")), m2 = a.PostMessage(SiteClient.Unique("移二 ")), gone = a.PostMessage(SiteClient.Unique("移三 "));
			var mod = SiteClient.Member().MakeModerator();
			foreach (int id in new[] { m1, m2, gone }) mod.Get("response.aspx?fbit=1&msgid=" + id);
			var db = new Account();
			try
			{
				// All three updates run in one batch: m2 at .450 is the top pin, m1 at .120 is
				// below it, and gone, dated 1999, is at the bottom.
				db.MyExecuteNonQuery("update " + P + "_msgfocus set posttime='2000-01-01 10:00:00.120' where msgid=" + m1
					+ " update " + P + "_msgfocus set posttime='2000-01-01 10:00:00.450' where msgid=" + m2
					+ " update " + P + "_msgfocus set posttime='1999-01-01' where msgid=" + gone);
				mod.Get("msgfocus.aspx?msgid=" + m1 + "&op=2");	// up: the two swap times to the millisecond
				Assert.Equal("2000-01-01 10:00:00.450", PinTime(m1));
				Assert.Equal("2000-01-01 10:00:00.120", PinTime(m2));

				// the oldest pin's message is gone (as a member's deletion leaves it)
				db.MyExecuteNonQuery("delete " + P + "_msgboard where msgid=" + gone);
				// After the up move, m2 holds .120 and is the lowest pin whose message still
				// exists, so moving it down changes nothing.
				mod.Get("msgfocus.aspx?msgid=" + m2 + "&op=3");	// down from the bottom: nothing below
				Assert.Equal("2000-01-01 10:00:00.120", PinTime(m2));
				// Moving m1, now at .450, to the bottom gives it .120, the time of the lowest live
				// pin, skipping the 1999 pin of the deleted message.
				mod.Get("msgfocus.aspx?msgid=" + m1 + "&op=4");	// to the bottom: past the deleted one
				Assert.Equal("2000-01-01 10:00:00.120", PinTime(m1));
			}
			finally { db.MyExecuteNonQuery("delete " + P + "_msgfocus where msgid in (" + m1 + "," + m2 + "," + gone + ")"); }
		}

		[Fact]
		public void GoingPastTheLastPageShowsTheLastPage()
		{
			var m = SiteClient.Member();
			string text = SiteClient.Unique("末页 ");
			int msgid = m.PostMessage(text);
			// Pinning the message ensures msgfocus.aspx has at least one entry to page through.
			SiteClient.Member().MakeModerator().Get("response.aspx?fbit=1&msgid=" + msgid);
			foreach (string page in new[] { "msgfocus.aspx", "getmsglist.aspx?uid=" + m.UserId })
			{
				m.Get(page);
				m.PostBack("btnGoPage1", "txtGoPage1", "999");
				Assert.Contains("response.aspx?msgid=", m.Html);
			}
			// After the loop the client is on the member's own list, whose last page holds their
			// only message.
			Assert.Contains(text, m.Html);
			m.Get("msgsearch.aspx");
			m.PostBack("btnSearch", "txtSearch", text);
			m.PostBack("btnGoPage1", "txtGoPage1", "999");
			// Search results page past the end in the same way.
			Assert.Contains("response.aspx?msgid=" + msgid + "'", m.Html);
		}

		[Fact]
		public void EachAddressBecomesOneLink()
		{
			var m = SiteClient.Member();
			// The same address appears twice, plus a longer one that begins with it.
			int msgid = m.PostMessage("见\nhttp://example.org/a\nhttp://example.org/a/b\nhttp://example.org/a");
			m.Get("response.aspx?msgid=" + msgid);
			Assert.Contains("<a href=\"http://example.org/a/b\" target=\"_blank\">http://example.org/a/b</a>", m.Html);
			// Each address becomes its own link: the longer one is linked whole, and the shorter
			// one yields exactly two links, one per occurrence.
			Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(m.Html, "<a href=\"http://example.org/a\" target=\"_blank\">http://example.org/a</a>").Count);
		}

		[Fact]
		public void ModeratorDeletesMessageWithRepliesAndLogsIt()
		{
			var a = SiteClient.Member();
			int msgid = a.PostMessage(SiteClient.Unique("将被删除 "));
			Reply(a, msgid, "连带回应");
			var mod = SiteClient.Member().MakeModerator();
			mod.Get("response.aspx?msgid=" + msgid);
			// The moderator sees the delete link under politics/ on the thread.
			Assert.Contains("politics/delmsg.aspx?mid=" + msgid, mod.Html);
			mod.Get("politics/delmsg.aspx?mid=" + msgid);
			Assert.Contains("eventpage.aspx?code=24", mod.Url);
			Assert.Equal(0, Scalar("select count(*) from " + P + "_msgboard where msgid=" + msgid));
			Assert.Equal(0, Scalar("select count(*) from " + P + "_feedback where msgid=" + msgid));
			// Deletion ends on eventpage code 24, removes the message together with its replies,
			// and writes one log row.
			Assert.Equal(1, Scalar("select count(*) from " + P + "_admlog where loguid=" + mod.UserId + " and admlog like '删除留言板留言（msgid:" + msgid + ",%'"));
		}

		[Fact]
		public void ModeratorDeletesReplyAndLogsIt()
		{
			var a = SiteClient.Member();
			int msgid = a.PostMessage(SiteClient.Unique("留着 "));
			int fid = Reply(a, msgid, "删掉这条");
			var mod = SiteClient.Member().MakeModerator();
			mod.Get("politics/delresponse.aspx?fid=" + fid);
			Assert.Contains("eventpage.aspx?code=25", mod.Url);
			Assert.Equal(0, Scalar("select count(*) from " + P + "_feedback where fid=" + fid));
			Assert.Equal(1, Scalar("select count(*) from " + P + "_msgboard where msgid=" + msgid));
			// Deleting a reply ends on code 25 and leaves the message in place.
			Assert.Equal(1, Scalar("select count(*) from " + P + "_admlog where admlog like '删除留言板回应（fid:" + fid + ",%'"));
		}

		[Fact]
		public void DeleteIsRefusedToMembersAndAfterKillWindow()
		{
			var a = SiteClient.Member();
			int msgid = a.PostMessage(SiteClient.Unique("删不掉 "));
			a.Get("politics/delmsg.aspx?mid=" + msgid);
			// The author, who is not a moderator, is refused with code 1.
			Assert.EndsWith("/eventpage.aspx?code=1", a.Url);

			// past timewindow_hour_killdata (72)
			new Account().MyExecuteNonQuery("update " + P + "_msgboard set posttime=dateadd(hh,-73,posttime) where msgid=" + msgid);
			var mod = SiteClient.Member().MakeModerator();
			mod.Get("politics/delmsg.aspx?mid=" + msgid);
			Assert.Equal(SiteClient.BaseUrl + "eventpage.aspx?code=23", mod.Url);
			// Once the message is 73 hours old, even a moderator gets code 23 and the message
			// remains.
			Assert.Equal(1, Scalar("select count(*) from " + P + "_msgboard where msgid=" + msgid));
		}

		[Fact]
		public void DeleteLinkWithoutLoginReturnsToThreadAfterLogin()
		{
			var a = SiteClient.Member();
			int msgid = a.PostMessage(SiteClient.Unique("登录后返回 "));
			var g = SiteClient.Guest();
			g.Get("politics/delmsg.aspx?mid=" + msgid);
			Assert.Contains("enable.aspx?frompage=", g.Url);
			g.PostBack("btnLogin", "txtEmail", a.Email, "txtPwd", SiteClient.Password);
			// A guest following the delete link is sent to login, and after logging in lands on
			// the thread rather than on the delete page.
			Assert.EndsWith("response.aspx?msgid=" + msgid, g.Url);
		}

		[Fact]
		public void SearchFindsChineseAndLatinKeywords()
		{
			var m = SiteClient.Member();
			string tag = SiteClient.Unique("");
			int msgid = m.PostMessage("毕业二十年聚会" + tag);
			Reply(m, msgid, "see you at the reunion-" + tag);
			m.Get("msgsearch.aspx");
			m.PostBack("btnSearch", "txtSearch", "二十年聚会" + tag);
			Assert.Contains("response.aspx?msgid=" + msgid + "'", m.Html);
			// The upper-case keyword finds the lower-case reply, so search covers replies and
			// ignores case here.
			m.PostBack("btnSearch", "txtSearch", "REUNION-" + tag);
			Assert.Contains("response.aspx?msgid=" + msgid + "'", m.Html);
			m.PostBack("btnSearch", "txtSearch", " ");
			// A blank search only prompts for input.
			Assert.Contains("请输入搜索内容!", m.Html);
		}
	}
}
