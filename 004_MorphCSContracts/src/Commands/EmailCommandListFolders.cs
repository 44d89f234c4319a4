/*
 * Command that lists the folders of an email account. It holds no settings, so it keeps the base
 * class's empty validation and reading, and its Save returns the base class's null.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.ListEmailFolders)]
[HelpTopic("emailcommand-listfolders")]
public class EmailCommandListFolders : EmailCommandBase
{
    #region Constructors and Initialization

    public EmailCommandListFolders(EmailCommandAction action)
        : base(action)
    {
    }

    #endregion

    public override string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "")
    {
        // The connector's description goes between the command token and the closing dot, so
        // dataConnectorDefinition must not be null.
        return "$EmailCommandListFolders$" + dataConnectorDefinition.Description + "$-dot$";
    }

    public override void GenerateDocumentation(Step step, string operation = "")
    {
        step.Description.AddText("$ListFolders$");
    }


    public override EmailCommandBase Clone(EmailCommandAction action)
    {
        // There is nothing to copy apart from the action.
        return new EmailCommandListFolders(action);
    }
}
