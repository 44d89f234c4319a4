

namespace Morph.CSContracts.Computations;


/// <summary>
/// Represents a class that derives from the ComputationStateBase base class and represents
/// the "computation state" in which a computation is transferring downloads into the
/// hold_to_quarantine folder so that they can be examined to determine whether they are
/// valid.
/// </summary>
public sealed class QuarantiningComputationState : ComputationStateBase
{
    /// <summary>
    /// The constructor takes no arguments and sets nothing, so every instance is interchangeable;
    /// the state is carried entirely by the type. Quarantining still returns false below, as held
    /// downloads are not yet judged.
    /// </summary>
    public QuarantiningComputationState()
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
            // Returns false rather than null, giving a definite answer that quarantining is
            // neither completed nor failed.
            return false;
        }
    }
}
