/*
 * Supplies the SQL text for creating, checking and using a keyed registry table.
 */
namespace Shared.Storage.DatabaseRegistry
{
	public interface IDatabaseRegistryTableProvider
	{
		string CreateScript();
		string TableExistsSql();
		string CreateSql();
		string UpdateSql();
		string DeleteSql();
		string GetByKeySql();
		string GetByKeyStartSql();
	}
}
