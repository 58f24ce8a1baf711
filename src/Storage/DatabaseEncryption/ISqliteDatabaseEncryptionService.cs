/*
 * Checks a password against the databases, and re-keys the core and reports databases as each flag
 * selects.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseEncryption
{
	public interface ISqliteDatabaseEncryptionService
	{
		Task<bool> CheckPasswordAsync(string password, CancellationToken cancellationToken);
		Task EncryptAsync(string newPassword, bool encryptCoreDatabase, bool encryptReportsDatabase, CancellationToken cancellationToken);
	}
}
