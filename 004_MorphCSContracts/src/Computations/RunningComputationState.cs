

namespace Morph.CSContracts.Computations;


/// <summary>
/// Represents a class that derives from the ComputationStateBase base class and represents
/// the "computation state" in which a computation has begun.
/// </summary>
public sealed class RunningComputationState : ComputationStateBase
{
    /// <summary>
    /// An empty constructor; the running state carries no data of its own, only its type.
    /// </summary>
    public RunningComputationState()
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
            // Always false here, never null: a running computation is by definition not finished
            // or failed.
            return false;
        }
    }
}
