using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	public interface ISqlDatabaseUpdaterProviderFactory
	{
		IDatabaseUpdaterProvider Create(SqlConnectionInfo connectionInfo);
	}

	public interface ISqlDatabaseVersionUpdater
	{
		/// <summary>
		/// The schema version the database is at after this update.
		/// </summary>
		int Version { get; }
		void Update(IDatabaseQueryable queryable);
	}
}
