using Microsoft.Data.Sqlite;

namespace Shared.Storage.Sqlite
{
	/// <summary>
	/// Pooling is off: the files are copied, moved and replaced as soon as their connection closes.
	/// </summary>
	public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
	{
		public string CreateConnectionString(string databasePath, string password = "", bool createIfNotExists = false)
		{
			var builder = new SqliteConnectionStringBuilder
			{
				DataSource = databasePath,
				Mode = createIfNotExists ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
				Pooling = false
			};
			if (!string.IsNullOrEmpty(password))
				builder.Password = password;
			return builder.ToString();
		}
	}
}
