/*
 * An interface with no members. SqlDocumentDatabase takes one as a dependency.
 */
namespace Shared.Storage.Sequences
{
	public interface ISequence
	{
	}
}
