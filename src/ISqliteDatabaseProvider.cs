/*
 * Declares the SQLite operations the storage code relies on: mapping connection strings to file
 * paths, pointing connection info at another file, creating database files, opening connections
 * with a password and classifying exceptions.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
	public interface ISqliteDatabaseProvider
	{
		string GetDatabasePath(string connectionString);
		SqlConnectionInfo GetConnectionInfoWithNewPath(SqlConnectionInfo connectionInfo, string newPath);
		void CreateDatabase(string databasePath);
		DbConnection CreateConnection(string connectionString);
		Task<DbConnection> OpenAsync(DbConnection connection, string password, CancellationToken cancellationToken);
		SqlDatabaseExceptionType? GetExceptionType(Exception ex);
	}
}
