/*
 * Ties the shared connection-info logic to the reports database file, Reports.db. It supplies only
 * connection info and a password.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport
{
	public class SqliteActivityReportDatabaseProvider : SqliteDatabaseConnectionInfoProvider
	{
		public SqliteActivityReportDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot,
			ISqliteConnectionStringFactory connectionStringFactory)
			: base(appSettingsSnapshot, connectionStringFactory, "Reports.db")
		{
		}
	}
}
