/*
 * Copies the reports database and then the core database into backup files with SQLite's online
 * backup. A local function does the work for each database. It skips a null target path, and
 * refuses or deletes an existing target depending on overwriteOld. It then copies into a randomly
 * named file under tempPath, keyed with the caller's password, and moves that file onto the
 * target.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Helpers;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

namespace Shared.Storage.Sqlite.DatabaseBackup
{
	public class SqliteDatabaseBackupService : ISqliteDatabaseBackupService
	{
		private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;
		private readonly SqliteDocumentDatabaseConnectionInfoProvider _documentDatabaseConnectionInfoProvider;
		private readonly SqliteActivityReportDatabaseProvider _activityReportDatabaseProvider;

		public SqliteDatabaseBackupService(
			ISqliteConnectionStringFactory sqliteConnectionStringFactory,
			SqliteDocumentDatabaseConnectionInfoProvider documentDatabaseConnectionInfoProvider, 
			SqliteActivityReportDatabaseProvider activityReportDatabaseProvider)
		{
			_sqliteConnectionStringFactory = sqliteConnectionStringFactory;
			_documentDatabaseConnectionInfoProvider = documentDatabaseConnectionInfoProvider;
			_activityReportDatabaseProvider = activityReportDatabaseProvider;
		}

		public async Task BackupAsync(string coreDatabaseBackupPath,
			string reportDatabaseBackupPath, string tempPath, bool overwriteOld, string password,
			CancellationToken cancellationToken)
		{
			// The reports copy runs first, and an exception there stops the core copy from
			// starting.
			await BackupDatabaseAsync(_activityReportDatabaseProvider.ConnectionInfo, reportDatabaseBackupPath).ConfigureAwait(false);
			await BackupDatabaseAsync(_documentDatabaseConnectionInfoProvider.ConnectionInfo, coreDatabaseBackupPath).ConfigureAwait(false);

			async Task BackupDatabaseAsync(
				SqlConnectionInfo connectionInfo,
				string backupPath)
			{
				// Each attempt is retried while the database is busy, up to 3 times, 5 seconds apart.
				await TaskHelper.PerformTaskWithRetryAsync<SqliteException>(async () =>
				{
					// A null path means this database is not backed up; returning from the retried
					// lambda ends the attempt without error.
					if (backupPath == null)
					{
						return;
					}
					if (File.Exists(backupPath))
					{
						// An existing target with overwriteOld false throws IOException, which is
						// not a SqliteException and so does not match the busy check.
						if (overwriteOld == false)
							throw new IOException($"The file '{backupPath}' already exists.");
					
						File.Delete(backupPath);
					}

					Directory.CreateDirectory(tempPath);
					// Written to a random temp file and moved in only when complete, so a failed
					// backup never leaves a partial file at the target; a failed attempt's temp file is deleted.
					var tempFile = Path.Combine(tempPath, Path.GetRandomFileName());
					try
					{
						using (var source = new SqliteConnection(connectionInfo.ConnectionString))
						using (var destination = new SqliteConnection(_sqliteConnectionStringFactory.CreateConnectionString(tempFile, password, true)))
						{
							await source.OpenAsync(connectionInfo.Password, false, cancellationToken).ConfigureAwait(false);
							await destination.OpenAsync(password, false, cancellationToken).ConfigureAwait(false);

							source.BackupDatabase(destination);
						}

						File.Move(tempFile, backupPath);
					}
					finally
					{
						// After a successful move the temp file no longer exists, and File.Delete
						// does nothing for a missing file, so this call is then a no-op.
						File.Delete(tempFile);
					}
				}, x => x.SqliteErrorCode == raw.SQLITE_BUSY, 3, TimeSpan.FromSeconds(5), true, cancellationToken: cancellationToken);
			}
		}
	}
}
