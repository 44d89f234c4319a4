

namespace Morph.CSContracts.Computations;


/// <summary>
/// Represents a class that derives from the ComputationStateBase base class and represents
/// the "computation state" in which a computation is being stopped.
/// </summary>
public sealed class StoppingComputationState : ComputationStateBase
{
    /// <summary>
    /// An empty constructor; the stopping state holds no data, only its type.
    /// </summary>
    public StoppingComputationState()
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
            // Stopping is not yet stopped, so this returns false rather than true or null.
            return false;
        }
    }
}
