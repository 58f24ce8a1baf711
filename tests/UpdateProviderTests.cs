/*
 * Tests the update provider from the container: upgrades on a temporary copy, refusal to create
 * over an existing database, the version rules, and error mapping. Each test starts its own
 * container and data folder. Updater carries only a version, which is enough because the version
 * checks never run an update.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;
using Xunit;

namespace Shared.Storage.Sqlite.Tests
{
	public class UpdateProviderTests
	{
		[Fact]
		public void UpgradeRunsOnCopyThatReplacesOriginal()
		{
			using (var container = TestDatabase.Start(out var dataFolder))
			{
				var provider = container.Resolve<IDatabaseUpdaterProvider>();
				provider.CreateDatabase();
				// The order matters: make the copy, start a transaction on it, change it, commit,
				// then switch the copy in.
				var backup = provider.CreateTemporaryDatabaseBackup();
				var update = backup.StartUpdate();
				var command = update.CreateCommand();
				command.CommandText = "create table Upgraded(Id integer)";
				command.ExecuteNonQuery();
				backup.CommitUpdate(update);
				provider.SwitchDatabaseWithTemporaryBackup(backup);

				// After the switch, Core.db has the new table. The original is kept in Temp as the
				// only file ending in .Backup, and it lacks the table.
				var tableCount = "select * from sqlite_master where name = 'Upgraded'";
				Assert.Equal(1, TestDatabase.Run(Path.Combine(dataFolder, "Core.db"), "", tableCount));
				var original = Directory.GetFiles(Path.Combine(dataFolder, "Temp")).Single(x => x.EndsWith(".Backup"));
				Assert.Equal(0, TestDatabase.Run(original, "", tableCount));
			}
		}

		[Fact]
		public void CreateDatabaseOnExistingFileThrows()
		{
			using (var container = TestDatabase.Start(out _))
			{
				var provider = container.Resolve<IDatabaseUpdaterProvider>();
				provider.CreateDatabase();
				// A second create throws instead of overwriting the existing file.
				Assert.Throws<InvalidOperationException>(() => provider.CreateDatabase());
			}
		}

		[Fact]
		public void VersionRules()
		{
			using (var container = TestDatabase.Start(out _))
			{
				var provider = container.Resolve<IDatabaseUpdaterProvider>();
				// The updaters are deliberately out of order; the highest known version is 3.
				var updaters = new ISqlDatabaseVersionUpdater[] { new Updater(3), new Updater(1), new Updater(2) };
				DatabaseVersionCheckResult Check(int version, int lastUse) =>
					provider.CheckDatabaseVersion(new DatabaseVersionRow { Version = version }, new DatabaseLastUseRow { Version = lastUse }, updaters);

				Assert.Equal(DatabaseVersionCheckResult.UpToDate, Check(3, 3));
				// Null rows count as version 0, which is below 3, so an upgrade is needed.
				Assert.Equal(DatabaseVersionCheckResult.UpgradeNeeded, provider.CheckDatabaseVersion(null, null, updaters));
				Assert.Equal(DatabaseVersionCheckResult.DatabaseIsNewer, Check(4, 3));
				// Last use 4 is above 3, so the database counts as newer even though stored
				// version 2 alone would need an upgrade.
				Assert.Equal(DatabaseVersionCheckResult.DatabaseIsNewer, Check(2, 4));
				Assert.Equal(new[] { 2, 3 }, provider.GetUpgraders(new DatabaseVersionRow { Version = 1 }, null, updaters).Select(x => x.Version));
			}
		}

		[Fact]
		public void ErrorMapping()
		{
			var provider = new SqliteSqlDatabaseProvider(new SqliteConnectionStringFactory());
			// The first two codes are the ones the provider's switch maps. Code 1 and an exception
			// that is not a SqliteException both give null.
			Assert.Equal(SqlDatabaseExceptionType.DatabaseLocked, provider.GetExceptionType(new SqliteException("locked", 5)));
			Assert.Equal(SqlDatabaseExceptionType.WrongPassword, provider.GetExceptionType(new SqliteException("not a database", 26)));
			Assert.Null(provider.GetExceptionType(new SqliteException("error", 1)));
			Assert.Null(provider.GetExceptionType(new IOException()));
		}

		private class Updater : ISqlDatabaseVersionUpdater
		{
			public Updater(int version)
			{
				Version = version;
			}

			public int Version { get; }

			public void Update(IDatabaseQueryable queryable)
			{
			}
		}
	}
}
