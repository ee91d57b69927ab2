using VELNORIA.Utility;
using Xunit;

namespace VELNORIA.Tests
{
	// the rules every page's SQL building rests on
	public class UtilityTests
	{
		[Fact]
		public void QuotesAreDoubledForSqlLiterals()
		{
			Assert.Equal("'O''Brien'", cMyString.QuotedToDBStr("O'Brien"));
			Assert.Equal("it''s", cMyString.ToDBStr("it's"));
			Assert.Equal("''", cMyString.QuotedToDBStr((object)null));
		}

		[Fact]
		public void WhereClauseIsBuiltWithParenthesisedTerms()
		{
			string where = "";
			cMyString.AddToWhereSQL(ref where, "status=0", "and");
			cMyString.AddToWhereSQL(ref where, "postuid=5", "and");
			Assert.Equal(" (status=0)  and (postuid=5) ", where);
		}
	}
}
