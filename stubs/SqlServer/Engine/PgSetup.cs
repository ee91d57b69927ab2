// Part of the stand-in for Microsoft SQL Server: the PostgreSQL objects the T-SQL engine relies on,
// installed idempotently in each database on first use.
using Npgsql;

namespace SqlServerStandIn;

static class PgSetup
{
	const string Version = "3";
	static readonly HashSet<string> done = new();

	public static void Ensure(NpgsqlConnection c)
	{
		string key = c.Host + ":" + c.Port + "/" + c.Database;
		lock (done) if (done.Contains(key)) return;
		using (var cmd = new NpgsqlCommand("SELECT coalesce((SELECT prosrc FROM pg_proc WHERE proname = 'ss_version' LIMIT 1), '')", c))
			if (!((string)cmd.ExecuteScalar()).Contains("'" + Version + "'"))
				using (var tx = c.BeginTransaction())
				{
					// The installed helpers cover SQL Server only in part. datediff and dateadd
					// know hh and mi and treat any other datepart as days, so yy or mm give day
					// counts here. convert formats style 21 only and gives every other style the
					// default mon dd yyyy hh:miAM form.
					new NpgsqlCommand(Sql.Replace("@V", Version), c, tx).ExecuteNonQuery();
					tx.Commit();
				}
		c.ReloadTypes();
		lock (done) done.Add(key);
	}

	// Text is citext with a Chinese (pinyin) collation that puts digits and Latin before Han, as Chinese_PRC_CI_AS.
	const string Sql = """
SELECT pg_advisory_xact_lock(8150);
CREATE EXTENSION IF NOT EXISTS citext;
DO $$BEGIN
 IF NOT EXISTS (SELECT 1 FROM pg_collation WHERE collname = 'ss_zh') THEN
  CREATE COLLATION ss_zh (provider = icu, locale = 'zh-u-kr-digit-latn-hani');
 END IF;
END$$;
CREATE TABLE IF NOT EXISTS ss_procs (name citext PRIMARY KEY, definition text NOT NULL);

-- getdate(): one value per statement, datetime precision
CREATE OR REPLACE FUNCTION ss_getdate() RETURNS timestamp(3) LANGUAGE sql STABLE AS $f$SELECT statement_timestamp()::timestamp(3)$f$;
CREATE OR REPLACE FUNCTION ss_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $f$BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END$f$;

-- '+' on strings: concatenation, NULL gives NULL
CREATE OR REPLACE FUNCTION ss_concat(a text, b text) RETURNS citext LANGUAGE sql IMMUTABLE AS $f$SELECT (a || b)::citext$f$;

-- str(n [,len [,dec]])
CREATE OR REPLACE FUNCTION ss_str(n numeric, len int DEFAULT 10, scale int DEFAULT 0) RETURNS citext LANGUAGE sql IMMUTABLE AS
$f$SELECT (CASE WHEN length(s) > len THEN repeat('*', len) ELSE lpad(s, len) END)::citext FROM (SELECT round(n, scale)::text AS s) x$f$;

-- convert(char type, datetime, style): the styles the project uses, else the default style
CREATE OR REPLACE FUNCTION ss_fmt(d timestamp, style int) RETURNS text LANGUAGE sql IMMUTABLE AS $f$SELECT CASE style
 WHEN 21 THEN to_char(d,'YYYY-MM-DD HH24:MI:SS.MS')
 ELSE to_char(d,'Mon ') || lpad(to_char(d,'FMDD'),2) || to_char(d,' YYYY ') || lpad(to_char(d,'FMHH12'),2) || to_char(d,':MIAM') END$f$;
CREATE OR REPLACE FUNCTION ss_tochar(x timestamp, style int, len int) RETURNS citext LANGUAGE sql IMMUTABLE AS $f$SELECT left(ss_fmt(x, style), len)::citext$f$;
-- datetime minus datetime is a datetime counted from 1900-01-01
CREATE OR REPLACE FUNCTION ss_tochar(x interval, style int, len int) RETURNS citext LANGUAGE sql IMMUTABLE AS $f$SELECT left(ss_fmt(timestamp '1900-01-01' + x, style), len)::citext$f$;
CREATE OR REPLACE FUNCTION ss_tochar(x integer, style int, len int) RETURNS citext LANGUAGE sql IMMUTABLE AS $f$SELECT left(x::text, len)::citext$f$;

-- datediff counts the boundaries crossed; the project uses hh, mi and d (the ELSE)
CREATE OR REPLACE FUNCTION ss_datediff(p text, a timestamp, b timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $f$SELECT (CASE lower(p)
 WHEN 'hh' THEN (extract(epoch FROM date_trunc('hour', b)) - extract(epoch FROM date_trunc('hour', a))) / 3600
 WHEN 'mi' THEN (extract(epoch FROM date_trunc('minute', b)) - extract(epoch FROM date_trunc('minute', a))) / 60
 ELSE b::date - a::date END)::int$f$;
-- dateadd: hh and mi, else days
CREATE OR REPLACE FUNCTION ss_dateadd(p text, n numeric, d timestamp) RETURNS timestamp(3) LANGUAGE sql IMMUTABLE AS $f$SELECT d + n * (CASE lower(p)
 WHEN 'hh' THEN interval '1 hour' WHEN 'mi' THEN interval '1 minute' ELSE interval '1 day' END)$f$;

-- implicit conversions SQL Server does in comparisons: datetime/int against strings, bit against int
DO $$DECLARE o record; t record; fn text;
BEGIN
 FOR t IN SELECT * FROM (VALUES
   ('timestamp','text','a %s b::timestamp','ts_tx'), ('text','timestamp','a::timestamp %s b','tx_ts'),
   ('integer','text','a %s b::numeric','in_tx'), ('text','integer','a::numeric %s b','tx_in'),
   ('boolean','integer','a::int %s b','bo_in'), ('integer','boolean','a %s b::int','in_bo')) v(l, r, body, tag)
 LOOP
  FOR o IN SELECT * FROM (VALUES ('=','eq'),('<>','ne'),('<','lt'),('>','gt'),('<=','le'),('>=','ge')) w(op, nm) LOOP
   fn := 'ss_' || o.nm || '_' || t.tag;
   EXECUTE format('CREATE OR REPLACE FUNCTION %s(a %s, b %s) RETURNS boolean LANGUAGE sql STABLE AS %L',
     fn, t.l, t.r, 'SELECT ' || format(t.body, o.op));
   IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = o.op AND oprleft = t.l::regtype AND oprright = t.r::regtype) THEN
    EXECUTE format('CREATE OPERATOR %s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = %s)', o.op, t.l, t.r, fn);
   END IF;
  END LOOP;
 END LOOP;
 IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
  CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = ss_concat);
 END IF;
END$$;
CREATE OR REPLACE FUNCTION ss_version() RETURNS text LANGUAGE sql IMMUTABLE AS $f$SELECT '@V'$f$;
""";
}
