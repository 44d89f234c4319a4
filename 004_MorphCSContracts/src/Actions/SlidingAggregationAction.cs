/*
 * Configures an action that adds a column holding an aggregate of a target column, computed over a
 * sliding window of rows. The settings are the window size, the window's position relative to the
 * current row (Offset) and the function (Aggregation). When InGroups is on, the window slides
 * independently within each group defined by GroupColumns. The settings flow through validation
 * against the first input's dataset, column and parameter collection, XML persistence, cloning and
 * generated documentation. GroupColumns is read, saved, validated and collected only when InGroups
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;


[DisplayName("Sliding aggregation"),
 HelpTopic("slidingaggregation"),
 MiniHelp("Aggregate inside a sliding window."),
 ActionCategory("Transform", "Advanced"),
 ActionCapability(ActionCapability.AggregateData),
 ActionCapability(ActionCapability.AddColumn)]
public class SlidingAggregationAction : ActionBase, IActionWithInitializableColumn
{
    private SlidingAggregation _aggregation;
    private SlidingAggregationOffset _offset;
    /// <summary>
    /// Gates GroupColumns: when false, the list is not validated, collected, read, saved or
    /// documented, though it is still cloned.
    /// </summary>
    private bool _inGroups;
    private string _newColumnName = string.Empty;
    private string _targetColumnName = string.Empty;
    /// <summary>
    /// The window size is read as an integer and may come from a module parameter, which is why its
    /// checks and parameter collection use Module.Parameters.
    /// </summary>
    private TypifiedNumber _windowSize = new();
    private StringCollection _groupColumns = new();

    public SlidingAggregationAction() : base(1, 1)
    {
    }

    /// <summary>
    ///     Name of the new column that will contain the sliding aggregation of another column
    /// </summary>
    public string NewColumnName
    {
        get
        {
            return _newColumnName;
        }

        set
        {
            _newColumnName = value;
        }
    }

    /// <summary>
    ///     Name of the existing column to use for the aggregation
    /// </summary>
    public string TargetColumnName
    {
        get
        {
            return _targetColumnName;
        }

        set
        {
            _targetColumnName = value;
        }
    }

    /// <summary>
    ///     Function to apply for each sliding window
    /// </summary>
    public SlidingAggregation Aggregation
    {
        get
        {
            return _aggregation;
        }

        set
        {
            _aggregation = value;
        }
    }

    /// <summary>
    ///     Window size
    /// </summary>
    public TypifiedNumber WindowSize
    {
        get
        {
            return _windowSize;
        }

        set
        {
            _windowSize = value;
        }
    }

    /// <summary>
    ///     Offset of the sliding window
    /// </summary>
    public SlidingAggregationOffset Offset
    {
        get
        {
            return _offset;
        }

        set
        {
            _offset = value;
        }
    }

    /// <summary>
    ///     In the case of sliding in groups
    /// </summary>
    public bool InGroups
    {
        get
        {
            return _inGroups;
        }

        set
        {
            _inGroups = value;
        }
    }

    /// <summary>
    ///     Group column names
    /// </summary>
    public StringCollection GroupColumns
    {
        get
        {
            return _groupColumns;
        }

        set
        {
            _groupColumns = value;
        }
    }

    /// <summary>
    /// Fills the target column from the caller's choice only while none is set, so an existing
    /// choice is never overwritten.
    /// </summary>
    public void InitializeColumnName(string columnName)
    {
        if (string.IsNullOrEmpty(TargetColumnName))
        {
            TargetColumnName = columnName;
        }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Smallest accepted window size, passed as the lower bound to the window-size check below.
        const int minSlidingWindowSize = 1;

        // The new column name is checked both for presence and for being a valid column name. The
        // target is checked only for presence here, and for existence further down once the input
        // is calculated.
        ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "The new column name");
        ValidationUtil.ValidateRequiredStringProperty(res, TargetColumnName, "Target column name");
        ValidationUtil.ValidateColumnName(res, NewColumnName, "The new column name");

        // Whole numbers only: the size is an integer, and the run reads it as an int (2.5 reads as no size).
        WindowSize.ValidateProperties(res, "The window size", true, Module.Parameters, FirstInput, minSlidingWindowSize, null, false);

        // Turning on InGroups with no group columns is an error, whether the list is null or
        // empty.
        if (InGroups && GroupColumns.IsListNullOrEmpty())
        {
            res.Add("At least one groups column is required if the 'In groups' checbox is checked.");
        }

        // Existence checks need a calculated input schema; before that, only the action's own
        // settings are validated.
        if (IsFirstInputCalculated)
        {
            ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, TargetColumnName);
            if (InGroups)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns);
            }
        }
    }

    public override string? Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                return
                    $"Make the sliding average of column {TargetColumnName.ColumnName()} into {NewColumnName.ColumnName()}";
            }

            return null;
        }
    }

    public override void CollectColumnNames()
    {
        // The new, target and (when grouping) group columns are reported together, and the window
        // size adds any column names it refers to.
        List<string> list = new() { NewColumnName, TargetColumnName };
        if (InGroups)
        {
            list.AddRange(GroupColumns);
        }

        CollectColumnNames(list);
        WindowSize.CollectColumnNames(RefColumnNames);
    }

    public override void CollectParameterNames()
    {
        WindowSize.CollectParameterNames(RefParameterNames);
    }

    public override void ReadOverride(XElement data)
    {
        // The column names are read with no default given, while Aggregation falls back to Average
        // and Offset falls back to WindowStart when their attributes are absent.
        NewColumnName = data.GetXAttributeValue("NewColumnName");
        TargetColumnName = data.GetXAttributeValue("TargetColumnName");
        Aggregation = data.GetXAttributeEnumValue("Aggregation", SlidingAggregation.Average);
        WindowSize.Read(data.Element(nameof(WindowSize)));
        Offset = data.GetXAttributeEnumValue(nameof(Offset), SlidingAggregationOffset.WindowStart);
        // GroupColumns is read only when InGroups is set; otherwise it keeps whatever this
        // instance already holds.
        InGroups = data.GetXAttributeBoolValue(nameof(InGroups));
        if (InGroups)
        {
            GroupColumns.Read(data.Element(nameof(GroupColumns)));
        }
    }

    public override XElement Save(string name)
    {
        var xe = base.Save(name);
        // Empty column names are omitted rather than written as empty attributes.
        xe.AddStringAttributeIfNotEmpty("NewColumnName", NewColumnName);
        xe.AddStringAttributeIfNotEmpty("TargetColumnName", TargetColumnName);
        xe.Add(
            XmlUtil.CreateAttribute("Aggregation", Aggregation),
            WindowSize.Save(nameof(WindowSize)),
            XmlUtil.CreateAttribute(nameof(Offset), Offset),
            XmlUtil.CreateAttribute(nameof(InGroups), InGroups));
        // Mirrors ReadOverride: group columns are persisted only alongside a true InGroups flag.
        if (InGroups)
        {
            xe.Add(GroupColumns.Save(nameof(GroupColumns)));
        }

        return xe;
    }

    public override ActionBase Clone()
    {
        var clone = base.Clone<SlidingAggregationAction>();
        clone.NewColumnName = NewColumnName;
        clone.TargetColumnName = TargetColumnName;
        clone.Aggregation = Aggregation;
        // WindowSize and GroupColumns are cloned so the copy shares no mutable objects; the other
        // members are strings, enums or a bool.
        clone.WindowSize = WindowSize.Clone();
        clone.Offset = Offset;
        clone.InGroups = InGroups;
        clone.GroupColumns = GroupColumns.Clone();
        return clone;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices,
        DataConnectors.DataConnectorCollection sharedDataConnectors)
    {
        // Only WindowStart reads as 'starting'; any other offset value reads as 'ending'.
        var offset = Offset == SlidingAggregationOffset.WindowStart ? "starting" : "ending";
        // ToQuantityString receives both the singular and plural word, so the size is phrased with
        // the matching form.
        var desc =
            $"The window size is {WindowSize.ToQuantityString("line", "lines")}, {offset} at the current line. ";
        desc +=
            $"For column {TargetColumnName.ColumnName()}, the resulting {Aggregation.GetEnumDescription().ToLower()} will be computed, " +
            $"then will be saved in column {NewColumnName.ColumnName()}.";
        step.Description.AddText(desc);

        // Grouping adds an introductory paragraph and an unordered list of the group column names.
        if (InGroups)
        {
            step.Items.Add(new Paragraph("The sliding aggregation is done independently for each of the groups:"));
            step.Items.Add(new List(ListType.Unordered, GroupColumns));
        }
    }
}
