/*
 * Pairs a connection string with the password used to open it. Neither value can change after
 * construction.
 */
namespace Shared.Storage.DocumentDb.Sql
{
	public class SqlConnectionInfo
	{
		public SqlConnectionInfo(string connectionString, string password)
		{
			ConnectionString = connectionString;
			Password = password;
		}

		public string ConnectionString { get; }
		public string Password { get; }

		public override string ToString()
		{
			return ConnectionString;
		}
	}
}
