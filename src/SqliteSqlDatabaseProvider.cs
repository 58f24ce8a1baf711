/*
 * Implements the SQLite-specific operations of the storage layer with Microsoft.Data.Sqlite:
 * reading and replacing the file path in a connection string, creating an empty file, opening with
 * a password, mapping native errors and controlling pooling. Connection strings are always parsed
 * and rebuilt with SqliteConnectionStringBuilder, so keys other than the one being changed carry
 * over unchanged. The password stays beside the string in SqlConnectionInfo throughout.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using Oblatix.ManicTime.Shared.Database;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
	public class SqliteSqlDatabaseProvider : ISqliteDatabaseProvider
	{
		private readonly ISqliteConnectionStringFactory _connectionStringFactory;

		public SqliteSqlDatabaseProvider(ISqliteConnectionStringFactory connectionStringFactory)
		{
			_connectionStringFactory = connectionStringFactory;
		}

		public string GetDatabasePath(string connectionString)
		{
			return new SqliteConnectionStringBuilder(connectionString).DataSource;
		}

		public SqlConnectionInfo GetConnectionInfoWithNewPath(SqlConnectionInfo connectionInfo, string newPath)
		{
			// Only Data Source changes. Pooling and every other key are kept, and the password is
			// copied over unchanged.
			var builder = new SqliteConnectionStringBuilder(connectionInfo.ConnectionString) { DataSource = newPath };
			return new SqlConnectionInfo(builder.ToString(), connectionInfo.Password);
		}

		public void CreateDatabase(string databasePath)
		{
			using (var connection = new SqliteConnection(_connectionStringFactory.CreateConnectionString(databasePath, "", true)))
			{
				// Opening the connection is what creates the file. The connection is closed right
				// away.
				connection.Open();
			}
		}

		public DbConnection CreateConnection(string connectionString)
		{
			return new SqliteConnection(connectionString);
		}

		public async Task<DbConnection> OpenAsync(DbConnection connection, string password, CancellationToken cancellationToken)
		{
			// The cast throws InvalidCastException for a connection that CreateConnection did not
			// make.
			await ((SqliteConnection)connection).OpenAsync(password, false, cancellationToken).ConfigureAwait(false);
			return connection;
		}

		public SqlDatabaseExceptionType? GetExceptionType(Exception ex)
		{
			// `as` gives null for any other exception type, so the default case returns null.
			switch ((ex as SqliteException)?.SqliteErrorCode)
			{
				case raw.SQLITE_BUSY:
					return SqlDatabaseExceptionType.DatabaseLocked;
				// SQLCipher reports a key that does not match as "not a database", which is why
				// this code means a wrong password.
				case raw.SQLITE_NOTADB:
					return SqlDatabaseExceptionType.WrongPassword;
				default:
					return null;
			}
		}

		public SqliteDatabase GetNonConnectionPooledDatabase(SqlConnectionInfo connectionInfo)
		{
			// Without pooling, closing the connection really releases the file, which matters
			// before the file is moved.
			var builder = new SqliteConnectionStringBuilder(connectionInfo.ConnectionString) { Pooling = false };
			return new SqliteDatabase(this, new SqlConnectionInfo(builder.ToString(), connectionInfo.Password));
		}

		public Task CloseConnectionPoolAsync(CancellationToken cancellationToken)
		{
			// This is synchronous and clears the pools of every connection string in the process,
			// not just this database's.
			SqliteConnection.ClearAllPools();
			return Task.CompletedTask;
		}
	}
}
