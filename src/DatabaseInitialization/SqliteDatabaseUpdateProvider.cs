/*
 * Gives database initialization file-level control over one SQLite database identified by its
 * connection info. It opens connections and transactions, creates the file, and copies the file to
 * a temporary path that gets a provider of its own. It can then swap that copy in for the
 * original. Version checks and upgrader selection are passed straight to SqlUpgradeHelper.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite.DatabaseInitialization
{
	public class SqliteDatabaseUpdateProvider : IDatabaseUpdaterProvider
	{
		private readonly SqliteDatabaseUpdateProviderFactory _providerFactory;
		private readonly TempFileHandler _tempFileHandler;
		private readonly ISqliteDatabaseProvider _provider;
		private readonly SqliteSqlDatabaseProvider _sqlDatabaseProvider;
		private readonly SqliteDatabase _database;
		private readonly SqlConnectionInfo _connectionInfo;

		public string DatabaseKey { get; }
		public string DatabaseName { get; }
		public string DatabasePath { get; }

		public SqliteDatabaseUpdateProvider(
			SqliteDatabaseUpdateProviderFactory providerFactory,
			TempFileHandler tempFileHandler,
			ISqliteDatabaseProvider provider, 
			SqliteSqlDatabaseProvider sqlDatabaseProvider,
			SqlConnectionInfo connectionInfo)
		{
			_providerFactory = providerFactory;
			_tempFileHandler = tempFileHandler;
			_provider = provider;
			_sqlDatabaseProvider = sqlDatabaseProvider;
			// Taken from GetNonConnectionPooledDatabase for this connection info; OpenConnection
			// and StartUpdate both use it.
			_database = sqlDatabaseProvider.GetNonConnectionPooledDatabase(connectionInfo);
			_connectionInfo = connectionInfo;

			DatabasePath = provider.GetDatabasePath(_connectionInfo.ConnectionString);
			// The key embeds the connection info's string form, so two providers with equal
			// connection info strings get the same key.
			DatabaseKey = $"sqlite:{connectionInfo}";
			DatabaseName = DatabasePath;
		}

		public IDatabaseConnection OpenConnection()
		{
			// Blocks on the asynchronous open so this synchronous interface can return the
			// connection directly.
			return _database.OpenConnectionAsync(CancellationToken.None).Result;
		}

		public Task CloseConnectionPoolAsync(CancellationToken cancellationToken)
		{
			return _sqlDatabaseProvider.CloseConnectionPoolAsync(cancellationToken);
		}

		public IDatabaseQueryable StartUpdate()
		{
			return _database.StartTransactionAsync(CancellationToken.None).Result;
		}

		/// <summary>
		/// The queryable must be a SqliteDatabaseTransaction, such as the one StartUpdate returns;
		/// any other type throws InvalidCastException.
		/// </summary>
		public void CommitUpdate(IDatabaseQueryable queryable)
		{
			((SqliteDatabaseTransaction) queryable).Commit();
		}

		public virtual bool DatabaseExists()
		{
			return File.Exists(DatabasePath);
		}

		public virtual void CreateDatabase()
		{
			// Creating over an existing file is refused, so existing data is not overwritten here.
			if (DatabaseExists())
				throw new InvalidOperationException($"Database file '{DatabasePath}' already exists.");

			_provider.CreateDatabase(DatabasePath);
			ApplicationLog.WriteInfo($"Database file '{DatabasePath}' created.");
		}

		public virtual IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup()
		{
			ConsoleWriter.Info("Creating database backup ...");
			// The copy goes to a path built from the temp-handler path and ".Upgrade", and
			// File.Copy without overwrite throws if that path is taken. The factory then gives the
			// copy its own provider.
			var backupPath = PathGenerator.GetNextFreeFilePath(_tempFileHandler.GetFullPath(DatabasePath), ".Upgrade");
			_tempFileHandler.EnsureTempDirectoryExists();
			File.Copy(DatabasePath, backupPath);

			return _providerFactory.Create(_provider.GetConnectionInfoWithNewPath(_connectionInfo, backupPath));
		}

		public virtual void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup)
		{
			// backup must be a SqliteDatabaseUpdateProvider, such as the one from
			// CreateTemporaryDatabaseBackup, or the cast throws.
			var backupPath = ((SqliteDatabaseUpdateProvider)backup).DatabasePath;
			var originalBackupPath = PathGenerator.GetNextFreeFilePath(_tempFileHandler.GetFullPath(backupPath), ".Backup");
			// The current file is moved aside, not deleted, so it can be restored if moving the
			// copy in fails; after success it remains at originalBackupPath.
			File.Move(DatabasePath, originalBackupPath);
			try
			{
				File.Move(backupPath, DatabasePath);
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				File.Move(originalBackupPath, DatabasePath);
				throw;
			}
		}

		public DatabaseVersionCheckResult CheckDatabaseVersion(
			DatabaseVersionRow latestVersionRow,
			DatabaseLastUseRow lastUseRow,
			ISqlDatabaseVersionUpdater[] updaters)
		{
			return SqlUpgradeHelper.CheckDatabaseVersion(latestVersionRow, lastUseRow, updaters);
		}

		public ISqlDatabaseVersionUpdater[] GetUpgraders(
			DatabaseVersionRow latestVersionRow,
			DatabaseLastUseRow lastUseRow,
			ISqlDatabaseVersionUpdater[] updaters)
		{
			return SqlUpgradeHelper.GetUpgraders(latestVersionRow, lastUseRow, updaters);
		}
	}
}
