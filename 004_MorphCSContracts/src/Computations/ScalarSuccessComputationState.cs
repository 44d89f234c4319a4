/*
 * Records a successful computation whose result is one value held as a string, together with its
 * journal entry, its tracking ID and type, and its finish time. It always reports completion.
 */
using System;

namespace Morph.CSContracts.Computations;

public sealed class ScalarSuccessComputationState : ComputationStateBase, IComputationStateWithFinishTime, ISuccessComputationState
{
    public ScalarSuccessComputationState ()
    {
    }

    public string JournalEntryId { get; set; }

    public string Value { get; set; }

    public override bool? IsCompletedOrFailed => true;

    public string TrackingID { get; set; }

    public string TrackingType { get; set; }

    public DateTime? FinishTimestamp { get; set; }
}
