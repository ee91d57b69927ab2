using System;
using System.Data;
using VELNORIA.Commons;
using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// the data access the pages use (Account over SqlClient), against the database the site runs on
	public class DatabaseTests
	{
		readonly Account db = new Account();
		readonly string P = cMyConf.TNamePrefix;

		int NewUser(string name)
		{
			db.MyExecuteNonQuery("insert into " + P + "_user (email,username,pws,usertype,regtime,lastlogin,status,regip) values ('"
				+ name + "@example.com','" + name + "','x',1,getdate(),getdate(),0,'127.0.0.1')");
			return db.MyExecuteScalar("select userid from " + P + "_user where email='" + name + "@example.com'");
		}

		[Fact]
		public void ChineseTextComesBackUnchanged()
		{
			string text = "同学录 " + Guid.NewGuid().ToString("N") + " 丝刊·精华";
			Assert.False(db.MyExecuteNonQuery("insert into " + P + "_admlog (admlog,loguid,loguser,logtime) values ('" + text + "',0,'测试',getdate())").HasError);
			DataSet ds = db.MyExecuteDataset("select admlog,loguser from " + P + "_admlog where admlog='" + text + "'");
			Assert.Equal(text, ds.Tables[0].Rows[0]["admlog"]);
			Assert.Equal("测试", ds.Tables[0].Rows[0]["loguser"]);
		}

		[Fact]
		public void HeaderModeratorQueryGivesTheTwoMostVoted()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			int a = NewUser("a" + tag), b = NewUser("b" + tag);
			NewUser("c" + tag);
			string votes = " delete " + P + "_election";
			for (int i = 0; i < 3; i++) votes += " insert into " + P + "_election (candiuid,voteuid,votetime) values (" + a + "," + (-1 - i) + ",getdate())";
			for (int i = 0; i < 2; i++) votes += " insert into " + P + "_election (candiuid,voteuid,votetime) values (" + b + "," + (-1 - i) + ",getdate())";
			Assert.False(db.MyExecuteNonQuery(votes).HasError);

			// the header's query (Mod/header.ascx.cs), threshold 2, no waiting time
			string sql = " select * from (select top 2 userid,username,usertype,regtime,lastlogin,lastvotetime,isnull(votecnt,0) as vcnt"
				+ " from " + P + "_user u,(select candiuid,count(*) as votecnt,max(votetime) as lastvotetime from " + P + "_election group by candiuid) c"
				+ " where u.userid*=c.candiuid and datediff(hh,regtime,getdate())>=0"
				+ " order by str(1000+isnull(votecnt,0))+convert(varchar(23),(getdate()-lastvotetime),21) desc) a where vcnt>=2";
			DataTable t = db.MyExecuteDataset(sql).Tables[0];
			Assert.Equal(2, t.Rows.Count);
			Assert.Equal(a, int.Parse(t.Rows[0]["userid"].ToString()));
			Assert.Equal(3, Convert.ToInt32(t.Rows[0]["vcnt"]));
			Assert.Equal(b, int.Parse(t.Rows[1]["userid"].ToString()));
			db.MyExecuteNonQuery(" delete " + P + "_election");
		}

		[Fact]
		public void GetMyListCountsAndPagesInBothOrders()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			for (int i = 1; i <= 5; i++)
				db.MyExecuteNonQuery("insert into " + P + "_song (songname,singer,songurl,lyric,postuid,posttime) values ('" + tag + i + "','s','u','l',0,getdate())");
			string filter = "songname like '" + tag + "%'";
			Assert.Equal(5, Convert.ToInt32(db.GetMyList("*", P + "_song", filter, "songname", "myfield", "asc ", 2, 1, 1).Tables[0].Rows[0][0]));
			DataTable asc = db.GetMyList("*", P + "_song", filter, "songname", "myfield", "asc ", 2, 2, 0).Tables[0];
			Assert.Equal(new[] { tag + 3, tag + 4 }, new[] { asc.Rows[0]["songname"], asc.Rows[1]["songname"] });
			DataTable desc = db.GetMyList("*", P + "_song", filter, "songname", "myfield", "desc", 2, 2, 0).Tables[0];
			Assert.Equal(new[] { tag + 3, tag + 2 }, new[] { desc.Rows[0]["songname"], desc.Rows[1]["songname"] });
		}

		[Fact]
		public void BatchGivesOneTablePerSelect()
		{
			DataSet ds = db.MyExecuteDataset("select count(*) as cnt1 from " + P + "_user select getdate() as now select 'x' as cnt3");
			Assert.Equal(3, ds.Tables.Count);
			Assert.IsType<int>(ds.Tables[0].Rows[0]["cnt1"]);
			Assert.IsType<DateTime>(ds.Tables[1].Rows[0]["now"]);
		}

		[Fact]
		public void FailingStatementReportsTheServerMessage()
		{
			cMyResult r = db.MyExecuteNonQuery("insert into " + P + "_nosuchtable (x) values (1)");
			Assert.True(r.HasError);
			Assert.Contains(P + "_nosuchtable", r.Message);
			Assert.Equal(-1, db.MyExecuteScalar("select userid from " + P + "_user where userid=-5"));
		}
	}
}
