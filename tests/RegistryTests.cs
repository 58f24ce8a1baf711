/*
 * Runs every statement of the registry table provider against a plain SQLite file, checking that
 * each one executes and returns the expected count. The local helpers bind named parameters and
 * return the number TestDatabase.Run gives, which the assertions read as a row or match count.
 */
using System;
using System.IO;
using Autofac;
using Shared.Storage.DatabaseRegistry;
using Xunit;

namespace Shared.Storage.Sqlite.Tests
{
	public class RegistryTests
	{
		[Fact]
		public void RegistryStatementsRunOnSqlite()
		{
			using (var container = TestDatabase.Start(out var dataFolder))
			{
				var registry = container.Resolve<IDatabaseRegistryTableProvider>();
				var path = Path.Combine(dataFolder, "Registry.db");
				int Run(string sql, params (string, object)[] parameters) => TestDatabase.Run(path, "", sql, parameters);
				int Insert(string key) => Run(registry.CreateSql(), ("@RegistryKey", key), ("@Value", "v"), ("@Timestamp", 1), ("@UpdatedUtcTime", DateTime.UtcNow));

				// The existence query gives 0 before CreateScript and 1 after it.
				Assert.Equal(0, Run(registry.TableExistsSql()));
				Run(registry.CreateScript());
				Assert.Equal(1, Run(registry.TableExistsSql()));
				Assert.Equal(1, Insert("apple"));
				Assert.Equal(1, Insert("banana"));
				Assert.Equal(1, Run(registry.GetByKeySql(), ("@RegistryKey", "banana")));
				// The LIKE pattern "a%" matches "apple" only, not "banana".
				Assert.Equal(1, Run(registry.GetByKeyStartSql(), ("@RegistryKeyStart", "a%")));

				int Update(int currentTimestamp) => Run(registry.UpdateSql(), ("@RegistryKey", "apple"), ("@Value", "w"),
					("@Timestamp", 2), ("@UpdatedUtcTime", DateTime.UtcNow), ("@CurrentTimestamp", currentTimestamp));
				int Delete(int currentTimestamp) => Run(registry.DeleteSql(), ("@RegistryKey", "apple"), ("@CurrentTimestamp", currentTimestamp));
				// Update and delete need @CurrentTimestamp to equal the stored timestamp. The
				// insert stored 1, so Update(0) changes nothing, while Update(1) changes the row
				// and stores 2. After that, Delete(1) misses and Delete(2) removes the row.
				Assert.Equal(0, Update(0));
				Assert.Equal(1, Update(1));
				Assert.Equal(0, Delete(1));
				Assert.Equal(1, Delete(2));
			}
		}
	}
}
