using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;

namespace Morph.CSContracts.Actions;

/// <summary>
/// A running total (ranking, count, sum) is calculated for data values in a target column and stored in a new column.
/// Data rows can be divided into partitions/groups when using "Reset inside groups".
/// </summary>
[DisplayName("Running total")]
[HelpTopic("runningtotal")]
[MiniHelp("Calculate rank, cumulative count, sum or percent from total sum for a column.")]
[ActionCategory("Transform", "Advanced")]
[ActionCapability(ActionCapability.AggregateData)]
public class RunningTotalAction : ActionBase, IActionWithInitializableColumn
{
  #region Private fields

  private string _newColumnName = string.Empty;
  private string _targetColumnName = string.Empty;
  private RunningTotalMode _mode;
  private RankingType _rankingType;
  private bool _resetInsideGroups;
  private StringCollection _groupColumns = new StringCollection();

  #endregion Private fields

  #region Constructor

  public RunningTotalAction() : base(1, 1)
  {
  }

  #endregion Constructor

  #region Public properties

  /// <summary>
  /// Column to save the running total value.
  /// </summary>
  public string NewColumnName
  {
    get => _newColumnName;
    set => _newColumnName = value;
  }

  /// <summary>
  /// Values in this column will be a part of the accumulated total.
  /// </summary>
  public string TargetColumnName
  {
    get => _targetColumnName;
    set => _targetColumnName = value;
  }

  public RunningTotalMode Mode
  {
    get => _mode;
    set => _mode = value;
  }

  public RankingType RankingType
  {
    get => _rankingType;
    set => _rankingType = value;
  }

  /// <summary>
  /// If reset inside groups is true data rows will be grouped/partitioned according to the column names in GroupColumns and 
  /// for each group a running total is calculated. When false one running total is calculated for all data rows.
  /// </summary>
  public bool ResetInsideGroups
  {
    get => _resetInsideGroups;
    set => _resetInsideGroups = value;
  }

  /// <summary>
  /// When using reset inside groups the data rows is divided into groups according to the columns provided.
  /// </summary>
  public StringCollection GroupColumns
  {
    get => _groupColumns;
    set => _groupColumns = value;
  }

  #endregion Public properties

  #region IActionWithInitializableColumn implementation

  public void InitializeColumnName(string columnName)
  {
    // The target is filled only while it is still empty, so a column the user already chose is
    // never overwritten.
    if (string.IsNullOrEmpty(TargetColumnName))
    {
      TargetColumnName = columnName;
    }
  }
  #endregion IActionWithInitializableColumn implementation

  #region Overriden methods

  protected override void ValidatePropertiesOverride(ErrorCollection res)
  {
    ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, RunningTotalActionStrings.SectionNewColumnName);
    ValidationUtil.ValidateRequiredStringProperty(res, TargetColumnName, RunningTotalActionStrings.SectionTargetColumnName);
    // Beyond being required, the new column name must also pass the column name rules; the target
    // is only checked for existence.
    ValidationUtil.ValidateColumnName(res, NewColumnName, RunningTotalActionStrings.SectionNewColumnName);

    // Turning on groups without naming any group column is an error.
    if (ResetInsideGroups && CollectionUtil.IsListNullOrEmpty(GroupColumns))
    {
      res.Add(RunningTotalActionStrings.EmptyGroupColumns);
    }

    if (IsFirstInputCalculated)
    {
      // Target column can be newly creater by previous action, hence check only on calculated first input.
      ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, TargetColumnName);

      // Group columns are checked against the input only when groups are used.
      if (ResetInsideGroups)
      {
        ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns);
      }
    }
  }

  public override string Description
  {
    get
    {
      if (ArePropertiesValid)
      {
        return RunningTotalActionStrings.Section + " for " + ContractsUtil.ColumnName(NewColumnName) + " by " + GetModeText() + " " + ContractsUtil.ColumnName(TargetColumnName);
      }

      return null;
    }
  }

  public override void CollectColumnNames()
  {
    // Both the new and the target column are reported, and group columns only when they take part.
    List<string> columns = new List<string>(new string[] { NewColumnName, TargetColumnName });

    if (ResetInsideGroups)
    {
      columns.AddRange(GroupColumns);
    }

    CollectColumnNames(columns);
  }

  public override void ReadOverride(XElement data)
  {
    NewColumnName = XmlUtil.GetXAttributeValue(data, ActionXmlNames.NewColumnName, true, false);
    TargetColumnName = XmlUtil.GetXAttributeValue(data, ActionXmlNames.TargetColumnName, true, false);
    // A missing Mode attribute loads as Rank.
    Mode = XmlUtil.GetXAttributeEnumValue<RunningTotalMode>(data, ActionXmlNames.Mode, RunningTotalMode.Rank);
    
    // RankingType is read only for the two rank modes, defaulting to Dense; for other modes it
    // keeps its current value.
    if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending))
    {
      RankingType = XmlUtil.GetXAttributeEnumValue<RankingType>(data, ActionXmlNames.RankingType, Morph.CSContracts.RankingType.Dense);
    }

    ResetInsideGroups = XmlUtil.GetXAttributeBoolValue(data, ActionXmlNames.ResetInsideGroups, false);

    // Group columns are read only when ResetInsideGroups is set, and Save writes them under the
    // same condition.
    if (ResetInsideGroups)
    {
      GroupColumns.Read(data.Element(ActionXmlNames.GroupColumns));
    }
  }

  public override XElement Save(string name)
  {
    XElement res = base.Save(name);

    XmlUtil.AddStringAttributeIfNotEmpty(res, ActionXmlNames.NewColumnName, NewColumnName, false);
    XmlUtil.AddStringAttributeIfNotEmpty(res, ActionXmlNames.TargetColumnName, TargetColumnName, false);
    res.Add(XmlUtil.CreateAttribute(ActionXmlNames.Mode, Mode));

    // This is written only for rank modes, matching Read, so a non-rank action never stores a
    // ranking type.
    if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending))
    {
      res.Add(XmlUtil.CreateAttribute(ActionXmlNames.RankingType, RankingType));
    }

    res.Add(XmlUtil.CreateAttribute(ActionXmlNames.ResetInsideGroups, ResetInsideGroups));

    if (ResetInsideGroups)
    {
      res.Add(GroupColumns.Save(ActionXmlNames.GroupColumns));
    }

    return res;
  }

  public override ActionBase Clone()
  {
    RunningTotalAction a = base.Clone<RunningTotalAction>();
    
    a.NewColumnName = NewColumnName;
    a.TargetColumnName = TargetColumnName;
    a.Mode = Mode;
    // RankingType is copied whatever the mode, so the clone keeps it even where Save would not
    // write it.
    a.RankingType = RankingType;
    a.ResetInsideGroups = ResetInsideGroups;
    a.GroupColumns = GroupColumns.Clone();
    
    return a;
  }

  public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
  {
    step.Description.AddText(RunningTotalActionStrings.Section + " for " + ContractsUtil.ColumnName(NewColumnName) + " by " + GetModeText() + " " + ContractsUtil.ColumnName(TargetColumnName), null);
    step.Description.AddText("  Groups are " + (ResetInsideGroups ? "defined below." : "not used."), null);

    if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending))
    {
      step.AddParagraph("The type of ranking used is " + EnumUtil.GetEnumDescription(RankingType) + ".");
    }

    if (ResetInsideGroups)
    {
      step.Items.Add(new List(ListType.Unordered, GroupColumns.ToColumnNames()));
    }
  }
  #endregion Overriden methods

  #region Private methods

  /// <summary>
  /// Choose picks a string by the numeric value of Mode, so these strings must stay in the order of
  /// the RunningTotalMode values: Rank, RankDescending, Count, CumulativeSum, CumulativePercent.
  /// </summary>
  private string GetModeText() => HelperUtil.Choose((int)Mode, 
    RunningTotalActionStrings.ModeRank, 
    RunningTotalActionStrings.ModeRankDescending,
    RunningTotalActionStrings.ModeCount, 
    RunningTotalActionStrings.ModeSum, 
    RunningTotalActionStrings.ModePercent);

  #endregion Private methods
}
