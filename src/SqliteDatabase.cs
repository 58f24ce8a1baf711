/*
 * Wraps one database's connection info so callers can get opened connections, either plain or with
 * a transaction already begun. Every open goes through the provider, which makes a connection from
 * the stored string and opens it with the stored password, so the key is applied on each
 * connection. The wrappers own the DbConnection they are given. They close it on Dispose or, for a
 * transaction, on Commit.
 */
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
	public class SqliteDatabase
	{
		private readonly ISqliteDatabaseProvider _provider;
		private readonly SqlConnectionInfo _connectionInfo;

		public SqliteDatabase(ISqliteDatabaseProvider provider, SqlConnectionInfo connectionInfo)
		{
			_provider = provider;
			_connectionInfo = connectionInfo;
		}

		public async Task<IDatabaseConnection> OpenConnectionAsync(CancellationToken cancellationToken)
		{
			// Each call opens a new connection. The caller owns the wrapper and must dispose it.
			return new SqliteDatabaseConnection(await OpenAsync(cancellationToken).ConfigureAwait(false));
		}

		public async Task<SqliteDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
		{
			return new SqliteDatabaseTransaction(await OpenAsync(cancellationToken).ConfigureAwait(false));
		}

		private Task<DbConnection> OpenAsync(CancellationToken cancellationToken)
		{
			// The password travels beside the connection string, and the provider applies it while
			// opening.
			return _provider.OpenAsync(_provider.CreateConnection(_connectionInfo.ConnectionString), _connectionInfo.Password, cancellationToken);
		}
	}

	public class SqliteDatabaseConnection : IDatabaseConnection
	{
		private readonly DbConnection _connection;

		public SqliteDatabaseConnection(DbConnection connection)
		{
			_connection = connection;
		}

		public DbCommand CreateCommand()
		{
			return _connection.CreateCommand();
		}

		public void Dispose()
		{
			_connection.Dispose();
		}
	}

	/// <summary>
	/// A connection of its own whose commands run in its transaction.
	/// </summary>
	public class SqliteDatabaseTransaction : SqliteDatabaseConnection
	{
		private readonly DbTransaction _transaction;

		public SqliteDatabaseTransaction(DbConnection connection) : base(connection)
		{
			// BeginTransaction needs an open connection, which StartTransactionAsync always passes
			// in.
			_transaction = connection.BeginTransaction();
		}

		/// <summary>
		/// Also closes the connection, since the file is moved right after.
		/// </summary>
		public void Commit()
		{
			_transaction.Commit();
			// If Commit is never called, disposing closes the connection with the transaction
			// still pending, and its changes are rolled back.
			Dispose();
		}
	}
}
