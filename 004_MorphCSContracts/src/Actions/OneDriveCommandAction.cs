/*
 * Configures a single OneDrive operation chosen from fourteen command kinds. The constructor
 * builds one settings object per kind, each owned by this action, and the CommandType setter
 * points Command at the one that matches. Validation, description, parameter and column
 * collection, documentation and XML save all go through that active Command only. ReadOverride and
 * Clone depend on CommandType being assigned at the right moment, so that Command ends up
 * referring to the object that holds the loaded or cloned settings. DependencyKind,
 * CausesSideEffects and CollectPathDependencies are each derived from the current command type.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
	[DisplayName("OneDrive command")]
	[HelpTopic("onedrivecommand")]
	[MiniHelp("Perform a OneDrive command such as download or upload a file.")]
	[ActionCategory("Workflow", "App/Cloud")]
	public class OneDriveCommandAction : ActionBase, IActionWithDataConnector<OneDriveDataConnector>, IActionWithInitializableColumn,
		IActionWithPathDependencies, IActionWithCommands
	{
		/// <summary>
		/// Backing field for CommandType. DependencyKind and CollectPathDependencies read it
		/// directly, so assigning it without going through the setter would leave Command pointing
		/// at a different kind.
		/// </summary>
		private OneDriveCommandType commandType;

		/// <summary>
		/// Every command object is created up front, so switching the type later keeps each kind's
		/// settings. CommandType must be assigned after all of them exist, because its setter
		/// copies one of them into Command; choosing ListFiles here means Command is never null
		/// after construction.
		/// </summary>
		public OneDriveCommandAction() : base(1, 1)
		{
			CommandListFiles = new OneDriveCommandListFiles(this);
			CommandDownloadFile = new OneDriveCommandDownloadFile(this);
			CommandDownloadFiles = new OneDriveCommandDownloadFiles(this);
			CommandDownloadFolder = new OneDriveCommandDownloadFolder(this);
			CommandUploadFile = new OneDriveCommandUploadFile(this);
			CommandUploadFiles = new OneDriveCommandUploadFiles(this);
			CommandUploadFolder = new OneDriveCommandUploadFolder(this);
			CommandDeleteFile = new OneDriveCommandDeleteFile(this);
			CommandDeleteFiles = new OneDriveCommandDeleteFiles(this);
			CommandCreateFolder = new OneDriveCommandCreateFolder(this);
			CommandCopyFolder = new OneDriveCommandCopyFolder(this);
			CommandRenameFolder = new OneDriveCommandRenameFolder(this);
			CommandDeleteFolder = new OneDriveCommandDeleteFolder(this);
			CommandListFolders = new OneDriveCommandListFolders(this);
			CommandType = OneDriveCommandType.ListFiles;
			IsEdited = true;
		}

		/// <summary>
		/// Starts as an empty definition, so validation, Save and CollectParameterNames have an
		/// object to call even before any connector is chosen.
		/// </summary>
		private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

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

		public void SetDataConnectorReference(string name, bool isShared)
		{
			DataConnectorDefinition.SetReference(name, isShared);
		}

		/// <summary>
		/// Normally holds the same instance as one of the CommandXxx properties, as assigned by the
		/// CommandType setter. A change made through Command is therefore visible through the
		/// matching per-kind property.
		/// </summary>
		private OneDriveCommandBase command;

		public OneDriveCommandBase Command
		{
			get
			{
				return command;
			}

			set
			{
				command = value;
			}
		}

		/// <summary>
		/// The per-kind properties have private setters and are assigned only in the constructor
		/// and in Clone, where they are replaced with copies owned by the clone.
		/// </summary>
		private OneDriveCommandListFiles commandListFiles;

		public OneDriveCommandListFiles CommandListFiles
		{
			get
			{
				return commandListFiles;
			}

			private set
			{
				commandListFiles = value;
			}
		}

		private OneDriveCommandDownloadFile commandDownloadFile;

		public OneDriveCommandDownloadFile CommandDownloadFile
		{
			get
			{
				return commandDownloadFile;
			}

			private set
			{
				commandDownloadFile = value;
			}
		}

		private OneDriveCommandDownloadFiles commandDownloadFiles;

		public OneDriveCommandDownloadFiles CommandDownloadFiles
		{
			get
			{
				return commandDownloadFiles;
			}

			private set
			{
				commandDownloadFiles = value;
			}
		}
		
		private OneDriveCommandDownloadFolder commandDownloadFolder;

		public OneDriveCommandDownloadFolder CommandDownloadFolder
		{
			get
			{
				return commandDownloadFolder;
			}

			private set
			{
				commandDownloadFolder = value;
			}
		}
		
		private OneDriveCommandUploadFile commandUploadFile;

		public OneDriveCommandUploadFile CommandUploadFile
		{
			get
			{
				return commandUploadFile;
			}

			private set
			{
				commandUploadFile = value;
			}
		}

		private OneDriveCommandUploadFiles commandUploadFiles;

		public OneDriveCommandUploadFiles CommandUploadFiles
		{
			get
			{
				return commandUploadFiles;
			}

			private set
			{
				commandUploadFiles = value;
			}
		}

		private OneDriveCommandUploadFolder commandUploadFolder;

		public OneDriveCommandUploadFolder CommandUploadFolder
		{
			get
			{
				return commandUploadFolder;
			}

			private set
			{
				commandUploadFolder = value;
			}
		}

		private OneDriveCommandDeleteFile commandDeleteFile;

		public OneDriveCommandDeleteFile CommandDeleteFile
		{
			get
			{
				return commandDeleteFile;
			}

			private set
			{
				commandDeleteFile = value;
			}
		}

		private OneDriveCommandDeleteFiles commandDeleteFiles;

		public OneDriveCommandDeleteFiles CommandDeleteFiles
		{
			get
			{
				return commandDeleteFiles;
			}

			private set
			{
				commandDeleteFiles = value;
			}
		}

		private OneDriveCommandCreateFolder commandCreateFolder;

		public OneDriveCommandCreateFolder CommandCreateFolder
		{
			get
			{
				return commandCreateFolder;
			}

			private set
			{
				commandCreateFolder = value;
			}
		}

		private OneDriveCommandRenameFolder commandRenameFolder;

		public OneDriveCommandRenameFolder CommandRenameFolder
		{
			get
			{
				return commandRenameFolder;
			}

			private set
			{
				commandRenameFolder = value;
			}
		}

		private OneDriveCommandCopyFolder commandCopyFolder;

		public OneDriveCommandCopyFolder CommandCopyFolder
		{
			get
			{
				return commandCopyFolder;
			}

			private set
			{
				commandCopyFolder = value;
			}
		}

		private OneDriveCommandDeleteFolder commandDeleteFolder;

		public OneDriveCommandDeleteFolder CommandDeleteFolder
		{
			get
			{
				return commandDeleteFolder;
			}

			private set
			{
				commandDeleteFolder = value;
			}
		}
		
		private OneDriveCommandListFolders commandListFolders;

		public OneDriveCommandListFolders CommandListFolders
		{
			get
			{
				return commandListFolders;
			}

			private set
			{
				commandListFolders = value;
			}
		}

		/// <summary>
		/// Classifies the current command for dependency tracking. The list commands and the
		/// downloads read the remote side and are Inbound; the uploads read local files and are
		/// Outbound; deletes, create, rename and copy only change the remote side and are Command.
		/// For example, UploadFolder gives Outbound and DeleteFiles gives Command. An enum value
		/// missing from this switch throws.
		/// </summary>
		public DependencyKind DependencyKind
		{
			get
			{
				switch (commandType)
				{
					case OneDriveCommandType.ListFiles:
						// this operation only reads the remote summary
						return DependencyKind.Inbound;
					case OneDriveCommandType.DownloadFile:
						// this operation only reads the remote file, but writes the local file
						return DependencyKind.Inbound;
					case OneDriveCommandType.DownloadFiles:
						// this operation only read the remote files, but writes the local files
						return DependencyKind.Inbound;
					case OneDriveCommandType.DownloadFolder:
						// this operation only read the remote files, but writes the local files
						return DependencyKind.Inbound;
					case OneDriveCommandType.UploadFile:
						// this operation only reads the local file
						return DependencyKind.Outbound;
					case OneDriveCommandType.UploadFiles:
						// this operation only reads the local files
						return DependencyKind.Outbound;
					case OneDriveCommandType.UploadFolder:
						// this operation only reads the local files
						return DependencyKind.Outbound;
					case OneDriveCommandType.DeleteFile:
						// this operation only deletes the remote file
						return DependencyKind.Command;
					case OneDriveCommandType.DeleteFiles:
						// this operation only deletes the remote files
						return DependencyKind.Command;
					case OneDriveCommandType.CreateFolder:
						// this operation create the remote folder
						return DependencyKind.Command;
					case OneDriveCommandType.RenameFolder:
						// this operation renames the remote folder
						return DependencyKind.Command;
					case OneDriveCommandType.CopyFolder:
						// this operation copies the remote folder
						return DependencyKind.Command;
					case OneDriveCommandType.DeleteFolder:
						// this operation delete the remote folder
						return DependencyKind.Command;
					case OneDriveCommandType.ListFolders:
						// this operation only reads the remote folders summaries
						return DependencyKind.Inbound;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Fills in the file-list column only for the three multi-file commands, and only when that
		/// column is still empty, so a name the user has chosen is never overwritten. All three are
		/// initialized whatever the current command type is.
		/// </summary>
		public void InitializeColumnName(string columnName)
		{
			if (string.IsNullOrEmpty(CommandDownloadFiles.FileListColumnName)) { CommandDownloadFiles.FileListColumnName = columnName; }
			if (string.IsNullOrEmpty(CommandUploadFiles.FileListColumnName)) { CommandUploadFiles.FileListColumnName = columnName; }
			if (string.IsNullOrEmpty(CommandDeleteFiles.FileListColumnName)) { CommandDeleteFiles.FileListColumnName = columnName; }
		}

		/// <summary>
		/// The connector is checked against the cloud-storage connector kind. After that, only the
		/// active command's properties are validated; settings on the other kinds are ignored.
		/// </summary>
		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			DataConnectorDefinition.ValidateProperties(res, Module.Parameters, DataConnectors.DataConnectorKindUtil.DataConnectorKindNameCloudStorage);
			Command.ValidateProperties(res, Module.Parameters);
		}

		/// <summary>
		/// Returns null while properties are invalid, so the active command is asked for a
		/// description only when its settings have passed validation.
		/// </summary>
		public override string Description
		{
			get
			{
				return ArePropertiesValid ? Command.GetDescription() : null;
			}
		}

		/// <summary>
		/// Only ListFiles and ListFolders are free of side effects. Downloads count as having side
		/// effects even though DependencyKind marks them Inbound, because they write local files.
		/// </summary>
		public override bool CausesSideEffects
		{
			get
			{
				return !HelperUtil.IsOneOf(CommandType, OneDriveCommandType.ListFiles,
					OneDriveCommandType.ListFolders);
			}
		}

		/// <summary>
		/// Parameter references are gathered from the connector definition and from the active
		/// command only, into the shared RefParameterNames collection.
		/// </summary>
		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			Command.CollectParameterNames(RefParameterNames);
		}

		/// <summary>
		/// Only the single-file transfers report a path. DownloadFile joins the local folder with
		/// the remote file path as a Write dependency; UploadFile reports its local file as a Read.
		/// Every other kind, including the multi-file and folder transfers, returns an empty array.
		/// </summary>
		public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
		{
			switch (commandType)
			{
				case OneDriveCommandType.DownloadFile:
					return new [] { PathInfo.Combined(CommandDownloadFile.LocalFolderPath, CommandDownloadFile.RemoteFilePath, Project, parameters, 
						FirstInput, DependencyKind.Write, false) };

				case OneDriveCommandType.UploadFile:
					return new [] { PathInfo.FromTypifiedPath(CommandUploadFile.LocalFilePath, Project, parameters, FirstInput, false, DependencyKind.Read) };

				default:
					return new PathInfo[] {};
			}
		}

		public override void CollectColumnNames()
		{
			Command.CollectColumnNames(RefColumnNames);
		}

		/// <summary>
		/// The order matters: CommandType is set first so that its setter points Command at the
		/// matching object before the options element is read into it. A missing command attribute
		/// falls back to ListFiles, and the other kinds keep their constructor defaults.
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			DataConnectorDefinition.Read(data.Element(XNamesAction.DataConnector));
			CommandType = XmlUtil.GetXAttributeEnumValue<OneDriveCommandType>(data, XNamesAction.Command, OneDriveCommandType.ListFiles);
			Command.Read(data.Element(XNamesAction.Options));
		}

		/// <summary>
		/// Only the active command's options are written, so settings left on the other command
		/// kinds are not kept after a save and reload.
		/// </summary>
		public override XElement Save(string name)
		{
			var res = base.Save(name);
			res.Add(DataConnectorDefinition.Save(XNamesAction.DataConnector));
			res.Add(XmlUtil.CreateAttribute(XNamesAction.Command, CommandType));
			res.Add(Command.Save(XNamesAction.Options));
			return res;
		}

		/// <summary>
		/// Each command is copied with the clone as its owner. CommandType is assigned last so that
		/// its setter points res.Command at the cloned object of the current kind rather than at an
		/// object that was replaced.
		/// </summary>
		public override ActionBase Clone()
		{
			var res = base.Clone<OneDriveCommandAction>();
			res.DataConnectorDefinition = DataConnectorDefinition.Clone();
			res.CommandListFiles = (OneDriveCommandListFiles)CommandListFiles.Clone(res);
			res.CommandDownloadFile = (OneDriveCommandDownloadFile)CommandDownloadFile.Clone(res);
			res.CommandDownloadFiles = (OneDriveCommandDownloadFiles)CommandDownloadFiles.Clone(res);
			res.CommandDownloadFolder = (OneDriveCommandDownloadFolder)CommandDownloadFolder.Clone(res);
			res.CommandUploadFile = (OneDriveCommandUploadFile)CommandUploadFile.Clone(res);
			res.CommandUploadFiles = (OneDriveCommandUploadFiles)CommandUploadFiles.Clone(res);
			res.CommandUploadFolder = (OneDriveCommandUploadFolder)CommandUploadFolder.Clone(res);
			res.CommandDeleteFile = (OneDriveCommandDeleteFile)CommandDeleteFile.Clone(res);
			res.CommandDeleteFiles = (OneDriveCommandDeleteFiles)CommandDeleteFiles.Clone(res);
			res.CommandCreateFolder = (OneDriveCommandCreateFolder)CommandCreateFolder.Clone(res);
			res.CommandRenameFolder = (OneDriveCommandRenameFolder)CommandRenameFolder.Clone(res);
			res.CommandCopyFolder = (OneDriveCommandCopyFolder)CommandCopyFolder.Clone(res);
			res.CommandDeleteFolder = (OneDriveCommandDeleteFolder)CommandDeleteFolder.Clone(res);
			res.CommandListFolders = (OneDriveCommandListFolders)CommandListFolders.Clone(res);
			res.CommandType = CommandType;
			return res;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			Command.GenerateDocumentation(step, Project);
		}

		/// <summary>
		/// The setter stores the type and then selects the matching per-kind object. For a value
		/// not handled by the switch, commandType changes but Command keeps its previous object.
		/// </summary>
		public OneDriveCommandType CommandType
		{
			get
			{
				return commandType;
			}

			set
			{
				commandType = value;
				switch (commandType)
				{
					case OneDriveCommandType.ListFiles:
						Command = CommandListFiles;
						break;
					case OneDriveCommandType.DownloadFile:
						Command = CommandDownloadFile;
						break;
					case OneDriveCommandType.DownloadFiles:
						Command = CommandDownloadFiles;
						break;
					case OneDriveCommandType.DownloadFolder:
						Command = CommandDownloadFolder;
						break;
					case OneDriveCommandType.UploadFile:
						Command = CommandUploadFile;
						break;
					case OneDriveCommandType.UploadFiles:
						Command = CommandUploadFiles;
						break;
					case OneDriveCommandType.UploadFolder:
						Command = CommandUploadFolder;
						break;
					case OneDriveCommandType.DeleteFile:
						Command = CommandDeleteFile;
						break;
					case OneDriveCommandType.DeleteFiles:
						Command = CommandDeleteFiles;
						break;
					case OneDriveCommandType.CreateFolder:
						Command = CommandCreateFolder;
						break;
					case OneDriveCommandType.RenameFolder:
						Command = CommandRenameFolder;
						break;
					case OneDriveCommandType.CopyFolder:
						Command = CommandCopyFolder;
						break;
					case OneDriveCommandType.DeleteFolder:
						Command = CommandDeleteFolder;
						break;
					case OneDriveCommandType.ListFolders:
						Command = CommandListFolders;
						break;				
				}
			}
		}

		/// <summary>
		/// Maps a command class to its enum value and applies it through the CommandType setter. An
		/// unknown class throws inside GetCommandType before any state is changed.
		/// </summary>
		public void SetCommand(Type commandType)
		{
			CommandType = GetCommandType(commandType);
		}

		/// <summary>
		/// The display name is the enum value's description, looked up through EnumUtil.
		/// </summary>
		public string GetCommandDisplayName(Type commandType)
		{
			return EnumUtil.GetEnumDescription(GetCommandType(commandType));
		}

		/// <summary>
		/// Matches on exact type equality, so a subclass of a command class is not recognized. For
		/// example, typeof(OneDriveCommandUploadFiles) gives UploadFiles, and any other type throws
		/// ArgumentException.
		/// </summary>
		public static OneDriveCommandType GetCommandType(Type commandType)
		{
			if (commandType == typeof(OneDriveCommandListFiles))
			{
				return OneDriveCommandType.ListFiles;
			}
			
			if (commandType == typeof(OneDriveCommandDownloadFile))
			{
				return OneDriveCommandType.DownloadFile;
			}
			
			if (commandType == typeof(OneDriveCommandDownloadFiles))
			{
				return OneDriveCommandType.DownloadFiles;
			}
			
			if (commandType == typeof(OneDriveCommandDownloadFolder))
			{
				return OneDriveCommandType.DownloadFolder;
			}
			
			if (commandType == typeof(OneDriveCommandUploadFile))
			{
				return OneDriveCommandType.UploadFile;
			}
			
			if (commandType == typeof(OneDriveCommandUploadFiles))
			{
				return OneDriveCommandType.UploadFiles;
			}
			
			if (commandType == typeof(OneDriveCommandUploadFolder))
			{
				return OneDriveCommandType.UploadFolder;
			}
			
			if (commandType == typeof(OneDriveCommandDeleteFile))
			{
				return OneDriveCommandType.DeleteFile;
			}
			
			if (commandType == typeof(OneDriveCommandDeleteFiles))
			{
				return OneDriveCommandType.DeleteFiles;
			}
			
			if (commandType == typeof(OneDriveCommandCreateFolder))
			{
				return OneDriveCommandType.CreateFolder;
			}
			
			if (commandType == typeof(OneDriveCommandRenameFolder))
			{
				return OneDriveCommandType.RenameFolder;
			}
			
			if (commandType == typeof(OneDriveCommandCopyFolder))
			{
				return OneDriveCommandType.CopyFolder;
			}
			
			if (commandType == typeof(OneDriveCommandDeleteFolder))
			{
				return OneDriveCommandType.DeleteFolder;
			}
			
			if (commandType == typeof(OneDriveCommandListFolders))
			{
				return OneDriveCommandType.ListFolders;
			}

			throw new ArgumentException("Unexpected OneDrive command type");
		}
	}
}
