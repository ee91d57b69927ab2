/*
 * Runs Account's data calls directly against the database, checking that GetMyList counts and
 * pages a filtered table in both sort orders, and that MyExecuteNonQuery and MyExecuteScalar
 * report a failed statement and an empty result.
 */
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

		[Fact]
		public void GetMyListCountsAndPagesInBothOrders()
		{
			string tag = SiteClient.Unique("");
			for (int i = 1; i <= 5; i++)
				db.MyExecuteNonQuery("insert into " + P + "_song (songname,singer,songurl,lyric,postuid,posttime) values ('" + tag + i + "','s','u','l',0,getdate())");
			string filter = "songname like '" + tag + "%'";
			// With the last argument 1, the first cell holds the row count, here the five songs
			// named with this test's tag.
			Assert.Equal(5, Convert.ToInt32(db.GetMyList("*", P + "_song", filter, "songname", "myfield", "asc ", 2, 1, 1).Tables[0].Rows[0][0]));
			// Two rows per page, second page: ascending order tag1 to tag5 gives tag3 and tag4,
			// while descending order tag5 to tag1 gives tag3 and tag2.
			DataTable asc = db.GetMyList("*", P + "_song", filter, "songname", "myfield", "asc ", 2, 2, 0).Tables[0];
			Assert.Equal(new[] { tag + 3, tag + 4 }, new[] { asc.Rows[0]["songname"], asc.Rows[1]["songname"] });
			DataTable desc = db.GetMyList("*", P + "_song", filter, "songname", "myfield", "desc", 2, 2, 0).Tables[0];
			Assert.Equal(new[] { tag + 3, tag + 2 }, new[] { desc.Rows[0]["songname"], desc.Rows[1]["songname"] });
		}

		[Fact]
		public void FailingStatementReportsTheServerMessage()
		{
			cMyResult r = db.MyExecuteNonQuery("insert into " + P + "_nosuchtable (x) values (1)");
			Assert.True(r.HasError);
			Assert.Contains(P + "_nosuchtable", r.Message);
			// A query that finds no row comes back as -1.
			Assert.Equal(-1, db.MyExecuteScalar("select userid from " + P + "_user where userid=-5"));
		}
	}
}
