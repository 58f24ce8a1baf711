/*
 * Database failure kinds, independent of any engine, that a provider maps native errors onto.
 */
namespace Shared.Storage.Databases.Sql
{
	public enum SqlDatabaseExceptionType
	{
		DatabaseLocked,
		WrongPassword
	}
}
