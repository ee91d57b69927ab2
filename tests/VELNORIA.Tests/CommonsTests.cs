/*
 * Drives the data library's classes end to end, one xUnit fact per area: accounts, books with
 * labels and notes, index lists, regions, stations, groups, forums, messages, managers, complaint
 * and template records, utilities and mail. Each fact appends its own tag to every name, code or
 * filter it uses, so its rows are told apart from others'. The Register, NewBook, NewGroup,
 * NewProvince and NewCity helpers insert through the library's own calls and return the new id,
 * which later calls take as input. Out pulls procedure outputs from a result by reflection, and
 * ReceiveMail runs a one-message SMTP listener while a mail call sends.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using VELNORIA.Commons;
using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// the data library's own calls (VELNORIACommons) as a caller makes them, against the stand-in and PostgreSQL
	public class CommonsTests
	{
		// read the settings before anything goes over the network (see SiteClient)
		static readonly string Smtp = cMyConf.MailSmtpServer;
		/// <summary>
		/// xUnit builds a new instance for every fact, so each fact draws its own tag; lookups by
		/// name, hand-written WHERE texts and counts such as Assert.Single rely on it matching only
		/// that fact's rows.
		/// </summary>
		readonly string tag = SiteClient.Unique("");
		readonly Station st = new Station();

		// a value the call put into its result from the procedure's output parameter
		static object Out(cMyResult r, string key) =>
			((Hashtable)typeof(cMyResult).GetField("mapData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r))[key];

		/// <summary>
		/// Convert.ToInt32 accepts any numeric column type, e.g. a long 3 gives 3. An empty table
		/// throws from the row indexer instead of failing an assertion.
		/// </summary>
		static int Int(DataSet ds, string col, int row = 0) => Convert.ToInt32(ds.Tables[0].Rows[row][col]);

		// registers a member (type 1) or a station (type 2); returns its RegID
		int Register(string name, int type = 1, int status = 1, object city = null)
		{
			var acc = new Account_CommOpts();
			DataRow r = acc.NewAccountRow();
			// RegName is the name plus @example.com and MyFlag the bare name; later lookups go by
			// RegName, and several tests expect the bare name back as a nickname or flag.
			r["RegName"] = name + "@example.com"; r["PWS"] = "pw"; r["MyFlag"] = name;
			r["R_Type"] = type; r["Status"] = status; r["City_ID"] = city ?? DBNull.Value;
			cMyResult res = acc.Register(r, "男", new DateTime(1980, 1, 2), "简介", "联系人", "", "555", "200000", "地址");
			Assert.False(res.HasError, res.Message);
			// Comparing the id read back by RegName with the Reg_ID output checks the output
			// parameter on every registration.
			int id = Int(acc.GetAccountInfo(name + "@example.com"), "RegID");
			Assert.Equal(id, Out(res, "Reg_ID"));
			return id;
		}

		int NewBook(int owner, string cno)
		{
			var b = new Book();
			DataRow r = b.NewBookRow();
			r["Title"] = "书" + cno; r["CNO"] = cno; r["C_Account"] = owner; r["Author"] = "作者";
			cMyResult res = b.RegBook(r);
			Assert.False(res.HasError, res.Message);
			// The unboxing cast needs BID to arrive as an Int32; a long or decimal value would
			// throw InvalidCastException here.
			return (int)Out(res, "BID");
		}

		int NewGroup(int creator, string name)
		{
			var g = new Group();
			DataRow r = g.NewGroupRow();
			r["GName"] = name; r["GDesc"] = "群"; r["MyFlag"] = name; r["C_Account"] = creator;
			Assert.False(g.RegGroup(r).HasError);
			// The id comes from a SearchID lookup with kind "2", not from RegGroup's result, which
			// is only checked for errors.
			return new Common().SearchID("2", name);
		}

		[Fact]
		public void MemberRegistersOnceAndLogsInWithItsPassword()
		{
			var acc = new Account_CommOpts();
			int id = Register("m" + tag);
			DataRow again = acc.NewAccountRow();
			again["RegName"] = "m" + tag + "@example.com"; again["PWS"] = "x"; again["MyFlag"] = "x"; again["R_Type"] = 1; again["Status"] = 1;
			// This row reuses the registered RegName while its other fields differ; the name alone
			// is expected to be rejected as existing.
			Assert.Equal("Employee.ExistEmployee", acc.Register(again, "女", DateTime.Today, "", "", "", "", "", "").ErrorCode);

			cMyResult ok = acc.Login("m" + tag + "@example.com", "", "pw", "127.0.0.9", "");
			Assert.False(ok.HasError);
			Assert.Equal(id, ((cMyUserSession)ok.ReturnObject).AccountID);
			Assert.Equal("127.0.0.9", acc.GetAccountInfo("m" + tag + "@example.com").Tables[0].Rows[0]["Login_IP"]);
			// "PW" differs from the registered "pw" only in case, so password checks are expected
			// to be case-sensitive.
			Assert.Equal("Account.InvalidatePassword", acc.Login("m" + tag + "@example.com", "", "PW", "", "").ErrorCode);
			Assert.Equal("Account.NotExistAccount", acc.Login("none" + tag, "", "pw", "", "").ErrorCode);
			Register("p" + tag, 1, 0);
			Assert.Equal("Account.Approving", acc.Login("p" + tag + "@example.com", "", "pw", "", "").ErrorCode);
		}

		[Fact]
		public void MemberChangesProfileAndPasswords()
		{
			var acc = new Account_CommOpts();
			int id = Register("e" + tag);
			Assert.False(acc.SaveAccountInfo(id, "e" + tag + "@example.com", "新昵称", "http://h", "自我介绍", "问题", "答案", 0).HasError);
			Assert.Equal("新昵称", acc.GetUserDetail(id).Tables[0].Rows[0]["NickName"]);
			// The stored answer is "答案"; with a space on each side it is still expected to find
			// the account.
			Assert.Equal(id, acc.CheckRegInfo("e" + tag + "@example.com", " 答案 "));
			Assert.False(acc.ChangePassword(id, "pw2").HasError);
			Assert.False(acc.Login("e" + tag + "@example.com", "", "pw2", "", "").HasError);
			// the account's own password (Account_Info) checks the old one first
			Assert.Equal("Employee.IncorrectPassword", acc.ChangePassword(id, -1, true, "bad", "pw3").ErrorCode);
			// The old password accepted here is still "pw" although the login password became
			// "pw2" above, so the two overloads are expected to change different passwords.
			Assert.False(acc.ChangePassword(id, -1, true, "pw", "pw3").HasError);
			Assert.False(acc.ChangeAccountSafe(id, -1, 1, "127.0.0.1", 0, "").HasError);
		}

		[Fact]
		public void AdminUserIsAddedOnceLogsInAndIsLogged()
		{
			var adm = new AdminUser_Opts();
			DataRow r = adm.NewAdminUserRow();
			r["Admin_Name"] = "a" + tag; r["Admin_Password"] = "pw"; r["Real_Name"] = "管理员";
			r["Admin_Status"] = 0; r["Is_SysAdmin"] = false; r["Is_IP_Limit"] = false;
			cMyResult res = adm.Insert(r);
			Assert.False(res.HasError, res.Message);
			DataRow row = adm.GetAdminUserInfo("a" + tag).Tables[0].Rows[0];
			Assert.Equal(row["Admin_ID"], Out(res, "Admin_ID"));
			Assert.Equal("AdminUser.ExistUser", adm.Insert(r).ErrorCode);

			var session = (cMyUserSession)adm.Login("a" + tag, "pw", "10.0.0.5", "").ReturnObject;
			Assert.Equal("a" + tag, session.Account);
			Assert.Equal(row["Admin_ID"], session.AccountID);
			Assert.Equal("AdminUser.IncorrectPassword", adm.Login("a" + tag, "bad", "10.0.0.5", "").ErrorCode);
			// One good and one failed login came before, so a count of 1 means only successful
			// logins are counted.
			Assert.Equal(1, Int(adm.GetAdminUserInfo("a" + tag), "Login_Count"));
			// limited to a range that leaves the address out
			row["Is_IP_Limit"] = true; row["Limit_IPs"] = "10.0.0.1-10.0.0.4";
			Assert.False(adm.Update(row).HasError);
			Assert.Equal("AdminUser.Locked", adm.Login("a" + tag, "pw", "10.0.0.5", "").ErrorCode);
			// a list that is no address range lets no address in
			row["Limit_IPs"] = "10.0.0";
			Assert.False(adm.Update(row).HasError);
			Assert.Equal("AdminUser.Locked", adm.Login("a" + tag, "pw", "10.0.0.5", "").ErrorCode);

			Assert.True(adm.WriteLog((int)row["Admin_ID"], "F" + tag, "10.0.0.5", "日志"));
			Assert.Equal("a" + tag, adm.GetLogList("Admin_Log.Cat_FCode='F" + tag + "'").Tables[0].Rows[0]["Admin_Name"]);
			Assert.Equal("可用", adm.GetAdminUserList("Admin_Name='a" + tag + "'").Tables[0].Rows[0]["Admin_Status_Name"]);
			// The maclist row is written with raw SQL through an Account object; CheckMacAddress
			// must find it and miss the address that differs in 12 for 11.
			new Account().MyExecuteNonQuery("insert into maclist (macadd) values ('00-11-" + tag + "')");
			Assert.True(adm.CheckMacAddress("00-11-" + tag));
			Assert.False(adm.CheckMacAddress("00-12-" + tag));
			adm.Delete("a" + tag);
			Assert.Equal("AdminUser.NotExistAccount", adm.ChangePassword("a" + tag, false, "", "x").ErrorCode);
		}

		[Fact]
		public void BookIsRegisteredOnceAndReadBack()
		{
			var b = new Book();
			int owner = Register("b" + tag);
			string cno = b.GetBookNo();
			// The number must be seven digits; the tag is appended before use so this test's CNO
			// carries it.
			Assert.Matches("^[0-9]{7}$", cno);
			int bid = NewBook(owner, cno + tag);
			DataRow again = b.NewBookRow();
			again["Title"] = "x"; again["CNO"] = cno + tag; again["C_Account"] = owner;
			// Reusing the CNO is expected to fail with the duplicate-number message rather than an
			// error code.
			Assert.Equal("存在相同的漂流号码", b.RegBook(again).Message);

			DataRow got = b.GetBookInfo(cno + tag, -1).Tables[0].Rows[0];
			Assert.Equal(bid, got["BID"]);
			Assert.Equal("b" + tag, got["c_nickname"]);
			got["Title"] = "新书名";
			Assert.False(b.UpdateBook(got).HasError);
			Assert.Equal("新书名", b.GetOneBookInfo(bid).Tables[0].Rows[0]["Title"]);
			// The paged list is expected to put the total row count in Column1; the owner has
			// exactly one book, hence 1.
			Assert.Equal(1, Int(b.GetMyBookList("*", "book_info", "c_account=" + owner, "bid", "", "desc", 10, 1, 1), "Column1"));
		}

		[Fact]
		public void BookLabelsAndFiguresAreKept()
		{
			var b = new Book();
			int bid = NewBook(Register("l" + tag), "L" + tag);
			Assert.False(b.UpdateLable(bid, new[] { "诗" + tag, " ", "文" + tag }).HasError);
			// Of the three labels, the blank one is expected to be dropped, leaving 2 rows.
			Assert.Equal(2, b.GetRemarkBookList("book_info.bid=" + bid, 0).Tables[0].Rows.Count);
			Assert.Contains(b.GetRemark().Tables[0].Select("Remark='诗" + tag + "'"), x => Convert.ToInt32(x["cnt"]) == 1);
			Assert.False(b.UpdateBookExtend(bid).HasError);
			Assert.Equal(3, b.GetBookExtendInfo(bid.ToString()).Tables[0].Rows.Count);
		}

		[Fact]
		public void NotesRequestAndPassTheBookOn()
		{
			var b = new Book();
			var n = new Note();
			int owner = Register("o" + tag), reader = Register("r" + tag);
			int bid = NewBook(owner, "N" + tag);
			// The fifth argument is 1 here and 2 below: 1 should put the reader on the waiting
			// list, and 2 should clear it and make the reader the holder GetNavInfo shows.
			Assert.True(n.NewNote(bid, reader, "求书", "想读", 1, 0));
			Assert.Equal(1, b.GetWaitingList(bid.ToString(), 10).Tables[0].Rows.Count);
			Assert.True(n.NewNote(bid, reader, "收到", "谢谢", 2, 0));
			Assert.Empty(b.GetWaitingList(bid.ToString(), 10).Tables[0].Rows);
			Assert.Equal("r" + tag, b.GetNavInfo(bid).Tables[0].Rows[0]["b_name"]);

			int nid = Int(b.GetHistoryList(bid.ToString(), 10), "NID");
			Assert.True(n.NewFeedBack(nid, owner, "好书"));
			Assert.True(n.NoteEdit(nid, "改过"));
			DataRow note = n.GetNoteDetail(nid).Tables[0].Rows[0];
			// Assert.Equal with a boxed column compares objects, so the column must come back as
			// an Int32; a long 1 would not equal the int 1.
			Assert.Equal(1, note["Backcount"]);
			Assert.Equal("改过", note["Content"]);
			Assert.Equal("好书", n.GetFeedbackList(bid, nid).Tables[0].Rows[0]["RDesc"]);
		}

		[Fact]
		public void IndexListsTheNewestBooksAndPassings()
		{
			var ix = new Index();
			int owner = Register("i" + tag);
			int other = NewBook(owner, "J" + tag), bid = NewBook(owner, "I" + tag);
			new Note().NewNote(other, owner, "转", "漂", 2, 0);
			new Note().NewNote(bid, owner, "转", "漂", 2, 0);
			// bid was created after other, so as both the newest book and the newest passing it
			// must head each one-row list.
			Assert.Equal(bid, Int(ix.GetNewBook(DateTime.Now, 1), "BID"));
			Assert.Equal(bid, Int(ix.GetCaughtInfo("", 1), "bid"));
			// Filters are raw SQL fragments starting with " and "; limited to other, the list must
			// hold exactly one row even with a limit of 5.
			Assert.Equal(other, Int(ix.GetCaughtInfo(" and b.bid=" + other, 5), "bid"));
			Assert.Single(ix.GetCaughtInfo(" and b.bid=" + other, 5).Tables[0].Rows);
			Assert.Single(new Book().GetTopnum(1).Tables[0].Rows);
			Assert.Single(ix.GetNoteInfo(" and Note_Info.BID=" + bid, 5).Tables[0].Rows);
			NewGroup(owner, "ig" + tag);
			Assert.NotEmpty(ix.GetGroupTop(DateTime.Now, 1).Tables[0].Rows);
			Register("is" + tag, 2);
			Assert.NotEmpty(ix.GetStationTop(DateTime.Now, 1).Tables[0].Rows);
		}

		int NewProvince(Regn_CommOpts rg, string name, out cMyResult res)
		{
			DataRow p = rg.NewProvinceRow();
			p["Province_Name"] = name; p["Province_Code"] = tag; p["List_Order"] = 0; p["Status"] = 0;
			res = rg.InsertProvince(p);
			// The id is looked up by name even when the insert failed, so for a duplicate name it
			// returns the first province's id while res carries the error.
			return Int(rg.GetProvinceList("Province_Name='" + name + "'"), "Province_ID");
		}

		int NewCity(Regn_CommOpts rg, int prov, string name, out cMyResult res)
		{
			DataRow c = rg.NewCityRow();
			c["Province_ID"] = prov; c["City_Name"] = name; c["List_Order"] = 0; c["Status"] = 0;
			res = rg.InsertCity(c);
			return res.HasError ? -1 : (int)Out(res, "City_ID");
		}

		[Fact]
		public void ProvincesAndCitiesAreAddedOnceAndDeletedWhenUnused()
		{
			var rg = new Regn_CommOpts();
			cMyResult res;
			int prov = NewProvince(rg, "省" + tag, out res);
			Assert.Equal(prov, Out(res, "Province_ID"));
			NewProvince(rg, "省" + tag, out res);
			Assert.Equal("Province.ExistProvince", res.ErrorCode);
			int used = NewCity(rg, prov, "甲" + tag, out res), free = NewCity(rg, prov, "乙" + tag, out res);
			NewCity(rg, prov, "甲" + tag, out res);
			// A second city with the same name in the same province must be refused with this
			// message.
			Assert.Equal("已经存在该城市", res.Message);
			Assert.Equal("乙" + tag, rg.GetCityName(free));
			Assert.False(rg.UpdateCity(free, "丙" + tag, 1, 0).HasError);
			Assert.Equal(2, rg.GetCityList(prov).Tables[0].Rows.Count);

			Register("c" + tag, 1, 1, used);
			// Pointing a member's City_ID at used blocks deleting that city, and any remaining
			// city blocks deleting the province.
			Assert.Equal("有地方在使用，不能删除", rg.DeleteCity(used).Message);
			Assert.Equal("有城市，不能删除", rg.DeleteProvince(prov).Message);
			Assert.False(rg.DeleteCity(free).HasError);
			// A deleted city's name reads back as an empty string.
			Assert.Equal("", rg.GetCityName(free));

			// a province whose forum has posts
			int other = NewProvince(rg, "论" + tag, out res);
			// Each province is expected to have a forum whose TID NewForum posts under; a single
			// post there blocks deleting a province that has no cities.
			int tid = Int(rg.GetProvinceInfo(other), "TID");
			Assert.False(new Forum().NewForum(tid, Register("f" + tag), "帖", "内容").HasError);
			Assert.Equal("有地方在使用，不能删除", rg.DeleteProvince(other).Message);
			int empty = NewProvince(rg, "空" + tag, out res);
			Assert.False(rg.DeleteProvince(empty).HasError);
			Assert.Equal("", rg.GetProvinceName(empty));
		}

		[Fact]
		public void CityIsRegisteredOnceAndMembersMove()
		{
			var city = new City();
			var rg = new Regn_CommOpts();
			cMyResult res;
			int prov = NewProvince(rg, "城" + tag, out res);
			DataRow r = city.NewCityRow();
			r["City_Name"] = "市" + tag; r["Province_ID"] = prov; r["Create_Account"] = 0;
			res = city.RegCity(r);
			Assert.False(res.HasError, res.Message);
			int cid = (int)Out(res, "CID");
			Assert.Equal("存在相同的城市", city.RegCity(r).Message);
			Assert.Equal("城" + tag, city.GetCityInfo(cid).Tables[0].Rows[0]["province_name"]);

			// The count is read right before one registration and must rise by exactly one, so
			// registrations made elsewhere in between would break it.
			int before = city.CityUCnt();
			int m = Register("mv" + tag);
			Assert.Equal(before + 1, city.CityUCnt());
			Assert.False(city.ChangeCity(m, cid).HasError);
			Assert.Equal(m, Int(city.GetNewJoinAccount(5, 5, cid), "RegID"));
			Assert.False(new Forum().NewForum(Int(city.GetCityInfo(cid), "TID"), m, "城事", "").HasError);
			Assert.Equal("城事", city.GetForumInfo(5, 5, cid).Tables[0].Rows[0]["Title"]);
		}

		[Fact]
		public void StationCornersAndMembers()
		{
			int sid = Register("s" + tag, 2);
			// Kind "1" of SearchID is expected to find the station by its bare name and return the
			// same RegID.
			Assert.Equal(sid, new Common().SearchID("1", "s" + tag));
			DataRow c = st.NewCornerpRow();
			c["SID"] = sid; c["CName"] = "角" + tag; c["Tel"] = "1"; c["C_Account"] = sid;
			cMyResult res = st.RegCorner(c);
			Assert.False(res.HasError, res.Message);
			Assert.Equal("存在相同的角名称", st.RegCorner(c).Message);
			DataRow got = st.GetCornerInfo(5, sid).Tables[0].Rows[0];
			Assert.Equal(Out(res, "CID"), got["CID"]);
			got["Address"] = "新址";
			Assert.False(st.UpdateCornerInfo(got).HasError);
			Assert.Equal("新址", st.GetCornerInfo((int)got["CID"]).Tables[0].Rows[0]["Address"]);

			int m = Register("sm" + tag);
			Assert.True(st.JoinStation(m, sid));
			// StationUCnt reads 1 after the join and 0 after leaving, so the station's own account
			// is not counted.
			Assert.Equal(1, st.StationUCnt(sid));
			Assert.Equal(m, Int(st.GetStationAccount(5, sid), "regid"));
			Assert.True(st.OutStation(m, sid));
			Assert.Equal(0, st.StationUCnt(sid));
			DataRow info = st.GetStationInfo("s" + tag, 0).Tables[0].Rows[0];
			info["Tel"] = "999";
			Assert.False(st.UpdateStationInfo(info, "问", "答").HasError);
			Assert.Equal("999", st.GetStationInfo(sid).Tables[0].Rows[0]["Tel"]);
		}

		[Fact]
		public void GroupIsRegisteredOnceAndTakesMembers()
		{
			var g = new Group();
			int creator = Register("g" + tag);
			int gid = NewGroup(creator, "群" + tag);
			DataRow again = g.NewGroupRow();
			again["GName"] = "群" + tag; again["C_Account"] = creator;
			// A row carrying only a reused name and creator is refused with the duplicate-name
			// message.
			Assert.Equal("存在相同的群名称", g.RegGroup(again).Message);
			Assert.Equal("g" + tag, g.GetGroupInfo(gid).Tables[0].Rows[0]["nickname"]);
			Assert.Equal(gid, Int(g.GetActivityGroup(1), "gid"));
			Assert.True(g.JoinGroup(creator, gid));
			// Joining twice succeeds both times, yet GroupUCnt stays 1, so a repeat join adds no
			// second membership.
			Assert.True(g.JoinGroup(creator, gid));
			Assert.Equal(1, g.GroupUCnt(gid));
			Assert.Equal(creator, Int(g.GetGroupAccount(5, gid), "regid"));
			Assert.True(g.OutGroup(creator, gid));
			Assert.Equal(0, g.GroupUCnt(gid));
			// a member's own shelf whose owner id is the group's id is no group shelf
			new Book().MyExecuteNonQuery("insert into shelf_info (stype,bloneid) values (1," + gid + ") insert into book_shelf_rel (sid,bid) values ((select max(sid) from shelf_info),"
				+ NewBook(creator, "G" + tag) + ")");
			Assert.Empty(g.GetGroupShelf(5, gid).Tables[0].Rows);
		}

		[Fact]
		public void ForumListPagesCountsAndReplies()
		{
			var f = new Forum();
			int m = Register("fo" + tag);
			int gid = NewGroup(m, "坛" + tag), tid = Int(new Group().GetGroupInfo(gid), "TID");
			for (int i = 1; i <= 3; i++) f.NewForum(tid, m, tag + i, "内容" + i);
			// Unlike the other filters, this WHERE text doubles its quotes; the GetForumList calls
			// below are expected to match exactly this test's three posts with it.
			string where = "Title like ''" + tag + "%''";
			Assert.Equal(3, Int(f.GetForumList("*", 2, 1, 1, 0, where), "Column1"));
			Assert.Equal(3, new City().GetForumInfo(5, 3, gid).Tables[0].Rows.Count);
			DataTable page = f.GetForumList("FID,Title", 2, 2, 0, 1, where).Tables[0];
			// This page is expected to hold only the third post, tag+3; Assert.Single fails on
			// zero or several rows.
			Assert.Equal(tag + 3, ((DataRow)Assert.Single(page.Rows))["Title"]);
			int fid = Int(f.GetForumList("FID", 1, 1, 0, 0, where), "FID");
			Assert.False(f.NewFeedBack(fid, m, "回复").HasError);
			Assert.Equal("回复", f.GetFeedbackList(fid.ToString()).Tables[0].Rows[0]["Content"]);
			Assert.Equal(1, f.GetForumDetail(fid.ToString()).Tables[0].Rows[0]["Backcount"]);
			// One reply to one post in the group's forum makes the group's feedback count 1.
			Assert.Equal(1, new Group().GroupFBCnt(gid));
			Assert.False(f.UpdateForumStatus(fid, 1).HasError);
			// Status 1 is expected to drop the post from the list, leaving 2 of the 3.
			Assert.Equal(2, Int(f.GetForumList("*", 2, 1, 1, 0, where), "Column1"));
		}

		[Fact]
		public void PrivateMessageIsSentReadAndDeleted()
		{
			var msg = new Message();
			int from = Register("mf" + tag), to = Register("mt" + tag);
			Assert.False(msg.CheckBox(from, to).HasError);
			Assert.True(msg.CheckBox(from, -1).HasError);
			Assert.False(msg.MessageSend(to, from, "你好", "内容").HasError);
			DataRow inbox = msg.GetMessageList(to.ToString()).Tables[0].Rows[0];
			Assert.Equal("mf" + tag, inbox["myflag"]);
			Assert.Equal("mt" + tag, msg.GetSendMessageList(from.ToString()).Tables[0].Rows[0]["myflag"]);
			int mid = (int)inbox["MID"];
			// Shown to the sender, the message yields no rows; only the recipient gets it.
			Assert.Empty(msg.MessageShow(mid, from, 0).Tables[0].Rows);
			msg.MessageStatus(mid.ToString());
			Assert.Equal(1, msg.MessageShow(mid, to, 0).Tables[0].Rows[0]["Status"]);
			Assert.False(msg.DelMessage(mid.ToString()).HasError);
			Assert.Empty(msg.GetMessageList(to.ToString()).Tables[0].Rows);

			Assert.True(msg.FriendAdd(from.ToString(), to.ToString()));
			Assert.Equal(to, Int(msg.Friend(from.ToString(), "NickName"), "FriendAccount"));
		}

		[Fact]
		public void ManagerIsAppointedAndBlacklisted()
		{
			var cm = new Common();
			int sid = Register("ms" + tag, 2), m = Register("mm" + tag);
			Assert.False(cm.AppointMgr(1, sid, m, 1).HasError);
			// Kind 1 targets a station; the last argument 1 makes m an admin, while 0 in the group
			// part must still leave the creator as manager.
			Assert.True(st.GetStationAdmin(sid, m));
			Assert.False(cm.AddManageAdmin(1, sid, m).HasError);
			Assert.Equal(1, st.StationUCnt(sid));
			Assert.False(cm.PlaceonBlacklist(1, sid, m, 1).HasError);
			Assert.False(st.GetStationAdmin(sid, m));
			// Blacklisting with 1 must drop m as admin and member and add one station_blacklist
			// row; 0 removes that row again.
			Assert.Equal(0, st.StationUCnt(sid));
			// The boxed scalar must be an Int32 1 for Assert.Equal to pass.
			Assert.Equal(1, st.MyExecuteScalar("select count(*) from station_blacklist where sid=" + sid + " and accountid=" + m));
			Assert.False(cm.PlaceonBlacklist(1, sid, m, 0).HasError);
			Assert.Equal(0, st.MyExecuteScalar("select count(*) from station_blacklist where sid=" + sid));

			// a group's creator stays its manager
			int gid = NewGroup(m, "管" + tag);
			cm.AddManageAdmin(2, gid, m);
			Assert.False(cm.AppointMgr(2, gid, m, 0).HasError);
			Assert.True(new Group().GetGroupAdmin(gid, m));
		}

		[Fact]
		public void LodgeRecordIsAddedReadEditedAndDeleted()
		{
			// The record is read back by the id that List finds through the tagged orderid.
			var l = new lodge { orderid = tag, linkman = "张三", email = "z@example.com", content = "投诉内容", checker = 0 };
			l.Add();
			DataRowView row = lodge.List("orderid='" + tag + "'", "")[0];
			var got = new lodge((int)row["id"]);
			Assert.Equal("投诉内容", got.content);
			got.status = 1; got.result = "已处理";
			got.Edit();
			Assert.Equal("已处理", new lodge(got.id).result);
			got.Delete();
			Assert.Equal(0, lodge.List("orderid='" + tag + "'", "").Count);
		}

		[Fact]
		public void TemplateIsAddedOnceEditedAndFilled()
		{
			var t = new Templates { Temp_name = "模板" + tag, Temp_desc = "密码：<{$newpwd}>" };
			t.Add();
			// Assert.Throws demands exactly System.Exception, so a second Add with the same name
			// must throw that type and not a subclass.
			Assert.Throws<Exception>(() => t.Add());
			var got = new Templates((int)Templates.List("Temp_name='模板" + tag + "'", "")[0]["Temp_id"]);
			got.Temp_desc += "。";
			got.Edit();
			var again = new Templates(got.Temp_id);
			again.SetValue("<{$newpwd}>", "123");
			// SetValue fills the placeholder in the edited text, so "密码：<{$newpwd}>。" becomes
			// "密码：123。".
			Assert.Equal("密码：123。", again.GetText());
			again.Delete();
			Assert.Equal(0, Templates.List("Temp_name='模板" + tag + "'", "").Count);
		}

		[Fact]
		public void UtilitiesBindProvincesAndSaveCodes()
		{
			cMyResult res;
			NewProvince(new Regn_CommOpts(), "绑" + tag, out res);
			var list = new DropDownList();
			Utilities.BindProvinceData(list);
			Assert.Equal("-请选择省-", list.Items[0].Text);
			Assert.NotNull(list.Items.FindByText("绑" + tag));

			// A random type from 100000 up makes a clash with codes already stored unlikely.
			int type = new Random().Next(100000, int.MaxValue);
			Assert.False(Utilities.SaveComCode(new ComCode(type, 1, "甲")).HasError);
			// Saving the same type and code twice is expected to replace the name, so "乙" is read
			// back.
			Assert.False(Utilities.SaveComCode(new ComCode(type, 1, "乙")).HasError);
			Assert.Equal("乙", Utilities.GetComCode(type, 1).CodeName);
			Utilities.BindComCodeData(list, type, true, "全部", "-1");
			// Two items: the "全部" entry requested by the true argument plus the one code of this
			// type.
			Assert.Equal(2, list.Items.Count);
			Assert.Throws<ArgumentOutOfRangeException>(() => Utilities.TestImgPictureFileName("a.exe"));
		}

		// a minimal SMTP server on the configured loopback port: takes one message and returns the session's text,
		// a base64 body decoded
		static string ReceiveMail(Action send)
		{
			// Smtp holds host:port; the listener starts before send runs, so the mail call finds a
			// port to connect to.
			string[] hp = Smtp.Split(':');
			var listener = new TcpListener(IPAddress.Parse(hp[0]), int.Parse(hp[1]));
			listener.Start();
			try
			{
				var got = Task.Run(() =>
				{
					using (var c = listener.AcceptTcpClient())
					{
						var r = new StreamReader(c.GetStream(), Encoding.ASCII);
						var w = new StreamWriter(c.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
						var text = new StringBuilder();
						string body = null;
						bool data = false;
						w.WriteLine("220 test");
						// Commands before DATA are logged and answered 250, and DATA gets 354.
						// After it, header lines are logged up to the first blank line, then body
						// lines are joined without separators up to the lone ".", which keeps a
						// base64 body decodable.
						for (string line; (line = r.ReadLine()) != null && line != "."; )
							if (body != null) body += line;
							else if (data && line == "") body = "";
							else
							{
								text.Append(line).Append('\n');
								if (data) continue;
								data = line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase);
								w.WriteLine(data ? "354 go" : "250 ok");
							}
						// 250 accepts the message; the client's next line is read unchecked, and
						// 221 closes the session.
						w.WriteLine("250 ok");
						r.ReadLine();
						w.WriteLine("221 bye");
						bool b64 = text.ToString().Contains("Content-Transfer-Encoding: base64");
						return text + (b64 ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : body);
					}
				});
				send();
				// The mail must arrive within 10 seconds; the finally block stops the listener, so
				// the port is free for the next call.
				Assert.True(got.Wait(10000), "no mail arrived");
				return got.Result;
			}
			finally { listener.Stop(); }
		}

		[Fact]
		public void WebMailReachesTheSmtpServer()
		{
			var res = new cMyResult();
			string text = ReceiveMail(() => new Mailing().SendWebMail("to" + tag + "@example.com", "subject " + tag, "line one\nline two", res));
			Assert.False(res.HasError, res.Message);
			Assert.Contains("RCPT TO:<to" + tag + "@example.com>", text);
			Assert.Contains("MAIL FROM:<" + cMyConf.WebmasterEmail + ">", text);
			Assert.Contains("line one<br>line two", text);
			// a server that does not answer
			Assert.False(new Mailing().Send("", "", "127.0.0.1:1", "a@example.com", "b@example.com", "s", "", "c", false, res));
			Assert.True(res.HasError);
		}

		[Fact]
		public void CommonMailsFillTheirTemplates()
		{
			var cm = new Common();
			cMyResult res = null;
			string text = ReceiveMail(() => res = cm.SendPwdMail("p" + tag + "@example.com", "NEW" + tag));
			Assert.False(res.HasError, res.Message);
			Assert.Contains("NEW" + tag, text);
			// no mail server answers now
			Assert.True(cm.SendPwdMail("p" + tag + "@example.com", "NEW" + tag).HasError);
			text = ReceiveMail(() => res = cm.SendRegConfirmMail("r" + tag + "@example.com", "", "C" + tag));
			// The @ of the address is expected as %40 in the activation link.
			Assert.Contains("reg_activate.aspx?r=r" + tag + "%40example.com&c=C" + tag, text);
			text = ReceiveMail(() => res = cm.SendStationRegSuccessMail("s" + tag + "@example.com", "SP" + tag));
			Assert.Contains("SP" + tag, text);
			ReceiveMail(() => res = cm.SendStationRegFailMail("f" + tag + "@example.com"));
			Assert.False(res.HasError, res.Message);
		}
	}
}
