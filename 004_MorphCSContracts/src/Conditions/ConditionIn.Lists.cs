namespace Morph.CSContracts.Conditions;

public partial class ConditionIn
{
    /// <summary>
    /// The values the SQL conditions generator writes into the IN list: the condition's own list. A parameter
    /// list reads the same set (this tree has no step that evaluates the parameter into the condition).
    /// </summary>
    public CellSet ManualOrEvaluatedList => Values;
}
