/*
 * Registers the SQLite document-database services with Autofac, tagged "SQLite" and "Document" by
 * the attribute. The connection info provider is a singleton. Both the document database
 * registration and the singleton DocumentDatabase read their connection info from it.
 */
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sequences;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.Sqlite.DocumentDb
{
	[DatabaseServiceProvider("SQLite", "Document")]
	public class SqliteDocumentDatabaseServiceProvider : IDatabaseServiceProvider
	{
		public void RegisterServices(ContainerBuilder builder)
		{
			builder.RegisterSqliteStorage();

			builder
				.RegisterSqliteDocumentDatabase(c => c
					.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>()
					.ConnectionInfo);

			builder
				.RegisterType<SqliteDocumentDatabaseConnectionInfoProvider>()
				.SingleInstance();

			builder.Register(c => new DocumentDatabase(
					c.Resolve<SqliteSqlDatabaseProvider>(),
					new SqlDocumentDatabase(
						c.Resolve<SqliteDocumentDatabaseProvider>(),
						c.Resolve<SqliteSequence>()),
					c.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>()
						.ConnectionInfo))
				.SingleInstance();
		}
	}
}
