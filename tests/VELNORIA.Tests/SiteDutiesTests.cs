/*
 * Exercises the politics/ pages (member reset, deletion and merge, the entrance gate question, the
 * moderator log and the election) as a plain member or a moderator, checking redirects, page text,
 * rows and the log entries the actions leave. Moderator() makes a new member the only holder of
 * election votes, and some tests clear whole tables, which works because the tests run one at a
 * time. ElectionDay rewrites electionday in the served site's web.config and polls until the
 * restarted site shows the change. The OnElectionDay tests share a single such change through a
 * class fixture, which puts the old value back after them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using VELNORIA.Commons;
using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// site duties (politics/): election, member admin, merge, entrance-guard setting, moderator log, over HTTP
	public class SiteDutiesTests
	{
		/// <summary>
		/// A single Account runs every direct query of this class.
		/// </summary>
		static readonly Account Db = new Account();
		static readonly string P = cMyConf.TNamePrefix;

		static SiteClient Moderator() { return SiteClient.Member().MakeModerator(); }

		// a politics page, whatever page the visitor is on
		static string Page(string path) { return SiteClient.BaseUrl + "politics/" + path; }

		/// <summary>
		/// Returns the HTML of the moderator log, where the tests look for their entries.
		/// </summary>
		static string Log(SiteClient c) { return c.Get(Page("admrecords.aspx")); }

		[Fact]
		public void ResetPasswordLogsIn()
		{
			var mod = Moderator();
			var x = SiteClient.Member();
			mod.Get(Page("useradm.aspx"));
			// Follow uses the page's own link, token included, to reset x's password.
			mod.Follow("useradm\\.aspx\\?op=1&uid=" + x.UserId);
			// The new four-digit password is read from the span that shows it.
			string pass = Regex.Match(mod.Html, "<span class=text-3>(\\d{4})</span>").Groups[1].Value;
			var again = SiteClient.Guest();
			again.Email = x.Email;
			// A new guest client with x's email proves the shown password logs x in.
			again.Login(pass);
			Assert.Contains("<span class='text-name'>" + x.Nick + "</span>", again.Get(Page("election.aspx")));
			Assert.Contains("重置成员密码（" + x.Nick + "（id:" + x.UserId + "））", Log(mod));
		}

		[Fact]
		public void DeletedMemberLosesTheirMessages()
		{
			var mod = Moderator();
			var x = SiteClient.Member();
			x.PostMessage("将被删除的留言");
			// a link made elsewhere, without the page's token, deletes nobody
			mod.Get(Page("useradm.aspx?op=0&uid=") + x.UserId);
			Assert.Equal(1, Db.MyExecuteScalar("select count(*) from " + P + "_user where userid=" + x.UserId));
			mod.Follow("useradm\\.aspx\\?op=0&uid=" + x.UserId);
			Assert.Contains("eventpage.aspx?code=21", mod.Url);
			Assert.Equal(0, Db.MyExecuteScalar("select count(*) from " + P + "_msgboard where postuid=" + x.UserId));
			Assert.Equal(0, Db.MyExecuteScalar("select count(*) from " + P + "_user where userid=" + x.UserId));
			// The log reports one deleted message along with the member.
			Assert.Contains("删除成员（" + x.Nick + "（id:" + x.UserId + "））及其相关记录（留言:1,", Log(mod));
		}

		[Fact]
		public void PlainMemberCannotOpenMemberAdmin()
		{
			var m = SiteClient.Member();
			m.Get(Page("useradm.aspx"));
			Assert.Contains("eventpage.aspx?code=18", m.Url);
			Assert.Contains("本功能仅对版主开放", m.Html);
		}

		[Fact]
		public void MergeMovesMessagesToTheOtherMember()
		{
			var from = SiteClient.Member();
			var to = SiteClient.Member();
			int msgid = from.PostMessage("合并前的留言");
			var mod = Moderator();
			// A bare GET without the token leaves the message with its old author.
			mod.Get(Page("usermigrate.aspx?from=") + from.UserId + "&to=" + to.UserId);
			Assert.Equal(from.UserId, Db.MyExecuteScalar("select postuid from " + P + "_msgboard where msgid=" + msgid));
			mod.Follow("usermigrate\\.aspx\\?from=" + from.UserId + "&to=" + to.UserId);
			// Following the page's link moves the message to the other member and removes the
			// source member.
			Assert.Equal(to.UserId, Db.MyExecuteScalar("select postuid from " + P + "_msgboard where msgid=" + msgid));
			Assert.Equal(0, Db.MyExecuteScalar("select count(*) from " + P + "_user where userid=" + from.UserId));
			Assert.Contains("合并成员（" + from.Nick + "（id:" + from.UserId + "））相关数据（留言:1,", Log(mod));
		}

		[Fact]
		public void MergingAModeratorIsRefused()
		{
			var mod = Moderator();
			var other = SiteClient.Member();
			mod.Get(Page("usermigrate.aspx?from=") + mod.UserId);
			// A moderator as the source member is refused and keeps their row.
			mod.Follow("usermigrate\\.aspx\\?from=" + mod.UserId + "&to=" + other.UserId);
			Assert.Contains("此成员是版主,禁止操作", mod.Html);
			Assert.Equal(1, Db.MyExecuteScalar("select count(*) from " + P + "_user where userid=" + mod.UserId));
		}

		[Fact]
		public void NewGateQuestionIsAskedAtLogin()
		{
			var mod = Moderator();
			// Six hex digits make this run's question and answer unique.
			string id = Guid.NewGuid().ToString("N").Substring(0, 6);
			mod.Get(Page("setentguard.aspx"));
			try
			{
				// the usual answer stays valid so that other visitors keep getting in
				mod.PostBack("txtReg", "txtQuestion", "班长姓什么" + id, "txtAnswer1", "王" + id,
					"txtAnswer2", SiteClient.GateAnswer, "txtComment", "一个字");
				Assert.Contains("门禁设置成功", mod.Html);
				// A client without cookies meets the new question at login.
				var visitor = new SiteClient();
				Assert.Contains("班长姓什么" + id, visitor.Get("login.aspx"));
				visitor.PostBack("btnGo", "txtAnswer", "王" + id);
				Assert.DoesNotContain("login.aspx", visitor.Url);
				Assert.Contains("更新门禁问答（问:班长姓什么" + id, Log(mod));
			}
			finally
			{
				// Clears every _entguard row whether or not the assertions passed.
				Db.MyExecuteNonQuery("delete " + P + "_entguard");
			}
		}

		[Fact]
		public void FormerModeratorCannotSaveGateQuestion()
		{
			var mod = SiteClient.Member();
			var first = SiteClient.Member().MakeModerator();
			string insert = " insert into " + P + "_election (candiuid,voteuid,votetime) values (";
			// The first moderator gets a third vote and this member two, making this member the
			// second of two moderators.
			Db.MyExecuteNonQuery(insert + first.UserId + ",-3,getdate())" + insert + mod.UserId + ",-1,getdate())" + insert + mod.UserId + ",-2,getdate())");
			mod.Get(Page("setentguard.aspx"));	// the second of two moderators
			// The votes are withdrawn after the form loads, so the save must check the rank again
			// when it is posted.
			Db.MyExecuteNonQuery("delete " + P + "_election where candiuid=" + mod.UserId);
			try
			{
				mod.PostBack("txtReg", "txtQuestion", "谁是班长", "txtAnswer1", "王", "txtAnswer2", SiteClient.GateAnswer, "txtComment", "一个字");
				Assert.Contains("eventpage.aspx?code=18", mod.Url);
				// The save is refused with eventpage code 18 and no gate row is written.
				Assert.Equal(0, Db.MyExecuteScalar("select count(*) from " + P + "_entguard"));
			}
			finally
			{
				Db.MyExecuteNonQuery("delete " + P + "_entguard");
			}
		}

		[Fact]
		public void LogSortsOldestFirst()
		{
			var m = SiteClient.Member();
			string id = Guid.NewGuid().ToString("N").Substring(0, 6);
			string insert = " insert into " + P + "_admlog (admlog,loguid,loguser,logtime) values (";
			// Old rows before 2001 are removed, so this test's row dated 2000-01-01 is the oldest
			// in the log.
			Db.MyExecuteNonQuery("delete " + P + "_admlog where logtime<'2001-01-01'"
				+ insert + "'最早" + id + "'," + m.UserId + ",'" + m.Nick + "','2000-01-01')"
				+ insert + "'最新" + id + "'," + m.UserId + ",'" + m.Nick + "',getdate())");
			// The default order puts the newest entry in the first row, whose last cell this
			// pattern matches.
			Assert.Contains("<td>最新" + id + "</td>", Regex.Match(Log(m), "<td>[^<]*</td>\\s*</tr>").Value);
			// Ordering type 2 brings this test's oldest entry to the first row.
			m.PostBack("target:ddlOrdertype", "ddlOrdertype", "2");
			Assert.Contains("<td>最早" + id + "</td>", Regex.Match(m.Html, "<td>[^<]*</td>\\s*</tr>").Value);
		}

		[Fact]
		public void MemberQuitsCandidacyOutsideElectionDay()
		{
			// Makes sure today is not election day and puts the setting back when disposed.
			using (new ElectionDay(false))
			{
				var m = SiteClient.Member();
				m.Get(Page("election.aspx"));
				// The op=2 link for oneself (vuid=0) quits the candidacy, setting usertype 0 and
				// offering the link to return.
				m.Follow("election\\.aspx\\?uid=" + m.UserId + "&vuid=0&op=2");
				Assert.Equal(0, Db.MyExecuteScalar("select usertype from " + P + "_user where userid=" + m.UserId));
				Assert.Contains("title='Return:恢复竞选状态'", m.Html);
			}
		}

		// sets electionday in web.config to today (or away from today) and puts the old value back afterwards;
		// waits each time until the restarted site shows the election-day hint (or not)
		public class ElectionDay : IDisposable
		{
			/// <summary>
			/// saved is set only when the constructor changed the file; Dispose uses it to restore
			/// the old day.
			/// </summary>
			readonly string file, saved;
			readonly bool today;

			public ElectionDay(bool today)
			{
				this.today = today;
				file = Path.Combine(SiteClient.SiteDir, "web.config");
				// DayOfWeek counts Sunday as 0, so Sunday gives (0+6)%7+1 = 7 and Monday gives
				// 7%7+1 = 1.
				int now = ((int)DateTime.Now.DayOfWeek + 6) % 7 + 1;	// Monday=1..Sunday=7
				string text = File.ReadAllText(file);
				string day = Regex.Match(text, "key=\"electionday\" value=\"(\\d)\"").Groups[1].Value;
				// Already in the wanted state: nothing is written, saved stays null and Dispose
				// does nothing.
				if ((day == now.ToString()) == today) return;
				saved = day;
				// Moving away from today picks the next day, wrapping 7 to 1, for example Sunday 7
				// becomes Monday 1.
				Write((today ? now : now % 7 + 1).ToString());
				WaitFor(today);
			}

			public void Dispose()
			{
				if (saved == null) return;
				Write(saved);
				WaitFor(!today);
			}

			// only the one value changes, the rest of the file stays as it is
			void Write(string day)
			{
				// Only the digit inside the electionday attribute is replaced; the rest of
				// web.config is written back unchanged.
				File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "key=\"electionday\" value=\"\\d\"", "key=\"electionday\" value=\"" + day + "\""));
			}

			static void WaitFor(bool electionDay)
			{
				// At most 60 tries, 2 seconds apart, so about two minutes before giving up.
				for (int i = 0; i < 60; i++)
				{
					try { if (SiteClient.Guest().Get(Page("election.aspx")).Contains("今天选举日") == electionDay) return; }
					catch (Exception) { }	// still restarting
					Thread.Sleep(2000);
				}
				throw new TimeoutException("the site did not take the new electionday");
			}
		}

		/// <summary>
		/// Lets xUnit build the fixture without arguments while still asking for election day.
		/// </summary>
		public class ElectionDayFixture : ElectionDay { public ElectionDayFixture() : base(true) { } }

		// the tests that need today to be election day share one change of web.config
		public class OnElectionDay : IClassFixture<ElectionDayFixture>
		{
			static void Vote(SiteClient voter, SiteClient candidate)
			{
				voter.Get(Page("election.aspx"));
				// Voting follows the page's own op=1 link for this voter and candidate.
				voter.Follow("election\\.aspx\\?uid=" + candidate.UserId + "&vuid=" + voter.UserId + "&op=1");
			}

			static int Votes(SiteClient voter, SiteClient candidate)
			{
				return Db.MyExecuteScalar("select count(*) from " + P + "_election where voteuid=" + voter.UserId + " and candiuid=" + candidate.UserId);
			}

			// a vote cast days ago (as it would stand from an earlier election)
			static void OldVote(SiteClient voter, SiteClient candidate)
			{
				// The vote is dated five days back, as yyyy-MM-dd.
				Db.MyExecuteNonQuery("insert into " + P + "_election (candiuid,voteuid,votetime) values (" + candidate.UserId + ","
					+ voter.UserId + ",'" + DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd") + "')");
			}

			[Fact]
			public void TwoVotesMakeAModerator()
			{
				// Clearing every vote leaves c's two votes as the only ones counted.
				Db.MyExecuteNonQuery("delete " + P + "_election");
				var c = SiteClient.Member();
				var v1 = SiteClient.Member();
				var v2 = SiteClient.Member();
				// Without the token, the bare link casts no vote.
				v1.Get(Page("election.aspx?uid=" + c.UserId + "&vuid=" + v1.UserId + "&op=1"));
				Assert.Equal(0, Votes(v1, c));
				Vote(v1, c);
				Assert.DoesNotContain("<span class='text-banzhu1'>" + c.Nick + "</span>", v1.Html);
				Vote(v2, c);
				// The second vote marks c as moderator on the election page.
				Assert.Contains("<span class='text-banzhu1'>" + c.Nick + "</span>", v2.Html);
			}

			[Fact]
			public void ThirdVoteAndEarlyWithdrawalAreRefused()
			{
				var v = SiteClient.Member();
				var a = SiteClient.Member();
				var b = SiteClient.Member();
				var c = SiteClient.Member();
				Vote(v, a);
				Vote(v, b);
				// A third choice is refused, because each voter may choose at most two members.
				v.Follow("election\\.aspx\\?uid=" + c.UserId + "&vuid=" + v.UserId + "&op=1");
				Assert.Contains("每人最多仅能推选两人", v.Html);
				v.Get(Page("election.aspx"));
				// Withdrawing a vote cast in this election period is refused too.
				v.Follow("election\\.aspx\\?uid=" + a.UserId + "&vuid=" + v.UserId + "&op=0");
				Assert.Contains("本届选期内不可回收", v.Html);
				Assert.Equal(0, Votes(v, c));
				Assert.Equal(1, Votes(v, a));
			}

			[Fact]
			public void OldVotesForQuittersAreClearedAndOthersWithdrawn()
			{
				var v = SiteClient.Member();
				var quitter = SiteClient.Member();
				var k = SiteClient.Member();
				// usertype 0 is the state a member has after quitting their candidacy.
				Db.MyExecuteNonQuery("update " + P + "_user set usertype=0 where userid=" + quitter.UserId);
				OldVote(v, quitter);
				OldVote(v, k);
				// Loading the election page removes the old vote for the quitter and keeps the old
				// vote for k.
				v.Get(Page("election.aspx"));
				Assert.Equal(0, Votes(v, quitter));
				Assert.Equal(1, Votes(v, k));
				// An old vote, unlike a current one, can be withdrawn.
				v.Follow("election\\.aspx\\?uid=" + k.UserId + "&vuid=" + v.UserId + "&op=0");
				Assert.Equal(0, Votes(v, k));
			}
		}
	}
}
