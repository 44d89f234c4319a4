/*
 * Stands for a computation state of an unrecognized kind; its completion flag is null rather than
 * true or false.
 */
namespace Morph.CSContracts.Computations;

public sealed class UnknownComputationState : ComputationStateBase
{
    public UnknownComputationState ()
    {
    }

    public string JournalEntryId { get; set; }

    public override bool? IsCompletedOrFailed => null;
}
