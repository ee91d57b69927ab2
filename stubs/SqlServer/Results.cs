// Stand-in for Microsoft SQL Server: what the engine hands to the TDS layer.
namespace SqlServerStandIn;

/// <summary>One item produced while running a batch or an RPC, in the order SQL Server would send it.</summary>
public abstract class Result { }

/// <summary>A result set. Column types are CLR types: int, short, bool, decimal, DateTime, string.
/// Rows hold DBNull.Value for NULL.</summary>
public sealed class ResultSet : Result
{
	public List<(string Name, Type Type)> Columns = new();
	public List<object[]> Rows = new();
}

/// <summary>End of one statement (DONE / DONEINPROC). Count is the rows affected or selected, or -1 when the
/// statement has no count (DECLARE, IF, SET ...). IsSelect marks a SELECT, whose count SqlClient does not add
/// to ExecuteNonQuery's total.</summary>
public sealed class StatementDone : Result
{
	public int Count = -1;
	public bool IsSelect;
}

/// <summary>An error: SqlClient throws SqlException with Message. Running stops after it, as SQL Server
/// aborts a batch on most errors.</summary>
public sealed class ErrorResult : Result
{
	public int Number = 50000;
	public byte State = 1;
	public string Message = "";
}

/// <summary>RETURN status of a stored procedure called over RPC.</summary>
public sealed class ReturnStatus : Result
{
	public int Value;
}

/// <summary>An OUTPUT parameter's value after an RPC call. Name as the caller sent it (with '@').</summary>
public sealed class OutputParameter : Result
{
	public string Name = "";
	public object Value = DBNull.Value;
	public Type Type = typeof(int);
}

/// <summary>A parameter received in an RPC request.</summary>
public sealed class RpcParameter
{
	public string Name = "";      // "@x", or "" when sent by position
	public object Value = DBNull.Value;
	public Type Type = typeof(string);
	public bool IsOutput;
}

/// <summary>The engine, one per client connection. Implemented in Engine/.</summary>
public interface ISession : IDisposable
{
	/// <summary>Runs a T-SQL batch (SQL_BATCH packet).</summary>
	List<Result> ExecuteBatch(string sql);

	/// <summary>Runs an RPC request: a stored procedure by name, or sp_executesql
	/// (first parameter the statement, second the declarations, then the values).</summary>
	List<Result> ExecuteRpc(string procName, List<RpcParameter> parameters);
}
