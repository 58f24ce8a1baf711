/*
 * Builds a SQLite connection string for a database file, optionally with a password.
 */
namespace Shared.Storage.Sqlite
{
	public interface ISqliteConnectionStringFactory
	{
		string CreateConnectionString(string databasePath, string password = "", bool createIfNotExists = false);
	}
}
