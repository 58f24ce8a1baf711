namespace Shared.Storage.DatabaseVersioning
{
	/// <summary>
	/// The schema version the database is at.
	/// </summary>
	public class DatabaseVersionRow
	{
		public int Version { get; set; }
	}

	/// <summary>
	/// The newest schema version known to the program that last used the database.
	/// </summary>
	public class DatabaseLastUseRow
	{
		public int Version { get; set; }
	}

	public enum DatabaseVersionCheckResult
	{
		UpToDate,
		UpgradeNeeded,
		DatabaseIsNewer
	}
}
