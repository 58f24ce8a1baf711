/*
 * Decides, from the stored version rows and the known updaters, whether a database needs upgrading
 * and which updaters to run in what order.
 */
using System.Linq;
using Shared.Storage.DatabaseVersioning;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	/// <summary>
	/// A missing row counts as version 0.
	/// </summary>
	public static class SqlUpgradeHelper
	{
		public static DatabaseVersionCheckResult CheckDatabaseVersion(
			DatabaseVersionRow latestVersionRow,
			DatabaseLastUseRow lastUseRow,
			ISqlDatabaseVersionUpdater[] updaters)
		{
			// With no updaters the latest known version is 0; without DefaultIfEmpty, Max would
			// throw on the empty sequence.
			var latestKnownVersion = updaters.Select(x => x.Version).DefaultIfEmpty(0).Max();
			var version = latestVersionRow?.Version ?? 0;
			// A last-use version above the known maximum also counts as newer. For example, with
			// updaters 1 to 3, stored version 2 and last use 4, the result is DatabaseIsNewer.
			if (version > latestKnownVersion || (lastUseRow?.Version ?? 0) > latestKnownVersion)
				return DatabaseVersionCheckResult.DatabaseIsNewer;

			return version < latestKnownVersion ? DatabaseVersionCheckResult.UpgradeNeeded : DatabaseVersionCheckResult.UpToDate;
		}

		public static ISqlDatabaseVersionUpdater[] GetUpgraders(
			DatabaseVersionRow latestVersionRow,
			DatabaseLastUseRow lastUseRow,
			ISqlDatabaseVersionUpdater[] updaters)
		{
			var version = latestVersionRow?.Version ?? 0;
			// This keeps only versions above the stored one, in ascending order whatever the array
			// order. For example, stored version 1 with updaters 3, 1, 2 gives 2 then 3.
			return updaters.Where(x => x.Version > version).OrderBy(x => x.Version).ToArray();
		}
	}
}
