// Part of the stand-in for Microsoft SQL Server: encodes TDS 7.4 response tokens.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Builds one reply in a memory buffer, token by token, for the connection to cut into packets.
/// Unlike SQL Server, it describes every column as int, smallint, bit, decimal(38), datetime or
/// nvarchar, all flagged nullable, whatever the source type was; other CLR types go out as text.
/// </summary>
sealed class TdsWriter
{
	public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
	const int MORE = 0x01, ERROR = 0x02, COUNT = 0x10;
	// Chinese_PRC_CI_AS: LCID 0x0804, ignore case/kana/width, sort id 0
	static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };

	readonly MemoryStream buf = new();
	public byte[] ToArray() => buf.ToArray();

	void B(int v) => buf.WriteByte((byte)v);
	void U16(int v) { B(v); B(v >> 8); }
	void I32(int v) { U16(v); U16(v >> 16); }
	void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
	public void Bytes(byte[] b) => buf.Write(b);
	void BVarChar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

	public void EnvChange(byte type, string now, string old)
	{
		B(0xE3); U16(3 + 2 * (now.Length + old.Length)); B(type); BVarChar(now); BVarChar(old);
	}

	public void CollationEnvChange()
	{
		B(0xE3); U16(8); B(7); B(5); Bytes(Collation); B(0);
	}

	public void LoginAck()
	{
		const string prog = "SQL Server stand-in";
		B(0xAD); U16(10 + 2 * prog.Length); B(1);
		Bytes(new byte[] { 0x74, 0, 0, 4 });   // TDS 7.4
		BVarChar(prog);
		Bytes(new byte[] { 11, 0, 0, 0 });
	}

	public void Done(byte token, int status, int curCmd, long count)
	{
		B(token); U16(status); U16(curCmd); I64(count);
	}

	/// <summary>Writes what a batch (proc == null) or one RPC produced, ending with DONE / DONEPROC.</summary>
	public void Results(List<Result> items, string proc, List<RpcParameter> ps, bool more)
	{
		bool rpc = proc != null, error = false, status = false;
		byte done = rpc ? DONEINPROC : DONE;
		for (int i = 0; i < items.Count; i++)
		{
			switch (items[i])
			{
				case ResultSet rs:
					Table(rs);
					if (!(i + 1 < items.Count && items[i + 1] is StatementDone)) Done(done, MORE | COUNT, 0xC1, rs.Rows.Count);
					break;
				case StatementDone d:
					if (d.Count >= 0) Done(done, MORE | COUNT, d.IsSelect ? 0xC1 : 0xC5, d.Count);
					break;
				case ErrorResult e:
					string msg = e.Message.Length > 4000 ? e.Message[..4000] : e.Message, server = Environment.MachineName;
					proc ??= "";
					// The line number is always sent as 1, whereas SQL Server sends the line of
					// the batch where the error arose.
					B(0xAA);   // ERROR, severity 16
					U16(16 + 2 * (msg.Length + server.Length + proc.Length));
					I32(e.Number); B(e.State); B(16);
					U16(msg.Length); Bytes(Encoding.Unicode.GetBytes(msg));
					BVarChar(server); BVarChar(proc); I32(1);
					error = true;
					break;
				case ReturnStatus s:
					B(0x79); I32(s.Value); status = true;
					break;
				case OutputParameter o:
					int ord = ps?.FindIndex(p => string.Equals(p.Name, o.Name, StringComparison.OrdinalIgnoreCase)) ?? -1;
					var c = Describe(o.Type, new[] { o.Value });
					B(0xAC); U16(Math.Max(ord, 0)); BVarChar(ord >= 0 ? ps[ord].Name : o.Name);
					B(1); I32(0); U16(1);
					TypeInfo(c); Value(c, o.Value);
					break;
			}
		}
		if (rpc && !status && !error) { B(0x79); I32(0); }
		Done(rpc ? DONEPROC : DONE, (error ? ERROR : 0) | (more ? MORE : 0), 0, 0);
	}

	void Table(ResultSet rs)
	{
		var cols = new Col[rs.Columns.Count];
		B(0x81); U16(cols.Length);
		for (int i = 0; i < cols.Length; i++)
		{
			cols[i] = Describe(rs.Columns[i].Type, rs.Rows.Select(r => r[i]));
			I32(0); U16(1);   // user type, flags: nullable
			TypeInfo(cols[i]);
			BVarChar(rs.Columns[i].Name);
		}
		foreach (var row in rs.Rows)
		{
			B(0xD1);
			for (int i = 0; i < cols.Length; i++) Value(cols[i], row[i]);
		}
	}

	struct Col { public Type T; public bool Max; public byte Scale; }

	static readonly Type[] Known = { typeof(int), typeof(short), typeof(bool), typeof(decimal), typeof(DateTime) };

	static Col Describe(Type t, IEnumerable<object> values)
	{
		var c = new Col { T = Array.IndexOf(Known, t) >= 0 ? t : typeof(string) };
		foreach (var v in values)
		{
			if (v == null || v is DBNull) continue;
			if (c.T == typeof(string)) c.Max |= Str(v).Length > 4000;
			else if (c.T == typeof(decimal)) c.Scale = Math.Max(c.Scale, (byte)((decimal.GetBits(Convert.ToDecimal(v))[3] >> 16) & 0xFF));
		}
		return c;
	}

	static string Str(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);

	void TypeInfo(Col c)
	{
		var t = c.T;
		if (t == typeof(int)) { B(0x26); B(4); }
		else if (t == typeof(short)) { B(0x26); B(2); }
		else if (t == typeof(bool)) { B(0x68); B(1); }
		else if (t == typeof(decimal)) { B(0x6A); B(17); B(38); B(c.Scale); }
		else if (t == typeof(DateTime)) { B(0x6F); B(8); }
		else { B(0xE7); U16(c.Max ? 0xFFFF : 8000); Bytes(Collation); }
	}

	void Value(Col c, object v)
	{
		var t = c.T;
		bool isNull = v == null || v is DBNull;
		if (t == typeof(string))
		{
			byte[] b = isNull ? null : Encoding.Unicode.GetBytes(Str(v));
			if (!c.Max) { U16(b == null ? 0xFFFF : b.Length); if (b != null) Bytes(b); }
			else if (b == null) I64(-1);   // PLP NULL
			else { I64(b.Length); if (b.Length > 0) { I32(b.Length); Bytes(b); } I32(0); }
			return;
		}
		if (isNull) { B(0); return; }
		if (t == typeof(int)) { B(4); I32(Convert.ToInt32(v)); }
		else if (t == typeof(short)) { B(2); U16(Convert.ToInt16(v)); }
		else if (t == typeof(bool)) { B(1); B(Convert.ToBoolean(v) ? 1 : 0); }
		else if (t == typeof(DateTime))
		{
			var dt = Convert.ToDateTime(v);
			int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
			long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 3 / 100000.0);   // 1/300 s
			if (ticks >= 300L * 86400) { days++; ticks = 0; }
			B(8); I32(days); I32((int)ticks);
		}
		else
		{
			decimal d = Convert.ToDecimal(v);
			int[] bits = decimal.GetBits(d);
			var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
			mag *= BigInteger.Pow(10, c.Scale - ((bits[3] >> 16) & 0xFF));
			var b = new byte[16];
			mag.TryWriteBytes(b, out _, isUnsigned: true);
			B(17); B(d < 0 ? 0 : 1); Bytes(b);
		}
	}
}
