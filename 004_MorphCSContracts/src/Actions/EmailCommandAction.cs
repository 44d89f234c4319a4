using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// Performs an email command on an email system.
  /// (EmailCommandAction now uses email connectors instead of email connections.)
  /// </summary>
  [DisplayName("Email command")]
  [HelpTopic("emailcommand")]
  [MiniHelp("Perform an email message operation such as moving, deleting, or marking as read.")]
  [ActionCategory("Workflow", "External")]
  [SystemAttribute(SystemAttributeMode.Exclude, KnownSystem.SMTP)]
  [LogicOwner(CodeOwners.Andrew_Wellazo)]
  public class EmailCommandAction :
      ActionBase,
      IActionWithDataConnector<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>,
      IActionWithDataConnector,
      IActionWithCommands
  {
    #region Private Fields


    /// <summary>
    /// Starts non-null, so validation, description and documentation can use it before any Read.
    /// </summary>
    private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

    private EmailCommandType _commandType;

    /// <summary>
    /// Always refers to one of the six instances below. Only the CommandType setter assigns it, so
    /// it follows the selected type.
    /// </summary>
    private EmailCommandBase _command;

    private EmailCommandListFolders _commandListFolders;

    private EmailCommandMarkAsRead _commandMarkAsRead;

    private EmailCommandMarkAsUnread _commandMarkAsUnread;

    private EmailCommandDelete _commandDelete;

    private EmailCommandDeletePermanently _commandDeletePermanently;

    private EmailCommandMoveToFolder _commandMoveToFolder;
    #endregion Private Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of EmailCommandAction.
    /// </summary>
    public EmailCommandAction()
      : base(1, 1)
    {
      // Each command kind keeps its own instance owned by this action. Switching CommandType then
      // keeps the settings entered for the other kinds.
      CommandListFolders = new EmailCommandListFolders(this);
      CommandMarkAsRead = new EmailCommandMarkAsRead(this);
      CommandMarkAsUnread = new EmailCommandMarkAsUnread(this);
      CommandDelete = new EmailCommandDelete(this);
      CommandDeletePermanently = new EmailCommandDeletePermanently(this);
      CommandMoveToFolder = new EmailCommandMoveToFolder(this);
      // Must run after the six commands are built. The setter copies one of them into Command, and
      // running it earlier would store null there.
      CommandType = EmailCommandType.ListFolders;
    }

    #endregion Constructors

    public DataConnectorDefinition DataConnectorDefinition
    {
      get { return _dataConnectorDefinition; }
      set { _dataConnectorDefinition = value; }
    }

    public void SetDataConnectorReference(string name, bool isShared)
    {
      DataConnectorDefinition.SetReference(name, isShared);
    }

    #region Properties

    public DependencyKind DependencyKind
    {
      get { return DependencyKind.Command; }
    }

    /// <summary>
    /// Gets or sets the base command this action contains.
    /// </summary>
    public EmailCommandBase Command { get { return _command; } set { _command = value; } }

    /// <summary>
    /// Gets the EmailCommandListFolders instance used to list folders.
    /// </summary>
    public EmailCommandListFolders CommandListFolders
    {
      get { return _commandListFolders; }
      private set { _commandListFolders = value; }
    }

    /// <summary>
    /// Gets the EmailCommandMarkAsRead instance used to mark message as read.
    /// </summary>
    public EmailCommandMarkAsRead CommandMarkAsRead
    {
      get { return _commandMarkAsRead; }
      private set { _commandMarkAsRead = value; }
    }

    /// <summary>
    /// Gets the EmailCommandMarkAsUnread instance used to mark message as unread.
    /// </summary>
    public EmailCommandMarkAsUnread CommandMarkAsUnread
    {
      get { return _commandMarkAsUnread; }
      private set { _commandMarkAsUnread = value; }
    }

    /// <summary>
    /// Gets the EmailCommandDelete instance used to move messages to the trash folder.
    /// </summary>
    public EmailCommandDelete CommandDelete
    {
      get { return _commandDelete; }
      private set { _commandDelete = value; }
    }

    /// <summary>
    /// Gets the EmailCommandDeletePermanently instance used to permanently delete messages.
    /// </summary>
    public EmailCommandDeletePermanently CommandDeletePermanently
    {
      get { return _commandDeletePermanently; }
      private set { _commandDeletePermanently = value; }
    }

    /// <summary>
    /// Gets the EmailCommandMoveToFolder instance used to move emails into folders.
    /// </summary>
    public EmailCommandMoveToFolder CommandMoveToFolder
    {
      get { return _commandMoveToFolder; }
      private set { _commandMoveToFolder = value; }
    }
    #endregion Properties

    /// <summary>
    /// Initializes the properties of the action, so that if the properties can have reasonable default values,
    /// they are set to those values as default. Columns usually cannot have default values.
    /// </summary>
    /// <param name="table">The table to use for initializing the properties. In absence of the table, default 
    /// parameters are used.</param>
    public override void InitializeProperties(Table table)
    {
      // The default is applied only when the input dataset is calculated and has that field. It
      // goes to the five message-based commands; listing folders takes no message ids.
      if (MetaDataset.IsCalculated(FirstInput))
        if (FirstInput.Dataset.FieldNames.Contains(dw.alr(14749554)))
        {
          CommandMarkAsRead.MessageIdsColumnName = dw.alr(14749554);
          CommandMarkAsUnread.MessageIdsColumnName = dw.alr(14749554);
          CommandDelete.MessageIdsColumnName = dw.alr(14749554);
          CommandDeletePermanently.MessageIdsColumnName = dw.alr(14749554);
          CommandMoveToFolder.MessageIdsColumnName = dw.alr(14749554);
        }

      // The defaults above are set before the base initialization runs.
      base.InitializeProperties(table);
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
      // The connector is validated before the selected command. Only the selected command is
      // validated; the other five are not.
      DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, dw.alr(14763941));
      Command.ValidateProperties(res, this.Module.Parameters);
    }

    #region Abstract Methods Implementation

    /// <summary>
    /// Gets a string that summarizes how the action works.
    /// </summary>
    public override string Description
    {
      // Null while properties are invalid. The command text is built from the connector and the
      // kind description of the current CommandType.
      get { return !ArePropertiesValid ? null : dw.alr(14749507) + Command.GetDescription(DataConnectorDefinition, GetCommandKindDescription()); }
    }

    /// <summary>
    /// Gets a boolean indicating whether running this action will cause side effects - for example, when the action updates a database, or deletes a file.
    /// </summary>
    public override bool CausesSideEffects { get { return true; } }
    #endregion Abstract Methods Implementation

    /// <summary>
    /// Collects all parameters referenced by the action into the given collection.
    /// </summary>
    public override void CollectParameterNames()
    {
      DataConnectorDefinition.CollectParameterNames(RefParameterNames);
      // Only the selected command contributes parameters. Settings left in the other five are not
      // collected.
      Command.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Collects all columns referenced by the action into the given collection.
    /// </summary>
    public override void CollectColumnNames()
    {
      Command.CollectColumnNames(RefColumnNames);
    }

    #region ISerializable Methods Implementation

    /// <summary>
    /// Reads the action from the given XML element.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
      DataConnectorDefinition.Read(data.Element(dw.alr(14768177)));
      // Must be read before Command.Read, because this setter decides which instance Command
      // points at. Reading the command first would fill the previously selected one. A missing
      // attribute falls back to ListFolders.
      CommandType = data.GetXAttributeEnumValue(dw.alr(14768143), EmailCommandType.ListFolders);
      // Only the selected command is stored, so after loading the other five keep their
      // constructor defaults.
      Command.Read(data.Element(dw.alr(14768375)));
    }

    /// <summary>
    /// Saves the action to an XML element.
    /// </summary>
    public override XElement Save(string name)
    {
      XElement result = base.Save(name);
      result.Add(DataConnectorDefinition.Save(dw.alr(14768177)));
      result.Add(XmlUtil.CreateAttribute(dw.alr(14768143), _commandType));
      result.Add(Command.Save(dw.alr(14768375)));
      return result;
    }

    /// <summary>
    /// Creates a clone of the current action.
    /// </summary>
    public override ActionBase Clone()
    {
      EmailCommandAction result = base.Clone<EmailCommandAction>();
      result.DataConnectorDefinition = DataConnectorDefinition.Clone();
      // Each command is cloned with the new action as its owner rather than this one.
      result.CommandListFolders = (EmailCommandListFolders)CommandListFolders.Clone(result);
      result.CommandMarkAsRead = (EmailCommandMarkAsRead)CommandMarkAsRead.Clone(result);
      result.CommandMarkAsUnread = (EmailCommandMarkAsUnread)CommandMarkAsUnread.Clone(result);
      result.CommandDelete = (EmailCommandDelete)CommandDelete.Clone(result);
      result.CommandDeletePermanently = (EmailCommandDeletePermanently)CommandDeletePermanently.Clone(result);
      result.CommandMoveToFolder = (EmailCommandMoveToFolder)CommandMoveToFolder.Clone(result);
      // Assigned after the commands are replaced so that the setter points the clone's Command at
      // the clone's own instance.
      result.CommandType = CommandType;
      return result;
    }
    #endregion ISerializable Methods Implementation

    #region IActionHasProperties Methods Implementation

    public override void GenerateDocumentation(Documentation.Step step, Documentation.Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
      DataConnectorDefinition.GenerateDocumentation<EmailDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, dw.alr(14749533), dw.alr(14762718));
      Command.GenerateDocumentation(step, GetCommandKindDescription());
    }
    #endregion

    /// <summary>
    /// Setting the type also switches Command. A value outside the six known kinds throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public EmailCommandType CommandType
    {
      get { return _commandType; }
      set
      {
        _commandType = value;
        switch (_commandType)
        {
          case EmailCommandType.ListFolders: Command = CommandListFolders; break;
          case EmailCommandType.MarkAsRead: Command = CommandMarkAsRead; break;
          case EmailCommandType.MarkAsUnread: Command = CommandMarkAsUnread; break;
          case EmailCommandType.Delete: Command = CommandDelete; break;
          case EmailCommandType.DeletePermanently: Command = CommandDeletePermanently; break;
          case EmailCommandType.MoveToFolder: Command = CommandMoveToFolder; break;
          default:
            throw new ArgumentOutOfRangeException($"{dw.alr(14749582)}{value}");
        }
      }
    }

    private string GetCommandKindDescription()
    {
      switch (_commandType)
      {
        case EmailCommandType.ListFolders: return dw.alr(14749675);
        case EmailCommandType.MarkAsRead: return dw.alr(14749694);
        case EmailCommandType.MarkAsUnread: return dw.alr(14749658);
        case EmailCommandType.Delete: return dw.alr(14745656);
        case EmailCommandType.DeletePermanently: return dw.alr(14745614);
        case EmailCommandType.MoveToFolder: return dw.alr(14745712);
        // An unknown kind yields an empty string rather than an exception.
        default: return string.Empty;
      }
    }

    public void SetCommand(Type commandType)
    {
      CommandType = GetCommandType(commandType);
    }

    public string GetCommandDisplayName(Type commandType)
    {
      return EnumUtil.GetEnumDescription(GetCommandType(commandType));
    }

    /// <summary>
    /// Matches exact types only, so a subclass of a command type is not recognized. Any other type
    /// throws ArgumentException.
    /// </summary>
    public static EmailCommandType GetCommandType(Type commandType)
    {
      if (commandType == typeof(EmailCommandListFolders))
        return EmailCommandType.ListFolders;
      if (commandType == typeof(EmailCommandMarkAsRead))
        return EmailCommandType.MarkAsRead;
      if (commandType == typeof(EmailCommandMarkAsUnread))
        return EmailCommandType.MarkAsUnread;
      if (commandType == typeof(EmailCommandDelete))
        return EmailCommandType.Delete;
      if (commandType == typeof(EmailCommandDeletePermanently))
        return EmailCommandType.DeletePermanently;
      if (commandType == typeof(EmailCommandMoveToFolder))
        return EmailCommandType.MoveToFolder;
      throw new ArgumentException(dw.alr(14768260));
    }
  }
}
