/*
 * Checks and changes the passwords of the core and reports SQLite databases. EncryptAsync handles
 * the selected databases in that order through SetPasswordAsync. SetPasswordAsync opens the
 * database with its current password and then either rekeys it in place, or exports all content
 * into a freshly created file with the new key and swaps that file in over the original. The
 * public methods log any error and rethrow it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

namespace Shared.Storage.Sqlite.DatabaseEncryption
{
	public class SqliteDatabaseEncryptionService : ISqliteDatabaseEncryptionService
	{
		private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
		private readonly SqliteActivityReportDatabaseProvider _sqlActivityReportDatabaseProvider;
		private readonly SqliteDocumentDatabaseConnectionInfoProvider _sqlDocumentDatabaseConnectionInfoProvider;
		private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;

		public SqliteDatabaseEncryptionService(
			IGlobalAppSettingsSnapshot appSettingsSnapshot, 
			SqliteActivityReportDatabaseProvider sqlActivityReportDatabaseProvider, 
			SqliteDocumentDatabaseConnectionInfoProvider sqlDocumentDatabaseConnectionInfoProvider,
			ISqliteConnectionStringFactory sqliteConnectionStringFactory)
		{
			_appSettingsSnapshot = appSettingsSnapshot;
			_sqlActivityReportDatabaseProvider = sqlActivityReportDatabaseProvider;
			_sqlDocumentDatabaseConnectionInfoProvider = sqlDocumentDatabaseConnectionInfoProvider;
			_sqliteConnectionStringFactory = sqliteConnectionStringFactory;
		}

		public async Task<bool> CheckPasswordAsync(string password, CancellationToken cancellationToken)
		{
			try
			{
				var connectionInfo = _sqlDocumentDatabaseConnectionInfoProvider.ConnectionInfoWithPassword(password);

				// A database file that does not exist yet has no password to mismatch, so any
				// password is accepted.
				if (!File.Exists(new SqliteConnectionStringBuilder(connectionInfo.ConnectionString).DataSource))
					return true;

				using (var connection = new SqliteConnection(connectionInfo.ConnectionString))
				{
					try
					{
						await connection.OpenAsync(connectionInfo.Password, true, cancellationToken).ConfigureAwait(false);
						return true;
					}
					catch (SqliteException x) when (x.SqliteErrorCode == raw.SQLITE_NOTADB)
					{
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				throw;
			}
		}

		public async Task EncryptAsync(string newPassword, bool encryptCoreDatabase, bool encryptReportsDatabase, CancellationToken cancellationToken)
		{
			try
			{
				if (encryptCoreDatabase)
				{
					ApplicationLog.WriteInfo("Setting password for core database.");
					// If the core database fails, the exception skips the reports database
					// entirely.
					await EncryptCoreDatabaseAsync(newPassword, cancellationToken).ConfigureAwait(false);
				}
				else
				{
					ApplicationLog.WriteInfo("Setting password for core database skipped.");
				}

				if (encryptReportsDatabase)
				{
					ApplicationLog.WriteInfo("Setting password for reports database.");
					await EncryptReportsDatabaseAsync(newPassword, cancellationToken).ConfigureAwait(false);
				}
				else
				{
					ApplicationLog.WriteInfo("Setting password for reports database skipped.");
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				throw;
			}
		}

		private async Task EncryptCoreDatabaseAsync(string newPassword, CancellationToken cancellationToken)
		{
			await EncryptDatabaseAsync(newPassword, _sqlDocumentDatabaseConnectionInfoProvider.ConnectionInfo, cancellationToken).ConfigureAwait(false);
		}

		private async Task EncryptReportsDatabaseAsync(string newPassword, CancellationToken cancellationToken)
		{
			await EncryptDatabaseAsync(newPassword, _sqlActivityReportDatabaseProvider.ConnectionInfo, cancellationToken).ConfigureAwait(false);
		}

		private Task EncryptDatabaseAsync(string newPassword, SqlConnectionInfo connectionInfo, CancellationToken cancellationToken)
		{
			return SetPasswordAsync(connectionInfo, _appSettingsSnapshot.TempDir(), newPassword, cancellationToken);
		}

		private async Task SetPasswordAsync(SqlConnectionInfo connectionInfo, string tempDir, string newPassword, CancellationToken cancellationToken)
		{
			var cs = new SqliteConnectionStringBuilder(connectionInfo.ConnectionString);
			var databasePath = cs.DataSource;
			var oldPassword = connectionInfo.Password;
			// Empty strings and null both mean no password, so both are normalized before the
			// comparison; for example, old "" and new null compare equal and nothing changes.
			oldPassword = oldPassword == "" ? null : oldPassword;
			newPassword = newPassword == "" ? null : newPassword;
			using (var connection = new SqliteConnection(connectionInfo.ConnectionString))
			{
				await connection.OpenAsync(connectionInfo.Password, true, cancellationToken).ConfigureAwait(false);

				if (oldPassword == newPassword)
					return;

				var quotedNewPassword = await connection.QuoteAsync(newPassword ?? string.Empty, cancellationToken).ConfigureAwait(false);

				if (oldPassword == null || newPassword == null)
				{
					var tempDbPath = Path.Combine(tempDir, PathGenerator.GetNextFreeFilePath(Path.GetFileName(databasePath), ".pwdtemp"));
					try
					{
						await CreateEmptyDatabaseAsync(tempDbPath, newPassword, cancellationToken).ConfigureAwait(false);
						var quotedTempDbPath = await connection.QuoteAsync(tempDbPath, cancellationToken).ConfigureAwait(false);
						// In SQLCipher, attaching with key '' leaves the attached file
						// unencrypted, so this one statement serves both encrypting and
						// decrypting.
						await connection.ExecuteNonQueryAsync($"attach database {quotedTempDbPath} AS tempx key {quotedNewPassword}", null, cancellationToken).ConfigureAwait(false);
						// sqlcipher_export copies the main database's schema and data into the
						// attached database, which is written with the attached key.
						await connection.ExecuteNonQueryAsync("select sqlcipher_export('tempx')", null, cancellationToken).ConfigureAwait(false);
						await connection.ExecuteNonQueryAsync("detach database tempx", null, cancellationToken).ConfigureAwait(false);
						// The connection is closed before the swap so the original file is no
						// longer held open while it is moved.
						connection.Close();
						ReplaceFile(databasePath, tempDbPath, tempDir);
					}
					finally
					{
						// After a successful swap the temp file has already been moved, so it is
						// found here only when an earlier step failed.
						if (File.Exists(tempDbPath))
							File.Delete(tempDbPath);
					}
				}
				else
				{
					// Both passwords are set and differ, so the key is changed in place without a
					// copy.
					await connection.ExecuteNonQueryAsync($"PRAGMA rekey = {quotedNewPassword}", null, cancellationToken).ConfigureAwait(false);
				}
			}
		}

		private async Task<string> CreateEmptyDatabaseAsync(string path, string password, CancellationToken cancellationToken)
		{
			// Refusing an existing file ensures the export starts only from an empty database.
			if (File.Exists(path))
				throw new InvalidOperationException($"File {path} already exists.");

			// Opening with createIfNotExists true creates the file, and no statements run, so it
			// stays empty.
			using (var connection = new SqliteConnection(_sqliteConnectionStringFactory.CreateConnectionString(path, password, true)))
			{
				await connection.OpenAsync(password, true, cancellationToken).ConfigureAwait(false);
			}

			return path;
		}

		private void ReplaceFile(string path, string replaceWithPath, string tempDir)
		{
			var origNewPath = Path.Combine(tempDir, PathGenerator.GetNextFreeFilePath(Path.GetFileName(path), ".replacetemp"));
			// The original is moved aside rather than deleted, so at every step it exists either
			// at path or at origNewPath.
			File.Move(path, origNewPath);
			try
			{
				File.Move(replaceWithPath, path);
			}
			catch
			{
				// If the replacement cannot be moved in, the original is put back and the error is
				// rethrown.
				File.Move(origNewPath, path);
				throw;
			}

			File.Delete(origNewPath);
		}
	}
}
