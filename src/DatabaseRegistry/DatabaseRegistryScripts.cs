/*
 * Holds the registry table creation script, read from a named resource once, when the class
 * initializes.
 */
using Oblatix.ManicTime.Shared;

namespace Shared.Storage.Sqlite.DatabaseRegistry
{
	public static class DatabaseRegistryScripts
	{
		public static readonly string CreateDatabaseRegistry =
			ResourceHelper.GetStringResource("DatabaseRegistry.Scripts.CreateDatabaseRegistry.sql");
	}
}
