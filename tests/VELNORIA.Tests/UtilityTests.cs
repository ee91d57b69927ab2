/*
 * Checks the string and script helpers of cMyString and cMyWebUtil against exact expected text:
 * SQL quoting, tag markup, amount formatting, client scripts and WHERE clause building. Only the
 * amount test touches shared state, the thread culture, and it restores it in finally.
 */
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
			// A null value still yields a quoted literal, two single quotes.
			Assert.Equal("''", cMyString.QuotedToDBStr((object)null));
			// values of a data row that are not text
			Assert.Equal("'12'", cMyString.QuotedToDBStr((object)12));
			Assert.Equal("12", cMyString.ToDBStr((object)12));
		}

		[Fact]
		public void TagTextIsEncodedBeforeItsTagsBecomeMarkup()
		{
			// Angle brackets and the ampersand in the input are encoded first, so only the star
			// markers become real tags; the apostrophe inside the link target comes out as &#39;.
			Assert.Equal("&lt;i&gt;x&lt;/i&gt;<br><b>a&amp;b</b><a href='u&#39;&gt;'>t</a>",
				cMyString.FormatTag("<i>x</i>*n1*blacka&b*blackend*a1u'>*a2t*a3"));
		}

		[Fact]
		public void AmountsFollowSeparatorAndPrecision()
		{
			var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
			// Invariant culture fixes the comma group and dot decimal, so the expected strings
			// hold on any machine.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			try
			{
				Assert.Equal("1,234.50", cMyString.FormatCurrency(1234.5m));
				// With false and 3, 1234.5 comes out with no grouping and three decimals.
				Assert.Equal("1234.500", cMyString.FormatCurrency(1234.5m, false, 3));
			}
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = saved; }
		}

		[Fact]
		public void ClientScriptsQuoteTheirTextAndRefreshOnlyWhenAsked()
		{
			Assert.Contains("alert(\"say \\\"hi\\\"\\nnow\"); ", cMyWebUtil.CreateClientAlertMessage("say \"hi\"\nnow"));
			Assert.Contains("opener.RefreshForm()", cMyWebUtil.GetCloseAndRefreshOpenerScript(true));
			Assert.DoesNotContain("opener", cMyWebUtil.GetCloseAndRefreshOpenerScript(false));
		}

		[Fact]
		public void WhereClauseIsBuiltWithParenthesisedTerms()
		{
			string where = "";
			cMyString.AddToWhereSQL(ref where, "status=0", "and");
			cMyString.AddToWhereSQL(ref where, "postuid=5", "and");
			// Each term is wrapped in parentheses, and the joiner appears only before the second
			// term.
			Assert.Equal(" (status=0)  and (postuid=5) ", where);
		}
	}
}
