using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Conditions;

public partial class ConditionIn
{
    private CellSet evaluatedList = new CellSet();

    /// <summary>
    /// The values the SQL conditions generator writes into the IN list: the condition's own list, or for a
    /// parameter list the values selected in its parameter, as EvaluateList last read them.
    /// </summary>
    public CellSet ManualOrEvaluatedList => ListType == ConditionListType.Parameter ? evaluatedList : Values;

    /// <summary>
    /// Reads the values selected in the list's parameter (a multiple-choice parameter, as Validate requires)
    /// from a run's evaluated parameters; none when it is missing or of another kind.
    /// </summary>
    public void EvaluateList(ParameterCollection parameters)
    {
        evaluatedList = parameters.FindByName(ParameterName) is MultipleChoiceParameter p ? new CellSet(p.SelectedCells) : new CellSet();
    }
}
