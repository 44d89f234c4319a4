/*
 * Holds one settings object for each Azure Blob Storage command and lets CommandType choose which
 * one is active, exposing it through Command. Each command object is created with this action as
 * its owner, and the objects stay alive side by side, so switching the type keeps the settings of
 * the others in memory. Validation, description, parameter and column collection, documentation
 * and persistence pass through to the active Command, plus the data connector definition where it
 * applies. CommandType must be assigned after the command objects exist, because its setter copies
 * one of them into Command; ReadOverride and Clone both rely on that order.
 */
using System;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using MiniHelpAttribute = Morph.CSContracts.Attributes.MiniHelpAttribute;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Perform an Azure Storage command.
/// </summary>
[DisplayName("Azure Blob Storage command")]
[HelpTopic("azureblobstoragecommand")]
[MiniHelp("Perform an Azure Storage command.")]
[ActionCategory("Workflow", "App/Cloud")]
[UiOwner(CodeOwners.Prileren_Zaltezo)]
[LogicOwner(CodeOwners.Prileren_Zaltezo)]
public class AzureBlobStorageCommandAction : ActionBase, IActionWithDataConnector<AzureBlobStorageDataConnector>,
	IActionWithInitializableColumn, IActionWithPathDependencies, IActionWithCommands
{
	/// <summary>
	/// Starts as a fresh instance, so a new action can validate and save its connector before any
	/// reference is set.
	/// </summary>
	private DataConnectorDefinition mDataConnectorDefinition = new DataConnectorDefinition();
	/// <summary>
	/// mCommandType and mCommand are meant to move together; the CommandType setter is the place
	/// that assigns both.
	/// </summary>
	private AzureBlobStorageCommandType mCommandType;
	private AzureBlobStorageCommandBase mCommand;
	/// <summary>
	/// One field per command kind; only the instance picked by CommandType is used for validation,
	/// saving and documentation.
	/// </summary>
	private AzureBlobStorageCommandListFiles mCommandListFiles;
	private AzureBlobStorageCommandDownloadFile mCommandDownloadFile;
	private AzureBlobStorageCommandDownloadFiles mCommandDownloadFiles;
	private AzureBlobStorageCommandDownloadFolder mCommandDownloadFolder;
	private AzureBlobStorageCommandUploadFile mCommandUploadFile;
	private AzureBlobStorageCommandUploadFiles mCommandUploadFiles;
	private AzureBlobStorageCommandUploadFolder mCommandUploadFolder;
	private AzureBlobStorageCommandDeleteFile mCommandDeleteFile;
	private AzureBlobStorageCommandDeleteFiles mCommandDeleteFiles;
	private AzureBlobStorageCommandListFolders mCommandListFolders;
	private AzureBlobStorageCommandCreateFolder mCommandCreateFolder;
	private AzureBlobStorageCommandCopyFolder mCommandCopyFolder;
	private AzureBlobStorageCommandDeleteFolder mCommandDeleteFolder;

	/// <summary>
	/// Constructor.
	/// </summary>
	public AzureBlobStorageCommandAction() : base(1, 1)
	{
		// All command objects are built here with this action as owner before CommandType is set
		// below; otherwise the setter would copy a null property into Command.
		CommandListFiles = new AzureBlobStorageCommandListFiles(this);
		CommandDownloadFile = new AzureBlobStorageCommandDownloadFile(this);
		CommandDownloadFiles = new AzureBlobStorageCommandDownloadFiles(this);
		CommandDownloadFolder = new AzureBlobStorageCommandDownloadFolder(this);
		CommandUploadFile = new AzureBlobStorageCommandUploadFile(this);
		CommandUploadFiles = new AzureBlobStorageCommandUploadFiles(this);
		CommandUploadFolder = new AzureBlobStorageCommandUploadFolder(this);
		CommandDeleteFile = new AzureBlobStorageCommandDeleteFile(this);
		CommandDeleteFiles = new AzureBlobStorageCommandDeleteFiles(this);
		CommandListFolders = new AzureBlobStorageCommandListFolders(this);
		CommandCreateFolder = new AzureBlobStorageCommandCreateFolder(this);
		CommandCopyFolder = new AzureBlobStorageCommandCopyFolder(this);
		CommandDeleteFolder = new AzureBlobStorageCommandDeleteFolder(this);

		// ListFiles is the starting command, matching the default ReadOverride uses when the
		// attribute is absent.
		CommandType = AzureBlobStorageCommandType.ListFiles;
	}

	/// <summary>
	/// The data connector definition.
	/// </summary>
	public DataConnectorDefinition DataConnectorDefinition
	{
		get => mDataConnectorDefinition;
		set => mDataConnectorDefinition = value;
	}

	/// <summary>
	/// See <see cref="Morph.CSContracts.DataConnectors.IActionWithDataConnector.SetDataConnectorReference"/>.
	/// </summary>
	public void SetDataConnectorReference(string name, bool isShared)
	{
		// The name and shared flag are passed on to the connector definition, which stores the
		// reference.
		DataConnectorDefinition.SetReference(name, isShared);
	}

	/// <summary>
	/// The selected command.
	/// </summary>
	public AzureBlobStorageCommandBase Command
	{
		get => mCommand;
		set => mCommand = value;
	}

	/// <summary>
	/// A list of files on the server, matching a pattern.
	/// </summary>
	public AzureBlobStorageCommandListFiles CommandListFiles
	{
		get => mCommandListFiles;
		// The private setter limits replacement to the constructor and Clone, so callers can
		// change settings but not swap out the instance the setter selects from.
		private set => mCommandListFiles = value;
	}

	/// <summary>
	/// A file located on the server is retrieved and stored on the local file system.
	/// </summary>
	public AzureBlobStorageCommandDownloadFile CommandDownloadFile
	{
		get => mCommandDownloadFile;
		private set => mCommandDownloadFile = value;
	}

	/// <summary>
	/// A list of files located on the server are retrieved and stored on the local file system.
	/// </summary>
	public AzureBlobStorageCommandDownloadFiles CommandDownloadFiles
	{
		get => mCommandDownloadFiles;
		private set => mCommandDownloadFiles = value;
	}

	/// <summary>
	/// A folder located on the server is retrieved and stored on the local file system.
	/// </summary>
	public AzureBlobStorageCommandDownloadFolder CommandDownloadFolder
	{
		get => mCommandDownloadFolder;
		private set => mCommandDownloadFolder = value;
	}

	/// <summary>
	/// A file located on the local file system is uploaded.
	/// </summary>
	public AzureBlobStorageCommandUploadFile CommandUploadFile
	{
		get => mCommandUploadFile;
		private set => mCommandUploadFile = value;
	}

	/// <summary>
	/// List of files located on the local file system is uploaded.
	/// </summary>
	public AzureBlobStorageCommandUploadFiles CommandUploadFiles
	{
		get => mCommandUploadFiles;
		private set => mCommandUploadFiles = value;
	}

	/// <summary>
	/// A folder located on the local file system is uploaded.
	/// </summary>
	public AzureBlobStorageCommandUploadFolder CommandUploadFolder
	{
		get => mCommandUploadFolder;
		private set => mCommandUploadFolder = value;
	}

	/// <summary>
	/// A file located on the server is deleted.
	/// </summary>
	public AzureBlobStorageCommandDeleteFile CommandDeleteFile
	{
		get => mCommandDeleteFile;
		private set => mCommandDeleteFile = value;
	}

	/// <summary>
	/// A list of files located on the server are deleted.
	/// </summary>
	public AzureBlobStorageCommandDeleteFiles CommandDeleteFiles
	{
		get => mCommandDeleteFiles;
		private set => mCommandDeleteFiles = value;
	}

	/// <summary>
	/// The command for listing folders.
	/// </summary>
	public AzureBlobStorageCommandListFolders CommandListFolders
	{
		get => mCommandListFolders;
		private set => mCommandListFolders = value;
	}

	/// <summary>
	/// The command for creating folders.
	/// </summary>
	public AzureBlobStorageCommandCreateFolder CommandCreateFolder
	{
		get => mCommandCreateFolder;
		private set => mCommandCreateFolder = value;
	}

	/// <summary>
	/// The command for copying folders.
	/// </summary>
	public AzureBlobStorageCommandCopyFolder CommandCopyFolder
	{
		get => mCommandCopyFolder;
		private set => mCommandCopyFolder = value;
	}

	/// <summary>
	/// The command for deleting folders.
	/// </summary>
	public AzureBlobStorageCommandDeleteFolder CommandDeleteFolder
	{
		get => mCommandDeleteFolder;
		private set => mCommandDeleteFolder = value;
	}

	/// <summary>
	/// See <see cref="IActionWithPathDependencies.DependencyKind"/>.
	/// </summary>
	public DependencyKind DependencyKind
	{
		get
		{
			// Listing and download commands map to Inbound, upload commands to Outbound, and
			// delete, create-folder and copy-folder to Command. A new command type needs a case
			// here as well as in the constructor, Clone, the CommandType setter and
			// GetCommandType, or this getter throws ArgumentOutOfRangeException.
			switch (CommandType)
			{
				case AzureBlobStorageCommandType.ListFiles:
					return DependencyKind.Inbound;
				case AzureBlobStorageCommandType.DownloadFile:
					return DependencyKind.Inbound;
				case AzureBlobStorageCommandType.DownloadFiles:
					return DependencyKind.Inbound;
				case AzureBlobStorageCommandType.DownloadFolder:
					return DependencyKind.Inbound;
				case AzureBlobStorageCommandType.UploadFile:
					return DependencyKind.Outbound;
				case AzureBlobStorageCommandType.UploadFiles:
					return DependencyKind.Outbound;
				case AzureBlobStorageCommandType.UploadFolder:
					return DependencyKind.Outbound;
				case AzureBlobStorageCommandType.DeleteFile:
					return DependencyKind.Command;
				case AzureBlobStorageCommandType.DeleteFiles:
					return DependencyKind.Command;
				case AzureBlobStorageCommandType.ListFolders:
					return DependencyKind.Inbound;
				case AzureBlobStorageCommandType.CreateFolder:
					return DependencyKind.Command;
				case AzureBlobStorageCommandType.CopyFolder:
					return DependencyKind.Command;
				case AzureBlobStorageCommandType.DeleteFolder:
					return DependencyKind.Command;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// See <see cref="IActionWithInitializableColumn"/>.
	/// </summary>
	public void InitializeColumnName(string columnName)
	{
		// Store the column name into the commands that use columns

		if (String.IsNullOrEmpty(CommandDownloadFiles.FileListColumnName)) CommandDownloadFiles.FileListColumnName = columnName;
		// Each of the three file-list commands is filled only when its column name is null or
		// empty. For example, if DownloadFiles already uses "Paths" and columnName is "File",
		// DownloadFiles keeps "Paths" while empty ones receive "File".
		if (String.IsNullOrEmpty(CommandUploadFiles.FileListColumnName)) CommandUploadFiles.FileListColumnName = columnName;
		if (String.IsNullOrEmpty(CommandDeleteFiles.FileListColumnName)) CommandDeleteFiles.FileListColumnName = columnName;
	}

	/// <summary>
	/// See <see cref="ActionBase.ValidatePropertiesOverride"/>.
	/// </summary>
	protected override void ValidatePropertiesOverride(ErrorCollection res)
	{
		// The connector is checked against the module parameters, then only the active command is
		// validated; settings kept in inactive commands produce no errors.
		DataConnectorDefinition.ValidateProperties(res, Module.Parameters, StringVariables.StringVariables.VarOtherAction);
		Command.ValidateProperties(res, Module.Parameters);
	}

	/// <summary>
	/// See <see cref="ActionBase.Description"/>.
	/// </summary>
	public override string Description
	{
		get
		{
			// Returns null while properties are invalid, so GetDescription is only asked of a
			// command that passed validation.
			if (!ArePropertiesValid) return null;

			// ReSharper disable once ConvertIfStatementToReturnStatement
			return Command.GetDescription();
		}
	}

	/// <summary>
	/// See <see cref="ActionBase.CausesSideEffects"/>.
	/// </summary>
	public override bool CausesSideEffects
	{
		get
		{
			// Only ListFiles and ListFolders count as free of side effects; downloads, uploads,
			// deletes, folder creation and copying all return true.
			return !HelperUtil.IsOneOf(CommandType, AzureBlobStorageCommandType.ListFiles, AzureBlobStorageCommandType.ListFolders);
		}
	}

	/// <summary>
	/// See <see cref="ActionBase.CollectParameterNames"/>.
	/// </summary>
	public override void CollectParameterNames()
	{
		// The connector's parameter names are gathered first, then those of the active command
		// only, into the same RefParameterNames collection.
		DataConnectorDefinition.CollectParameterNames(RefParameterNames);
		Command.CollectParameterNames(RefParameterNames);
	}

	/// <summary>
	/// See <see cref="IActionWithPathDependencies"/>.
	/// </summary>
	public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
	{
		// Only single-file transfers report local path dependencies: DownloadFile combines its
		// local folder with the remote file path as a Write dependency, and UploadFile reports its
		// local file as Read. Every other command, including the multi-file and folder variants,
		// yields an empty array.
		switch (CommandType)
		{
			case AzureBlobStorageCommandType.DownloadFile:
				return new[]{ PathInfo.Combined(CommandDownloadFile.LocalFolderPath, CommandDownloadFile.RemoteFilePath, Project, parameters, FirstInput, DependencyKind.Write, false) };
			case AzureBlobStorageCommandType.UploadFile:
				return new[]{ PathInfo.FromTypifiedPath(CommandUploadFile.LocalFilePath, Project, parameters, FirstInput, false, DependencyKind.Read) };
			default:
				return Array.Empty<PathInfo>();
		}
	}

	/// <summary>
	/// See <see cref="ActionBase.CollectColumnNames"/>.
	/// </summary>
	public override void CollectColumnNames()
	{
		// Only the active command adds column names, so columns named in inactive commands are not
		// reported.
		Command.CollectColumnNames(RefColumnNames);
	}

	/// <summary>
	/// See <see cref="ActionBase.ReadOverride"/>.
	/// </summary>
	public override void ReadOverride(System.Xml.Linq.XElement data)
	{
		// Order matters: the command type is read before the details so the setter has already
		// pointed Command at the right instance, and Command.Read fills that instance. A missing
		// type attribute falls back to ListFiles.
		DataConnectorDefinition.Read(data.Element(XmlTags.XMLTAG_StorageDataConnectorDefinition));
		CommandType = data.GetXAttributeEnumValue(XmlTags.XMLATTR_LoginMode,AzureBlobStorageCommandType.ListFiles);
		Command.Read(data.Element(XmlTags.XMLTAG_CommandDetails));
	}

	/// <summary>
	/// See <see cref="ActionBase.Save"/>.
	/// </summary>
	public override System.Xml.Linq.XElement Save(string name)
	{
		// Mirrors ReadOverride, with the command type written under XMLATTR_LoginMode, the same
		// attribute ReadOverride reads. Only the active command's details are written, so settings
		// held by other command objects do not survive a save and reload.
		System.Xml.Linq.XElement data = base.Save(name);
		data.Add(DataConnectorDefinition.Save(XmlTags.XMLTAG_StorageDataConnectorDefinition));
		data.Add(XmlUtil.CreateAttribute(XmlTags.XMLATTR_LoginMode, CommandType));
		data.Add(Command.Save(XmlTags.XMLTAG_CommandDetails));
		return data;
	}

	/// <summary>
	/// See <see cref="ActionBase.Clone"/>.
	/// </summary>
	public override ActionBase Clone()
	{
		// Clone<T> from the base class produces the copy; the connector and each command are then
		// cloned onto it.
		AzureBlobStorageCommandAction res = Clone<AzureBlobStorageCommandAction>();
		res.DataConnectorDefinition = DataConnectorDefinition.Clone();
		// Each command is cloned with res as the owner argument, so the copies are tied to the new
		// action rather than to this one.
		res.CommandListFiles = (AzureBlobStorageCommandListFiles) CommandListFiles.Clone(res);
		res.CommandDownloadFile = (AzureBlobStorageCommandDownloadFile) CommandDownloadFile.Clone(res);
		res.CommandDownloadFiles = (AzureBlobStorageCommandDownloadFiles) CommandDownloadFiles.Clone(res);
		res.CommandDownloadFolder = (AzureBlobStorageCommandDownloadFolder) CommandDownloadFolder.Clone(res);
		res.CommandUploadFile = (AzureBlobStorageCommandUploadFile) CommandUploadFile.Clone(res);
		res.CommandUploadFiles = (AzureBlobStorageCommandUploadFiles) CommandUploadFiles.Clone(res);
		res.CommandUploadFolder = (AzureBlobStorageCommandUploadFolder) CommandUploadFolder.Clone(res);
		res.CommandDeleteFile = (AzureBlobStorageCommandDeleteFile) CommandDeleteFile.Clone(res);
		res.CommandDeleteFiles = (AzureBlobStorageCommandDeleteFiles) CommandDeleteFiles.Clone(res);
		res.CommandListFolders = (AzureBlobStorageCommandListFolders) CommandListFolders.Clone(res);
		res.CommandCreateFolder = (AzureBlobStorageCommandCreateFolder) CommandCreateFolder.Clone(res);
		res.CommandCopyFolder = (AzureBlobStorageCommandCopyFolder) CommandCopyFolder.Clone(res);
		res.CommandDeleteFolder = (AzureBlobStorageCommandDeleteFolder) CommandDeleteFolder.Clone(res);

		// CommandType is assigned last so its setter makes res.Command one of res's own cloned
		// commands.
		res.CommandType = CommandType;
		return res;
	}

	/// <summary>
	/// See <see cref="ActionBase.GenerateDocumentation"/>.
	/// </summary>
	public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
	{
		// Documentation is produced by the active command, using the project and the shared data
		// connectors.
		Command.GenerateDocumentation(step, Project, sharedDataConnectors);
	}

	/// <summary>
	/// The type of command to execute.
	/// </summary>
	public AzureBlobStorageCommandType CommandType
	{
		get => mCommandType;
		set
		{
			// The stored value is set first, then the matching command instance becomes Command;
			// the selected instance keeps whatever settings it already had.
			mCommandType = value;
			switch (mCommandType)
			{
				case AzureBlobStorageCommandType.ListFiles: Command = CommandListFiles; break;
				case AzureBlobStorageCommandType.DownloadFile: Command = CommandDownloadFile; break;
				case AzureBlobStorageCommandType.DownloadFiles: Command = CommandDownloadFiles; break;
				case AzureBlobStorageCommandType.DownloadFolder: Command = CommandDownloadFolder; break;
				case AzureBlobStorageCommandType.UploadFile: Command = CommandUploadFile; break;
				case AzureBlobStorageCommandType.UploadFiles: Command = CommandUploadFiles; break;
				case AzureBlobStorageCommandType.UploadFolder: Command = CommandUploadFolder; break;
				case AzureBlobStorageCommandType.DeleteFile: Command = CommandDeleteFile; break;
				case AzureBlobStorageCommandType.DeleteFiles: Command = CommandDeleteFiles; break;
				case AzureBlobStorageCommandType.ListFolders: Command = CommandListFolders; break;
				case AzureBlobStorageCommandType.CreateFolder: Command = CommandCreateFolder; break;
				case AzureBlobStorageCommandType.CopyFolder: Command = CommandCopyFolder; break;
				case AzureBlobStorageCommandType.DeleteFolder: Command = CommandDeleteFolder; break;
			}
		}
	}

	/// <summary>
	/// See <see cref="IActionWithCommands.SetCommand"/>.
	/// </summary>
	public void SetCommand(Type commandType)
	{
		// The Type is turned into an enum value before anything changes; an unknown type throws
		// from GetCommandType and leaves the current command selected.
		CommandType = GetCommandType(commandType);
	}

	/// <summary>
	/// See <see cref="IActionWithCommands.GetCommandDisplayName"/>.
	/// </summary>
	public string GetCommandDisplayName(Type commandType)
	{
		// The display name is the description of the matching enum value, so an unknown type
		// throws here too.
		return GetCommandType(commandType).GetEnumDescription();
	}

	/// <summary>
	/// Find the corresponding value of <see cref="AzureBlobStorageCommandType"/> based on the type of the command.
	/// </summary>
	public static AzureBlobStorageCommandType GetCommandType(Type commandType)
	{
		// Each check compares for exact type equality, so a subclass of a command class does not
		// match. For example, typeof(AzureBlobStorageCommandUploadFiles) returns UploadFiles.
		if (commandType == typeof (AzureBlobStorageCommandListFiles)) return AzureBlobStorageCommandType.ListFiles;
		if (commandType == typeof (AzureBlobStorageCommandDownloadFile)) return AzureBlobStorageCommandType.DownloadFile;
		if (commandType == typeof (AzureBlobStorageCommandDownloadFiles)) return AzureBlobStorageCommandType.DownloadFiles;
		if (commandType == typeof (AzureBlobStorageCommandDownloadFolder)) return AzureBlobStorageCommandType.DownloadFolder;
		if (commandType == typeof (AzureBlobStorageCommandUploadFile)) return AzureBlobStorageCommandType.UploadFile;
		if (commandType == typeof (AzureBlobStorageCommandUploadFiles)) return AzureBlobStorageCommandType.UploadFiles;
		if (commandType == typeof (AzureBlobStorageCommandUploadFolder)) return AzureBlobStorageCommandType.UploadFolder;
		if (commandType == typeof (AzureBlobStorageCommandDeleteFile)) return AzureBlobStorageCommandType.DeleteFile;
		if (commandType == typeof (AzureBlobStorageCommandDeleteFiles)) return AzureBlobStorageCommandType.DeleteFiles;
		if (commandType == typeof (AzureBlobStorageCommandListFolders)) return AzureBlobStorageCommandType.ListFolders;
		if (commandType == typeof (AzureBlobStorageCommandCreateFolder)) return AzureBlobStorageCommandType.CreateFolder;
		if (commandType == typeof (AzureBlobStorageCommandCopyFolder)) return AzureBlobStorageCommandType.CopyFolder;
		if (commandType == typeof (AzureBlobStorageCommandDeleteFolder)) return AzureBlobStorageCommandType.DeleteFolder;
		// A null argument fails every comparison and reaches this line; string concatenation turns
		// null into an empty string, giving "The command [] is unknown."
		throw new ArgumentException("The command [" + commandType + "] is unknown.");
	}
}
