/*
 * Holds no state or behaviour. The container keeps one shared instance.
 */
namespace Shared.Storage.Sqlite.DocumentDb
{
	public class SqliteDocumentDatabaseProvider
	{
	}
}
