/*
 * Supplies the SQLite statements for a key-value Registry table: an existence probe against
 * sqlite_master, the creation script, and parameterized insert, update, delete and lookups.
 */
using Shared.Storage.DatabaseRegistry;

namespace Shared.Storage.Sqlite.DatabaseRegistry
{
	public class SqliteDatabaseRegistryTableProvider : IDatabaseRegistryTableProvider
	{
		public string CreateScript()
		{
			return DatabaseRegistryScripts.CreateDatabaseRegistry;
		}

		public string TableExistsSql()
		{
			return "select 1 from sqlite_master where type='table' AND name='Registry'";
		}

		public string CreateSql()
		{
			return "insert into Registry(RegistryKey, Value, Timestamp, UpdatedUtcTime) values(@RegistryKey, @Value, @Timestamp, @UpdatedUtcTime)";
		}

		public string UpdateSql()
		{
			return "update Registry set Value = @Value, Timestamp = @Timestamp, UpdatedUtcTime = @UpdatedUtcTime where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
		}

		public string DeleteSql()
		{
			return "delete from Registry where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
		}

		public string GetByKeySql()
		{
			return "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey = @RegistryKey";
		}

		public string GetByKeyStartSql()
		{
			// LIKE matches by prefix only when the bound value carries a wildcard, such as 'abc%'.
			return "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey like @RegistryKeyStart";
		}
	}
}
