// Stand-in for SqlHelper of Microsoft's Data Access Application Block (Microsoft.ApplicationBlocks.Data):
// only the two members AdminUser_opts.cs calls, over System.Data.SqlClient.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
	public sealed class SqlHelper
	{
		private SqlHelper()
		{
		}

		public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
		{
			using(SqlConnection conn = new SqlConnection(connectionString))
			using(SqlCommand cmd = new SqlCommand(commandText, conn))
			{
				cmd.CommandType = commandType;
				conn.Open();
				return cmd.ExecuteNonQuery();
			}
		}

		public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
		{
			DataSet ds = new DataSet();
			using(SqlConnection conn = new SqlConnection(connectionString))
			using(SqlCommand cmd = new SqlCommand(commandText, conn))
			{
				cmd.CommandType = commandType;
				new SqlDataAdapter(cmd).Fill(ds);
			}
			return ds;
		}
	}
}
