/*
 * Static helpers that run SQL text or stored procedures against the database in
 * cMyConf.ConnectionString. NewCommand builds each command on a fresh connection. Every method
 * that runs SQL disposes that connection before returning, except ExecuteReader, whose reader
 * closes it. The typed ExecuteScalar overloads, HasResultRecord and NewTableRow build on these
 * methods, and the string helpers only forward to cMyString.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VELNORIA.Utility
{
	/// <summary>
	/// 数据访问基类：经 System.Data.SqlClient 访问 cMyConf.ConnectionString 所指的数据库，出错时抛出异常
	/// </summary>
	public class cMyDataOptBase
	{
		public cMyDataOptBase()
		{
		}

		private static SqlCommand NewCommand(string sql)
		{
			SqlConnection conn = new SqlConnection(cMyConf.ConnectionString);
			return new SqlCommand(sql, conn);
		}

		public static DataSet ExecuteDataset(string sql)
		{
			DataSet ds = new DataSet();
			// The second using disposes the connection, which disposing the command does not do.
			// Fill opens and closes the connection itself, so no Open call is made.
			using(SqlCommand cmd = NewCommand(sql))
			using(cmd.Connection)
			{
				new SqlDataAdapter(cmd).Fill(ds);
			}
			return ds;
		}

		/// <returns>受影响的行数</returns>
		public static int ExecuteNonQuery(string sql)
		{
			using(SqlCommand cmd = NewCommand(sql))
			using(cmd.Connection)
			{
				cmd.Connection.Open();
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 执行存储过程，调用后由调用者读取输出参数与 RETURN_VALUE
		/// </summary>
		public static int ExecuteNonQuery(string procName, SqlParameter[] parameters)
		{
			using(SqlCommand cmd = NewCommand(procName))
			using(cmd.Connection)
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddRange(parameters);
				cmd.Connection.Open();
				int rows = cmd.ExecuteNonQuery();
				// Clearing detaches the caller's parameters so they can be added to another
				// command later; their output and return values stay readable.
				cmd.Parameters.Clear();
				return rows;
			}
		}

		public static object ExecuteScalar(string sql)
		{
			using(SqlCommand cmd = NewCommand(sql))
			using(cmd.Connection)
			{
				cmd.Connection.Open();
				return cmd.ExecuteScalar();
			}
		}

		public static int ExecuteScalar(string sql, int defaultValue)
		{
			return cMyString.ToInt(ExecuteScalar(sql), defaultValue);
		}

		public static string ExecuteScalar(string sql, string defaultValue)
		{
			object obj = ExecuteScalar(sql);
			// null means no row came back, and DBNull means the first column was NULL; both yield
			// defaultValue.
			if(obj==null || obj is DBNull) return defaultValue;
			return obj.ToString();
		}

		/// <summary>
		/// 返回的 IDataReader 关闭时一并关闭连接
		/// </summary>
		public static IDataReader ExecuteReader(string sql)
		{
			SqlCommand cmd = NewCommand(sql);
			try
			{
				cmd.Connection.Open();
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				// If Open or ExecuteReader fails, no reader owns the connection, so it is closed
				// here before the exception goes on.
				cmd.Connection.Close();
				throw;
			}
		}

		public static bool HasResultRecord(string sql)
		{
			DataSet ds = ExecuteDataset(sql);
			return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
		}

		/// <summary>
		/// 按表结构新建一行(未加入表)
		/// </summary>
		public static DataRow NewTableRow(string tableName)
		{
			DataTable table = new DataTable(tableName);
			// The where 1=0 clause returns no rows, so FillSchema reads only the column and key
			// definitions into the table.
			using(SqlCommand cmd = NewCommand("select * from " + tableName + " where 1=0"))
			using(cmd.Connection)
			{
				new SqlDataAdapter(cmd).FillSchema(table, SchemaType.Source);
			}
			return table.NewRow();
		}

		public static string QuotedToDBStr(string str)
		{
			return cMyString.QuotedToDBStr(str);
		}

		public static string QuotedToDBStr(object str)
		{
			return cMyString.QuotedToDBStr(str);
		}

		public static string ToDBStr(object str)
		{
			return cMyString.ToDBStr(str);
		}
	}
}
