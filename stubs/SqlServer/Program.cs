// Part of the stand-in for Microsoft SQL Server: program entry.
//   SqlServerStandIn serve --listen 127.0.0.1:PORT --pg "<Npgsql connection string>"
//   SqlServerStandIn load --pg "<Npgsql connection string>" <script.sql>
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class Program
{
	public static int Main(string[] args)
	{
		string listen = null, pg = null, script = null;
		for (int i = 1; i < args.Length; i++)
		{
			if (args[i] == "--listen" && i + 1 < args.Length) listen = args[++i];
			else if (args[i] == "--pg" && i + 1 < args.Length) pg = args[++i];
			else script = args[i];
		}
		string cmd = args.Length > 0 ? args[0] : "";
		if (cmd == "load" && pg != null && script != null)
			return ScriptLoader.Run(pg, script);
		if (cmd != "serve" || pg == null || listen == null)
		{
			Console.Error.WriteLine("usage: SqlServerStandIn serve --listen HOST:PORT --pg CONN | load --pg CONN FILE.sql");
			return 2;
		}
		var listener = new TcpListener(IPEndPoint.Parse(listen));
		listener.Start();
		Console.WriteLine("SQL Server stand-in listening on " + listen);
		while (true)
		{
			var client = listener.AcceptTcpClient();
			new Thread(() => new TdsConnection(client, pg).Run()) { IsBackground = true }.Start();
		}
	}
}
