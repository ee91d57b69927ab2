// Part of the stand-in for Microsoft SQL Server: one TDS 7.4 client connection (requests in, responses out).
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Serves one client socket: it reads whole TDS messages, answers prelogin, login, SQL batches and
/// RPC calls, and sends each reply in packets of the negotiated size. The engine session opens on
/// first use and is replaced when a message carries the reset flag. Unlike SQL Server, login checks
/// no user, password or database.
/// </summary>
sealed class TdsConnection
{
	// Procedures that SqlClient sends by well-known id (ProcIDSwitch).
	static readonly string[] ProcIds = { "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute",
		"sp_cursorprepexec", "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose",
		"sp_executesql", "sp_prepare", "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };

	readonly TcpClient client;
	readonly Stream net;
	readonly string pg;
	ISession session;
	int packetSize = 4096;
	byte packetId;

	public TdsConnection(TcpClient client, string pg)
	{
		this.client = client;
		net = client.GetStream();
		this.pg = pg;
	}

	ISession Session => session ??= EngineFactory.Open(pg);

	public void Run()
	{
		try
		{
			while (true)
			{
				byte[] msg = ReadMessage(out byte type, out bool reset);
				if (msg == null) break;
				if (reset) { session?.Dispose(); session = null; }   // pooled connection reused: fresh session
				var w = new TdsWriter();
				switch (type)
				{
					case 18: PreLogin(w); break;
					case 16: Login(msg, w); break;
					case 1:
						int h = SkipHeaders(msg);
						w.Results(Execute(() => Session.ExecuteBatch(Encoding.Unicode.GetString(msg, h, msg.Length - h))), null, null, false);
						break;
					case 3: Rpc(msg, w); break;
					case 6: w.Done(TdsWriter.DONE, 0x20, 0, 0); break;   // attention: acknowledge
					// Unlike SQL Server, a transaction manager request begins or commits nothing
					// here; it only gets a DONE.
					default: w.Done(TdsWriter.DONE, 0, 0, 0); break;    // e.g. transaction manager request
				}
				Send(w.ToArray());
			}
		}
		catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
		catch (Exception e) { Console.Error.WriteLine("tds: " + e); }
		finally
		{
			try { session?.Dispose(); } catch (Exception e) { Console.Error.WriteLine("tds: " + e.Message); }
			client.Dispose();
		}
	}

	static List<Result> Execute(Func<List<Result>> run)
	{
		// Engine exceptions become error 50000, state 1, where SQL Server reports its own error
		// numbers.
		try { return run(); }
		catch (Exception e) { return new List<Result> { new ErrorResult { Message = e.Message } }; }
	}

	// --- packets ---

	byte[] ReadMessage(out byte type, out bool reset)
	{
		var body = new MemoryStream();
		var h = new byte[8];
		type = 0; reset = false;
		bool first = true;
		while (true)
		{
			if (!ReadFull(h, 8)) { if (first) return null; throw new IOException("truncated packet"); }
			if (first) { type = h[0]; reset = (h[1] & 0x08) != 0; first = false; }
			int len = (h[2] << 8) | h[3];
			var data = new byte[len - 8];
			if (!ReadFull(data, data.Length)) throw new IOException("truncated packet");
			body.Write(data);
			if ((h[1] & 0x01) != 0) return body.ToArray();
		}
	}

	bool ReadFull(byte[] b, int n)
	{
		for (int got = 0; got < n;)
		{
			int r = net.Read(b, got, n - got);
			if (r <= 0) return false;
			got += r;
		}
		return true;
	}

	void Send(byte[] data)
	{
		int max = packetSize - 8, pos = 0;
		do
		{
			int n = Math.Min(max, data.Length - pos);
			bool last = pos + n == data.Length;
			var p = new byte[n + 8];
			p[0] = 4; p[1] = (byte)(last ? 1 : 0);
			p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
			p[5] = 51; p[6] = ++packetId;
			Buffer.BlockCopy(data, pos, p, 8, n);
			net.Write(p);
			pos += n;
		} while (pos < data.Length);
	}

	static int SkipHeaders(byte[] m) => BitConverter.ToInt32(m, 0);   // ALL_HEADERS total length

	// --- login ---

	void PreLogin(TdsWriter w)
	{
		// options VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, MARS; then their data
		w.Bytes(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
			11, 0, 0, 0, 0, 0, 2, 0, 0 });
	}

	void Login(byte[] m, TdsWriter w)
	{
		int size = BitConverter.ToInt32(m, 8);
		int dbOff = BitConverter.ToUInt16(m, 68), dbLen = BitConverter.ToUInt16(m, 70);
		string db = dbLen > 0 ? Encoding.Unicode.GetString(m, dbOff, dbLen * 2) : "master";
		w.EnvChange(1, db, "master");
		w.CollationEnvChange();
		w.EnvChange(2, "us_english", "");
		w.LoginAck();
		if (size >= 512 && size <= 32767)
		{
			w.EnvChange(4, size.ToString(), packetSize.ToString());
			packetSize = size;   // the login reply fits in one packet of either size
		}
		w.Done(TdsWriter.DONE, 0, 0, 0);
	}

	// --- RPC ---

	void Rpc(byte[] m, TdsWriter w)
	{
		var r = new Reader(m, SkipHeaders(m));
		while (r.P < m.Length)
		{
			int nameLen = r.U16();
			string name;
			if (nameLen == 0xFFFF) { int id = r.U16(); name = id < ProcIds.Length ? ProcIds[id] : "sp_" + id; }
			else name = r.Str(nameLen);
			r.U16();   // option flags
			var ps = new List<RpcParameter>();
			List<Result> results;
			try
			{
				while (r.P < m.Length && m[r.P] != 0xFF && m[r.P] != 0xFE)
				{
					var p = new RpcParameter { Name = r.Str(r.U8()) };
					p.IsOutput = (r.U8() & 1) != 0;
					(p.Type, p.Value) = ReadValue(r);
					ps.Add(p);
				}
				results = Execute(() => Session.ExecuteRpc(name, ps));
			}
			catch (Exception e) { results = new List<Result> { new ErrorResult { Message = e.Message } }; r.P = m.Length; }
			if (r.P < m.Length) r.P++;   // batch separator
			w.Results(results, name, ps, r.P < m.Length);
		}
	}

	// TYPE_INFO followed by the value, as SqlClient writes a parameter of the project's values (int, bool, DateTime, string).
	static (Type, object) ReadValue(Reader r)
	{
		byte t = r.U8();
		int len;
		switch (t)
		{
			case 0x26:   // INTN
				int max = r.U8(); len = r.U8();
				Type it = max == 1 ? typeof(byte) : max == 2 ? typeof(short) : max == 8 ? typeof(long) : typeof(int);
				return (it, len == 0 ? DBNull.Value : len == 1 ? r.U8() : len == 2 ? (short)r.U16() : len == 4 ? r.I32() : (object)r.I64());
			case 0x68:   // BITN
				r.U8(); len = r.U8();
				return (typeof(bool), len == 0 ? DBNull.Value : r.U8() != 0);
			case 0x6F:   // DATETIMN
				r.U8(); len = r.U8();
				if (len == 0) return (typeof(DateTime), DBNull.Value);
				int days = r.I32(), ticks = r.I32();
				return (typeof(DateTime), new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0)));
			case 0xE7:   // NVARCHAR
			{
				int maxLen = r.U16();
				r.Bytes(5);   // collation
				byte[] data;
				if (maxLen == 0xFFFF) data = r.Plp();
				else { len = r.U16(); data = len == 0xFFFF ? null : r.Bytes(len); }
				return (typeof(string), data == null ? DBNull.Value : Encoding.Unicode.GetString(data));
			}
		}
		throw new NotSupportedException("SQL Server stand-in: unsupported parameter type 0x" + t.ToString("X2"));
	}

	sealed class Reader
	{
		readonly byte[] m;
		public int P;
		public Reader(byte[] m, int p) { this.m = m; P = p; }
		public byte U8() => m[P++];
		public int U16() { P += 2; return BitConverter.ToUInt16(m, P - 2); }
		public int I32() { P += 4; return BitConverter.ToInt32(m, P - 4); }
		public long I64() { P += 8; return BitConverter.ToInt64(m, P - 8); }
		public byte[] Bytes(int n) { var b = m.AsSpan(P, n).ToArray(); P += n; return b; }
		public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
		public byte[] Plp()
		{
			if (I64() == -1) return null;
			var s = new MemoryStream();
			for (int n; (n = I32()) != 0;) s.Write(Bytes(n));
			return s.ToArray();
		}
	}
}
