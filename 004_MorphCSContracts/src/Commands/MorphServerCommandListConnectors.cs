/*
 * A server command with no settings of its own: it adds no column or parameter names, ignores
 * whatever XML it is given to read, and saves only an empty element under the caller's name, so
 * saving and reading back leaves nothing to restore. Clone builds a fresh instance for the new
 * action. Its description and documentation text both come from dw.alr.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands;

/// <summary>
/// MorphServerCommandListConnectors.
/// </summary>
[HelpTopic("morphservercommand-listconnectors")]
[ActionCapability(ActionCapability.ListTordaNixConnectors)]
public class MorphServerCommandListConnectors(MorphServerCommandAction action)
	: MorphServerCommandBase(action)
{
	/// <summary>
	/// Gets the description.
	/// </summary>
	/// <param name="dataConnectorDefinition">The data connector definition.</param>
	/// <returns></returns>
	public override string GetDescription(DataConnectorDefinition dataConnectorDefinition) =>
		dw.alr(14740132);
	/// <inheritdoc />
	public override void CollectColumnNames(List<string> refColumnNames)
	{
	}
	/// <inheritdoc />
	public override void CollectParameterNames(List<string> refParameterNames)
	{
	}
	/// <inheritdoc />
	public override void Read(XElement data)
	{
	}
	/// <inheritdoc />
	public override XElement Save(string name) => new XElement(name);
	/// <inheritdoc />
	public override MorphServerCommandBase Clone(MorphServerCommandAction action) =>
		new MorphServerCommandListConnectors(action);
	/// <inheritdoc />
	public override void GenerateDocumentation(Step step)
	{
		// Documentation is one paragraph, fetched with a different number from the one
		// GetDescription passes.
		step.AddParagraph(dw.alr(14740103));
	}
}
