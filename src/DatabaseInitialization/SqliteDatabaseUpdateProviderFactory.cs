/*
 * Builds SqliteDatabaseUpdateProvider instances that share one temp-file handler, one SQLite
 * provider and one SQL database provider, each bound to its own connection info.
 */
using Oblatix.ManicTime.Shared;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite.DatabaseInitialization
{
	public class SqliteDatabaseUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
	{
		private readonly TempFileHandler _tempFileHandler;
		private readonly ISqliteDatabaseProvider _provider;
		private readonly SqliteSqlDatabaseProvider _sqlDatabaseProvider;

		public SqliteDatabaseUpdateProviderFactory(
			TempFileHandler tempFileHandler,
			ISqliteDatabaseProvider provider,
			SqliteSqlDatabaseProvider sqlDatabaseProvider)
		{
			_tempFileHandler = tempFileHandler;
			_provider = provider;
			_sqlDatabaseProvider = sqlDatabaseProvider;
		}

		public virtual IDatabaseUpdaterProvider Create(SqlConnectionInfo connectionInfo)
		{
			// Passing itself in lets a provider build a second provider for its temporary copy in
			// CreateTemporaryDatabaseBackup.
			return new SqliteDatabaseUpdateProvider(this, _tempFileHandler, _provider, _sqlDatabaseProvider, connectionInfo);
		}
	}
}
