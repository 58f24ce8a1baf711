/*
 * An ISequence with no members, registered as a single instance under its own type.
 */
using Shared.Storage.Sequences;

namespace Shared.Storage.Sqlite.Sequences
{
	public class SqliteSequence : ISequence
	{
	}
}
