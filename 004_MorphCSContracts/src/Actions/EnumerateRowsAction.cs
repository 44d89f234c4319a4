/*
 * Numbers the rows of a single input, either over the whole table or within groups defined by
 * GroupColumns. EnumerateInGroups picks one of two exclusive modes: group mode uses only
 * GroupColumns, while the other mode uses Repeat, RepeatAfter and AddRepetitionCountColumn. The
 * last two only matter when Repeat is true. Validation, column and parameter collection,
 * Description, saving, reading and documentation all branch on these flags in the same nested
 * order, so a new setting must be handled in every one of them.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// Enumerates rows in the workbook so that every row gets a unique integer.  
  /// </summary>
  [DisplayName("Enumerate rows")]
  [HelpTopic("enumerate")]
  [MiniHelp("Add row counts starting from 1 for entire table or inside groups.")]
  [ActionCategory("Transform", "Basic")]
  [ActionCapability(ActionCapability.EnumerateRows)]
  public class EnumerateRowsAction : ActionBase
  {
    /// <summary>
    /// Initializes a new instance of the EnumerateRowsAction class.
    /// </summary>
    public EnumerateRowsAction()
      : base(1, 1)
    {
      IsEdited = true;
    }

    #region Private Fields

    private bool _enumerateInGroups;
    
    private bool _repeat;
    
    private bool _addRepetitionCountColumn;

    private StringCollection _groupColumns = new StringCollection();

    /// <summary>
    /// Its type allows zero, but validation below narrows the accepted range to 1 through
    /// int.MaxValue.
    /// </summary>
    private TypifiedNumber _repeatAfter = new TypifiedNumber(DataTypeUsage.IntegerNonNegative);
    #endregion Private Fields

    public bool EnumerateInGroups
    {
      get { return _enumerateInGroups; }
      set { _enumerateInGroups = value; }
    }

    public StringCollection GroupColumns
    {
      get { return _groupColumns; }
      set { _groupColumns = value; }
    }

    public bool Repeat
    {
      get { return _repeat; }
      set { _repeat = value; }
    }

    public TypifiedNumber RepeatAfter
    {
      get { return _repeatAfter; }
      set { _repeatAfter = value; }
    }

    public bool AddRepetitionCountColumn
    {
      get { return _addRepetitionCountColumn; }
      set { _addRepetitionCountColumn = value; }
    }

    #region Protected IActionHasInheritanceProperties Methods implementation

    /// <summary>
    /// Only the active mode is checked, so an empty GroupColumns is not an error while
    /// EnumerateInGroups is false.
    /// </summary>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
      // A minimum of 1 rejects a RepeatAfter of 0 even though its type permits it.
      const int minimumEnumerateInterval = 1;
      const int maximumEnumerateInterval = int.MaxValue;

      if (EnumerateInGroups)
      {
        if (GroupColumns.IsListNullOrEmpty())
          res.Add(dw.alr(14777439));
        // Column existence can only be checked once the input dataset has been calculated; before
        // that, only emptiness is reported.
        if (IsFirstInputCalculated)
          ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns);
      }
      else 
      {
        if (Repeat)
          RepeatAfter.ValidateProperties(
            res,
            dw.alr(14745915),
            true,
            Module.Parameters,
            FirstInput,
            minimumEnumerateInterval,
            maximumEnumerateInterval,
            false
            );
      }
    }
    #endregion Protected IActionHasInheritanceProperties Methods implementation

    /// <summary>
    /// In the non-group mode a fixed output column name is always collected. RepeatAfter's column
    /// references and the repetition count column are added only when Repeat is on, and the count
    /// column also needs AddRepetitionCountColumn.
    /// </summary>
    public override void CollectColumnNames()
    {
      if (EnumerateInGroups)
        CollectColumnNames(GroupColumns);
      else 
      {
        CollectColumnNames(dw.alr(14745870));
        if (Repeat)
        {
          RepeatAfter.CollectColumnNames(RefColumnNames);
          if (AddRepetitionCountColumn)
            CollectColumnNames(dw.alr(14745882));
        }
      }
    }

    public override void CollectParameterNames()
    {
      // Checks Repeat only outside group mode.
      if (!EnumerateInGroups && Repeat)
        RepeatAfter.CollectParameterNames(RefParameterNames);
    }


    /// <summary>
    /// Returns null while properties are invalid, which also keeps GroupColumns[0] from being read
    /// on an empty list in group mode. With three group columns, the text names the first column
    /// followed by the count 2 for the rest.
    /// </summary>
    public override string Description
    {
      get 
      {
        if (!ArePropertiesValid)
          return null;
        if (EnumerateInGroups)
        {
          string result = dw.alr(14745963) + GroupColumns[0].ColumnName();
          if (GroupColumns.Count > 1)
            result += dw.alr(14762970) + (GroupColumns.Count - 1) + dw.alr(14763068);
          return result;
        }
        else if (Repeat)
          return dw.alr(14745942) + RepeatAfter.ToString(dw.alr(14767654));
        return dw.alr(14746042);
      }
    }

    #region Serialization Methods implementation

    /// <summary>
    /// Reads the action from the given XML element.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
      // The mode flag is read first because it decides which of the other settings exist in the
      // XML. Settings of the inactive mode keep their current values.
      EnumerateInGroups = data.GetXAttributeBoolValue(dw.alr(14745999), false);
      if (EnumerateInGroups)
        GroupColumns.Read(data.Element(dw.alr(14763500)));
      else 
      {
        Repeat = data.GetXAttributeBoolValue(dw.alr(14746087), false);
        // A value stored as an attribute under the key RepeatAfter is read from causes an
        // exception, so only the element form is accepted.
        if (data.GetXAttributeValue(dw.alr(14746100), false) != null)
          throw new Exception(dw.alr(14746054));
        if (Repeat)
        {
          RepeatAfter.Read(data.Element(dw.alr(14746100)));
          AddRepetitionCountColumn = data.GetXAttributeBoolValue(dw.alr(14746226), false);
        }
      }
    }

    /// <summary>
    /// Saves the action to an XML element.
    /// </summary>
    public override XElement Save(string name)
    {
      // Mirrors ReadOverride: only the active mode's settings are written. Inactive-mode values
      // therefore do not survive a save and read round trip, and AddRepetitionCountColumn is
      // written only when Repeat is true.
      XElement result = base.Save(name);
      result.Add(XmlUtil.CreateAttribute(dw.alr(14745999), EnumerateInGroups));
      if (EnumerateInGroups)
        result.Add(GroupColumns.Save(dw.alr(14763500)));
      else 
      {
        result.Add(XmlUtil.CreateAttribute(dw.alr(14746087), Repeat));
        if (Repeat)
        {
          result.Add(XmlUtil.CreateAttribute(dw.alr(14746226), AddRepetitionCountColumn));
          result.Add(RepeatAfter.Save(dw.alr(14746100)));
        }
      }
      return result;
    }

    /// <summary>
    /// Creates a clone of the current action.
    /// </summary>
    public override ActionBase Clone()
    {
      // Unlike Save, every field is copied regardless of mode. GroupColumns and RepeatAfter are
      // cloned so that the copy does not share them with this instance.
      EnumerateRowsAction result = base.Clone<EnumerateRowsAction>();
      result.EnumerateInGroups = EnumerateInGroups;
      result.GroupColumns = GroupColumns.Clone();
      result.Repeat = Repeat;
      result.RepeatAfter = RepeatAfter.Clone();
      result.AddRepetitionCountColumn = AddRepetitionCountColumn;
      return result;
    }

    public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
      if (EnumerateInGroups)
      {
        // A single group column is named inline, while several are listed as an unordered list
        // after an introductory sentence.
        if (GroupColumns.Count == 1)
          step.Description.AddText(dw.alr(14746193) + GroupColumns[0].ColumnName() + dw.alr(14763319));
        else 
        {
          step.Description.AddText(dw.alr(14746270));
          step.Items.Add(new Documentation.List(Documentation.ListType.Unordered, GroupColumns.ToColumnNames()));
        }
      }
      else
      {
        step.Description.AddText(dw.alr(14746380));
        if (Repeat)
        {
          step.Description.AddText(dw.alr(14746532) + RepeatAfter.ToString(dw.alr(14767654)) + dw.alr(14746511));
          if (AddRepetitionCountColumn)
            step.Description.AddText(dw.alr(14746594));
        }
      }
    }
    #endregion Serialization Methods implementation
  }
}
