/*
 * Builds connection info for one file in the data folder from the current settings and a password
 * that can be changed. Each read of ConnectionInfo builds a new object. A password set later is
 * therefore seen by every later read, but not by SqlConnectionInfo objects handed out before the
 * change.
 */
using System.IO;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
	/// <summary>
	/// One database file in the data folder, with the password the program holds for it.
	/// </summary>
	public abstract class SqliteDatabaseConnectionInfoProvider
	{
		private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
		private readonly ISqliteConnectionStringFactory _connectionStringFactory;
		private readonly string _fileName;

		protected SqliteDatabaseConnectionInfoProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot,
			ISqliteConnectionStringFactory connectionStringFactory, string fileName)
		{
			_appSettingsSnapshot = appSettingsSnapshot;
			_connectionStringFactory = connectionStringFactory;
			_fileName = fileName;
		}

		/// <summary>
		/// The empty default lets unencrypted files open without any setup.
		/// </summary>
		public string Password { get; set; } = "";

		public SqlConnectionInfo ConnectionInfo => ConnectionInfoWithPassword(Password);

		public SqlConnectionInfo ConnectionInfoWithPassword(string password)
		{
			// The data folder is read again on every call, for example a data folder "d" with
			// Core.db gives "d/Core.db".
			var databasePath = Path.Combine(_appSettingsSnapshot.DataDir(), _fileName);
			// The password is given to the string factory and also kept beside the string for the
			// open step.
			return new SqlConnectionInfo(_connectionStringFactory.CreateConnectionString(databasePath, password), password);
		}
	}
}
