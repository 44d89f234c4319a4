/*
 * Defines the "list users" command of a Zendesk import action, and it stores no settings of its
 * own. Validation, parameter and column collection, and Read all do nothing. Save writes only an
 * empty element, and Clone builds a fresh instance bound to the given action. Only
 * GenerateDocumentation produces output: the command description, then the documentation of the
 * action's data connector, then field text and a list of the twelve output fields.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Properties;
using Resources = Morph.CSContracts.Properties.Resources;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands;

[HelpTopic("importzendesk-listusers")]
[ActionCapability(ActionCapability.ListUsers)]
public class ZendeskCommandListUsers : ZendeskImportCommandBase
{
	public ZendeskCommandListUsers(ImportZendeskAction action)
		: base(action)
	{
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
	}

	public override string GetDescription()
	{
		return Resources.ZendeskCmdListUsersDescription;
	}

	public override void CollectParameterNames(List<string> refParameterNames)
	{
	}

	public override void CollectColumnNames(List<string> refColumnNames)
	{
	}

	public override void Read(XElement data)
	{
	}

	/// <summary>
	/// The element has no attributes or children, so Read gets nothing back from it, which matches
	/// the empty Read above.
	/// </summary>
	public override XElement Save(string name)
	{
		return new XElement(name);
	}

	public override ZendeskImportCommandBase Clone(ImportZendeskAction action)
	{
		return new ZendeskCommandListUsers(action);
	}

	public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
	{
		step.Description.AddText(Resources.ZendeskCmdListUsersDesc, null);
		// Documents the action's own data connector definition. It uses the action's project and
		// module parameters, and passes empty strings for the last two arguments.
		Action.DataConnectorDefinition.GenerateDocumentation<ZendeskDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters, string.Empty, string.Empty);
		step.Description.AddText(Resources.DescriptionJiraDataConnectorRolesFields, null);
		step.Description.AddText(Resources.DescriptionJiraDataConnectorRolesFieldsOutput, null);
		// The order of this array is the order the output fields are listed in the generated
		// documentation.
		step.AddUnorderedList(new string[12]
		{
			Resources.IDProperty, Resources.DisplayNameProperty, Resources.EmailAddressProperty, Resources.PhoneNumberProperty, Resources.ExternalIDProperty, Resources.RoleProperty, Resources.IsActiveProperty, Resources.IsVerifiedProperty, Resources.IsDeletedProperty, Resources.CreatedAtProperty,
			Resources.UpdatedAtProperty, Resources.TagsProperty
		});
	}
}
