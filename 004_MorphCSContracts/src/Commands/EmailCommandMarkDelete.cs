/*
 * Abstract shared settings for email commands that act, by message id, on messages in one folder.
 * The ids come from an input column, and the folder is either the inbox or a typed folder name.
 * UseInbox decides whether FolderName is used in name collection, validation, reading, saving and
 * text output, so the typed name only counts when UseInbox is false. Callers pass the operation
 * text into GetDescription and GenerateDocumentation. The generic Clone builds a copy of any
 * concrete subclass that has a parameterless constructor.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;
using System.Collections.Generic;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands;

[HelpTopic("emailcommand-markdelete")]
public abstract class EmailCommandMarkDelete : EmailCommandBase
{
    #region Constructors and Initialization

    /// <summary>
    /// The new() constraint on Clone&lt;T&gt; needs this parameterless constructor.
    /// </summary>
    public EmailCommandMarkDelete()
    {
    }

    public EmailCommandMarkDelete(EmailCommandAction action)
        : base(action)
    {
    }

    #endregion

    #region Public Properties

    private string _messageIdsColumnName = string.Empty;
    private bool _useInbox = true;
    private TypifiedText _folderName = new TypifiedText(TypifiedTextType.Text);
    private EmailCommandFailureOption _failureOption;

    public string MessageIdsColumnName
    {
        get { return _messageIdsColumnName; }
        set { _messageIdsColumnName = value; }
    }

    public bool UseInbox
    {
        get { return _useInbox; }
        set { _useInbox = value; }
    }

    public TypifiedText FolderName
    {
        get { return _folderName; }
        set { _folderName = value; }
    }

    public EmailCommandFailureOption FailureOption
    {
        get { return _failureOption; }
        set { _failureOption = value; }
    }

    #endregion



    public override string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "")
    {
        // With UseInbox, the inbox token stands in for the folder. For example, operation OP with
        // connector description Mail gives OP$-folder$ "$InboxFolderName$" $-in$ Mail$-dot$.
        string folder = UseInbox ? "$InboxFolderName$" : FolderName.ToString("$folder-VALUE$");
        return $"{operation}$-folder$ \"{folder}\" $-in$ {dataConnectorDefinition.Description}$-dot$";
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        // The ids column is added even when it is empty, while folder names count only when a
        // typed folder is in use.
        refColumnNames.Add(MessageIdsColumnName);
        if (!UseInbox)
            FolderName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        if (!UseInbox)
            FolderName.CollectParameterNames(refParameterNames);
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

        if (!UseInbox)
            FolderName.ValidateProperties(res, "$folder-VALUE$", true, parameters, Action.FirstInput);
    }

    public override void GenerateDocumentation(Step step, string operation = "")
    {
        if (UseInbox)
        {
            operation = $"{operation}$-in-inbox$";
        }
        else
        {
            // The operation text is extended before output; for example, OP with a typed folder
            // becomes OP$-in-folder$ followed by the folder text.
            operation = operation + "$-in-folder$" + FolderName.ToString("$folder-VALUE$");
        }

        step.Description.AddText(operation + "$-dot$");

        step.Description.AddFileExistsOption(FailureOption);

        step.AddParagraph("$emailMessageIdsCanBeObtainedBy$" +
            ContractsUtil.ColumnName(MessageIdsColumnName) + 
            "$-dot$");
    }

    public override void Read(XElement data)
    {
        MessageIdsColumnName = XmlUtil.GetXAttributeValue(data, "MessageIdsColumnName", true, false);

        // If the UseInbox attribute is missing, the command uses the inbox.
        UseInbox = XmlUtil.GetXAttributeBoolValue(data, "UseInbox", true);

        // FolderName is read only when UseInbox is off; otherwise it keeps whatever value it
        // already has.
        if (!UseInbox)
        {
            FolderName.Read(data.Element("FolderName"));
        }

        FailureOption = XmlUtil.GetXAttributeEnumValue(data, "FailureOption", EmailCommandFailureOption.Fail);
    }

    public override XElement Save(string name)
    {
        XElement res = new XElement(name,
            XmlUtil.CreateAttribute("MessageIdsColumnName", MessageIdsColumnName),
            XmlUtil.CreateAttribute("UseInbox", UseInbox),
            XmlUtil.CreateAttribute("FailureOption", FailureOption));
        // The folder name is written only when UseInbox is off, so a name kept while UseInbox is
        // true does not appear in the XML.
        if (!UseInbox)
        {
            res.Add(FolderName.Save("FolderName"));
        }
        return res;
    }

    /// <summary>
    /// Builds a new T with its parameterless constructor and sets Action in the initializer, so the
    /// copy belongs to the given action. FolderName is copied whatever UseInbox is.
    /// </summary>
    public T Clone<T>(EmailCommandAction action)
        where T: EmailCommandMarkDelete, new()
    {
        return new T()
        {
            Action = action,
            MessageIdsColumnName = MessageIdsColumnName,
            UseInbox = UseInbox,
            FolderName = FolderName.Clone(),
            FailureOption = FailureOption
        };

    }
}
