/*
 * Abstract base for whatever triggered a computation. IsIncomplete treats null as incomplete,
 * treats an UnknownEventSource as incomplete when its SourceType is empty, and treats any other
 * source as complete. ComputationItem.HydrateFrom relies on this.
 */
namespace Morph.CSContracts.Computations;

public abstract class ComputationItemEventSource
{
	protected ComputationItemEventSource()
	{
	}

	public static bool IsIncomplete(ComputationItemEventSource source)
	{
		if (source == null)
		{
			return true;
		}
		if (source is UnknownEventSource unknownEventSource)
		{
			return string.IsNullOrEmpty(unknownEventSource.SourceType);
		}
		return false;
	}
}
