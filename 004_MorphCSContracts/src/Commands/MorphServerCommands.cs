/*
 * Defines the commands a Morph Server command action can run: create a folder, delete a file,
 * delete a folder, download a file, and enable or disable a task. Each command derives from
 * MorphServerCommandBase, which binds it to its owning action and exposes that action's first
 * input and project for validation. Every command follows the same cycle: its typified inputs or
 * task report the column and parameter names they reference and validate themselves, the command
 * loads from and saves to an XML element, clones onto another action, and renders a one-line
 * description and a documentation paragraph. Conflict options are stored as enum attributes, and
 * Read substitutes a fallback when an attribute is absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;


namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// This is the base class for all server commands. The abstract members make each command supply
  /// its own description, documentation, XML round trip and cloning, while name collection and
  /// validation default to doing nothing.
  /// </summary>
  public abstract class MorphServerCommandBase : IActionCommand
  {
    /// <summary>
    /// This is the owning action. Clone passes a different action to the new command's constructor,
    /// so a copy never points back to the source command's action.
    /// </summary>
    private MorphServerCommandAction _action;



    public MorphServerCommandBase( MorphServerCommandAction action )
    {
      Action = action;
    }



    public MorphServerCommandAction Action
    {
      get { return _action; }
      set { _action = value; }
    }



    /// <summary>
    /// Both shortcuts return null instead of throwing when no action is set, so validation code
    /// that uses them receives null in that case.
    /// </summary>
    public MetaDataset FirstInput => Action?.FirstInput;



    public Project Project => Action?.Project;



    /// <summary>
    /// This is an explicit interface member. Callers going through IActionCommand see the action
    /// typed as ActionBase, while direct callers get the MorphServerCommandAction.
    /// </summary>
    ActionBase IActionCommand.Action => Action;



    /// <summary>
    /// The connector is passed in so that a command can name the server in its text. CreateFolder
    /// and DeleteFolder ignore it, but DeleteFile, DownloadFile and EnableDisableTask read its
    /// Description, so a null connector throws for those three.
    /// </summary>
    public abstract string GetDescription( DataConnectorDefinition dataConnectorDefinition );



    // Default implementation -- does nothing.
    public virtual void CollectParameterNames( List<string> refParameterNames ) { }



    /// <summary>
    /// By default the list is left unchanged. Commands with typified inputs override this and pass
    /// the list to each input in turn.
    /// </summary>
    public virtual void CollectColumnNames( List<string> refColumnNames ) { }



    public abstract void GenerateDocumentation( Step step );



    // Default implementation -- does nothing.
    public virtual void ValidateProperties( ErrorCollection res, ParameterCollection parameters ) { }



    public abstract void Read( XElement data );



    public abstract XElement Save( string name );



    public abstract MorphServerCommandBase Clone( MorphServerCommandAction action );
  }



  /// <summary>
  /// Creates a folder named FolderName under ParentFolderPath. Both are typified texts, so their
  /// column and parameter references are reported by the two Collect overrides.
  /// </summary>
  [HelpTopic("morphservercommand-createfolder")]
  [ActionCapability( ActionCapability.CreateFolder )]
  public class MorphServerCommandCreateFolder : MorphServerCommandBase
  {
    private TypifiedText _parentFolderPath = new TypifiedText( TypifiedTextType.Text );
    private TypifiedText _folderName = new TypifiedText( TypifiedTextType.Text );
    /// <summary>
    /// The field starts at HaltProjectExecution, but Read replaces it with None whenever the
    /// folder-already-exists attribute is missing.
    /// </summary>
    private FolderConflictOption _folderAlreadyExists = FolderConflictOption.HaltProjectExecution;



    public MorphServerCommandCreateFolder( MorphServerCommandAction action ) : base( action )
    {
    }



    public TypifiedText ParentFolderPath
    {
      get { return _parentFolderPath; }
      set { _parentFolderPath = value; }
    }



    public TypifiedText FolderName
    {
      get { return _folderName; }
      set { _folderName = value; }
    }



    public FolderConflictOption FolderAlreadyExistsOption
    {
      get { return _folderAlreadyExists; }
      set { _folderAlreadyExists = value; }
    }



    public override void CollectColumnNames( List<string> refColumnNames )
    {
      ParentFolderPath.CollectColumnNames( refColumnNames );
      FolderName.CollectColumnNames( refColumnNames );
    }



    public override void CollectParameterNames( List<string> refParameterNames )
    {
      ParentFolderPath.CollectParameterNames( refParameterNames );
      FolderName.CollectParameterNames( refParameterNames );
    }



    public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
    {
      // Only the folder name is validated; the parent folder path is not checked here.
      FolderName.ValidateProperties( res, "Folder name", true, parameters, FirstInput );
    }



    public override string GetDescription( DataConnectorDefinition dataConnectorDefinition )
    {
      // Only the folder name appears in this short description; the parent path is left out.
      return "Create folder " + FolderName.ToString( "[unnamed]", "folder name", false, string.Empty );
    }



    public override void Read( XElement data )
    {
      // The two paths are read from child elements and the option from an attribute; Save writes
      // the same names in the same structure.
      ParentFolderPath.Read( data.Element( "parent-folder-path" ) );
      FolderName.Read( data.Element( "folder-name" ) );
      FolderAlreadyExistsOption = XmlUtil.GetXAttributeEnumValue<FolderConflictOption>( data, "folder-already-exists", FolderConflictOption.None );
    }



    public override XElement Save( string name )
    {
      return new XElement( name,
                           ParentFolderPath.Save( "parent-folder-path" ),
                           FolderName.Save( "folder-name" ),
                           XmlUtil.CreateAttribute( "folder-already-exists", FolderAlreadyExistsOption )
                 );
    }



    public override MorphServerCommandBase Clone( MorphServerCommandAction action )
    {
      // The typified inputs are cloned rather than shared, and the enum option is copied by value.
      return new MorphServerCommandCreateFolder( action )
      {
        ParentFolderPath = this.ParentFolderPath.Clone(),
        FolderName = this.FolderName.Clone(),
        FolderAlreadyExistsOption = this.FolderAlreadyExistsOption
      };
    }



    public override void GenerateDocumentation( Step step )
    {
      Paragraph para = new Paragraph( "Create folder " );
      FolderName.AddAsFolderToDocumentation( para, "folder name" );
      para.AddText( " under parent folder " );
      ParentFolderPath.AddAsPathToDocumentation( para, "parent folder path", string.Empty, false );
      para.AddText( ":" );
      // Appends the text for the chosen conflict option, phrased around the condition "the folder
      // already exists".
      para.Document( FolderAlreadyExistsOption, "the folder already exists", false );

      step.AddParagraph( para );
    }
  }




  /// <summary>
  /// Deletes one file on the server. The documentation describes the not-found option as applying
  /// when the file does not exist.
  /// </summary>
  [HelpTopic( "morphservercommand-deletefile" )]
  [ActionCapability(ActionCapability.DeleteFile)]
  public class MorphServerCommandDeleteFile : MorphServerCommandBase
  {
    private TypifiedText _serverFilePath = new TypifiedText( TypifiedTextType.Text );
    /// <summary>
    /// Read replaces this initial HaltProjectExecution with None when the file-not-found-option
    /// attribute is missing.
    /// </summary>
    private FileNotFoundOption _fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;



    public MorphServerCommandDeleteFile( MorphServerCommandAction action ) : base( action )
    {
    }



    public TypifiedText ServerFilePath
    {
      get { return _serverFilePath; }
      set { _serverFilePath = value; }
    }



    public FileNotFoundOption FileNotFoundOption
    {
      get { return _fileNotFoundOption; }
      set { _fileNotFoundOption = value; }
    }



    public override void CollectColumnNames( List<string> refColumnNames )
    {
      ServerFilePath.CollectColumnNames( refColumnNames );
    }



    public override void CollectParameterNames( List<string> refParameterNames )
    {
      ServerFilePath.CollectParameterNames( refParameterNames );
    }



    public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
    {
      // The single typified path is the only setting that is validated; the not-found option is
      // not checked.
      ServerFilePath.ValidateProperties( res, "Server file path", true, parameters, FirstInput );
    }




    public override string GetDescription( DataConnectorDefinition dataConnectorDefinition )
    {
      // Unlike the folder commands, this description names the server through the connector's
      // Description, so a null connector throws here.
      return "Delete file " + ServerFilePath.ToString( "[unnamed]", "server file path", false, string.Empty )
                     + " from Morph Server " + dataConnectorDefinition.Description;
    }



    public override void Read( XElement data )
    {
      ServerFilePath.Read( data.Element( "server-file-path" ) );
      FileNotFoundOption = XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>( data, "file-not-found-option", FileNotFoundOption.None );
    }



    public override XElement Save( string name )
    {
      return new XElement( name,
                  ServerFilePath.Save( "server-file-path" ),
                  XmlUtil.CreateAttribute( "file-not-found-option", FileNotFoundOption )
              );
    }



    public override MorphServerCommandBase Clone( MorphServerCommandAction action )
    {
      // Inside the object initializer, the right-hand FileNotFoundOption still refers to the
      // current instance, so the option is copied from the source command.
      return new MorphServerCommandDeleteFile( action )
      {
        ServerFilePath = this.ServerFilePath.Clone(),
        FileNotFoundOption = FileNotFoundOption
      };
    }



    public override void GenerateDocumentation( Step step )
    {
      Paragraph para = new Paragraph( "Delete file " );
      ServerFilePath.AddAsPathToDocumentation( para, "server file path", string.Empty, false );
      para.AddText( ":" );
      para.Document( FileNotFoundOption, "the file does not exist", false );
      step.AddParagraph( para );
    }
  }



  /// <summary>
  /// Deletes one folder on the server, and reuses FolderConflictOption for the case where the
  /// folder does not exist.
  /// </summary>
  [HelpTopic("morphservercommand-deletefolder")]
  [ActionCapability( ActionCapability.DeleteFolder )]
  public class MorphServerCommandDeleteFolder : MorphServerCommandBase
  {
    private TypifiedText _serverFolderPath = new TypifiedText( TypifiedTextType.Text );
    /// <summary>
    /// Read replaces this initial HaltProjectExecution with None when the folder-not-found-option
    /// attribute is missing.
    /// </summary>
    private FolderConflictOption _folderNotFoundOption = FolderConflictOption.HaltProjectExecution;



    public MorphServerCommandDeleteFolder( MorphServerCommandAction action ) : base( action )
    {
    }



    public TypifiedText ServerFolderPath
    {
      get { return _serverFolderPath; }
      set { _serverFolderPath = value; }
    }



    public FolderConflictOption FolderNotFoundOption
    {
      get { return _folderNotFoundOption; }
      set { _folderNotFoundOption = value; }
    }



    public override void CollectColumnNames( List<string> refColumnNames )
    {
      ServerFolderPath.CollectColumnNames( refColumnNames );
    }



    public override void CollectParameterNames( List<string> refParameterNames )
    {
      ServerFolderPath.CollectParameterNames( refParameterNames );
    }



    public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
    {
      ServerFolderPath.ValidateProperties( res, "Server folder path", true, parameters, FirstInput );
    }




    public override string GetDescription( DataConnectorDefinition dataConnectorDefinition )
    {
      return "Delete folder " + ServerFolderPath.ToString( "[unnamed]", "server file path", false, string.Empty );
    }



    public override void Read( XElement data )
    {
      // The path is stored under the element name "parent-folder-path", and Save writes that same
      // name. If one is changed without the other, the path is lost on reload.
      ServerFolderPath.Read( data.Element( "parent-folder-path" ) );
      FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue<FolderConflictOption>( data, "folder-not-found-option", FolderConflictOption.None );
    }



    public override XElement Save( string name )
    {
      return new XElement( name,
                           ServerFolderPath.Save( "parent-folder-path" ),
                           XmlUtil.CreateAttribute( "folder-not-found-option", FolderNotFoundOption )
                 );
    }



    public override MorphServerCommandBase Clone( MorphServerCommandAction action )
    {
      return new MorphServerCommandDeleteFolder( action )
      {
        ServerFolderPath = this.ServerFolderPath.Clone(),
        FolderNotFoundOption = this.FolderNotFoundOption
      };
    }



    public override void GenerateDocumentation( Step step )
    {
      Paragraph para = new Paragraph( "Delete folder " );
      ServerFolderPath.AddAsPathToDocumentation( para, "server file path", string.Empty, false );
      para.AddText( ":" );
      // The option text is phrased around the condition "the folder does not exist".
      para.Document( FolderNotFoundOption, "the folder does not exist", false );

      step.AddParagraph( para );
    }
  }





  /// <summary>
  /// Downloads one server file into a local folder. The server path is a typified text and the
  /// local folder is a typified path.
  /// </summary>
  [HelpTopic("morphservercommand-downloadfile")]
  [ActionCapability(ActionCapability.DownloadFile)]
  public class MorphServerCommandDownloadFile : MorphServerCommandBase
  {
    private TypifiedText _serverFilePath = new TypifiedText( TypifiedTextType.Text );
    private TypifiedPath _localFolderPath = new TypifiedPath( true );
    /// <summary>
    /// The field has no access modifier, so it is private. Read replaces this initial
    /// HaltProjectExecution with Overwrite when the file-already-exists attribute is absent.
    /// </summary>
    FileExistsOption _fileExistsOption = FileExistsOption.HaltProjectExecution;



    public MorphServerCommandDownloadFile( MorphServerCommandAction action ) : base( action )
    {
    }



    public TypifiedText ServerFilePath
    {
      get { return _serverFilePath; }
      set { _serverFilePath = value; }
    }



    public TypifiedPath LocalFolderPath
    {
      get { return _localFolderPath; }
      set { _localFolderPath = value; }
    }



    public FileExistsOption FileExistsOption
    {
      get { return _fileExistsOption; }
      set { _fileExistsOption = value; }
    }



    public override void CollectColumnNames( List<string> refColumnNames )
    {
      ServerFilePath.CollectColumnNames( refColumnNames );
      LocalFolderPath.CollectColumnNames( refColumnNames );
    }



    public override void CollectParameterNames( List<string> refParameterNames )
    {
      ServerFilePath.CollectParameterNames( refParameterNames );
      LocalFolderPath.CollectParameterNames( refParameterNames );
    }



    public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
    {
      ServerFilePath.ValidateProperties( res, "Server file path", true, parameters, FirstInput );
      // The local path is validated with the project as well as the parameters and first input.
      // The server path is validated without the project.
      LocalFolderPath.ValidateProperties( res, "Local folder path", true, Project, parameters, FirstInput, false );
    }




    public override string GetDescription( DataConnectorDefinition dataConnectorDefinition )
    {
      // The connector's Description is read here, so a null connector throws.
      return "Download file " + ServerFilePath.ToString( "[unnamed]", "server file path", false, string.Empty )
                         + " from Morph Server " + dataConnectorDefinition.Description;
    }



    public override void Read( XElement data )
    {
      ServerFilePath.Read( data.Element( "server-file-path" ) );
      LocalFolderPath.Read( data.Element( "local-folder-path" ) );
      FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>( data, "file-already-exists", FileExistsOption.Overwrite );
    }



    public override XElement Save( string name )
    {
      return new XElement( name,
                           ServerFilePath.Save( "server-file-path" ),
                           LocalFolderPath.Save( "local-folder-path" ),
                           XmlUtil.CreateAttribute( "file-already-exists", FileExistsOption )
                 );
    }



    public override MorphServerCommandBase Clone( MorphServerCommandAction action )
    {
      return new MorphServerCommandDownloadFile( action )
      {
        ServerFilePath = this.ServerFilePath.Clone(),
        LocalFolderPath = this.LocalFolderPath.Clone(),
        FileExistsOption = this.FileExistsOption
      };
    }



    public override void GenerateDocumentation( Step step )
    {
      Paragraph para = new Paragraph( "Download file " );
      ServerFilePath.AddAsPathToDocumentation( para, "server file path", string.Empty, false );
      para.AddText( " to local folder " );
      LocalFolderPath.AddToDocumentation( para, string.Empty, string.Empty );
      para.AddText( ":" );
      // This call uses the overload that takes only the option, unlike the other commands, which
      // also pass a condition phrase.
      para.Document( FileExistsOption );

      step.AddParagraph( para );
    }
  }





  /// <summary>
  /// Enables or disables a server task, chosen by Mode, and keeps an option for a task that is
  /// already in the requested state.
  /// </summary>
  [HelpTopic("morphservercommand-enabledisabletask")]
  [ActionCapability(ActionCapability.EnableOrDisableTask)]
  public class MorphServerCommandEnableDisableTask : MorphServerCommandBase
  {
    /// <summary>
    /// The task object is created at construction, so Read, Save and the Collect methods can call
    /// it before any task has been chosen.
    /// </summary>
    private MorphServerTask _task = new MorphServerTask();
    /// <summary>
    /// Mode and the option start at their enums' default values. Read falls back to Enable and
    /// Ignore when the "mode" and "option" attributes are missing.
    /// </summary>
    private MorphServerTaskEnableDisableMode _mode;
    private MorphServerTaskAlreadyEnabledDisabledOption _alreadyEnabledDisabledOption;



    public MorphServerCommandEnableDisableTask( MorphServerCommandAction action ) : base( action )
    {
    }



    public MorphServerTask Task
    {
      get { return _task; }
      set { _task = value; }
    }



    public MorphServerTaskEnableDisableMode Mode
    {
      get { return _mode; }
      set { _mode = value; }
    }



    public MorphServerTaskAlreadyEnabledDisabledOption TaskAlreadyEnabledDisabledOption
    {
      get { return _alreadyEnabledDisabledOption; }
      set { _alreadyEnabledDisabledOption = value; }
    }



    public override void CollectColumnNames( List<string> refColumnNames )
    {
      Task.CollectColumnNames( refColumnNames );
    }



    public override void CollectParameterNames( List<string> refParameterNames )
    {
      Task.CollectParameterNames( refParameterNames );
    }



    public override void ValidateProperties( ErrorCollection res, ParameterCollection parameters )
    {
      // Validation is handed entirely to the task, and the parameters collection is not passed on.
      Task.ValidateProperties( res );
    }



    public override string GetDescription( DataConnectorDefinition dataConnectorDefinition )
    {
      // The sentence starts with the text GetEnumDescription returns for Mode, then names the task
      // and the server. A null connector throws here.
      return $"{Mode.GetEnumDescription()} task {Task.ToDescriptionDocumentationString( "server file path" )} on Morph Server {dataConnectorDefinition.Description}";
    }



    public override void Read( XElement data )
    {
      this.Task.Read( data.Element( "task" ) );
      this.Mode = XmlUtil.GetXAttributeEnumValue<MorphServerTaskEnableDisableMode>( data, "mode", MorphServerTaskEnableDisableMode.Enable );
      // The option is stored under the plain attribute name "option", and Save must write that
      // same name.
      this.TaskAlreadyEnabledDisabledOption = XmlUtil.GetXAttributeEnumValue<MorphServerTaskAlreadyEnabledDisabledOption>( data, "option", MorphServerTaskAlreadyEnabledDisabledOption.Ignore );
    }



    public override XElement Save( string name )
    {
      return new XElement( name,
                           Task.Save( "task" ),
                           XmlUtil.CreateAttribute( "mode", Mode ),
                           XmlUtil.CreateAttribute( "option", TaskAlreadyEnabledDisabledOption )
                 );
    }



    public override MorphServerCommandBase Clone( MorphServerCommandAction action )
    {
      return new MorphServerCommandEnableDisableTask( action )
      {
        Task = this.Task.Clone(),
        Mode = this.Mode,
        TaskAlreadyEnabledDisabledOption = this.TaskAlreadyEnabledDisabledOption
      };
    }



    public override void GenerateDocumentation( Step step )
    {
      // The sentence is built in three steps: the mode text and task, then the current state, then
      // the option text in lower case.
      string docString = Mode.GetEnumDescription() + " task " + Task.ToDescriptionDocumentationString( "server file path" ) + " if it is currently";

      // The state named is the opposite of the mode. Enable gives "… if it is currently disabled
      // task <option text>:", and any other mode gives "enabled" instead.
      docString += Mode == MorphServerTaskEnableDisableMode.Enable ? " disabled" : " enabled";
      docString = docString + " task " + TaskAlreadyEnabledDisabledOption.GetEnumDescription().ToLower() + ":";

      step.AddParagraph( docString );
    }
  }
}
