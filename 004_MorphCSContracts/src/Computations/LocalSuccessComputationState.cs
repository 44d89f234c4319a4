/*
 * Holds the result of a computation that ended successfully with a local result: the dataset it
 * produced, its analysis view, its table name and its finish time. It always reports itself as
 * completed or failed.
 */
using System;

using Morph.FSContracts;

using Morph.CSContracts.Analysis;

namespace Morph.CSContracts.Computations;

public sealed class LocalSuccessComputationState : ComputationStateBase, IComputationStateWithFinishTime, ISuccessComputationState
{
    public LocalSuccessComputationState ()
    {
    }

    public string Id { get; set; }

    public override bool? IsCompletedOrFailed => true;

    public DateTime? FinishTimestamp { get; set; }
    
    public Dataset Dataset { get; set;  }
    
    public AnalysisView AnalysisView { get; set;  }
    
    public string TableName { get; set;  }
}
