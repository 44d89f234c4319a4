/*
 * Defines a transform action that turns one source column of text, delimited by a configurable
 * separator, into several named columns. Its settings are decimal and thousand separators, quote
 * handling, whether the source column is kept, and an optional column for overflow text. The
 * action only holds these settings: ReadOverride and Save move them to and from an XElement under
 * matching names, and Clone copies them into a new instance. ValidatePropertiesOverride checks
 * them, and Description returns null until they pass. CollectColumnNames and GenerateDocumentation
 * read the same settings to report referenced columns and to describe the step in prose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
namespace Morph.CSContracts.Actions;

[DisplayName("Split delimited text into columns")]
[HelpTopic("splitdelimitedtext")]
[MiniHelp("Split text values that are delimited with a separator into columns.")]
[ActionCategory("Transform", "Advanced")]
[ActionCapability(ActionCapability.SplitText)]
public class SplitDelimitedTextAction : ActionBase, IActionWithInitializableColumn, IActionWithDecimalSeparator
{
    
    /// <summary>
    /// Starts empty so that InitializeColumnName can fill it the first time the action is pointed
    /// at a column.
    /// </summary>
    private string m_columnName = string.Empty;
    /// <summary>
    /// ReadOverride reads into this existing object instead of replacing it, and Clone gives the
    /// copy the result of TextSeparator.Clone.
    /// </summary>
    private TextSeparator m_separator = new TextSeparator();
    private DecimalSeparator m_decimalSeparator;
    private ThousandSeparator m_thousandSeparator;
    private bool m_ignoreQuoting;
    private bool m_keepOriginalColumn;
    /// <summary>
    /// Seeded with one empty name, so a new action passes the emptiness check in
    /// ValidatePropertiesOverride, and keeps this single entry if the saved XML has no names
    /// element.
    /// </summary>
    private StringCollection m_splitColumnNames = new StringCollection() {string.Empty};
    private bool m_putRemainingSymbolsIntoColumn;
    /// <summary>
    /// Read from and written to XML only while PutRemainingSymbolsIntoColumn is true; otherwise it
    /// keeps whatever value it already had.
    /// </summary>
    private string m_remainingSymbolsColumnName = string.Empty;

    
    public SplitDelimitedTextAction()
        : base(1, 1)
    { }

    
    /// <summary>
    /// Name of the column
    /// </summary>
    public string ColumnName
    {
        get { return m_columnName; }
        set { m_columnName = value; }
    }
    
    /// <summary>
    /// Value of the text separator
    /// </summary>
    public TextSeparator Separator
    {
        get { return m_separator; }
        set { m_separator = value; }
    }

    /// <summary>
    /// Decimal separator
    /// </summary>
    public DecimalSeparator DecimalSeparator
    {
        get { return m_decimalSeparator; }
        set { m_decimalSeparator = value; }
    }

    /// <summary>
    /// Thousand separator
    /// </summary>
    public ThousandSeparator ThousandSeparator
    {
        get { return m_thousandSeparator; }
        set { m_thousandSeparator = value; }
    }
    
    /// <summary>
    /// Flag indicating that quoting should be ignored
    /// </summary>
    public bool IgnoreQuoting
    {
        get { return m_ignoreQuoting; }
        set { m_ignoreQuoting = value; }
    }
    
    /// <summary>
    /// Flag indicating that the original column to be retained in the resulting dataset
    /// </summary>
    public bool KeepOriginalColumn
    {
        get { return m_keepOriginalColumn; }
        set { m_keepOriginalColumn = value; }
    }
    
    /// <summary>
    /// Name of the new name columns
    /// </summary>
    public StringCollection SplitColumnNames
    {
        get { return m_splitColumnNames; }
        set { m_splitColumnNames = value; }
    }
    
    /// <summary>
    /// Flag indicating that remaining symbols that don't fit into specified columns should be put into an additional column
    /// </summary>
    public bool PutRemainingSymbolsIntoColumn
    {
        get { return m_putRemainingSymbolsIntoColumn; }
        set { m_putRemainingSymbolsIntoColumn = value; }
    }
    
    /// <summary>
    /// Name of the column thet will contain remaining symbols if PutRemainingSymbolsIntoColumn = true
    /// </summary>
    public string RemainingSymbolsColumnName
    {
        get { return m_remainingSymbolsColumnName; }
        set { m_remainingSymbolsColumnName = value; }
    }

    
    /// <summary>
    /// Fills ColumnName only when it is null or empty, so a name already chosen is never
    /// overwritten, and sets IsEdited only when it does fill it; for example, with ColumnName "A",
    /// a call with "B" changes nothing.
    /// </summary>
    public void InitializeColumnName(string columnName)
    {
        if (string.IsNullOrEmpty(ColumnName))
        {
            ColumnName = columnName;
            IsEdited = true;
        }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Each check appends to res instead of throwing, so one pass reports every problem: a
        // missing source column name, separator errors, and a bad decimal and thousand separator
        // pairing.
        ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, AOBzncGO.Local.bcGPjHycYWOion(14774851), false);
        Separator.ValidateProperties(res, string.Empty);
        ValidationUtil.ValidateDecimalAndThousandSeparators(res, this.DecimalSeparator, this.ThousandSeparator);
        // Only an empty collection fails here; the default single empty entry passes, because Any
        // counts it.
        if (!SplitColumnNames.Any())
        {
            res.Add(AOBzncGO.Local.bcGPjHycYWOion(14762938));
        }
    }

    public override string Description
    {
        get
        {
            // Gives null rather than partial text while any validation error remains, so callers
            // must handle a null description.
            if (ArePropertiesValid)
            {
                return AOBzncGO.Local.bcGPjHycYWOion(14704976) + ContractsUtil.ColumnName(ColumnName) + AOBzncGO.Local.bcGPjHycYWOion(14768489) + ContractsUtil.QuantityString(SplitColumnNames, AOBzncGO.Local.bcGPjHycYWOion(14768412));
            }
            return null;
        }
    }

    /// <summary>
    /// Reports the source column, every split column name and, only when the overflow option is on,
    /// the overflow column name; that name is skipped otherwise even if it holds a value.
    /// </summary>
    public override void CollectColumnNames()
    {
        RefColumnNames.Add(ColumnName);
        CollectColumnNames(SplitColumnNames);
        if (PutRemainingSymbolsIntoColumn)
        {
            RefColumnNames.Add(RemainingSymbolsColumnName);
        }
    }

    /// <summary>
    /// Mirrors Save attribute for attribute; the separators and flags fall back to Point, Default
    /// and false when not given.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
        ColumnName = XmlUtil.GetXAttributeValue(data, AOBzncGO.Local.bcGPjHycYWOion(14763378), true, false);
        Separator.Read(data.Element(AOBzncGO.Local.bcGPjHycYWOion(14763640)));
        this.DecimalSeparator = XmlUtil.GetXAttributeEnumValue<DecimalSeparator>(data, AOBzncGO.Local.bcGPjHycYWOion(14778319), Morph.CSContracts.DecimalSeparator.Point);
        this.ThousandSeparator = XmlUtil.GetXAttributeEnumValue<ThousandSeparator>(data, AOBzncGO.Local.bcGPjHycYWOion(14774310), Morph.CSContracts.ThousandSeparator.Default);
        IgnoreQuoting = XmlUtil.GetXAttributeBoolValue(data, AOBzncGO.Local.bcGPjHycYWOion(14761947), false);
        KeepOriginalColumn = XmlUtil.GetXAttributeBoolValue(data, AOBzncGO.Local.bcGPjHycYWOion(14704989), false);
        // Without this element SplitColumnNames is left as it was, so a freshly constructed action
        // keeps its single empty entry.
        if (data.Element(AOBzncGO.Local.bcGPjHycYWOion(14705078)) != null)
        {
            SplitColumnNames.Read(data.Element(AOBzncGO.Local.bcGPjHycYWOion(14705078)));
        }
        PutRemainingSymbolsIntoColumn = XmlUtil.GetXAttributeBoolValue(data, AOBzncGO.Local.bcGPjHycYWOion(14799731), false);
        // The flag is read first because it decides whether the overflow name is looked up at all.
        if (PutRemainingSymbolsIntoColumn)
        {
            RemainingSymbolsColumnName = XmlUtil.GetXAttributeValue(data, AOBzncGO.Local.bcGPjHycYWOion(14799703), true, false);
        }
    }

    /// <summary>
    /// Adds this action's settings on top of the element built by the base class; the overflow
    /// column name attribute is written only when its flag is set, matching the conditional read in
    /// ReadOverride.
    /// </summary>
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(new object[]{
            XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14763378), ColumnName),
            Separator.Save(AOBzncGO.Local.bcGPjHycYWOion(14763640)),
            XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14778319), this.DecimalSeparator),
            XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14774310), this.ThousandSeparator),
            XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14761947), IgnoreQuoting),
            XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14704989), KeepOriginalColumn)});
        res.Add(new object[]{
            SplitColumnNames.Save(AOBzncGO.Local.bcGPjHycYWOion(14705078)),
            XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14799731), PutRemainingSymbolsIntoColumn)});
        if (PutRemainingSymbolsIntoColumn)
        {
            res.Add(XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14799703), RemainingSymbolsColumnName));
        }
        return res;
    }

    /// <summary>
    /// Clone&lt;T&gt; from the base class creates the instance, then each setting is copied here.
    /// The separator and the name collection go through their own Clone methods, while enums, flags
    /// and strings are assigned directly. A setting added to this class must also be added here, in
    /// ReadOverride and in Save.
    /// </summary>
    public override ActionBase Clone()
    {
        SplitDelimitedTextAction res = Clone<SplitDelimitedTextAction>();
        res.ColumnName = ColumnName;
        res.Separator = Separator.Clone();
        res.DecimalSeparator = this.DecimalSeparator;
        res.ThousandSeparator = this.ThousandSeparator;
        res.IgnoreQuoting = IgnoreQuoting;
        res.KeepOriginalColumn = KeepOriginalColumn;
        res.SplitColumnNames = SplitColumnNames.Clone();
        res.PutRemainingSymbolsIntoColumn = PutRemainingSymbolsIntoColumn;
        res.RemainingSymbolsColumnName = RemainingSymbolsColumnName;
        return res;
    }

    /// <summary>
    /// Builds the step text in order: the summary sentence in step.Description, a bulleted list of
    /// the split column names, then one paragraph on separators, source column retention, overflow
    /// handling and quoting.
    /// </summary>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        Paragraph p = step.Description;
        p.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705037) + ContractsUtil.ColumnName(ColumnName) + AOBzncGO.Local.bcGPjHycYWOion(14768489) + ContractsUtil.QuantityString(SplitColumnNames, AOBzncGO.Local.bcGPjHycYWOion(14768412)) + AOBzncGO.Local.bcGPjHycYWOion(14763319));
        step.Description.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705139));
        step.Items.Add(new List(ListType.Unordered, SplitColumnNames.ToColumnNames()));
        Paragraph par = new Paragraph();
        par.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705107) + this.DecimalSeparator.GetEnumDescription().ToLower() + AOBzncGO.Local.bcGPjHycYWOion(14755905));
        par.AddText(DocumentationUtil.GetThousandSeparatorDescription(this.ThousandSeparator, this.DecimalSeparator, true) + AOBzncGO.Local.bcGPjHycYWOion(14755905));
        if (KeepOriginalColumn)
        {
            par.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705199));
        }
        else
        {
            par.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705172));
        }
        // Both branches pass the count of split names to ContractsUtil.ToOrdinal; with three names
        // it receives 3.
        if (PutRemainingSymbolsIntoColumn)
        {
            par.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705271) + ContractsUtil.ToOrdinal(SplitColumnNames.Count) + AOBzncGO.Local.bcGPjHycYWOion(14705236) + ContractsUtil.ColumnName(RemainingSymbolsColumnName) + AOBzncGO.Local.bcGPjHycYWOion(14763319));
        }
        else
        {
            par.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705330) + ContractsUtil.ToOrdinal(SplitColumnNames.Count) + AOBzncGO.Local.bcGPjHycYWOion(14705298));
        }
        // Quoting is mentioned only when it is ignored; nothing is added otherwise.
        if (IgnoreQuoting)
        {
            par.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705380));
        }
        step.Items.Add(par);
    }
}
