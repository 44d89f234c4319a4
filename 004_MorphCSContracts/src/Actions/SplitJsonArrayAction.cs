/*
 * Defines a transform action whose only setting is the name of a source column holding JSON text
 * to be split into rows. The name is read from and written to one XML attribute, copied by Clone,
 * required by validation, and used in both the short Description and the generated documentation
 * sentence.
 */
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
namespace Morph.CSContracts.Actions;

[DisplayName("Split JSON array")]
[HelpTopic("splitjsonarray")]
[MiniHelp("Split a JSON array into rows.")]
[ActionCategory("Transform", "Web")]
[ActionCapability(ActionCapability.ParseJson)]
[LogicOwner(CodeOwners.BelriRo)]
public class SplitJsonArrayAction : ActionBase, IActionWithInitializableColumn
{
	private string m_columnName = string.Empty;

	public SplitJsonArrayAction()
		: base(1, 1)
	{
	}

	/// <summary>
	/// Name of the column that contains JSON text
	/// </summary>
	public string ColumnName
	{
		get { return m_columnName; }
		set { m_columnName = value; }
	}

	/// <summary>
	/// Fills ColumnName only when it is null or empty, and marks the action as edited only when it
	/// does.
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
		ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, AOBzncGO.Local.bcGPjHycYWOion(14774851), false);
	}

	public override string Description
	{
		get
		{
			// Returns null while ColumnName fails validation.
			if (ArePropertiesValid)
			{
				return AOBzncGO.Local.bcGPjHycYWOion(14705683) + ContractsUtil.ColumnName(ColumnName);
			}
			return null;
		}
	}

	public override void CollectColumnNames()
	{
		// Reports the single source column through the base class overload that takes one name.
		CollectColumnNames(ColumnName);
	}

	public override void ReadOverride(XElement data)
	{
		ColumnName = XmlUtil.GetXAttributeValue(data, AOBzncGO.Local.bcGPjHycYWOion(14763378), true, false);
	}

	public override XElement Save(string name)
	{
		XElement res = base.Save(name);
		res.Add(XmlUtil.CreateAttribute(AOBzncGO.Local.bcGPjHycYWOion(14763378), ColumnName));
		return res;
	}

	public override ActionBase Clone()
	{
		SplitJsonArrayAction res = Clone<SplitJsonArrayAction>();
		res.ColumnName = ColumnName;
		return res;
	}

	public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
	{
		step.Description.AddText(AOBzncGO.Local.bcGPjHycYWOion(14705683) + ContractsUtil.ColumnName(ColumnName) + AOBzncGO.Local.bcGPjHycYWOion(14705784));
	}
}
