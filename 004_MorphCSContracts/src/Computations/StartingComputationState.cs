

namespace Morph.CSContracts.Computations;


/// <summary>
/// Represents a class that derives from the ComputationStateBase base class and represents
/// the "computation state" in which a new computation process is being setup.
/// </summary>
public sealed class StartingComputationState : ComputationStateBase
{
    /// <summary>
    /// An empty constructor; setup details are not stored on this state object.
    /// </summary>
    public StartingComputationState()
    {
    }


    /// <summary>
    /// Gets a value indicating whether or not this computation state represents that the
    /// computation is in a complete or failed state.
    /// </summary>
    public override bool? IsCompletedOrFailed
    {
        get
        {
            // Always false, never null, since a computation being set up has not yet finished or
            // failed.
            return false;
        }
    }
}
