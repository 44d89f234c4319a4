using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands;

/// <summary>
/// Email command that marks the messages as read whose IDs are listed in a column, in the inbox or a named folder (the settings of
/// EmailCommandMarkDelete). Its operation names it in the description and documentation.
/// </summary>
[ActionCapability(ActionCapability.MarkEmailRead)]
[HelpTopic("emailcommand-markasread")]
public class EmailCommandMarkAsRead : EmailCommandMarkDelete
{
    /// <summary>
    /// Used by EmailCommandMarkDelete.Clone&lt;T&gt;, which sets Action afterwards.
    /// </summary>
    public EmailCommandMarkAsRead()
    {
    }

    public EmailCommandMarkAsRead(EmailCommandAction action)
        : base(action)
    {
    }

    public override string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "")
    {
        return base.GetDescription(dataConnectorDefinition, "$EmailCommandMarkAsRead$");
    }

    public override void GenerateDocumentation(Step step, string operation = "")
    {
        base.GenerateDocumentation(step, "$MarkAsRead$");
    }

    public override EmailCommandBase Clone(EmailCommandAction action)
    {
        return Clone<EmailCommandMarkAsRead>(action);
    }
}

/// <summary>
/// Email command that marks the messages as unread whose IDs are listed in a column, in the inbox or a named folder (the settings of
/// EmailCommandMarkDelete). Its operation names it in the description and documentation.
/// </summary>
[ActionCapability(ActionCapability.MarkEmailUnread)]
[HelpTopic("emailcommand-markasunread")]
public class EmailCommandMarkAsUnread : EmailCommandMarkDelete
{
    /// <summary>
    /// Used by EmailCommandMarkDelete.Clone&lt;T&gt;, which sets Action afterwards.
    /// </summary>
    public EmailCommandMarkAsUnread()
    {
    }

    public EmailCommandMarkAsUnread(EmailCommandAction action)
        : base(action)
    {
    }

    public override string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "")
    {
        return base.GetDescription(dataConnectorDefinition, "$EmailCommandMarkAsUnread$");
    }

    public override void GenerateDocumentation(Step step, string operation = "")
    {
        base.GenerateDocumentation(step, "$MarkAsUnread$");
    }

    public override EmailCommandBase Clone(EmailCommandAction action)
    {
        return Clone<EmailCommandMarkAsUnread>(action);
    }
}

/// <summary>
/// Email command that moves the messages to the trash folder whose IDs are listed in a column, in the inbox or a named folder (the settings of
/// EmailCommandMarkDelete). Its operation names it in the description and documentation.
/// </summary>
[ActionCapability(ActionCapability.DeleteEmail)]
[HelpTopic("emailcommand-delete")]
public class EmailCommandDelete : EmailCommandMarkDelete
{
    /// <summary>
    /// Used by EmailCommandMarkDelete.Clone&lt;T&gt;, which sets Action afterwards.
    /// </summary>
    public EmailCommandDelete()
    {
    }

    public EmailCommandDelete(EmailCommandAction action)
        : base(action)
    {
    }

    public override string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "")
    {
        return base.GetDescription(dataConnectorDefinition, "$EmailCommandDelete$");
    }

    public override void GenerateDocumentation(Step step, string operation = "")
    {
        base.GenerateDocumentation(step, "$Delete$");
    }

    public override EmailCommandBase Clone(EmailCommandAction action)
    {
        return Clone<EmailCommandDelete>(action);
    }
}

/// <summary>
/// Email command that deletes the messages permanently whose IDs are listed in a column, in the inbox or a named folder (the settings of
/// EmailCommandMarkDelete). Its operation names it in the description and documentation.
/// </summary>
[ActionCapability(ActionCapability.DeleteEmail)]
[HelpTopic("emailcommand-deletepermanently")]
public class EmailCommandDeletePermanently : EmailCommandMarkDelete
{
    /// <summary>
    /// Used by EmailCommandMarkDelete.Clone&lt;T&gt;, which sets Action afterwards.
    /// </summary>
    public EmailCommandDeletePermanently()
    {
    }

    public EmailCommandDeletePermanently(EmailCommandAction action)
        : base(action)
    {
    }

    public override string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "")
    {
        return base.GetDescription(dataConnectorDefinition, "$EmailCommandDeletePermanently$");
    }

    public override void GenerateDocumentation(Step step, string operation = "")
    {
        base.GenerateDocumentation(step, "$DeletePermanently$");
    }

    public override EmailCommandBase Clone(EmailCommandAction action)
    {
        return Clone<EmailCommandDeletePermanently>(action);
    }
}
