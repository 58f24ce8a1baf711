/*
 * Ties the shared connection-info logic to the core database file, Core.db, in the data folder.
 * All behaviour comes from the base class.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Shared.Storage.Sqlite.DocumentDb
{
	public class SqliteDocumentDatabaseConnectionInfoProvider : SqliteDatabaseConnectionInfoProvider
	{
		public SqliteDocumentDatabaseConnectionInfoProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot,
			ISqliteConnectionStringFactory connectionStringFactory)
			: base(appSettingsSnapshot, connectionStringFactory, "Core.db")
		{
		}
	}
}
