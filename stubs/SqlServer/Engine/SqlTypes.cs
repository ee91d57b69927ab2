// Part of the stand-in for Microsoft SQL Server: T-SQL data types, their PostgreSQL and CLR counterparts,
// and the errors the engine reports.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>An error to report to the client as SQL Server would.</summary>
sealed class SqlError : Exception
{
	public readonly int Number;
	public SqlError(int number, string message) : base(message) { Number = number; }
	public SqlError(string message) : this(50000, message) { }
}

/// <summary>A T-SQL type: Pg is the type for CAST, Ddl the column type, Len the char length (-1 none).</summary>
sealed class TType
{
	public string Pg, Ddl;
	public Type Clr;
	public NpgsqlDbType Db;
	public int Len = -1;

	static TType T(string pg, Type clr, NpgsqlDbType db, string ddl = null) => new() { Pg = pg, Ddl = ddl ?? pg, Clr = clr, Db = db };
	public static readonly TType Int = T("integer", typeof(int), NpgsqlDbType.Integer);
	public static readonly TType String = T("citext", typeof(string), NpgsqlDbType.Text, "citext COLLATE ss_zh");
	public static readonly TType DateTime = T("timestamp(3)", typeof(DateTime), NpgsqlDbType.Timestamp);

	public static TType From(DataTypeReference d)
	{
		string n = d.Name.BaseIdentifier.Value.ToLowerInvariant();
		var ps = (d as ParameterizedDataTypeReference)?.Parameters ?? new List<Literal>();
		int P(int i, int def) => ps.Count > i && ps[i] is IntegerLiteral l ? int.Parse(l.Value) : def;
		switch (n)
		{
			case "int": return Int;
			case "smallint": return T("smallint", typeof(short), NpgsqlDbType.Smallint);
			case "bit": return T("boolean", typeof(bool), NpgsqlDbType.Boolean);
			case "datetime": return DateTime;
			case "varchar": case "nvarchar":
				var s = T("citext", typeof(string), NpgsqlDbType.Text, "citext COLLATE ss_zh");
				s.Len = ps.Count > 0 && ps[0] is MaxLiteral ? -1 : P(0, 1);
				return s;
		}
		// Only the six type names above are known; others such as char or decimal raise error 2715
		// here, while SQL Server accepts them.
		throw new SqlError(2715, $"Column, parameter, or variable: cannot find data type {n}.");
	}

	/// <summary>Converts a CLR value to this type as SQL Server's implicit conversion would.</summary>
	public object Coerce(object v)
	{
		if (v == null || v is DBNull) return DBNull.Value;
		if (Clr == typeof(string))
		{
			string s = v switch
			{
				DateTime d => d.ToString("MMM d yyyy h:mmtt", CultureInfo.InvariantCulture),
				bool b => b ? "1" : "0",
				IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
				_ => v.ToString()
			};
			return Len > 0 && s.Length > Len ? s.Substring(0, Len) : s;
		}
		if (v.GetType() == Clr) return v;
		try
		{
			if (v is string str)
			{
				str = str.Trim();
				if (Clr == typeof(DateTime)) return ParseDate(str);
				// Text other than '0' or 'false' gives true here, so 'abc' becomes 1, where SQL
				// Server raises conversion error 245.
				if (Clr == typeof(bool)) return str != "0" && !str.Equals("false", StringComparison.OrdinalIgnoreCase);
				// Text such as '1.5' parses as a decimal and is truncated to 1 below for int or
				// smallint, while SQL Server rejects that string for an integer type with error
				// 245.
				v = decimal.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			if (Clr == typeof(bool)) return Convert.ToDecimal(v) != 0;
			if (v is bool bv) v = bv ? 1 : 0;
			if (Clr == typeof(int) || Clr == typeof(short)) v = Math.Truncate(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
			return Convert.ChangeType(v, Clr, CultureInfo.InvariantCulture);
		}
		catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
		{
			throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {Pg}.");
		}
	}

	static readonly string[] dateFormats = { "yyyy-MM-dd HH:mm:ss.FFF", "yyyy-MM-dd", "yyyy/M/d H:mm:ss", "M/d/yyyy h:mm:ss tt", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss.FFF" };
	public static DateTime ParseDate(string s)
	{
		if (System.DateTime.TryParseExact(s, dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d) ||
			System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d) ||
			System.DateTime.TryParse(s, CultureInfo.GetCultureInfo("zh-CN"), DateTimeStyles.AllowWhiteSpaces, out d))
			return d;
		throw new SqlError(241, "Conversion failed when converting datetime from character string.");
	}

	/// <summary>A CLR value read from PostgreSQL, as the type the client expects.</summary>
	public static (Type, Func<object, object>) ForClient(Type t) =>
		t == typeof(int) || t == typeof(short) || t == typeof(decimal) || t == typeof(bool) || t == typeof(DateTime) || t == typeof(string)
			? (t, v => v)
			: (typeof(string), v => v is DBNull ? v : Convert.ToString(v, CultureInfo.InvariantCulture));
}
