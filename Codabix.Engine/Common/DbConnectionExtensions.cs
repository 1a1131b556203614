/*
 * Detects MySQL or SQL Server connections by their connection type and starts transactions through
 * a helper that forwards to BeginTransaction.
 */
using MySqlConnector;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Codabix.Common
{
    public static class DbConnectionExtensions
	{
		public static bool IsMySql(this DbConnection con) =>
			con is MySqlConnection;
			
		public static bool IsMSSQL(this DbConnection con) =>
			con is SqlConnection;

		public static DbTransaction BeginTransactionExt(this DbConnection con) =>
			con.BeginTransaction();
	}
}
