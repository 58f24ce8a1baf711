/*
 * Backs up both databases to the given paths and keys the copies with the given password.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseBackup
{
	public interface ISqliteDatabaseBackupService
	{
		Task BackupAsync(string coreDatabaseBackupPath, string reportDatabaseBackupPath, string tempPath, bool overwriteOld, string password, CancellationToken cancellationToken);
	}
}
