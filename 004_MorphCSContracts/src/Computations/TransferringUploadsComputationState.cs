

namespace Morph.CSContracts.Computations;


/// <summary>
/// Represents a class that derives from the ComputationStateBase base class and represents
/// the "computation state" in which a computation is transferring uploads into the sent
/// folder after they have been step through the etl process.
/// </summary>
public sealed class TransferringUploadsComputationState : ComputationStateBase
{
    /// <summary>
    /// An empty constructor; which uploads are being moved is not recorded on this state.
    /// </summary>
    public TransferringUploadsComputationState()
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
            // Always false, never null: uploads still moving to the sent folder mean the
            // computation has not completed.
            return false;
        }
    }
}
