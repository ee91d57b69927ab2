/*
 * Drives the music hall and glossary pages over HTTP with SiteClient, checking redirect URLs, page
 * text and, where needed, database rows. AddSong registers a song, confirms the eventpage
 * redirect, then finds the song's id in the newest-first list by the play link whose text is the
 * song name. AddWord takes the new word's id straight from the redirect's parm1. Names come from
 * SiteClient.Unique, so each lookup finds only this test's item even with earlier rows still in
 * the shared database.
 */
using System;
using System.Text.RegularExpressions;
using VELNORIA.Commons;
using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// music hall (songlist, regsong, editsong, playsong) and glossary (glossary, regword, wordsource), over HTTP
	public class MusicAndGlossaryTests
	{
		// read before any page is fetched: once System.Web has run, the settings read empty under Mono
		readonly string P = cMyConf.TNamePrefix;

		// adds a song through regsong.aspx and returns its id as the newest-first list links it
		static int AddSong(SiteClient c, string name)
		{
			// The lyric is filled in here; EditedSongShowsNewSinger posts the edit form without
			// one.
			c.Get("regsong.aspx");
			c.PostBack("txtReg", "txtSongname", name, "txtSinger", "歌手甲", "txtUrl", "http://127.0.0.1/a.mp3", "txtLyric", "啦啦");
			// Checking for the code 9 redirect first means a refused save fails here rather than
			// as a missing link below.
			Assert.Contains("eventpage.aspx?code=9", c.Url);
			c.Get("songlist.aspx?otype=2");
			// The name goes into the pattern unescaped, so it must hold no regex metacharacters; a
			// prefix followed by hex digits holds none.
			return int.Parse(Regex.Match(c.Html, "playsong\\.aspx\\?sid=(\\d+)'\\)>" + name + "<").Groups[1].Value);
		}

		// adds a word through regword.aspx and returns its id from the redirect (eventpage code 12, parm1=wid)
		static int AddWord(SiteClient c, string name)
		{
			c.Get("regword.aspx");
			c.PostBack("txtReg", "txtWordname", name);
			Assert.Contains("eventpage.aspx?code=12", c.Url);
			// The redirect's parm1 is the new wordid.
			return int.Parse(Regex.Match(c.Url, "parm1=(\\d+)").Groups[1].Value);
		}

		[Fact]
		public void AddedSongAppearsInNewestList()
		{
			var c = SiteClient.Member();
			string name = SiteClient.Unique("歌");
			int sid = AddSong(c, name);
			// The newest-first list offers the author a delete link (op=0) for their own song.
			Assert.Contains("songlist.aspx?op=0&sid=" + sid, c.Html);
		}

		[Fact]
		public void SongFormSavesForMembersAlone()
		{
			var m = SiteClient.Member();
			m.Get("regsong.aspx");
			// the same form posted by a guest
			var g = SiteClient.Guest();
			// The guest takes over the member's page and form fields, viewstate included, but
			// keeps its own guest cookies.
			g.Url = m.Url;
			g.Html = m.Html;
			string name = SiteClient.Unique("歌");
			g.PostBack("txtReg", "txtSongname", name, "txtSinger", "歌手甲", "txtUrl", "http://127.0.0.1/a.mp3");
			Assert.Contains("enable.aspx", g.Url);
			// The guest is sent to the login page and no _song row with this name exists.
			Assert.Equal(0, new Account().MyExecuteScalar("select count(*) from " + P + "_song where songname='" + name + "'"));
		}

		[Fact]
		public void PlayingSongAddsListenerAndBecomesRecentlyPlayed()
		{
			string name = SiteClient.Unique("歌");
			int sid = AddSong(SiteClient.Member(), name);
			var listener = SiteClient.Member();
			listener.Get("playsong.aspx?sid=" + sid);
			// The play page embeds the song's URL and names the listener.
			Assert.Contains("src='http://127.0.0.1/a.mp3'", listener.Html);
			Assert.Contains(listener.Nick, listener.Html);
			listener.Get("songlist.aspx");
			// The lazy match with Singleline stops at the first </tr>, so first.Value covers only
			// the top row of the default list.
			var first = Regex.Match(listener.Html, "playsong\\.aspx\\?sid=(\\d+)'\\)>[^<]*</a>.*?</tr>", RegexOptions.Singleline);
			Assert.Equal(sid.ToString(), first.Groups[1].Value);
			// The top row must be this song, with the listener's nick as its latest player.
			Assert.Contains(listener.Nick + "</a>于", first.Value);
		}

		[Fact]
		public void EditedSongShowsNewSinger()
		{
			string name = SiteClient.Unique("歌");
			int sid = AddSong(SiteClient.Member(), name);
			var editor = SiteClient.Member();
			editor.Get("editsong.aspx?sid=" + sid);
			// Any member may edit the song, not only the one who added it.
			editor.PostBack("txtReg", "txtSongname", name + "改", "txtSinger", "歌手乙");
			Assert.EndsWith("songlist.aspx", editor.Url);
			editor.Get("songlist.aspx?otype=2");
			// The renamed song's cell must be followed directly by the cell holding the new
			// singer.
			Assert.Matches(name + "改</a></td>\\s*<td valign=top>歌手乙<", editor.Html);
		}

		[Fact]
		public void ModeratorKillsSong()
		{
			string name = SiteClient.Unique("歌");
			int sid = AddSong(SiteClient.Member(), name);
			var mod = SiteClient.Member().MakeModerator();
			// op=k by a moderator removes the song and redirects to eventpage code 28.
			mod.Get("songlist.aspx?op=k&sid=" + sid);
			Assert.Contains("eventpage.aspx?code=28", mod.Url);
			mod.Get("songlist.aspx?otype=2");
			Assert.DoesNotContain(name, mod.Html);
		}

		[Fact]
		public void PlainMemberCannotDeleteSomeoneElsesSong()
		{
			string name = SiteClient.Unique("歌");
			int sid = AddSong(SiteClient.Member(), name);
			var other = SiteClient.Member();
			// op=0 by a member who is not the author redirects to eventpage code 1 and the song
			// stays listed.
			other.Get("songlist.aspx?op=0&sid=" + sid);
			Assert.Contains("eventpage.aspx?code=1", other.Url);
			other.Get("songlist.aspx?otype=2");
			Assert.Contains(name, other.Html);
		}

		[Fact]
		public void WordLinksAndUnlinksMessage()
		{
			var c = SiteClient.Member();
			string text = SiteClient.Unique("留言");
			int msgid = c.PostMessage(text);
			int wid = AddWord(c, SiteClient.Unique("词"));
			c.Get("wordsource.aspx?op=1&wid=" + wid);
			// btnOn links the message to the word, and the same page then lists the message text.
			c.PostBack("btnOn", "txtMsgid", msgid.ToString());
			Assert.Contains("添加成功!", c.Html);
			Assert.Contains(text, c.Html);
			// btnOff on the same page removes the link, and the text disappears.
			c.PostBack("btnOff", "txtMsgid", msgid.ToString());
			Assert.Contains("删除成功!", c.Html);
			Assert.DoesNotContain(text, c.Html);
		}

		[Fact]
		public void LinkingMissingMessageIsRefused()
		{
			var c = SiteClient.Member();
			int wid = AddWord(c, SiteClient.Unique("词"));
			c.Get("wordsource.aspx?op=1&wid=" + wid);
			// A numeric id with no message behind it and an id that is not a number each get their
			// own refusal.
			c.PostBack("btnOn", "txtMsgid", "9999999");
			Assert.Contains("无此id!", c.Html);
			c.PostBack("btnOn", "txtMsgid", "100001x");
			Assert.Contains("格式错误!", c.Html);
		}

		[Fact]
		public void AuthorDeletesWord()
		{
			var c = SiteClient.Member();
			string name = SiteClient.Unique("词");
			int wid = AddWord(c, name);
			// A bare GET without the token leaves the word in place.
			c.Get("glossary.aspx?op=0&wid=" + wid);	// a link from elsewhere, without the page's token
			Assert.Equal(1, new Account().MyExecuteScalar("select count(*) from " + P + "_glossary where wordid=" + wid));
			// Paging past the end must still render word links.
			c.PostBack("btnGoPage1", "txtGoPage1", "999");
			Assert.Contains("wordsource.aspx?wid=", c.Html);
			// An AutoPostBack post of the ordering list with value 1 must still list this word.
			c.PostBack("target:ddlOrdertype", "ddlOrdertype", "1");
			Assert.Contains(name, c.Html);
			// Clicking the page's own delete link, token included, removes the word and redirects
			// to eventpage code 11.
			c.Follow("glossary\\.aspx\\?op=0&wid=" + wid);
			Assert.Contains("eventpage.aspx?code=11", c.Url);
			c.Get("glossary.aspx");
			Assert.DoesNotContain(name, c.Html);
		}

		[Fact]
		public void GuestCannotAddWord()
		{
			var c = SiteClient.Guest();
			c.Get("regword.aspx");
			// The guest is sent to the login page with frompage naming regword.aspx.
			Assert.Contains("enable.aspx?frompage=regword.aspx", c.Url);
		}
	}
}
