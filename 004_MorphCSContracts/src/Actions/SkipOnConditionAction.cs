using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Base of the actions that skip the next action, or the rest of their table, when their
/// execution condition holds. Holds the mode, the condition and the dataset option and saves
/// them; ActionBase.IsSkipped asks the action before a step whether it skips it.
/// </summary>
public abstract class SkipOnConditionAction : ActionBase
{
    protected SkipOnConditionAction(int inputCount)
        : base(inputCount, 1)
    {
    }

    public SkipOnConditionMode Mode { get; set; }

    public ExecutionCondition ExecutionCondition { get; set; } = new ExecutionCondition(ExecutionConditionType.TableNotEmpty);

    /// <summary>
    /// Which dataset the condition is evaluated on.
    /// </summary>
    public SkipOnConditionDatasetOption DatasetOption { get; set; }

    /// <summary>
    /// Set by the run once the condition has been evaluated: true when it held and Mode is
    /// SkipNext, so the action after this one is skipped.
    /// </summary>
    public bool ShouldSkipNext { get; set; }

    public override void CollectParameterNames()
    {
        ExecutionCondition.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
        ExecutionCondition.CollectColumnNames(RefColumnNames);
    }

    public override void ReadOverride(XElement data)
    {
        Mode = XmlUtil.GetXAttributeEnumValue(data, "Mode", SkipOnConditionMode.SkipRest);
        DatasetOption = XmlUtil.GetXAttributeEnumValue(data, "DatasetOption", SkipOnConditionDatasetOption.LastCalculatedOutput);
        var condition = data.Element(Constants.CONDITION);
        if (condition != null)
        {
            ExecutionCondition.Read(condition);
        }
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(XmlUtil.CreateAttribute("Mode", Mode),
                XmlUtil.CreateAttribute("DatasetOption", DatasetOption),
                ExecutionCondition.Save(Constants.CONDITION));
        return res;
    }
}
