/*
 * Registers the SQLite storage services with an Autofac builder. The static constructor first
 * points SQLitePCL at a SQLCipher native library, so every connection the services open goes
 * through it. Nearly all services are single instances, so the connection string factory, the
 * connection info providers and the encryption and backup services are each shared by everything
 * that resolves them. The per-database update provider is the exception: it is built from
 * caller-supplied connection info at each resolve. The nested library class turns export names
 * into function addresses for the dynamic provider.
 */
using System;
using NativeLibrary = System.Runtime.InteropServices.NativeLibrary;
using Autofac;
using Oblatix.ManicTime.Shared;
using SQLitePCL;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite.DatabaseBackup;
using Shared.Storage.Sqlite.DatabaseEncryption;
using Shared.Storage.Sqlite.DatabaseInitialization;
using Shared.Storage.Sqlite.DatabaseRegistry;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.Sqlite
{
	public static class SqliteContainerBuilderExtensions
	{
		/// <summary>
		/// SQLCipher (Debian's libsqlcipher0) serves every connection of the process; it is set up
		/// once, before the first connection opens.
		/// </summary>
		static SqliteContainerBuilderExtensions()
		{
			// If the library cannot be loaded, Load throws inside the type initializer, and every
			// later use of this class fails with TypeInitializationException.
			SQLite3Provider_dynamic_cdecl.Setup("sqlcipher", new SqlCipherLibrary(NativeLibrary.Load("libsqlcipher.so.0")));
			// Setup has to come first, because the provider created here finds its native
			// functions through the library registered on the line above.
			raw.SetProvider(new SQLite3Provider_dynamic_cdecl());
		}

		public static void RegisterSqliteStorage(this ContainerBuilder builder)
		{
			builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>().SingleInstance();
			// Both service types are served by the same single instance, because they share one
			// registration.
			builder.RegisterType<SqliteSqlDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>().SingleInstance();
			builder.RegisterType<SqliteDocumentDatabaseProvider>().SingleInstance();
			builder.RegisterType<SqliteSequence>().SingleInstance();
			builder.RegisterType<TempFileHandler>().SingleInstance();
			// As above, the type and its interface resolve to one shared factory.
			builder.RegisterType<SqliteDatabaseUpdateProviderFactory>().AsSelf().As<ISqlDatabaseUpdaterProviderFactory>().SingleInstance();
			builder.RegisterType<SqliteActivityReportDatabaseProvider>().SingleInstance();
			builder.RegisterType<SqliteDatabaseBackupService>().As<ISqliteDatabaseBackupService>().SingleInstance();
			builder.RegisterType<SqliteDatabaseEncryptionService>().As<ISqliteDatabaseEncryptionService>().SingleInstance();
			builder.RegisterType<SqliteDatabaseRegistryTableProvider>().As<IDatabaseRegistryTableProvider>().SingleInstance();
		}

		/// <summary>
		/// The core database's update provider, made anew at each resolve, since the password in its
		/// connection info can change.
		/// </summary>
		public static void RegisterSqliteDocumentDatabase(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> connectionInfo)
		{
			// No service type is named, so Autofac offers this registration only under the static
			// return type of Create. connectionInfo is called with the resolving context each
			// time.
			builder.Register(c => c.Resolve<SqliteDatabaseUpdateProviderFactory>().Create(connectionInfo(c)));
		}

		private class SqlCipherLibrary : IGetFunctionPointer
		{
			private readonly IntPtr _library;

			public SqlCipherLibrary(IntPtr library)
			{
				_library = library;
			}

			public IntPtr GetFunctionPointer(string name)
			{
				// A name the library does not export gives IntPtr.Zero instead of an exception,
				// and the caller decides what to do with it.
				return NativeLibrary.TryGetExport(_library, name, out var address) ? address : IntPtr.Zero;
			}
		}
	}
}
