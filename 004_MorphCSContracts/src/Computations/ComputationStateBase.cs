
/*
 * Abstract base for computation states, with a nullable IsCompletedOrFailed. Each state class
 * shown here returns true.
 */
namespace Morph.CSContracts.Computations;

public abstract class ComputationStateBase
{
	public abstract bool? IsCompletedOrFailed { get; }

	protected ComputationStateBase()
	{
	}
}
