using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Oblatix.ManicTime.Shared.Database
{
	public static class SqliteConnectionExtensions
	{
		/// <summary>
		/// Opens the connection keyed with the password (none when it is empty). SQLCipher notices
		/// a wrong key only at the first read, so checkPassword reads the schema at once.
		/// </summary>
		public static async Task OpenAsync(this SqliteConnection connection, string password, bool checkPassword, CancellationToken cancellationToken)
		{
			if (!string.IsNullOrEmpty(password))
				connection.ConnectionString = new SqliteConnectionStringBuilder(connection.ConnectionString) { Password = password }.ToString();

			await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
			if (checkPassword)
				await connection.ExecuteNonQueryAsync("select count(*) from sqlite_master", null, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// The value as an SQL literal.
		/// </summary>
		public static async Task<string> QuoteAsync(this SqliteConnection connection, string value, CancellationToken cancellationToken)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "select quote(@value)";
				command.Parameters.AddWithValue("@value", value);
				return (string)await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
			}
		}

		public static async Task ExecuteNonQueryAsync(this SqliteConnection connection, string sql, IDictionary<string, object> parameters, CancellationToken cancellationToken)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = sql;
				foreach (var parameter in parameters ?? new Dictionary<string, object>())
					command.Parameters.AddWithValue(parameter.Key, parameter.Value);
				await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
