using System.IO;
using Autofac;
using Microsoft.Data.Sqlite;

namespace Shared.Storage.Sqlite.Tests
{
	/// <summary>
	/// The plug-in started by the example host on a fresh data folder, and raw access to its files.
	/// </summary>
	public static class TestDatabase
	{
		public static IContainer Start(out string dataFolder)
		{
			dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			return Program.Start(dataFolder);
		}

		/// <summary>
		/// Runs the statement; a query gives its row count, anything else the rows it changed.
		/// </summary>
		public static int Run(string path, string password, string sql, params (string Name, object Value)[] parameters)
		{
			using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Password = password, Pooling = false }.ToString()))
			using (var command = connection.CreateCommand())
			{
				connection.Open();
				command.CommandText = sql;
				foreach (var parameter in parameters)
					command.Parameters.AddWithValue(parameter.Name, parameter.Value);
				using (var reader = command.ExecuteReader())
				{
					var rows = 0;
					while (reader.Read())
						rows++;
					return reader.FieldCount > 0 ? rows : reader.RecordsAffected;
				}
			}
		}

		public static void Fill(string path, string password)
		{
			Run(path, password, "create table Item(Id integer); insert into Item values(1)");
		}

		public static int CountItems(string path, string password)
		{
			return Run(path, password, "select * from Item");
		}
	}
}
