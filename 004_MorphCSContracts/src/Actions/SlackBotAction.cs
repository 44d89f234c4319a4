/*
 * Defines a workflow action that posts a message to a Slack channel through a referenced bot data
 * connector. The connector definition, channel selection, content type and message template are
 * simple settable state. Validation, description, column and parameter collection, XML read and
 * save, and cloning all walk these same members. The message is exposed through Message, which
 * fills module parameters into the template each time it is read. The action reports side effects
 * and an outbound dependency.
 */
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions;

[DisplayName("Slack Bot")]
[HelpTopic("slackbot")]
[MiniHelp("Send a message to Slack.")]
[ActionCategory("Workflow", "App/Cloud")]
[ActionCapability(ActionCapability.SendMessage)]
[UiOwner(CodeOwners.Prileren_Zaltezo)]
[LogicOwner(CodeOwners.Prileren_Zaltezo)]
public class SlackBotAction : ActionBase, IActionWithDataConnector<SlackBotDataConnector>
{
    private SlackBotContentType _contentType;
    /// <summary>
    /// Created up front, like the channel selection below, so the other members can call into it
    /// before any connector has been chosen.
    /// </summary>
    private DataConnectorDefinition _dataConnectorDefinition = new();
    private SlackBotChannelSelection _channel = new();
    private string _parameterizedText = string.Empty;

    public SlackBotAction() : base(1, 1)
    {
    }

    /// <summary>
    ///     Reference to the data connector that will be used to send messages
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition
    {
        get
        {
            return _dataConnectorDefinition;
        }

        set
        {
            _dataConnectorDefinition = value;
        }
    }

    /// <summary>
    /// Passes the current DataConnectorDefinition to the shared resolver together with the
    /// connector name and whether it refers to a shared connector.
    /// </summary>
    public void SetDataConnectorReference(string name, bool isShared)
    {
        DataConnectorReferenceResolver.SetDataConnectorReference(DataConnectorDefinition, name, isShared);
    }

    public DependencyKind DependencyKind 
    { 
        // Always reports an outbound dependency, whatever connector is referenced.
        get
        {
            return DependencyKind.Outbound;
        }
    }

    /// <summary>
    ///     ID of the channel to which the notification will be sent
    /// </summary>
    public SlackBotChannelSelection Channel
    {
        get
        {
            return _channel;
        }

        set
        {
            _channel = value;
        }
    }

    /// <summary>
    ///     The message content type (plain text or Slack Block Kit format)
    /// </summary>
    public SlackBotContentType ContentType
    {
        get
        {
            return _contentType;
        }

        set
        {
            _contentType = value;
        }
    }

    /// <summary>
    ///     The message for the bot, possibly parameterized
    /// </summary>
    public string ParameterizedText
    {
        get
        {
            return _parameterizedText;
        }

        set
        {
            _parameterizedText = value;
        }
    }

    /// <summary>
    ///     The message as the Slack bot driver reads it: the text with the module's parameters put in
    /// </summary>
    public TypifiedText Message => new TypifiedText(TypifiedTextType.Text) { Value = Module.Parameters.InsertInText(ParameterizedText) };

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // The connector errors are labelled 'Bot' and the channel errors 'Channel'. The channel
        // check also receives FirstInput, since its value can involve input columns (see
        // CollectColumnNames). An empty message is an error.
        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Bot");
        Channel.ValidateProperties(res, "Channel", Module.Parameters, FirstInput);
        ValidationUtil.ValidateRequiredStringProperty(res, ParameterizedText, "Message");
    }

    public override string? Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                // The channel text is resolved against module parameters and the first input, the
                // same way as in the generated documentation.
                return $"Send a message to {Channel.GetTextValue(Module.Parameters, FirstInput, true)}.";
            }

            return null;
        }
    }

    /// <summary>
    ///     Sending a message is a side-effect
    /// </summary>
    public override bool CausesSideEffects
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Only the channel can refer to columns; the message template contributes parameters, not
    /// columns.
    /// </summary>
    public override void CollectColumnNames()
    {
        Channel.CollectColumnNames(RefColumnNames);
    }

    public override void CollectParameterNames()
    {
        DataConnectorDefinition.CollectParameterNames(RefParameterNames);
        Channel.CollectParameterNames(RefParameterNames);
        // Parameter names embedded in the message template are extracted and collected alongside
        // those of the connector and the channel.
        CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(ParameterizedText));
    }

    public override void ReadOverride(XElement data)
    {
        DataConnectorDefinition.Read(data.Element(nameof(DataConnectorDefinition)));
        Channel.Read(data.Element(nameof(Channel)));
        // A missing ContentType attribute falls back to PlainText, and a missing message falls
        // back to an empty string.
        ContentType = data.GetXAttributeEnumValue(nameof(ContentType), SlackBotContentType.PlainText);
        ParameterizedText = data.GetXElementValue(nameof(ParameterizedText), string.Empty);
    }

    public override XElement Save(string name)
    {
        var xe = base.Save(name);
        xe.Add(DataConnectorDefinition.Save(nameof(DataConnectorDefinition)), Channel.Save(nameof(Channel)), XmlUtil.CreateAttribute(nameof(ContentType), ContentType));
        // The message is written as CDATA and omitted when empty, which Read turns back into an
        // empty string.
        xe.AddCDataElementIfNotEmpty(nameof(ParameterizedText), ParameterizedText);
        return xe;
    }

    public override ActionBase Clone()
    {
        var clone = base.Clone<SlackBotAction>();
        // The connector and channel are cloned so the copy can be edited independently; the
        // content type and text are plain values.
        clone.DataConnectorDefinition = DataConnectorDefinition.Clone();
        clone.Channel = Channel.Clone();
        clone.ContentType = ContentType;
        clone.ParameterizedText = ParameterizedText;
        return clone;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices,
        DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText($"Sending a message to {DataConnectorDefinition.Description} using {Channel.GetTextValue(Module.Parameters, FirstInput, true)}.");
        // The message text is documented in a subsection, with the project's appendix threshold
        // passed along to decide how it is placed.
        DocumentationUtil.GenerateDocumentationSubSection(ParameterizedText, step, appendices, Table.Group.Project.DocumentationAppendixThreshold);
    }
}
