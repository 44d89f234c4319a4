/*
 * Defines a transform action that cuts the text in one source column into new columns of given
 * widths, held as a FixedWidthColumnCollection of names and widths. Its other settings are decimal
 * and thousand separators, a numeric values treatment option, whether the source column is kept,
 * and an optional column for leftover text. ReadOverride and Save move the settings to and from
 * XML under matching names, and Clone copies them. ValidatePropertiesOverride checks them, and its
 * result decides whether Description returns text or null. CollectColumnNames and
 * GenerateDocumentation read the same settings to list referenced columns and to describe the step
 * with a table of names and widths.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
namespace Morph.CSContracts.Actions;

[DisplayName("Split fixed width text")]
[HelpTopic("splitfixedwidthtext")]
[MiniHelp("Split text values with fixed width columns into multiple columns.")]
[ActionCategory("Transform", "Advanced")]
[ActionCapability(ActionCapability.SplitText)]
public class SplitFixedWidthTextAction : ActionBase, IActionWithInitializableColumn, IActionWithDecimalSeparator
{
	
	private string m_columnName = string.Empty;
	private DecimalSeparator m_decimalSeparator;
	private ThousandSeparator m_thousandSeparator;
	private NumericValuesTreatmentOption m_numericValuesTreatmentOption;
	private bool m_keepOriginalColumn;
	/// <summary>
	/// ReadOverride reads into this instance, and Clone hands the copy the result of Columns.Clone.
	/// </summary>
	private FixedWidthColumnCollection m_columns = new FixedWidthColumnCollection();
	private bool m_putRemainingSymbolsIntoColumn;
	private string m_remainingSymbolsColumnName = string.Empty;

	
	public SplitFixedWidthTextAction()
		: base(1, 1)
	{
	}

	
	/// <summary>
	/// Name of the column
	/// </summary>
	public string ColumnName
	{
		get { return m_columnName; }
		set { m_columnName = value; }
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
	
	public NumericValuesTreatmentOption NumericValuesTreatmentOption
	{
		get { return m_numericValuesTreatmentOption; }
		set { m_numericValuesTreatmentOption = value; }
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
	/// New columns
	/// </summary>
	public FixedWidthColumnCollection Columns
	{
		get { return m_columns; }
		set { m_columns = value; }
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
	/// Sets ColumnName only when it is null or empty, keeping any name already chosen; IsEdited is
	/// left unchanged here.
	/// </summary>
	public void InitializeColumnName(string columnName)
	{
		if (string.IsNullOrEmpty(ColumnName))
		{
			ColumnName = columnName;
		}
	}

	protected override void ValidatePropertiesOverride(ErrorCollection res)
	{
		ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, AOBzncGO.Local.bcGPjHycYWOion(14774851), false);
		ValidationUtil.ValidateDecimalAndThousandSeparators(res, this.DecimalSeparator, this.ThousandSeparator);
		// Having no width columns is allowed only with the overflow column on: no columns with the
		// flag off adds an error, while no columns with the flag on passes this check.
		if (!Columns.Any() && !PutRemainingSymbolsIntoColumn)
		{
			res.Add(AOBzncGO.Local.bcGPjHycYWOion(14762938));
		}
		// While the option is on, the overflow column name is checked both for presence and as a
		// valid column name.
		if (PutRemainingSymbolsIntoColumn)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, RemainingSymbolsColumnName, AOBzncGO.Local.bcGPjHycYWOion(14799588), false);
			ValidationUtil.ValidateColumnName(res, RemainingSymbolsColumnName, AOBzncGO.Local.bcGPjHycYWOion(14799588));
		}
		if (Columns.Any())
		{
			// Adds one error for each column whose width fails the NumberUtil.IsBetween check
			// against 1 and 32767, so two bad columns give two errors; a width of 0 or 40000
			// fails.
			foreach (FixedWidthColumn col in Columns)
			{
				if (!NumberUtil.IsBetween(col.Width, 1, 32767, true, true))
				{
					res.AddError(new InvalidPropertyValueError(AOBzncGO.Local.bcGPjHycYWOion(14799559), AOBzncGO.Local.bcGPjHycYWOion(14705403)));
				}
			}
		}
	}

	public override string Description
	{
		get
		{
			// Returns null while any validation error remains.
			if (ArePropertiesValid)
			{
				return AOBzncGO.Local.bcGPjHycYWOion(14705443) + ColumnName + AOBzncGO.Local.bcGPjHycYWOion(14768489) + ContractsUtil.QuantityString(Columns.Count, AOBzncGO.Local.bcGPjHycYWOion(14768412)) + AOBzncGO.Local.bcGPjHycYWOion(14705463);
			}
			return null;
		}
	}

	/// <summary>
	/// The overflow column name is included only when that option is on.
	/// </summary>
	public override void CollectColumnNames()
	{
		RefColumnNames.Add(ColumnName);
		CollectColumnNames(Columns.Names);
		if (PutRemainingSymbolsIntoColumn)
		{
			RefColumnNames.Add(RemainingSymbolsColumnName);
		}
	}

	/// <summary>
	/// Missing separator and treatment attributes fall back to Point, Default and AlwaysAsNumbers.
	/// The overflow name is read only when the flag read just before it is true; otherwise the
	/// current value stays.
	/// </summary>
	public override void ReadOverride(XElement data)
	{
		ColumnName = XmlUtil.GetXAttributeValue(data, AOBzncGO.Local.bcGPjHycYWOion(14763378), true, false);
		this.DecimalSeparator = XmlUtil.GetXAttributeEnumValue<DecimalSeparator>(data, AOBzncGO.Local.bcGPjHycYWOion(14778319), Morph.CSContracts.DecimalSeparator.Point);
		this.ThousandSeparator = XmlUtil.GetXAttributeEnumValue<ThousandSeparator>(data, AOBzncGO.Local.bcGPjHycYWOion(14774310), Morph.CSContracts.ThousandSeparator.Default);
		this.NumericValuesTreatmentOption = XmlUtil.GetXAttributeEnumValue<NumericValuesTreatmentOption>(data, AOBzncGO.Local.bcGPjHycYWOion(14802159), Morph.CSContracts.NumericValuesTreatmentOption.AlwaysAsNumbers);
		KeepOriginalColumn = XmlUtil.GetXAttributeBoolValue(data, AOBzncGO.Local.bcGPjHycYWOion(14704989), false);
		Columns.Read(data.Element(AOBzncGO.Local.bcGPjHycYWOion(14763074)));
		PutRemainingSymbolsIntoColumn = XmlUtil.GetXAttributeBoolValue(data, AOBzncGO.Local.bcGPjHycYWOion(14799731), false);
		if (PutRemainingSymbolsIntoColumn)
		{
			RemainingSymbolsColumnName = XmlUtil.GetXAttributeValue(data, AOBzncGO.Local.bcGPjHycYWOion(14799703), true, false);
		}
	}

	/// <summary>
	/// Writes all settings in one Add call on top of the base element; the overflow name follows
	/// only when its flag is set, matching ReadOverride.
	/// </summary>
	public override XElement Save(string name)
	{
		XElement res = base.Save(name);
		res.Add(new object[]{
			XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14763378), ColumnName),
			XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14778319), this.DecimalSeparator),
			XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14774310), this.ThousandSeparator),
			XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14802159), this.NumericValuesTreatmentOption),
			XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14704989), KeepOriginalColumn),
			Columns.Save(AOBzncGO.Local.bcGPjHycYWOion(14763074)),
			XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14799731), PutRemainingSymbolsIntoColumn)});
		if (PutRemainingSymbolsIntoColumn)
		{
			res.Add(XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14799703), RemainingSymbolsColumnName));
		}
		return res;
	}

	/// <summary>
	/// Every setting must be copied here; Columns goes through its own Clone, and the rest are
	/// assigned directly.
	/// </summary>
	public override ActionBase Clone()
	{
		SplitFixedWidthTextAction res = Clone<SplitFixedWidthTextAction>();
		res.ColumnName = ColumnName;
		res.DecimalSeparator = this.DecimalSeparator;
		res.ThousandSeparator = this.ThousandSeparator;
		res.NumericValuesTreatmentOption = this.NumericValuesTreatmentOption;
		res.KeepOriginalColumn = KeepOriginalColumn;
		res.Columns = Columns.Clone();
		res.PutRemainingSymbolsIntoColumn = PutRemainingSymbolsIntoColumn;
		res.RemainingSymbolsColumnName = RemainingSymbolsColumnName;
		return res;
	}

	/// <summary>
	/// Produces the step text: a sentence naming the source column, then a two-column table, then a
	/// paragraph on retention, overflow handling, separators and numeric treatment. The table has a
	/// header row followed by one row per column with its formatted name and width.
	/// </summary>
	public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
	{
		step.Description.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705421) + ContractsUtil.ColumnName(ColumnName) + AOBzncGO.Local.bcGPjHycYWOion(14705515));
		Documentation.Table tbl = new Documentation.Table(2);
		tbl.AddRow(new[]{ AOBzncGO.Local.bcGPjHycYWOion(14763257), AOBzncGO.Local.bcGPjHycYWOion(14759374) });
		foreach (FixedWidthColumn col in Columns)
		{
			tbl.AddRow(new[]{ DocumentationUtil.FormatColumnName(col.Name), col.Width.ToString() });
		}
		step.Items.Add(tbl);
		// Two choices are made inline with the conditional operator: which text describes keeping
		// or dropping the source column, and whether the overflow column is named.
		Paragraph p = step.AddParagraph(AOBzncGO.Local.bcGPjHycYWOion(14705487) + (KeepOriginalColumn ? AOBzncGO.Local.bcGPjHycYWOion(14705595) : AOBzncGO.Local.bcGPjHycYWOion(14705581)) + AOBzncGO.Local.bcGPjHycYWOion(14705542) + (PutRemainingSymbolsIntoColumn ? AOBzncGO.Local.bcGPjHycYWOion(14800046) + ContractsUtil.ColumnName(RemainingSymbolsColumnName) + AOBzncGO.Local.bcGPjHycYWOion(14763319) : AOBzncGO.Local.bcGPjHycYWOion(14799967)));
		p.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705625) + this.DecimalSeparator.GetEnumDescription().ToLower() + AOBzncGO.Local.bcGPjHycYWOion(14763319));
		p.AddText(AOBzncGO.Local.bcGPjHycYWOion(14774246) + DocumentationUtil.GetThousandSeparatorDescription(this.ThousandSeparator, this.DecimalSeparator, true) + AOBzncGO.Local.bcGPjHycYWOion(14763319));
		p.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705718) + this.NumericValuesTreatmentOption.GetEnumDescription().ToLower() + AOBzncGO.Local.bcGPjHycYWOion(14763319));
	}
}
