/*
 * Defines a table action that keeps or removes a fixed number of rows from the top or bottom of
 * its input table. Its state is a row count, which may be a typified value such as a parameter or
 * a column's first value, plus two flags that pick keep or remove and top or bottom. Validation,
 * XML read and save, cloning and both text renderings all draw on these same three fields, so a
 * new setting must be added to each of them.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// Limits the number of rows in a table to a specific amount
  /// </summary>
  [DisplayName("Trim table")]
  [HelpTopic("trimtable")]
  [MiniHelp("Keep or remove a fixed number of rows from the top or the bottom of table.")]
  [ActionCategory("Transform", "Excel", "Filters")]
  [ActionCapability(ActionCapability.FilterData)]
  [ActionCapability(ActionCapability.TrimTable)]
  public class TrimTableAction : ActionBase
  {
    /// <summary>
    /// Defaults to a count of 1; the count can also resolve through a parameter or a column, which
    /// is why it is a TypifiedNumber rather than an int.
    /// </summary>
    private TypifiedNumber rowCount = new TypifiedNumber(1);
    /// <summary>
    /// False keeps the counted rows and true removes them.
    /// </summary>
    private bool removeRows;
    /// <summary>
    /// False counts rows from the top of the table and true counts them from the bottom.
    /// </summary>
    private bool processBottomRows;

    public TrimTableAction() : base(1, 1)
    {
      IsEdited = true;
    }

    public TypifiedNumber RowCount
    {
      get { return rowCount; }
      set { rowCount = value; }
    }

    public bool RemoveRows
    {
      get { return removeRows; }
      set { removeRows = value; }
    }

    public bool ProcessBottomRows
    {
      get { return processBottomRows; }
      set { processBottomRows = value; }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
      int maxRowCount = int.MaxValue;

      // The count is required and must lie between 0 and int.MaxValue; parameters come from the
      // module, and FirstInput is passed so that a column reference can be checked.
      RowCount.ValidateProperties(res, Strings.RowCount, true, Module.Parameters, FirstInput, 0, maxRowCount, false, Strings.Integer);
    }
 
    public override string Description
    {
      // Yields null while any property is invalid; otherwise it joins three phrases, e.g.
      // RemoveRows false and ProcessBottomRows true gives the keep phrase, then the bottom phrase,
      // then the row quantity.
      get { return ArePropertiesValid ? (RemoveRows ? Strings.RemoveTheFirstOr : Strings.KeepTheFirstOr) + (ProcessBottomRows ? Strings.BottomRows : Strings.TopRows) + RowCount.ToQuantityString(Strings.Row, Strings.Rows) : null; }
    }

    public override void CollectParameterNames()
    {
      RowCount.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
      RowCount.CollectColumnNames(RefColumnNames);
    }

    public override void ReadOverride(XElement data)
    {
      // The count is read from a child element and the two flags from attributes, matching the
      // layout that Save writes.
      RowCount.Read(data.Element(Strings.RowCount));
      RemoveRows = XmlUtil.GetXAttributeBoolValue(data, Strings.RemoveRows);
      ProcessBottomRows = XmlUtil.GetXAttributeBoolValue(data, Strings.ProcessBottomRows);
    }

    public override XElement Save(string name)
    {
      XElement result = base.Save(name);

      result.Add(RowCount.Save(Strings.RowCount));
      result.Add(XmlUtil.CreateAttribute(Strings.RemoveRows, RemoveRows));
      result.Add(XmlUtil.CreateAttribute(Strings.ProcessBottomRows, ProcessBottomRows));

      return result;
    }

    public override ActionBase Clone()
    {
      TrimTableAction result = base.Clone<TrimTableAction>();

      // Cloning the count keeps the copy from sharing one TypifiedNumber with this action.
      result.RowCount = RowCount.Clone();
      result.RemoveRows = RemoveRows;
      result.ProcessBottomRows = ProcessBottomRows;

      return result;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
      string topRowsBottomRows = ProcessBottomRows ? Strings.BottomRows : Strings.TopRows;

      step.Description.AddText(Strings.TrimTheTableByAction + (RemoveRows ? Strings.RemoveTheFirstOr : Strings.KeepTheFirstOr), null);

      // A FirstValue count is not known until the data runs, so the text names the source column;
      // any other count is described as a quantity.
      if (RowCount.Type == TypifiedNumberType.FirstValue)
        step.Description.AddText($"{Strings.RowCountOfColumn}{topRowsBottomRows}{Strings.ForTheFirstRowOfColumn}{RowCount.Value.ColumnName()}{Strings.Dot}");
      else
        step.Description.AddText($"{topRowsBottomRows} {RowCount.ToQuantityString(Strings.Row, Strings.Rows)}{Strings.Dot}");
    }
  }
}
