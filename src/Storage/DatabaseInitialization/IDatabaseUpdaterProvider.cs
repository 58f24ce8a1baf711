/*
 * The upgrade path runs on a copy. CreateTemporaryDatabaseBackup gives a second provider for a
 * copied file. StartUpdate and CommitUpdate wrap the changes in a transaction on that copy.
 * SwitchDatabaseWithTemporaryBackup then puts the copy in place of the original. The version
 * members take the stored version rows and the known updaters, and decide whether to upgrade and
 * with which updaters.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;

namespace Shared.Storage.DatabaseInitialization
{
	/// <summary>
	/// Creates, opens and upgrades one database.
	/// </summary>
	public interface IDatabaseUpdaterProvider
	{
		string DatabaseKey { get; }
		string DatabaseName { get; }
		IDatabaseConnection OpenConnection();
		Task CloseConnectionPoolAsync(CancellationToken cancellationToken);
		IDatabaseQueryable StartUpdate();
		void CommitUpdate(IDatabaseQueryable queryable);
		bool DatabaseExists();
		void CreateDatabase();
		IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup();
		void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup);
		DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);
		ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);
	}
}
