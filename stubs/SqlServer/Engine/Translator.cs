// Part of the stand-in for Microsoft SQL Server: turns one T-SQL statement (ScriptDom tree) into PostgreSQL SQL.
// Variables become positional Npgsql parameters; T-SQL functions map to PostgreSQL ones or to the ss_* helpers
// of PgSetup; old-style outer joins (*=) become LEFT JOINs.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

sealed class Translator
{
	readonly Session s;
	readonly Frame f;
	public readonly List<NpgsqlParameter> Params = new();
	readonly Dictionary<string, int> varIdx = new(StringComparer.OrdinalIgnoreCase);
	int noname;

	public Translator(Session s, Frame f) { this.s = s; this.f = f; }

	static readonly HashSet<string> reserved = new(("all analyse analyze and any array as asc asymmetric authorization binary both case cast check collate " +
		"collation column concurrently constraint create cross current_catalog current_date current_role current_schema current_time " +
		"current_timestamp current_user default deferrable desc distinct do else end except false fetch for foreign freeze from full grant " +
		"group having ilike in initially inner intersect into is isnull join lateral leading left like limit localtime localtimestamp natural " +
		"not notnull null offset on only or order outer overlaps placing primary references returning right select session_user similar some " +
		"symmetric system_user table tablesample then to trailing true union unique user using variadic verbose when where window with").Split(' '));

	public static string Id(string n)
	{
		n = n.ToLowerInvariant();
		return Regex.IsMatch(n, "^[a-z_][a-z0-9_]*$") && !reserved.Contains(n) ? n : "\"" + n.Replace("\"", "\"\"") + "\"";
	}
	/// <summary>
	/// Only the base name is kept, so schema-qualified names such as dbo.t and other.t both map to
	/// the same table here, whereas SQL Server keeps tables in different schemas apart.
	/// </summary>
	public static string Table(SchemaObjectName o) => Id(o.BaseIdentifier.Value);
	public static string Str(string v) => "'" + v.Replace("\0", "").Replace("'", "''") + "'";
	static SqlError Unsupported(TSqlFragment x) => new(50000, $"The SQL Server stand-in does not support {x.GetType().Name} (line {x.StartLine}).");

	// ---------- queries ----------

	public string Query(QueryExpression q, bool top)
	{
		string sql;
		switch (q)
		{
			case QuerySpecification qs: return Spec(qs, top);
			case QueryParenthesisExpression p: sql = "(" + Query(p.QueryExpression, top) + ")"; break;
			case BinaryQueryExpression b:
				sql = Operand(b.FirstQueryExpression, top) + " " + b.BinaryQueryExpressionType.ToString().ToUpperInvariant() + (b.All ? " ALL " : " ") +
					Operand(b.SecondQueryExpression, false);
				break;
			default: throw Unsupported(q);
		}
		return sql + OrderAndLimit(q, null);
	}

	/// <summary>A query whose rows go to the client: unnamed columns get empty names.</summary>
	public string TopQuery(QueryExpression q)
	{
		string sql = Query(q, true);
		// SQL Server's UNION sorts to remove duplicates: the pages read its rows by position
		return q is BinaryQueryExpression && q.OrderByClause == null ? "SELECT * FROM (" + sql + ") AS _u ORDER BY _u" : sql;
	}

	string Operand(QueryExpression q, bool top) => q is QuerySpecification { TopRowFilter: not null } ? "(" + Query(q, top) + ")" : Query(q, top);

	string Spec(QuerySpecification q, bool top)
	{
		var conj = new List<BooleanExpression>();
		if (q.WhereClause?.SearchCondition != null) Conjuncts(q.WhereClause.SearchCondition, conj);
		string from = null;
		List<string> star = null;
		if (q.FromClause != null)
			from = conj.Any(IsOuterJoin) ? OuterJoins(q.FromClause.TableReferences, conj, out star) : string.Join(", ", q.FromClause.TableReferences.Select(TableRef));
		var sb = new StringBuilder("SELECT ");
		sb.Append(string.Join(", ", q.SelectElements.Select(e => Element(e, top, star))));
		if (from != null) sb.Append(" FROM ").Append(from);
		if (conj.Count > 0) sb.Append(" WHERE ").Append(string.Join(" AND ", conj.Select(Bool)));
		// Only plain expression groupings are translated here; ROLLUP, CUBE and GROUPING SETS
		// raise an error, though SQL Server accepts them.
		if (q.GroupByClause != null)
			sb.Append(" GROUP BY ").Append(string.Join(", ", q.GroupByClause.GroupingSpecifications.Select(g =>
				g is ExpressionGroupingSpecification eg ? E(eg.Expression) : throw Unsupported(g))));
		sb.Append(OrderAndLimit(q, q.TopRowFilter));
		return sb.ToString();
	}

	string OrderAndLimit(QueryExpression q, TopRowFilter top)
	{
		var sb = new StringBuilder();
		if (q.OrderByClause != null)
			sb.Append(" ORDER BY ").Append(string.Join(", ", q.OrderByClause.OrderByElements.Select(o =>
				E(o.Expression) + (o.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " ASC NULLS FIRST"))));
		if (top != null)
		{
			// WITH TIES is not read, so rows tied with the last one are cut off by LIMIT, while
			// SQL Server returns them; TOP … PERCENT raises an error here instead of being
			// applied.
			if (top.Percent) throw Unsupported(top);
			sb.Append(" LIMIT ").Append(E(top.Expression));
		}
		if (q.OffsetClause != null)
		{
			sb.Append(" OFFSET ").Append(E(q.OffsetClause.OffsetExpression));
			if (q.OffsetClause.FetchExpression != null) sb.Append(" LIMIT ").Append(E(q.OffsetClause.FetchExpression));
		}
		return sb.ToString();
	}

	string Element(SelectElement e, bool top, List<string> star) => e switch
	{
		SelectStarExpression st => st.Qualifier == null ? (star != null ? string.Join(", ", star) : "*") : Id(st.Qualifier.Identifiers.Last().Value) + ".*",
		SelectScalarExpression sc => E(sc.Expression) + (sc.ColumnName != null ? " AS " + Id(sc.ColumnName.Value)
			: top && sc.Expression is not ColumnReferenceExpression ? $" AS \"__c{++noname}\"" : ""),
		SelectSetVariable sv => $"CAST(({E(sv.Expression)}) AS {VarOf(sv.Variable.Name).Type.Pg})",
		_ => throw Unsupported(e)
	};

	string TableRef(TableReference t) => t switch
	{
		NamedTableReference n => Table(n.SchemaObject) + (n.Alias != null ? " AS " + Id(n.Alias.Value) : ""),
		QueryDerivedTable d => "(" + Query(d.QueryExpression, false) + ") AS " + Id(d.Alias.Value) +
			(d.Columns.Count > 0 ? "(" + string.Join(", ", d.Columns.Select(c => Id(c.Value))) + ")" : ""),
		QualifiedJoin j => TableRef(j.FirstTableReference) + j.QualifiedJoinType switch
		{
			QualifiedJoinType.Inner => " JOIN ", QualifiedJoinType.LeftOuter => " LEFT JOIN ", QualifiedJoinType.RightOuter => " RIGHT JOIN ", _ => " FULL JOIN "
		} + TableRef(j.SecondTableReference) + " ON " + Bool(j.SearchCondition),
		JoinParenthesisTableReference p => "(" + TableRef(p.Join) + ")",
		_ => throw Unsupported(t)
	};

	// ---------- old-style outer joins ----------

	sealed class Item
	{
		public TableReference Ref;
		public string Name;
		public List<string> Cols;
		public readonly List<string> On = new();
		public readonly HashSet<int> Deps = new();
		public bool Inner;
	}

	static void Conjuncts(BooleanExpression b, List<BooleanExpression> acc)
	{
		if (b is BooleanBinaryExpression { BinaryExpressionType: BooleanBinaryExpressionType.And } a) { Conjuncts(a.FirstExpression, acc); Conjuncts(a.SecondExpression, acc); }
		else if (b is BooleanParenthesisExpression p && p.Expression is BooleanBinaryExpression { BinaryExpressionType: BooleanBinaryExpressionType.And }) Conjuncts(p.Expression, acc);
		else acc.Add(b);
	}

	static bool IsOuterJoin(BooleanExpression b) => b is BooleanComparisonExpression
	{ ComparisonType: BooleanComparisonType.LeftOuterJoin or BooleanComparisonType.RightOuterJoin };

	// FROM a, b WHERE a.x *= b.y  ->  FROM a LEFT JOIN b ON a.x = b.y; conditions on b alone go into its ON, as SQL Server applies them before the join
	string OuterJoins(IList<TableReference> refs, List<BooleanExpression> conj, out List<string> star)
	{
		var items = refs.Select(r => new Item { Ref = r, Name = Exposed(r) }).ToList();
		foreach (BooleanComparisonExpression c in conj.Where(IsOuterJoin).ToList())
		{
			bool left = c.ComparisonType == BooleanComparisonType.LeftOuterJoin;
			var outer = Refs(left ? c.FirstExpression : c.SecondExpression, items);
			var inner = Refs(left ? c.SecondExpression : c.FirstExpression, items);
			if (inner.Count != 1) throw new SqlError(4147, "The stand-in cannot tell the inner table of an outer join (*=) condition.");
			var it = items[inner.First()];
			it.Inner = true;
			it.Deps.UnionWith(outer.Where(k => k >= 0 && k != inner.First()));
			it.On.Add(E(c.FirstExpression) + " = " + E(c.SecondExpression));
			conj.Remove(c);
		}
		foreach (var c in conj.ToList())
		{
			var r = Refs(c, items);
			if (r.Count == 1 && r.First() >= 0 && items[r.First()].Inner) { items[r.First()].On.Add(Bool(c)); conj.Remove(c); }
		}
		var placed = new List<int>();
		while (placed.Count < items.Count)
		{
			int next = Enumerable.Range(0, items.Count).FirstOrDefault(k => !placed.Contains(k) && items[k].Deps.All(placed.Contains), -1);
			placed.Add(next >= 0 ? next : Enumerable.Range(0, items.Count).First(k => !placed.Contains(k)));
		}
		var sb = new StringBuilder();
		foreach (int k in placed)
		{
			var it = items[k];
			if (sb.Length == 0) sb.Append(TableRef(it.Ref));
			else if (it.Inner) sb.Append(" LEFT JOIN ").Append(TableRef(it.Ref)).Append(" ON ").Append(string.Join(" AND ", it.On.Select(x => "(" + x + ")")));
			else sb.Append(" CROSS JOIN ").Append(TableRef(it.Ref));
		}
		// keep "select *" columns in FROM order when the joins had to be reordered
		star = placed.SequenceEqual(Enumerable.Range(0, items.Count)) ? null : items.Select(i => Id(i.Name) + ".*").ToList();
		return sb.ToString();
	}

	static string Exposed(TableReference r) => r switch
	{
		NamedTableReference n => (n.Alias ?? n.SchemaObject.BaseIdentifier).Value,
		QueryDerivedTable d => d.Alias.Value,
		_ => ""
	};

	sealed class ColCollector : TSqlFragmentVisitor
	{
		public readonly List<ColumnReferenceExpression> Cols = new();
		public override void ExplicitVisit(ScalarSubquery node) { }
		public override void Visit(ColumnReferenceExpression node) => Cols.Add(node);
	}

	/// <summary>The FROM items a condition refers to (-1 for a column the stand-in cannot place).</summary>
	HashSet<int> Refs(TSqlFragment x, List<Item> items)
	{
		var v = new ColCollector();
		x.Accept(v);
		var res = new HashSet<int>();
		foreach (var c in v.Cols)
		{
			var ids = c.MultiPartIdentifier?.Identifiers;
			if (ids == null) continue;
			if (ids.Count >= 2) res.Add(items.FindIndex(i => i.Name.Equals(ids[^2].Value, StringComparison.OrdinalIgnoreCase)));
			else
			{
				var hits = Enumerable.Range(0, items.Count).Where(k => ColsOf(items[k]).Contains(ids[0].Value, StringComparer.OrdinalIgnoreCase)).ToList();
				res.Add(hits.Count == 1 ? hits[0] : -1);
			}
		}
		return res;
	}

	List<string> ColsOf(Item i) => i.Cols ??= ColsOf(i.Ref);

	List<string> ColsOf(TableReference r) => r switch
	{
		NamedTableReference n => s.Columns(Table(n.SchemaObject))?.Select(c => c.Name).ToList() ?? new List<string>(),
		QueryDerivedTable d => d.Columns.Count > 0 ? d.Columns.Select(c => c.Value).ToList() : OutputNames(d.QueryExpression),
		JoinTableReference j => ColsOf(j.FirstTableReference).Concat(ColsOf(j.SecondTableReference)).ToList(),
		JoinParenthesisTableReference p => ColsOf(p.Join),
		_ => new List<string>()
	};

	List<string> OutputNames(QueryExpression q)
	{
		switch (q)
		{
			case QueryParenthesisExpression p: return OutputNames(p.QueryExpression);
			case BinaryQueryExpression b: return OutputNames(b.FirstQueryExpression);
			case QuerySpecification qs:
				var res = new List<string>();
				var from = qs.FromClause?.TableReferences ?? new List<TableReference>();
				foreach (var e in qs.SelectElements)
					if (e is SelectScalarExpression sc)
						res.Add(sc.ColumnName?.Value ?? (sc.Expression as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers.Last().Value ?? "");
					else if (e is SelectStarExpression st)
						foreach (var r in from)
							if (st.Qualifier == null || Exposed(r).Equals(st.Qualifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase))
								res.AddRange(ColsOf(r));
				return res;
		}
		return new List<string>();
	}

	// ---------- conditions ----------

	public string Bool(BooleanExpression b) => b switch
	{
		BooleanBinaryExpression x => "(" + Bool(x.FirstExpression) + (x.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(x.SecondExpression) + ")",
		BooleanParenthesisExpression p => "(" + Bool(p.Expression) + ")",
		BooleanNotExpression n => "NOT (" + Bool(n.Expression) + ")",
		BooleanComparisonExpression c => E(c.FirstExpression) + Cmp(c.ComparisonType, c) + E(c.SecondExpression),
		BooleanIsNullExpression n => E(n.Expression) + (n.IsNot ? " IS NOT NULL" : " IS NULL"),
		InPredicate i => E(i.Expression) + (i.NotDefined ? " NOT IN (" : " IN (") +
			(i.Subquery != null ? Query(i.Subquery.QueryExpression, false) : string.Join(", ", i.Values.Select(E))) + ")",
		// T-SQL LIKE is case-insensitive under a CI collation and has no escape character by default
		LikePredicate l => E(l.FirstExpression) + (l.NotDefined ? " NOT ILIKE " : " ILIKE ") + E(l.SecondExpression) +
			" ESCAPE " + (l.EscapeExpression != null ? E(l.EscapeExpression) : "''"),
		ExistsPredicate x => "EXISTS (" + Query(x.Subquery.QueryExpression, false) + ")",
		_ => throw Unsupported(b)
	};

	static string Cmp(BooleanComparisonType t, TSqlFragment x) => t switch
	{
		BooleanComparisonType.Equals => " = ",
		BooleanComparisonType.GreaterThan => " > ",
		BooleanComparisonType.LessThan => " < ",
		BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => " >= ",
		BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => " <= ",
		BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => " <> ",
		BooleanComparisonType.LeftOuterJoin or BooleanComparisonType.RightOuterJoin =>
			throw new SqlError(4147, "The stand-in supports outer join operators (*=, =*) only in the WHERE clause of a query, joined by AND."),
		_ => throw Unsupported(x)
	};

	// ---------- expressions ----------

	public string E(ScalarExpression e) => e switch
	{
		null => "NULL",
		IntegerLiteral l => l.Value,
		NumericLiteral l => l.Value,
		RealLiteral l => l.Value,
		StringLiteral l => Str(l.Value),
		NullLiteral => "NULL",
		DefaultLiteral => "DEFAULT",
		VariableReference v => Var(v.Name),
		GlobalVariableExpression g => Global(g.Name),
		ColumnReferenceExpression c => Col(c),
		ParenthesisExpression p => "(" + E(p.Expression) + ")",
		UnaryExpression u => u.UnaryExpressionType switch
		{
			UnaryExpressionType.Negative => "(-" + E(u.Expression) + ")",
			UnaryExpressionType.BitwiseNot => "(~" + E(u.Expression) + ")",
			_ => E(u.Expression)
		},
		// '+' on strings is the ss_concat operator of PgSetup, so PostgreSQL picks addition or concatenation by type
		BinaryExpression b => "(" + E(b.FirstExpression) + b.BinaryExpressionType switch
		{
			BinaryExpressionType.Add => " + ", BinaryExpressionType.Subtract => " - ", BinaryExpressionType.Multiply => " * ",
			BinaryExpressionType.Divide => " / ", BinaryExpressionType.Modulo => " % ", BinaryExpressionType.BitwiseAnd => " & ",
			BinaryExpressionType.BitwiseOr => " | ", BinaryExpressionType.BitwiseXor => " # ", _ => throw Unsupported(b)
		} + E(b.SecondExpression) + ")",
		ScalarSubquery q => "(" + Query(q.QueryExpression, false) + ")",
		FunctionCall fc => Func(fc),
		ConvertCall c => Convert(c.DataType, c.Parameter, c.Style),
		SimpleCaseExpression c => "CASE " + E(c.InputExpression) + string.Concat(c.WhenClauses.Select(w => " WHEN " + E(w.WhenExpression) + " THEN " + E(w.ThenExpression))) +
			(c.ElseExpression != null ? " ELSE " + E(c.ElseExpression) : "") + " END",
		_ => throw Unsupported(e)
	};

	string Col(ColumnReferenceExpression c)
	{
		if (c.ColumnType == ColumnType.Wildcard) return "*";
		var ids = c.MultiPartIdentifier.Identifiers;
		return ids.Count >= 2 ? Id(ids[^2].Value) + "." + Id(ids[^1].Value) : Id(ids[0].Value);
	}

	public Var VarOf(string name) => f.Vars.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");

	string Var(string name)
	{
		var v = VarOf(name);
		if (!varIdx.TryGetValue(name, out int i))
		{
			object val = v.Value is DateTime d ? DateTime.SpecifyKind(d, DateTimeKind.Unspecified) : v.Value ?? DBNull.Value;
			Params.Add(new NpgsqlParameter { NpgsqlDbType = v.Type.Db, Value = val });
			varIdx[name] = i = Params.Count;
		}
		return $"CAST(${i} AS {v.Type.Pg})";
	}

	// a failed statement ends the batch, so a statement that reads @@error finds 0
	static string Global(string n) => n.Equals("@@error", StringComparison.OrdinalIgnoreCase) ? "0"
		: throw new SqlError(137, $"Must declare the scalar variable \"{n}\".");

	static string DatePart(ScalarExpression e) => Str(e switch
	{
		ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers[^1].Value,
		Literal l => l.Value,
		_ => throw Unsupported(e)
	});

	string Func(FunctionCall fc)
	{
		string n = fc.FunctionName.Value.ToLowerInvariant();
		var ps = fc.Parameters;
		string A(int i) => E(ps[i]);
		string T(int i) => $"CAST({A(i)} AS text)";
		string Ts(int i) => $"CAST({A(i)} AS timestamp)";
		switch (n)
		{
			case "count": return $"(count({A(0)}))::int";   // count(*) is int in SQL Server
			case "max": case "min": return $"{n}({A(0)})";
			// isnull takes the type of its first argument
			case "isnull": return ps[0] is VariableReference v ? $"coalesce({A(0)}, CAST({A(1)} AS {VarOf(v.Name).Type.Pg}))" : $"coalesce({A(0)}, {A(1)})";
			case "getdate": return "ss_getdate()";
			case "datediff": return $"ss_datediff({DatePart(ps[0])}, {Ts(1)}, {Ts(2)})";
			case "dateadd": return $"ss_dateadd({DatePart(ps[0])}, {A(1)}, {Ts(2)})";
			case "year": case "month": return $"CAST(extract({n} FROM {Ts(0)}) AS integer)";
			case "str": return $"ss_str({string.Join(", ", ps.Select(E))})";
			case "lower": case "ltrim": case "rtrim": return $"CAST({n}({T(0)}) AS citext)";
			case "replace": return $"CAST(replace({T(0)}, {A(1)}, {A(2)}) AS citext)";
			case "scope_identity": return "ss_identity()";
		}
		// Only the functions in the switch are known; any other built-in, such as len, substring,
		// sum or day, raises error 195 here, although SQL Server provides it.
		throw new SqlError(195, $"'{fc.FunctionName.Value}' is not a recognized built-in function name.");
	}

	string Convert(DataTypeReference dt, ScalarExpression x, ScalarExpression style)
	{
		var t = TType.From(dt);
		if (t.Clr != typeof(string)) return $"CAST({E(x)} AS {t.Pg})";
		bool sized = dt is ParameterizedDataTypeReference { Parameters.Count: > 0 };
		int len = t.Len > 0 ? (sized ? t.Len : 30) : 1000000000;
		return $"ss_tochar({E(x)}, {(style != null ? E(style) : "0")}, {len})";
	}

	// ---------- data modification ----------

	static string ColName(ColumnReferenceExpression c) => c.MultiPartIdentifier.Identifiers[^1].Value.ToLowerInvariant();

	// a value stored into a column converts to the column's type, as SQL Server converts implicitly
	string Store(ScalarExpression e, List<Session.Col> cols, string name)
	{
		string t = cols?.FirstOrDefault(c => c.Name == name)?.Type;
		return e is NullLiteral or DefaultLiteral || t == null ? E(e) : $"CAST({E(e)} AS {t})";
	}

	public string Insert(InsertSpecification ins)
	{
		if (ins.Target is not NamedTableReference target) throw Unsupported(ins.Target);
		string tn = Table(target.SchemaObject);
		var tcols = s.Columns(tn);
		// without a column list SQL Server fills the columns in order, skipping the identity
		var cols = ins.Columns.Count > 0 ? ins.Columns.Select(ColName).ToList() : tcols?.Where(c => !c.Identity).Select(c => c.Name).ToList();
		var sb = new StringBuilder("INSERT INTO " + tn);
		if (cols != null) sb.Append(" (").Append(string.Join(", ", cols.Select(Id))).Append(')');
		switch (ins.InsertSource)
		{
			case ValuesInsertSource { IsDefaultValues: true }: sb.Append(" DEFAULT VALUES"); break;
			case ValuesInsertSource v:
				sb.Append(" VALUES ").Append(string.Join(", ", v.RowValues.Select(r =>
					"(" + string.Join(", ", r.ColumnValues.Select((x, k) => Store(x, tcols, cols != null && k < cols.Count ? cols[k] : null))) + ")")));
				break;
			case SelectInsertSource q: sb.Append(' ').Append(Query(q.Select, false)); break;
			default: throw Unsupported(ins.InsertSource);
		}
		return sb.ToString();
	}

	// UPDATE/DELETE t ... FROM t, u: the target is one of the FROM items (maybe by alias)
	(string table, string rest) DmlTarget(TableReference target, FromClause from)
	{
		if (target is not NamedTableReference n) throw Unsupported(target);
		if (from == null) return (Table(n.SchemaObject), null);
		string name = n.SchemaObject.BaseIdentifier.Value;
		var items = from.TableReferences.ToList();
		var me = items.OfType<NamedTableReference>().FirstOrDefault(r => Exposed(r).Equals(name, StringComparison.OrdinalIgnoreCase));
		if (me != null) items.Remove(me);
		string table = me != null ? TableRef(me) : Table(n.SchemaObject);
		return (table, items.Count > 0 ? string.Join(", ", items.Select(TableRef)) : null);
	}

	public string Update(UpdateSpecification u)
	{
		var (table, rest) = DmlTarget(u.Target, u.FromClause);
		var tcols = s.Columns(table.Split(' ')[0]);
		// Only plain col = value assignments are translated; compound forms such as += and SET @v
		// = col raise an error here, while SQL Server allows both in UPDATE.
		var sets = u.SetClauses.Select(c => c is AssignmentSetClause { Column: not null, Variable: null, AssignmentKind: AssignmentKind.Equals } a
			? Id(ColName(a.Column)) + " = " + Store(a.NewValue, tcols, ColName(a.Column)) : throw Unsupported(c));
		return "UPDATE " + table + " SET " + string.Join(", ", sets) + (rest != null ? " FROM " + rest : "") +
			(u.WhereClause != null ? " WHERE " + Bool(u.WhereClause.SearchCondition) : "");
	}

	public string Delete(DeleteSpecification d)
	{
		var (table, rest) = DmlTarget(d.Target, d.FromClause);
		return "DELETE FROM " + table + (rest != null ? " USING " + rest : "") + (d.WhereClause != null ? " WHERE " + Bool(d.WhereClause.SearchCondition) : "");
	}

	// ---------- DDL ----------

	public string CreateTable(CreateTableStatement c)
	{
		string name = Table(c.SchemaObjectName);
		var parts = c.Definition.ColumnDefinitions.Select(Column).Concat(c.Definition.TableConstraints.Select(Constraint).Where(x => x != null));
		return "CREATE TABLE " + name + " (" + string.Join(", ", parts) + ")";
	}

	string Column(ColumnDefinition cd)
	{
		// Computed columns raise an error here, whereas SQL Server accepts them in CREATE TABLE.
		if (cd.ComputedColumnExpression != null) throw Unsupported(cd);
		var t = TType.From(cd.DataType);
		var sb = new StringBuilder(Id(cd.ColumnIdentifier.Value) + " " + t.Ddl);
		if (cd.IdentityOptions != null)
			sb.Append($" GENERATED BY DEFAULT AS IDENTITY (START WITH {(cd.IdentityOptions.IdentitySeed == null ? "1" : E(cd.IdentityOptions.IdentitySeed))}" +
				$" INCREMENT BY {(cd.IdentityOptions.IdentityIncrement == null ? "1" : E(cd.IdentityOptions.IdentityIncrement))})");
		if (cd.DefaultConstraint != null) sb.Append($" DEFAULT CAST({E(cd.DefaultConstraint.Expression)} AS {t.Pg})");
		foreach (var k in cd.Constraints)
			sb.Append(k switch
			{
				NullableConstraintDefinition n => n.Nullable ? " NULL" : " NOT NULL",
				UniqueConstraintDefinition u => u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE",
				CheckConstraintDefinition ck => " CHECK (" + Bool(ck.CheckCondition) + ")",
				_ => ""   // foreign keys: not kept (the schema declares none)
			});
		return sb.ToString();
	}

	/// <summary>
	/// Table-level constraints other than PRIMARY KEY, UNIQUE and CHECK, such as FOREIGN KEY, give
	/// null and are dropped by CreateTable, so they are never enforced, unlike in SQL Server.
	/// </summary>
	string Constraint(ConstraintDefinition k)
	{
		string name = k.ConstraintIdentifier != null ? "CONSTRAINT " + Id(k.ConstraintIdentifier.Value) + " " : "";
		return k switch
		{
			UniqueConstraintDefinition u => name + (u.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", u.Columns.Select(c => Id(ColName(c.Column)))) + ")",
			CheckConstraintDefinition ck => name + "CHECK (" + Bool(ck.CheckCondition) + ")",
			_ => null
		};
	}
}
