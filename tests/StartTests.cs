/*
 * Checks that the started plug-in resolves one shared DocumentDatabase whose connection string
 * matches the core provider's, and that the resolved update provider creates Core.db in the data
 * folder.
 */
using System.IO;
using Autofac;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.DocumentDb;
using Xunit;

namespace Shared.Storage.Sqlite.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartedPluginServesOneDocumentDatabaseAndCreatesCoreDatabase()
		{
			using (var container = TestDatabase.Start(out var dataFolder))
			{
				var database = container.Resolve<DocumentDatabase>();
				Assert.Same(database, container.Resolve<DocumentDatabase>());
				Assert.Equal(container.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().ConnectionInfo.ConnectionString,
					database.ConnectionInfo.ConnectionString);

				container.Resolve<IDatabaseUpdaterProvider>().CreateDatabase();
				Assert.True(File.Exists(Path.Combine(dataFolder, "Core.db")));
			}
		}
	}
}
