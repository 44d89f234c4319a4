/*
 * Configures a table sort by an ordered list of columns, each with its own ascending or descending
 * order. SortAction holds a SortColumnCollection and routes validation, XML persistence, cloning
 * and documentation through it. The collection in turn validates and persists each SortColumn
 * under elements named 'SortColumn'. SortColumnComparer treats two entries as equal when both
 * their column name and their order match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

[DisplayName("Sort")]
[HelpTopic("sort")]
[MiniHelp("Sort table by one or more columns.")]
[ActionCategory("Transform", "Basic")]
[ActionCapability(ActionCapability.Sort)]
public class SortAction : ActionBase, IActionWithInitializableColumn
{
    private SortColumnCollection _sortColumns;

    /// <summary>
    /// A new action starts with one blank sort column, which InitializeColumnName can later fill.
    /// </summary>
    public SortAction() : base(1, 1)
    {
        SortColumns = new SortColumnCollection(new []{new SortColumn() });
    }

    /// <summary>
    /// Uses the given collection as is, without copying it, so later changes made through the
    /// caller's reference show up in the action.
    /// </summary>
    public SortAction(SortColumnCollection sortColumns) : base(1, 1)
    {
        SortColumns = sortColumns;
    }

    /// <summary>
    ///     Describes the columns on which to sort and the sorting order
    /// </summary>
    public SortColumnCollection SortColumns
    {
        get
        {
            return _sortColumns;
        }

        set
        {
            _sortColumns = value;
        }
    }

    public void InitializeColumnName(string columnName)
    {
        // Fills only a single entry that is still blank, and marks the action as edited when it
        // does. Once a column is named or more entries exist, nothing changes.
        if (SortColumns.Count == 1 && string.IsNullOrEmpty(SortColumns[0].ColumnName))
        {
            SortColumns[0].ColumnName = columnName;
            IsEdited = true;
        }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        SortColumns.ValidateProperties(res, FirstInput);
    }

    public override string? Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                // The first entry leads the text, and any further entries are only counted: with
                // three entries, the suffix reports 2 other columns.
                if (SortColumns.Any())
                {
                    var desc =
                        $"Sort the table by {SortColumns[0].ColumnName.ColumnName()} in {SortColumns[0].SortOrder.GetEnumDescription().ToLower()} order";
                    if (SortColumns.Count > 1)
                    {
                        desc += $" and {SortColumns.Count - 1} other column";
                    }

                    return desc;
                }

                // Fallback wording built from the action's display name when the list is empty.
                return $"{DisplayName} the output table";
            }

            return null;
        }
    }

    public override void CollectColumnNames()
    {
        // Every entry's column name is passed on, in list order.
        CollectColumnNames(SortColumns.Select(c => c.ColumnName));
    }

    public override void ReadOverride(XElement data)
    {
        // Reads into the collection instance the action already holds.
        SortColumns.Read(data.Element(nameof(SortColumns)));
    }

    public override XElement Save(string name)
    {
        var xe = base.Save(name);
        xe.Add(SortColumns.Save(nameof(SortColumns)));
        return xe;
    }

    public override ActionBase Clone()
    {
        var clone = base.Clone<SortAction>();
        // The collection is cloned entry by entry, so editing the copy's sort columns leaves this
        // action untouched.
        clone.SortColumns = SortColumns.Clone();
        return clone;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices,
        DataConnectors.DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText("The columns are sorted in the specified order.");
        // A two-column table: a header row, then one row per sort column in the order they are
        // listed.
        var table = new Documentation.Table(2);
        table.AddRow("Column", "Sorting order");
        foreach (var sc in SortColumns)
        {
            table.AddRow(new Paragraph(sc.ColumnName.ColumnName()), new Paragraph(sc.SortOrder.GetEnumDescription()));
        }

        step.Items.Add(table);
    }
}

/// <summary>
///     Describes the column and the sort order: Ascending or Descending
/// </summary>
public class SortColumn : IXmlPersistable
{
    private SortOrder _sortOrder;
    private string _columnName = string.Empty;

    public SortColumn()
    {
    }

    public SortColumn(string columnName, SortOrder sortOrder)
    {
        ColumnName = columnName;
        SortOrder = sortOrder;
    }

    public string ColumnName
    {
        get
        {
            return _columnName;
        }

        set
        {
            _columnName = value;
        }
    }

    public SortOrder SortOrder
    {
        get
        {
            return _sortOrder;
        }

        set
        {
            _sortOrder = value;
        }
    }

    public void ValidateProperties(ErrorCollection res)
    {
        ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name");
    }

    /// <summary>
    /// SortOrder defaults to Ascending when its attribute is absent; ColumnName has no default.
    /// </summary>
    public virtual void Read(XElement data)
    {
        ColumnName = data.Attribute("ColumnName").Value;
        SortOrder = data.GetXAttributeEnumValue("SortOrder", SortOrder.Ascending);
    }

    public virtual XElement Save(string name)
    {
        return new XElement(name,
            XmlUtil.CreateAttribute("ColumnName", ColumnName),
            XmlUtil.CreateAttribute("SortOrder", SortOrder)
        );
    }

    public SortColumn Clone()
    {
        // A shallow copy is enough because both fields are a string and an enum.
        return (SortColumn)MemberwiseClone();
    }
}

/// <summary>
///     A collection of <see cref="SortColumn" /> objects
/// </summary>
public class SortColumnCollection : XmlPersistableCollection<SortColumn>
{
    public SortColumnCollection()
    {
    }

    /// <summary>
    /// Items are added in enumeration order, which is the sort priority.
    /// </summary>
    public SortColumnCollection(IEnumerable<SortColumn> items)
    {
        AddRange(items);
    }

    protected override string ElementName
    {
        get
        {
            return "SortColumn";
        }
    }

    /// <summary>
    /// The names are projected on each enumeration, so they reflect the current entries.
    /// </summary>
    public IEnumerable<string> ColumnNames
    {
        get
        {
            return this.Select(c => c.ColumnName);
        }
    }

    /// <summary>
    /// Problems accumulate rather than stopping at the first: an empty list, a blank name in any
    /// entry, repeated names, and, once the schema is calculated, names missing from the dataset.
    /// Only names are compared for duplicates, so Date ascending plus Date descending counts as a
    /// duplicate.
    /// </summary>
    public void ValidateProperties(ErrorCollection res, MetaDataset metaDataset)
    {
        if (!this.Any())
        {
            res.Add("At least one column is required for the sorting settings.");
        }

        foreach (var sc in this)
        {
            sc.ValidateProperties(res);
        }

        ValidationUtil.ValidateDuplicateNames(res, ColumnNames, "The sort column names");
        if (MetaDataset.IsCalculated(metaDataset))
        {
            ValidationUtil.ValidateColumnsExistence(res, metaDataset.Dataset, ColumnNames);
        }
    }

    public SortColumnCollection Clone()
    {
        // Each entry is cloned, so the new collection shares no SortColumn objects with this one.
        return new SortColumnCollection(this.Select(sc => sc.Clone()));
    }
}

/// <summary>
///     Compares two column definitions
/// </summary>
public class SortColumnComparer : IEqualityComparer<SortColumn>
{
    public SortColumnComparer()
    {
    }

    public bool Equals(SortColumn? x, SortColumn? y)
    {
        // Both entries must be present and agree on name and order; names are compared with string
        // ==, which is case-sensitive.
        return x is not null
               && y is not null
               && x.ColumnName == y.ColumnName
               && x.SortOrder == y.SortOrder;
    }

    public int GetHashCode(SortColumn obj)
    {
        // Hashes the same two fields that Equals compares, so equal entries hash alike.
        return HashCode.Combine(obj.ColumnName, obj.SortOrder);
    }
}
