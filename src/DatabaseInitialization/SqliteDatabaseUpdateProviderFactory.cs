using Oblatix.ManicTime.Shared;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite.DatabaseInitialization
{
	/// <summary>
	/// Creates update providers that share this factory, letting a provider create its own backup
	/// provider.
	/// </summary>
	public class SqliteDatabaseUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
	{
		private readonly TempFileHandler _tempFileHandler;
		private readonly ISqliteDatabaseProvider _provider;
		private readonly SqliteSqlDatabaseProvider _databaseProvider2;

		public SqliteDatabaseUpdateProviderFactory(
			TempFileHandler tempFileHandler,
			ISqliteDatabaseProvider provider,
			SqliteSqlDatabaseProvider databaseProvider2)
		{
			_tempFileHandler = tempFileHandler;
			_provider = provider;
			_databaseProvider2 = databaseProvider2;
		}

		public virtual IDatabaseUpdaterProvider Create(SqlConnectionInfo connectionInfo)
		{
			return new SqliteDatabaseUpdateProvider(this, _tempFileHandler, _provider, _databaseProvider2, connectionInfo);
		}
	}
}
