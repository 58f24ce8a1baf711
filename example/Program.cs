/*
 * Creates any missing core and reports databases in a data folder, checks a password against them,
 * can re-key both to a new password, and writes a backup of each into a Backup subfolder. Start
 * builds the container from the storage assembly and a settings object rooted at the folder. Main
 * then does every step through services resolved from that container. The current password is kept
 * on the two connection info providers, so it must be set there before the services open the
 * databases.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DatabaseInitialization;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

// Stands in for the program that loads the plug-in: example <data folder> [password] [new password]
public static class Program
{
	public static async Task<int> Main(string[] args)
	{
		var password = args.Length > 1 ? args[1] : "";
		// args[0] is required. The container is disposed on both return paths.
		using (var container = Start(args[0]))
		{
			var core = container.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>();
			var reports = container.Resolve<SqliteActivityReportDatabaseProvider>();
			// This runs before the password check, while the providers still hold their empty
			// default password.
			foreach (var connectionInfo in new[] { core.ConnectionInfo, reports.ConnectionInfo })
			{
				var updateProvider = container.Resolve<SqliteDatabaseUpdateProviderFactory>().Create(connectionInfo);
				if (!updateProvider.DatabaseExists())
					updateProvider.CreateDatabase();
			}

			var encryption = container.Resolve<ISqliteDatabaseEncryptionService>();
			var passwordIsCorrect = await encryption.CheckPasswordAsync(password, CancellationToken.None);
			Console.WriteLine($"Password is correct: {passwordIsCorrect}");
			if (!passwordIsCorrect)
				return 1;

			// The password is set here, before EncryptAsync, because the encryption service opens
			// the databases with the providers' current password.
			core.Password = reports.Password = password;
			if (args.Length > 2)
			{
				await encryption.EncryptAsync(args[2], true, true, CancellationToken.None);
				// The providers are updated only after re-keying succeeds, so the backup reads the
				// files with their new key.
				core.Password = reports.Password = password = args[2];
			}

			var backupFolder = Directory.CreateDirectory(Path.Combine(args[0], "Backup")).FullName;
			var settings = container.Resolve<IGlobalAppSettingsSnapshot>();
			// overwriteOld is true, so running the program again replaces earlier backups instead
			// of failing on the existing files.
			await container.Resolve<ISqliteDatabaseBackupService>().BackupAsync(Path.Combine(backupFolder, "Core.db"),
				Path.Combine(backupFolder, "Reports.db"), settings.TempDir(), true, password, CancellationToken.None);
			Console.WriteLine(Path.Combine(backupFolder, "Core.db"));
			Console.WriteLine(Path.Combine(backupFolder, "Reports.db"));
			return 0;
		}
	}

	/// <summary>
	/// Picks the storage plug-in by its attribute and lets it register its services beside the settings.
	/// </summary>
	public static IContainer Start(string dataFolder)
	{
		// Single throws unless exactly one type has a matching attribute. A type without the
		// attribute fails the property pattern.
		var providerType = Assembly.Load("Shared.Storage.Sqlite").GetTypes().Single(x =>
			x.GetCustomAttribute<DatabaseServiceProviderAttribute>() is { Engine: "SQLite", Database: "Document" });
		var builder = new ContainerBuilder();
		((IDatabaseServiceProvider)Activator.CreateInstance(providerType)).RegisterServices(builder);
		var settings = new Settings(dataFolder);
		Directory.CreateDirectory(settings.TempDir());
		// The settings are registered after the plug-in's services, so Autofac resolves this
		// registration by default even if the plug-in registered its own.
		builder.RegisterInstance(settings).As<IGlobalAppSettingsSnapshot>();
		return builder.Build();
	}

	private class Settings : IGlobalAppSettingsSnapshot
	{
		private readonly string _dataFolder;

		public Settings(string dataFolder)
		{
			_dataFolder = Path.GetFullPath(dataFolder);
		}

		public string DataDir()
		{
			return _dataFolder;
		}

		public string TempDir()
		{
			return Path.Combine(_dataFolder, "Temp");
		}
	}
}
