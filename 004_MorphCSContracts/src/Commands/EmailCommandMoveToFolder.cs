/*
 * Holds the settings of an email command that moves messages, picked out by an input column of
 * message ids, from a source folder to a destination folder. Each folder is either the inbox or a
 * typed folder name. UseInboxAsSource and UseInboxAsDestination decide separately whether each
 * folder name is collected, validated, read, saved and shown in text. A new command moves from the
 * inbox to a typed folder, and Read uses the same defaults when the flags are missing. Validation
 * adds an error when both flags are set or when the two folder names are equal.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using System.Collections.Generic;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.MoveEmailToFolder)]
[HelpTopic("emailcommand-movetofolder")]
public class EmailCommandMoveToFolder : EmailCommandBase
{
    #region Constructors and Initialization

    public EmailCommandMoveToFolder(EmailCommandAction action)
        : base(action)
    {
    }

    #endregion

    #region Public Properties

    private string _messageIdsColumnName = string.Empty;
    /// <summary>
    /// The source defaults to the inbox and the destination to a typed folder, so a new command
    /// needs only a destination name.
    /// </summary>
    private bool _useInboxAsSource = true;
    private TypifiedText _sourceFolderName = new TypifiedText(TypifiedTextType.Text);
    private bool _useInboxAsDestination;
    private TypifiedText _destinationFolderName = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// This field holds the enum's zero value until it is set; Read falls back to Fail.
    /// </summary>
    private EmailCommandFailureOption _failureOption;

    public string MessageIdsColumnName
    {
        get { return _messageIdsColumnName; }
        set { _messageIdsColumnName = value; }
    }

    public bool UseInboxAsSource
    {
        get { return _useInboxAsSource; }
        set { _useInboxAsSource = value; }
    }

    public TypifiedText SourceFolderName
    {
        get { return _sourceFolderName; }
        set { _sourceFolderName = value; }
    }

    public bool UseInboxAsDestination
    {
        get { return _useInboxAsDestination; }
        set { _useInboxAsDestination = value; }
    }

    public TypifiedText DestinationFolderName
    {
        get { return _destinationFolderName; }
        set { _destinationFolderName = value; }
    }

    public EmailCommandFailureOption FailureOption
    {
        get { return _failureOption; }
        set { _failureOption = value; }
    }

    #endregion

    public override string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "")
    {
        string sourceFolder = UseInboxAsSource ? "$InboxFolderName$" : SourceFolderName.ToString("$folder-VALUE$");
        string destinationFolder = UseInboxAsDestination ? "$InboxFolderName$" : DestinationFolderName.ToString("$folder-VALUE$");
        // Both folder texts are quoted and joined by ContractsUtil.RightArrow, followed by the
        // connector description and the closing dot. For example, inbox to a typed folder gives
        // $EmailCommandMoveToFolder$ "$InboxFolderName$", the arrow, then the quoted folder text.
        // The connector must not be null.
        return $"$EmailCommandMoveToFolder$ \"{sourceFolder}\"{ContractsUtil.RightArrow()}\"{destinationFolder}\" $-in$ {dataConnectorDefinition.Description}$-dot$";
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        // The ids column is added as it is, and each folder adds its names only when it is a typed
        // folder rather than the inbox.
        refColumnNames.Add(MessageIdsColumnName);
        if (!UseInboxAsSource)
            SourceFolderName.CollectColumnNames(refColumnNames);

        if (!UseInboxAsDestination)
            DestinationFolderName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        if (!UseInboxAsSource)
            SourceFolderName.CollectParameterNames(refParameterNames);
        if (!UseInboxAsDestination)
            DestinationFolderName.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        base.ValidateProperties(res, parameters);

        ValidationUtil.ValidateRequiredStringProperty(res, MessageIdsColumnName, "$MessageIdsColumnName$", false);
        // The column can only be looked up once the first input's dataset is known, so the
        // existence check runs only when IsFirstInputCalculated is true.
        if (Action.IsFirstInputCalculated)
        {
            ValidationUtil.ValidateColumnExistence(res, Action.FirstInput.Dataset, MessageIdsColumnName);
        }

        if (!UseInboxAsSource)
            SourceFolderName.ValidateProperties(res, "$EmailCommandMoveToFolder-SourceFolderName$", true, parameters, Action.FirstInput);
        if (!UseInboxAsDestination)
            DestinationFolderName.ValidateProperties(res, "$EmailCommandMoveToFolder-DestinationFolderName$", true, parameters, Action.FirstInput);

        // Using the inbox on both sides is always an error. The TypifiedText.Equals comparison
        // runs regardless of the flags, so two folder texts that compare equal are also reported.
        if ((UseInboxAsSource && UseInboxAsDestination) || DestinationFolderName.Equals(SourceFolderName))
        {
            res.AddError(
                new Error("$EmailCommandMoveToFolder-ErrorSourceEqualsDestination$"));
        }
    }

    public override void GenerateDocumentation(Step step, string operation = "")
    {
        // The operation text passed in is replaced, so a caller's operation text does not appear
        // in this documentation.
        operation = "$fromEmailsIn$";

        if (UseInboxAsSource)
        {
            operation += "$-default-inbox$";
        }
        else
        {
            operation += "$-folder$" + SourceFolderName.ToString("$folder-VALUE$");
        }

        // For example, an inbox source and a typed destination give
        // $fromEmailsIn$$-default-inbox$$-folder$ followed by the destination text.
        if (UseInboxAsDestination)
        {
            operation += "$-to-inbox$";
        }
        else
        {
            operation += "$-folder$" + DestinationFolderName.ToString("$folder-VALUE$");
        }

        step.Description.AddText(operation + "$-dot$");

        // FailureOption is passed to AddFileExistsOption on the step description.
        step.Description.AddFileExistsOption(FailureOption);

        step.AddParagraph("$emailMessageIdsCanBeObtainedBy$" +
            ContractsUtil.ColumnName(MessageIdsColumnName) + 
            "$-dot$");
    }

    public override void Read(XElement data)
    {
        MessageIdsColumnName = XmlUtil.GetXAttributeValue(data, "MessageIdsColumnName", true, false);

        // If the flags are missing, the source is the inbox and the destination a typed folder,
        // the same as a new command. Each folder element is read only when its flag is off;
        // otherwise that folder keeps its current value.
        UseInboxAsSource = XmlUtil.GetXAttributeBoolValue(data, "UseInboxAsSource", true);
        if (!UseInboxAsSource)
        {
            SourceFolderName.Read(data.Element("SourceFolderName"));
        }

        UseInboxAsDestination = XmlUtil.GetXAttributeBoolValue(data, "UseInboxAsDestination", false);
        if (!UseInboxAsDestination)
        {
            DestinationFolderName.Read(data.Element("DestinationFolderName"));
        }

        FailureOption = XmlUtil.GetXAttributeEnumValue(data, "FailureOption", EmailCommandFailureOption.Fail);
    }

    public override XElement Save(string name)
    {
        XElement res = new XElement(name,
            XmlUtil.CreateAttribute("MessageIdsColumnName", MessageIdsColumnName),
            XmlUtil.CreateAttribute("UseInboxAsSource", UseInboxAsSource),
            XmlUtil.CreateAttribute("UseInboxAsDestination", UseInboxAsDestination),
            XmlUtil.CreateAttribute("FailureOption", FailureOption));
        // Each folder element is written only when its flag is off, which matches the elements
        // Read looks for.
        if (!UseInboxAsSource)
        {
            res.Add(SourceFolderName.Save("SourceFolderName"));
        }
        if (!UseInboxAsDestination)
        {
            res.Add(DestinationFolderName.Save("DestinationFolderName"));
        }

        return res;
    }

    public override EmailCommandBase Clone(EmailCommandAction action)
    {
        // Both folder texts are copied regardless of the flags, so the copy keeps names that Save
        // would leave out.
        return new EmailCommandMoveToFolder(action)
        {
            MessageIdsColumnName = MessageIdsColumnName,
            UseInboxAsSource = UseInboxAsSource,
            SourceFolderName = SourceFolderName.Clone(),
            UseInboxAsDestination = UseInboxAsDestination,
            DestinationFolderName = DestinationFolderName.Clone(),
            FailureOption = FailureOption
        };

    }
}
