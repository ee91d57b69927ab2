// Part of the stand-in for Microsoft SQL Server: one client connection. Parses T-SQL batches with ScriptDom,
// interprets control flow, variables and stored procedures itself, and runs each statement on PostgreSQL.
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

public static class EngineFactory
{
	public static ISession Open(string pgConnectionString) => new Session(pgConnectionString);
}

sealed class Var
{
	public TType Type;
	public object Value = DBNull.Value;
}

/// <summary>The variables of a batch, procedure or dynamic SQL scope.</summary>
sealed class Frame
{
	public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
	public int Return;
}

sealed class Session : ISession
{
	public sealed record Col(string Name, string Type, bool Identity);
	sealed class Arg
	{
		public string Name;             // "@x", or null when by position
		public ScalarExpression Expr;   // from a batch: evaluated in the caller's scope
		public object Value;            // from an RPC
		public bool Output, IsDefault;
		public ProcedureParameter Param;
	}
	enum Flow { Next, Return }

	readonly NpgsqlConnection conn;
	readonly Dictionary<string, List<Col>> colCache = new();
	static readonly ConcurrentDictionary<string, ProcedureStatementBodyBase> procCache = new();
	List<Result> output = new();
	string batchText;

	public Session(string cs)
	{
		conn = new NpgsqlConnection(cs);
		conn.Open();
		PgSetup.Ensure(conn);
		new NpgsqlCommand("SET DateStyle = 'ISO, MDY'; SET standard_conforming_strings = on", conn).ExecuteNonQuery();
		try { new NpgsqlCommand($"SET TimeZone = '{TimeZoneInfo.Local.Id.Replace("'", "")}'", conn).ExecuteNonQuery(); }
		catch (PostgresException) { }
	}

	public void Dispose() => conn.Dispose();

	public List<Result> ExecuteBatch(string sql) => Guard(() => RunText(sql, new Frame()));

	public List<Result> ExecuteRpc(string procName, List<RpcParameter> parameters) => Guard(() =>
	{
		var args = parameters.Select(p => new Arg { Name = string.IsNullOrEmpty(p.Name) ? null : p.Name, Value = p.Value, Output = p.IsOutput }).ToList();
		string name = ProcName(procName);
		Frame pf;
		int ret = 0;
		if (name == "sp_executesql") pf = ExecuteSql(args, null);
		else (ret, pf) = CallProc(name, args, null);
		output.Add(new ReturnStatus { Value = ret });
		foreach (var a in args.Where(a => a.Output && a.Param != null))
		{
			var v = pf.Vars[a.Param.VariableName.Value];
			output.Add(new OutputParameter { Name = a.Name ?? a.Param.VariableName.Value, Value = v.Value, Type = v.Type.Clr });
		}
	});

	List<Result> Guard(Action run)
	{
		output = new List<Result>();
		colCache.Clear();
		try { run(); }
		catch (Exception ex)
		{
			// anything else (a lost PostgreSQL connection, a stand-in fault) still reaches the client as an error
			var e = ex as SqlError ?? new SqlError(50000, "SQL Server stand-in: " + ex.Message);
			if (ex is not SqlError) Console.Error.WriteLine(ex);
			output.Add(new ErrorResult { Number = e.Number, Message = e.Message });
		}
		return output;
	}

	// ---------- parsing ----------

	static IList<TSqlStatement> Parse(string sql)
	{
		// TSql80Parser knows *=; a newer parser only when 80 fails (e.g. OFFSET/FETCH, TOP (n))
		var frag = new TSql80Parser(true).Parse(new StringReader(sql), out var errs);
		if (errs.Count > 0)
		{
			var frag2 = new TSql160Parser(true).Parse(new StringReader(sql), out var errs2);
			if (errs2.Count == 0) (frag, errs) = (frag2, errs2);
		}
		if (errs.Count > 0) throw new SqlError(102, $"{errs[0].Message} (line {errs[0].Line})");
		return ((TSqlScript)frag).Batches.SelectMany(b => b.Statements).ToList();
	}

	void RunText(string sql, Frame f)
	{
		var saved = batchText;
		batchText = sql;
		try { RunList(Parse(sql), f); }
		finally { batchText = saved; }
	}

	Flow RunList(IEnumerable<TSqlStatement> list, Frame f)
	{
		foreach (var st in list)
		{
			var fl = Run(st, f);
			if (fl != Flow.Next) return fl;
		}
		return Flow.Next;
	}

	// ---------- statements ----------

	Flow Run(TSqlStatement st, Frame f)
	{
		var tr = new Translator(this, f);
		switch (st)
		{
			case SelectStatement s: Select(s, f); break;
			case InsertStatement i: Dml(tr.Insert(i.InsertSpecification), tr); break;
			case UpdateStatement u: Dml(tr.Update(u.UpdateSpecification), tr); break;
			case DeleteStatement d: Dml(tr.Delete(d.DeleteSpecification), tr); break;
			case DeclareVariableStatement d:
				foreach (var e in d.Declarations)
				{
					// Declaring a name that already exists in the frame silently replaces the
					// variable here; SQL Server rejects a second DECLARE of one name in a batch.
					var v = f.Vars[e.VariableName.Value] = new Var { Type = TType.From(e.DataType) };
					if (e.Value != null) v.Value = Eval(e.Value, v.Type, f);
				}
				break;
			// Only plain SET @v = expr is handled. Compound forms such as SET @v += 1 fall to the
			// default case and fail, though SQL Server accepts them.
			case SetVariableStatement sv when sv.Variable != null && sv.AssignmentKind == AssignmentKind.Equals && sv.Expression != null:
				var sv1 = tr.VarOf(sv.Variable.Name);
				sv1.Value = Eval(sv.Expression, sv1.Type, f);
				break;
			case IfStatement i:
				if (Cond(i.Predicate, f)) return Run(i.ThenStatement, f);
				if (i.ElseStatement != null) return Run(i.ElseStatement, f);
				break;
			case BeginEndBlockStatement b: return RunList(b.StatementList.Statements, f);
			case ReturnStatement r:
				f.Return = r.Expression != null && Eval(r.Expression, TType.Int, f) is int rv ? rv : 0;
				return Flow.Return;
			case ExecuteStatement x: Exec(x.ExecuteSpecification, f); break;
			case CreateProcedureStatement p: StoreProc(p); break;
			case CreateTableStatement c: Ddl(tr.CreateTable(c)); break;
			// Every SET option of this kind, NOCOUNT included, is accepted and has no effect. Row
			// counts are therefore still reported after SET NOCOUNT ON, unlike in SQL Server.
			case PredicateSetStatement: break;   // SET FMTONLY / NO_BROWSETABLE, sent by SqlClient around FillSchema
			// Statements not matched above, among them WHILE, TRY/CATCH, transactions, ALTER and
			// DROP, end the batch here with error 50000, where SQL Server runs them.
			default: throw new SqlError(50000, $"The SQL Server stand-in does not support {st.GetType().Name} (line {st.StartLine}).");
		}
		return Flow.Next;
	}

	void Select(SelectStatement s, Frame f)
	{
		var tr = new Translator(this, f);
		var q = s.QueryExpression;
		if (q is QuerySpecification qs && qs.SelectElements.Any(e => e is SelectSetVariable))
		{
			// SELECT @v = ...: the last row's values win; no rows leave the variables as they were
			string sql = tr.Query(q, false);
			var vars = qs.SelectElements.Select(e => e is SelectSetVariable sv ? tr.VarOf(sv.Variable.Name)
				: throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.")).ToList();
			object[] last = null;
			int n = Pg(sql, tr.Params, cmd =>
			{
				using var r = cmd.ExecuteReader();
				int k = 0;
				while (r.Read()) { last = new object[r.FieldCount]; r.GetValues(last); k++; }
				return k;
			});
			if (last != null) for (int i = 0; i < vars.Count; i++) vars[i].Value = vars[i].Type.Coerce(last[i]);
			Done(n, true);
			return;
		}
		string text = tr.TopQuery(q);
		Done(Pg(text, tr.Params, cmd =>
		{
			using var r = cmd.ExecuteReader();
			var rs = new ResultSet();
			var conv = new Func<object, object>[r.FieldCount];
			for (int i = 0; i < r.FieldCount; i++)
			{
				var (t, c) = TType.ForClient(r.GetFieldType(i));
				string name = r.GetName(i);
				rs.Columns.Add((name.StartsWith("__c") ? "" : name, t));
				conv[i] = c;
			}
			while (r.Read())
			{
				var row = new object[r.FieldCount];
				for (int i = 0; i < row.Length; i++) row[i] = conv[i](r.GetValue(i));
				rs.Rows.Add(row);
			}
			output.Add(rs);
			return rs.Rows.Count;
		}), true);
	}

	void Dml(string sql, Translator tr) => Done(Pg(sql, tr.Params, cmd => cmd.ExecuteNonQuery()));

	void Ddl(string sql)
	{
		NonQuery(sql, new());
		colCache.Clear();
		Done(-1);
	}

	void Done(int count, bool select = false) => output.Add(new StatementDone { Count = count, IsSelect = select });

	bool Cond(BooleanExpression b, Frame f)
	{
		var tr = new Translator(this, f);
		string sql = "SELECT CASE WHEN " + tr.Bool(b) + " THEN 1 ELSE 0 END";
		return (int)Pg(sql, tr.Params, cmd => cmd.ExecuteScalar()) == 1;
	}

	/// <summary>The value of an expression as type t: simple values here, the rest through PostgreSQL.</summary>
	object Eval(ScalarExpression e, TType t, Frame f)
	{
		if (Local(e, f, out var v)) return t.Coerce(v);
		var tr = new Translator(this, f);
		string sql = $"SELECT CAST(({tr.E(e)}) AS {(t.Pg == "citext" ? "text" : t.Pg)})";
		return t.Coerce(Pg(sql, tr.Params, cmd => cmd.ExecuteScalar()));
	}

	static bool Local(ScalarExpression e, Frame f, out object v)
	{
		v = null;
		switch (e)
		{
			case StringLiteral s: v = s.Value; return true;
			case IntegerLiteral i: v = decimal.Parse(i.Value, CultureInfo.InvariantCulture); return true;
			case NumericLiteral n: v = decimal.Parse(n.Value, CultureInfo.InvariantCulture); return true;
			case NullLiteral: v = DBNull.Value; return true;
			case VariableReference r when f.Vars.TryGetValue(r.Name, out var x): v = x.Value; return true;
			case ParenthesisExpression p: return Local(p.Expression, f, out v);
			case UnaryExpression { UnaryExpressionType: UnaryExpressionType.Negative, Expression: IntegerLiteral or NumericLiteral } u:
				v = -decimal.Parse(((Literal)u.Expression).Value, CultureInfo.InvariantCulture); return true;
			case BinaryExpression { BinaryExpressionType: BinaryExpressionType.Add } b
				when Local(b.FirstExpression, f, out var l) && Local(b.SecondExpression, f, out var r) && (l is string || l is DBNull) && (r is string || r is DBNull):
				v = l is DBNull || r is DBNull ? DBNull.Value : (string)l + (string)r; return true;
		}
		return false;
	}

	// ---------- EXEC, stored procedures, dynamic SQL ----------

	static string ProcName(string n) => n.Split('.').Last().Trim('[', ']').ToLowerInvariant();

	void Exec(ExecuteSpecification spec, Frame f)
	{
		switch (spec.ExecutableEntity)
		{
			case ExecutableStringList sl:   // EXEC(@sql) runs in a scope of its own
				RunText(string.Concat(sl.Strings.Select(x => Eval(x, TType.String, f) is string s ? s : "")), new Frame());
				return;
			case ExecutableProcedureReference pr:
				var pn = pr.ProcedureReference;
				string name = pn.ProcedureReference != null ? ProcName(pn.ProcedureReference.Name.BaseIdentifier.Value) : ProcName((string)new Translator(this, f).VarOf(pn.ProcedureVariable.Name).Value);
				var args = pr.Parameters.Select(p => new Arg
				{
					Name = p.Variable?.Name, Expr = p.ParameterValue, Output = p.IsOutput, IsDefault = p.ParameterValue is DefaultLiteral
				}).ToList();
				Frame pf;
				int ret = 0;
				if (name == "sp_executesql") pf = ExecuteSql(args, f);
				else (ret, pf) = CallProc(name, args, f);
				foreach (var a in args.Where(a => a.Output && a.Param != null && a.Expr is VariableReference))
				{
					var target = f.Vars[((VariableReference)a.Expr).Name];
					target.Value = target.Type.Coerce(pf.Vars[a.Param.VariableName.Value].Value);
				}
				if (spec.Variable != null) new Translator(this, f).VarOf(spec.Variable.Name).Value = ret;
				return;
		}
		throw new SqlError(50000, "The SQL Server stand-in does not support this EXEC form.");
	}

	ProcedureStatementBodyBase LoadProc(string name)
	{
		var def = Pg("SELECT definition FROM ss_procs WHERE name = $1", P(name), cmd => cmd.ExecuteScalar()) as string
			?? throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
		return procCache.GetOrAdd(def, d => Parse(d).FirstOrDefault() as ProcedureStatementBodyBase ?? throw new SqlError($"Stored procedure '{name}' is damaged."));
	}

	void StoreProc(CreateProcedureStatement p)
	{
		// Only the base name is kept, lowercased, so same-named procedures in two schemas share
		// one entry here, while SQL Server keeps them apart.
		string name = ProcName(p.ProcedureReference.Name.BaseIdentifier.Value);
		string def = batchText.Substring(p.StartOffset, p.FragmentLength);
		if (NonQuery("INSERT INTO ss_procs (name, definition) VALUES ($1, $2) ON CONFLICT DO NOTHING", P(name, def)) == 0)
			throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
		Done(-1);
	}

	/// <summary>Binds arguments to declared parameters (by position, then by name) in a new scope.</summary>
	Frame Bind(string name, IList<ProcedureParameter> ps, List<Arg> args, Frame caller)
	{
		var pf = new Frame();
		foreach (var p in ps)
		{
			var t = TType.From(p.DataType);
			pf.Vars[p.VariableName.Value] = new Var { Type = t, Value = p.Value != null ? Eval(p.Value, t, pf) : DBNull.Value };
		}
		var given = new HashSet<ProcedureParameter>();
		int pos = 0;
		foreach (var a in args)
		{
			// A positional argument after a named one is still bound by position here; SQL Server
			// rejects such a call.
			var p = a.Name != null ? ps.FirstOrDefault(q => q.VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase)) : pos < ps.Count ? ps[pos++] : null;
			if (p == null)
				throw a.Name != null ? new SqlError(8145, $"{a.Name} is not a parameter for procedure {name}.")
					: new SqlError(8144, $"Procedure or function {name} has too many arguments specified.");
			a.Param = p;
			given.Add(p);
			var v = pf.Vars[p.VariableName.Value];
			if (!a.IsDefault) v.Value = a.Expr != null ? Eval(a.Expr, v.Type, caller) : v.Type.Coerce(a.Value);
		}
		// OUTPUT parameters with no default may be left out here; SQL Server raises error 201 for
		// them as for any other parameter.
		var missing = ps.FirstOrDefault(p => p.Value == null && !given.Contains(p) && p.Modifier != ParameterModifier.Output);
		if (missing != null) throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{missing.VariableName.Value}', which was not supplied.");
		return pf;
	}

	(int, Frame) CallProc(string name, List<Arg> args, Frame caller)
	{
		var body = LoadProc(name);
		var pf = Bind(name, body.Parameters, args, caller);
		RunList(body.StatementList?.Statements ?? new List<TSqlStatement>(), pf);
		return (pf.Return, pf);
	}

	// sp_executesql statement [, declarations [, values...]]
	Frame ExecuteSql(List<Arg> args, Frame caller)
	{
		// The statement and declarations are taken as text whatever their type, whereas SQL Server
		// wants nvarchar and raises error 214 for other types.
		string Text(Arg a) => Convert.ToString(a.Expr != null ? Eval(a.Expr, TType.String, caller) : a.Value);
		if (args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
		string stmt = Text(args[0]);
		string decl = args.Count > 1 ? Text(args[1]) : "";
		var ps = decl.Trim().Length == 0 ? new List<ProcedureParameter>()
			: (Parse("CREATE PROCEDURE ss_executesql " + decl + " AS RETURN").FirstOrDefault() as ProcedureStatementBodyBase)?.Parameters.ToList()
			?? throw new SqlError(102, "Incorrect syntax in the parameter declarations of sp_executesql.");
		var pf = Bind("sp_executesql", ps, args.Skip(2).ToList(), caller);
		RunText(stmt, pf);
		return pf;
	}

	// ---------- PostgreSQL ----------

	static List<NpgsqlParameter> P(params object[] vs) => vs.Select(v => new NpgsqlParameter { Value = v }).ToList();

	int NonQuery(string sql, List<NpgsqlParameter> ps) => Pg(sql, ps, cmd => cmd.ExecuteNonQuery());

	T Pg<T>(string sql, List<NpgsqlParameter> ps, Func<NpgsqlCommand, T> run)
	{
		using var cmd = new NpgsqlCommand(sql, conn);
		foreach (var p in ps) cmd.Parameters.Add(p);
		try { return run(cmd); }
		catch (PostgresException e) { throw Map(e); }
	}

	static SqlError Map(PostgresException e)
	{
		string Quoted() => System.Text.RegularExpressions.Regex.Match(e.MessageText, "\"([^\"]*)\"").Groups[1].Value;
		// Only the listed PostgreSQL states get a SQL Server error number; all others arrive as
		// 50000 with PostgreSQL's own message text.
		return e.SqlState switch
		{
			"42P01" => new SqlError(208, $"Invalid object name '{Quoted()}'."),
			"42703" => new SqlError(207, $"Invalid column name '{Quoted()}'."),
			"42702" => new SqlError(209, $"Ambiguous column name '{Quoted()}'."),
			"23505" => new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE constraint '{e.ConstraintName}'. Cannot insert duplicate key in object 'dbo.{e.TableName}'."),
			"23502" => new SqlError(515, $"Cannot insert the value NULL into column '{e.ColumnName}', table '{e.TableName}'; column does not allow nulls. INSERT fails."),
			"22012" => new SqlError(8134, "Divide by zero error encountered."),
			"22P02" or "22007" or "22008" or "22003" => new SqlError(245, "Conversion failed: " + e.MessageText),
			"42601" => new SqlError(102, "Incorrect syntax: " + e.MessageText),
			_ => new SqlError(50000, e.MessageText + (e.Hint != null ? " (" + e.Hint + ")" : ""))
		};
	}

	public List<Col> Columns(string table)
	{
		if (colCache.TryGetValue(table, out var l)) return l;
		const string sql = "SELECT a.attname::text, format_type(a.atttypid, a.atttypmod), a.attidentity <> '' FROM pg_attribute a " +
			"WHERE a.attrelid = to_regclass($1) AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum";
		l = Pg(sql, P(table), cmd =>
		{
			using var r = cmd.ExecuteReader();
			var res = new List<Col>();
			while (r.Read()) res.Add(new Col(r.GetString(0), r.GetString(1), r.GetBoolean(2)));
			return res;
		});
		return colCache[table] = l.Count > 0 ? l : null;
	}
}

/// <summary>Runs a T-SQL script file split on GO lines, as sqlcmd does.</summary>
public static class ScriptLoader
{
	public static int Run(string pgConnectionString, string scriptPath)
	{
		string text = File.ReadAllText(scriptPath);
		using var s = EngineFactory.Open(pgConnectionString);
		int rc = 0, line = 1;
		// Only a line holding GO alone splits batches; sqlcmd also accepts a repeat count after
		// GO, which here stays in the batch text.
		foreach (var b in System.Text.RegularExpressions.Regex.Split(text, @"^[ \t]*GO[ \t]*\r?$",
			System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
		{
			if (b.Trim().Length > 0)
				foreach (var e in s.ExecuteBatch(b).OfType<ErrorResult>())
				{
					int at = line + b.Substring(0, b.Length - b.TrimStart().Length).Count(c => c == '\n');
					Console.Error.WriteLine($"{scriptPath}({at}): Msg {e.Number}: {e.Message}");
					rc = 1;
				}
			line += b.Count(c => c == '\n');
		}
		return rc;
	}
}
