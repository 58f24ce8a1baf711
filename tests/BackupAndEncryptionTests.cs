/*
 * Tests the backup and encryption services against two real database files in a fresh data folder.
 * The constructor starts the container through TestDatabase and fills both files without a
 * password, each holding one item that later checks count. xUnit builds a new instance for every
 * test, so each test starts from that state. Passwords set on the resolved connection info
 * providers stand for what the program currently holds, and the services open the source files
 * with those passwords.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Data.Sqlite;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;
using Xunit;

namespace Shared.Storage.Sqlite.Tests
{
	public class BackupAndEncryptionTests
	{
		private readonly IContainer _container;
		private readonly string _core;
		private readonly string _reports;
		private readonly string _temp;

		public BackupAndEncryptionTests()
		{
			_container = TestDatabase.Start(out var dataFolder);
			_core = Path.Combine(dataFolder, "Core.db");
			_reports = Path.Combine(dataFolder, "Reports.db");
			_temp = Path.Combine(dataFolder, "Temp");
			TestDatabase.Fill(_core, "");
			TestDatabase.Fill(_reports, "");
		}

		/// <summary>
		/// The temp folder sits inside the data folder. By default the copies get the empty
		/// password.
		/// </summary>
		private Task BackupAsync(string corePath, string reportsPath, bool overwriteOld, string password = "")
		{
			return _container.Resolve<ISqliteDatabaseBackupService>().BackupAsync(corePath, reportsPath, _temp, overwriteOld, password, CancellationToken.None);
		}

		[Fact]
		public async Task BackupCopiesBothDatabasesWithPasswordAndSkipsNullPath()
		{
			// SQLCipher backs up between two keyed databases or two plain ones.
			foreach (var path in new[] { _core, _reports })
			{
				// Both sources are rebuilt keyed with "old", and the providers are told so that
				// the service can open them.
				File.Delete(path);
				TestDatabase.Fill(path, "old");
			}
			_container.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().Password = "old";
			_container.Resolve<SqliteActivityReportDatabaseProvider>().Password = "old";

			// The target password "secret" differs from the source password, so each copy must
			// come out re-keyed.
			await BackupAsync(_core + ".bak", _reports + ".bak", false, "secret");
			Assert.Equal(1, TestDatabase.CountItems(_core + ".bak", "secret"));
			Assert.Equal(1, TestDatabase.CountItems(_reports + ".bak", "secret"));
			Assert.Throws<SqliteException>(() => TestDatabase.CountItems(_core + ".bak", ""));

			// A null core path writes no core copy, while the reports copy is still made.
			await BackupAsync(null, _reports + ".2", false, "secret");
			Assert.False(File.Exists(_core + ".2"));
			Assert.Equal(1, TestDatabase.CountItems(_reports + ".2", "secret"));
		}

		[Fact]
		public async Task ExistingTargetIsReplacedOnlyWithOverwrite()
		{
			// The target holds text rather than a database. Without overwrite the backup throws
			// IOException; with overwrite the text is replaced by a real copy.
			File.WriteAllText(_core + ".bak", "old");
			await Assert.ThrowsAsync<IOException>(() => BackupAsync(_core + ".bak", null, false));
			await BackupAsync(_core + ".bak", null, true);
			Assert.Equal(1, TestDatabase.CountItems(_core + ".bak", ""));
		}

		[Fact]
		public async Task LockedSourceIsBackedUpOnNextTry()
		{
			// Pooling is off so that Dispose really closes the file, and "begin exclusive" holds
			// the lock until then.
			var locker = new SqliteConnection($"Data Source={_core};Pooling=false");
			locker.Open();
			var command = locker.CreateCommand();
			command.CommandText = "begin exclusive";
			command.ExecuteNonQuery();
			// The lock is released after a second. The backup is expected to get past it instead
			// of failing.
			var release = Task.Delay(1000).ContinueWith(_ => locker.Dispose());

			await BackupAsync(_core + ".bak", null, false);
			// Awaiting here makes sure the locking connection is disposed before the test checks
			// the result and ends.
			await release;
			Assert.Equal(1, TestDatabase.CountItems(_core + ".bak", ""));
		}

		[Fact]
		public async Task EncryptionAddsChangesAndRemovesPassword()
		{
			var encryption = _container.Resolve<ISqliteDatabaseEncryptionService>();
			var oldPassword = "";
			// The loop goes from plain to "first", then to "second", then back to empty. Each
			// round re-keys before updating the providers, because the service opens the files
			// with their current passwords. For example, round two goes from "first" to "second".
			foreach (var newPassword in new[] { "first", "second", "" })
			{
				await encryption.EncryptAsync(newPassword, true, true, CancellationToken.None);
				_container.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().Password = newPassword;
				_container.Resolve<SqliteActivityReportDatabaseProvider>().Password = newPassword;

				Assert.True(await encryption.CheckPasswordAsync(newPassword, CancellationToken.None));
				// In the first round the old password is empty, so this shows the plain file no
				// longer opens without the key.
				Assert.False(await encryption.CheckPasswordAsync(oldPassword, CancellationToken.None));
				Assert.Equal(1, TestDatabase.CountItems(_reports, newPassword));
				Assert.Throws<SqliteException>(() => TestDatabase.CountItems(_reports, oldPassword));
				oldPassword = newPassword;
			}
		}

		[Fact]
		public async Task WrongCurrentPasswordChangesNothing()
		{
			// Only the core provider is wrong. The reports provider still holds the correct empty
			// password, yet the reports file is left unchanged too.
			_container.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().Password = "wrong";
			var encryption = _container.Resolve<ISqliteDatabaseEncryptionService>();
			await Assert.ThrowsAsync<SqliteException>(() => encryption.EncryptAsync("new", true, true, CancellationToken.None));
			Assert.Equal(1, TestDatabase.CountItems(_core, ""));
			Assert.Equal(1, TestDatabase.CountItems(_reports, ""));
		}

		[Fact]
		public async Task MissingCoreDatabaseAcceptsAnyPassword()
		{
			File.Delete(_core);
			// With no core file, CheckPasswordAsync returns true for any password.
			Assert.True(await _container.Resolve<ISqliteDatabaseEncryptionService>().CheckPasswordAsync("any", CancellationToken.None));
		}
	}
}
