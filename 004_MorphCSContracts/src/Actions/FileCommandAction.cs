/*
 * Holds one instance of every file command kind and uses CommandType to point Command at the one
 * that is active. Validation, description, parameter and column collection, documentation and
 * saving all go through Command, so they act only on the selected command. CollectPathDependencies
 * switches on the stored command type to report which paths the selected command acts on and which
 * it writes. Reading sets the command type before it reads the command element, so the XML fills
 * the right instance. Cloning copies all thirteen command instances and binds each copy to the new
 * action.
 */
using System;
using System.IO;
using System.Xml.Linq;

using Morph.DataServices;

using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;


namespace Morph.CSContracts.Actions
{
	[DisplayName("File command")]
	[HelpTopic("filecommand")]
	[MiniHelp("Perform a file operation such as file copying, moving, deleting, or unzipping.")]
	[ActionCategory("Workflow", "External")]
	[SystemAttribute(KnownSystem.LocalFileSystem)]
	public class FileCommandAction : ActionBase, IActionWithInitializableColumn, IActionWithPathDependencies, IActionWithCommands
	{
		/// <summary>
		/// Stays in step with command through the CommandType setter. CollectPathDependencies
		/// switches on this field directly.
		/// </summary>
		private FileCommandType commandType;
		/// <summary>
		/// The active command, always one of the instances held in the fields below once the
		/// constructor has run.
		/// </summary>
		private FileCommandBase command;
		/// <summary>
		/// Each command instance is created once, owned by this action, and kept when the type
		/// changes, so settings of an unselected command survive switching away and back.
		/// </summary>
		private FileCommandCopyMoveFile commandCopyMove;
		private FileCommandCopyMoveFiles commandCopyMoveFiles;
		private FileCommandRenameFile commandRename;
		private FileCommandRenameFiles commandRenameFiles;
		private FileCommandDeleteFile commandDelete;
		private FileCommandDeleteFiles commandDeleteFiles;
		private FileCommandCreateFolder commandCreateFolder;
		private FileCommandCleanFolder commandCleanFolder;
		private FileCommandDeleteFolder commandDeleteFolder;
		private FileCommandZipFile commandZipFile;
		private FileCommandZipFolder commandZipFolder;
		private FileCommandUnzip commandUnzip;
		private FileCommandZipListOfFiles commandZipListOfFiles;

		/// <summary>
		/// Every command instance must exist before CommandType is assigned, because the setter
		/// reads them.
		/// </summary>
		public FileCommandAction() :
			base(1, 1)
		{
			// Each command receives this action as its owner.
			CommandCopyMove = new FileCommandCopyMoveFile(this);
			CommandCopyMoveFiles = new FileCommandCopyMoveFiles(this);
			CommandRename = new FileCommandRenameFile(this);
			CommandRenameFiles = new FileCommandRenameFiles(this);
			CommandDelete = new FileCommandDeleteFile(this);
			CommandDeleteFiles = new FileCommandDeleteFiles(this);
			CommandCreateFolder = new FileCommandCreateFolder(this);
			CommandCleanFolder = new FileCommandCleanFolder(this);
			CommandDeleteFolder = new FileCommandDeleteFolder(this);
			CommandZipFile = new FileCommandZipFile(this);
			CommandZipFolder = new FileCommandZipFolder(this);
			CommandUnzip = new FileCommandUnzip(this);
			CommandZipListOfFiles = new FileCommandZipListOfFiles(this);

			// The default selection. If this ran before the instances above were created, Command
			// would be null.
			CommandType = FileCommandType.CopyMoveFile;
		}

		public FileCommandBase Command
		{
			get { return command; }
			set { command = value; }
		}

		public FileCommandCopyMoveFile CommandCopyMove
		{
			get => commandCopyMove;
			private set => commandCopyMove = value;
		}

		public FileCommandCopyMoveFiles CommandCopyMoveFiles
		{
			get => commandCopyMoveFiles;
			private set => commandCopyMoveFiles = value;
		}

		public FileCommandRenameFile CommandRename
		{
			get => commandRename;
			private set => commandRename = value;
		}

		public FileCommandRenameFiles CommandRenameFiles
		{
			get => commandRenameFiles;
			private set => commandRenameFiles = value;
		}

		public FileCommandDeleteFile CommandDelete
		{
			get => commandDelete;
			private set => commandDelete = value;
		}

		public FileCommandDeleteFiles CommandDeleteFiles
		{
			get => commandDeleteFiles;
			private set => commandDeleteFiles = value;
		}

		public FileCommandCreateFolder CommandCreateFolder
		{
			get => commandCreateFolder;
			private set => commandCreateFolder = value;
		}

		public FileCommandCleanFolder CommandCleanFolder
		{
			get => commandCleanFolder;
			private set => commandCleanFolder = value;
		}

		public FileCommandDeleteFolder CommandDeleteFolder
		{
			get => commandDeleteFolder;
			private set => commandDeleteFolder = value;
		}

		public FileCommandZipFile CommandZipFile
		{
			get => commandZipFile;
			private set => commandZipFile = value;
		}

		public FileCommandZipFolder CommandZipFolder
		{
			get => commandZipFolder;
			private set => commandZipFolder = value;
		}

		public FileCommandUnzip CommandUnzip
		{
			get => commandUnzip;
			private set => commandUnzip = value;
		}

		public FileCommandZipListOfFiles CommandZipListOfFiles
		{
			get => commandZipListOfFiles;
			private set => commandZipListOfFiles = value;
		}

		/// <summary>
		/// Both list-driven commands get the column name whether or not they are selected, and a
		/// name that is already set is kept. Only copy/move files and delete files take part.
		/// </summary>
		public void InitializeColumnName(string columnName)
		{
			if (String.IsNullOrEmpty(CommandCopyMoveFiles.FileListColumnName))
				CommandCopyMoveFiles.FileListColumnName = columnName;

			if (String.IsNullOrEmpty(CommandDeleteFiles.FileListColumnName))
				CommandDeleteFiles.FileListColumnName = columnName;
		}

		/// <summary>
		/// Only the selected command is validated. Invalid settings left on unselected commands
		/// produce no errors.
		/// </summary>
		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			Command.ValidateProperties(res, Module.Parameters);
		}

		/// <summary>
		/// Null while properties are invalid, so GetDescription is only asked of a command that
		/// passed validation.
		/// </summary>
		public override string? Description =>
			ArePropertiesValid ? Command.GetDescription() : null;

		public override bool CausesSideEffects => true;

		/// <summary>
		/// Folder commands pass true as the fifth argument and file commands pass false. The
		/// acted-on path is tagged Command and any produced path is tagged Write. Kinds with no
		/// case here (copy/move files, rename files, delete files) report no paths.
		/// </summary>
		public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
		{
			switch (commandType)
			{
				case FileCommandType.CleanFolder:
				{
					// Clean and delete folder each report the single folder they act on.
					PathInfo[] res = new PathInfo[1];
					res[0] = PathInfo.FromTypifiedPath(CommandCleanFolder.FolderPath, Project, parameters, FirstInput, true, DependencyKind.Command);
					return res;
				}

				case FileCommandType.CreateFolder:
				{
					PathInfo[] res = new PathInfo[1];
					// The folder to be created is given as parent path plus folder name, joined by
					// PathInfo.Combined.
					res[0] = PathInfo.Combined(CommandCreateFolder.ParentFolderPath, CommandCreateFolder.FolderName, Project, parameters, FirstInput, DependencyKind.Command, true);
					return res;
				}

				case FileCommandType.DeleteFolder:
				{
					PathInfo[] res = new PathInfo[1];
					res[0] = PathInfo.FromTypifiedPath(CommandDeleteFolder.FolderPath, Project, parameters, FirstInput, true, DependencyKind.Command);
					return res;
				}

				case FileCommandType.ZipFolder:
				{
					// Zip folder reports two paths: the source folder as Command and the archive
					// as Write.
					PathInfo[] res = new PathInfo[2];
					res[0] = PathInfo.FromTypifiedPath(CommandZipFolder.FolderPath, Project, parameters, FirstInput, true, DependencyKind.Command);
					res[1] = PathInfo.FromTypifiedPath(CommandZipFolder.ArchivePath, Project, parameters, FirstInput, false, DependencyKind.Write);
					return res;
				}

				case FileCommandType.ZipFile:
				{
					PathInfo[] res = new PathInfo[2];
					res[0] = PathInfo.FromTypifiedPath(CommandZipFile.FilePath, Project, parameters, FirstInput, false, DependencyKind.Command);
					res[1] = PathInfo.FromTypifiedPath(CommandZipFile.ArchivePath, Project, parameters, FirstInput, false, DependencyKind.Write);
					return res;
				}

				case FileCommandType.ZipListOfFiles:
				{
					PathInfo[] res = new PathInfo[1];
					// Only the archive is reported here, as Write; the
					// listed files are not reported.
					res[0] = PathInfo.FromTypifiedPath(CommandZipListOfFiles.ArchivePath, Project, parameters, FirstInput, false, DependencyKind.Write);
					return res;
				}

				case FileCommandType.Unzip:
				{
					// Unzip reports only the archive it reads. No destination path is reported.
					PathInfo[] res = new PathInfo[1];
					res[0] = PathInfo.FromTypifiedPath(CommandUnzip.FilePath, Project, parameters, FirstInput, false, DependencyKind.Command);
					return res;
				}

				case FileCommandType.DeleteFile:
				{
					PathInfo[] res = new PathInfo[1];
					res[0] = PathInfo.FromTypifiedPath(CommandDelete.FilePath, Project, parameters, FirstInput, false, DependencyKind.Command);
					return res;
				}

				case FileCommandType.RenameFile:
				{
					// Rename reports the source first. The target is added only when the source
					// resolves to an absolute path that has a parent folder.
					PathInfo path0 = PathInfo.FromTypifiedPath(CommandRename.FilePath, Project, parameters, FirstInput, false, DependencyKind.Command);

					if (path0.AbsolutePath != null)
					{
						// GetDirectoryName returns null for a root path such as "C:\", and then
						// only the source is reported.
						string? folder = Path.GetDirectoryName(path0.AbsolutePath);

						if (folder != null)
						{
							// Calculate new pathname...
							string newName = CommandRename.NewName.GetTextValue(parameters, FirstInput);
							// For example, C:\data\a.txt renamed to b.txt gives C:\data\b.txt. The
							// new name is always placed in the source's folder.
							string newPath = Path.Combine(folder, newName);

							// The folder and new-name definitions are built by hand so that path1
							// carries the type each part was entered with, alongside the resolved
							// newPath.
							var folderPath = new PathDefinition(folder, PathDefinition.ConvertTypifiedPathTypeToPathDefinitionType(CommandRename.FilePath.Type), folder);
							var newFilePath = new PathDefinition(CommandRename.NewName.Value, PathDefinition.ConvertTypifiedTextTypeToPathDefinitionType(CommandRename.NewName.Type), newName);

							PathInfo path1 = new PathInfo(folderPath, newFilePath, newPath, false, DependencyKind.Write);

							return new PathInfo[2] { path0, path1 };
						}
						else
						{
							return new PathInfo[1] { path0 };
						}
					}
					else
					{
						return new PathInfo[1] { path0 };
					}
				}

				case FileCommandType.CopyMoveFile:
				{
					PathInfo[] res = new PathInfo[2];
					res[0] = PathInfo.FromTypifiedPath(CommandCopyMove.FilePath, Project, parameters, FirstInput, false, DependencyKind.Command);
					// The destination is built from DestinationPath together with the source
					// FilePath and is reported as the written path.
					res[1] = PathInfo.Combined(CommandCopyMove.DestinationPath, CommandCopyMove.FilePath, Project, parameters, FirstInput, DependencyKind.Write);
					return res;
				}

				default:
				{
					return Array.Empty<PathInfo>();
				}
			}
		}

		public override void CollectParameterNames()
		{
			Command.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			Command.CollectColumnNames(RefColumnNames);
		}

		public override void ReadOverride(XElement data)
		{
			// CopyMoveFile is used when the attribute is missing. The setter selects Command
			// before the "command" element is read, so the element fills that instance. Unselected
			// commands keep their constructor defaults.
			CommandType = data.GetXAttributeEnumValue("command", FileCommandType.CopyMoveFile);
			Command.Read(data.Element("command"));
		}

		public override XElement Save(string name)
		{
			XElement res = base.Save(name);

			// Only the selected command is written. Settings of the other commands are not saved,
			// so they are lost on reload.
			res.Add(XmlUtil.CreateAttribute("command", CommandType));
			res.Add(Command.Save("command"));

			return res;
		}

		public override ActionBase Clone()
		{
			// Each command is cloned with the new action as its owner.
			FileCommandAction act = base.Clone<FileCommandAction>();

			act.CommandCopyMove = (FileCommandCopyMoveFile)CommandCopyMove.Clone(act);
			act.CommandCopyMoveFiles = (FileCommandCopyMoveFiles)CommandCopyMoveFiles.Clone(act);
			act.CommandRename = (FileCommandRenameFile)CommandRename.Clone(act);
			act.CommandRenameFiles = (FileCommandRenameFiles)CommandRenameFiles.Clone(act);
			act.CommandDelete = (FileCommandDeleteFile)CommandDelete.Clone(act);
			act.CommandDeleteFiles = (FileCommandDeleteFiles)CommandDeleteFiles.Clone(act);
			act.CommandCreateFolder = (FileCommandCreateFolder)CommandCreateFolder.Clone(act);
			act.CommandCleanFolder = (FileCommandCleanFolder)CommandCleanFolder.Clone(act);
			act.CommandDeleteFolder = (FileCommandDeleteFolder)CommandDeleteFolder.Clone(act);
			act.CommandZipFile = (FileCommandZipFile)CommandZipFile.Clone(act);
			act.CommandZipFolder = (FileCommandZipFolder)CommandZipFolder.Clone(act);
			act.CommandUnzip = (FileCommandUnzip)CommandUnzip.Clone(act);
			act.CommandZipListOfFiles = (FileCommandZipListOfFiles)CommandZipListOfFiles.Clone(act);

			// Assigned after the clones exist so that the setter points act.Command at the clone's
			// own instance for the selected kind.
			act.CommandType = CommandType;

			return act;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			Command.GenerateDocumentation(step);
		}

		public FileCommandType CommandType
		{
			get { return commandType; }
			set
			{
				commandType = value;

#pragma warning disable IDE0066
				// A value with no case here updates commandType but leaves Command as it was.
				switch (commandType)
				{
					case FileCommandType.CopyMoveFile:
						Command = CommandCopyMove;
						break;

					case FileCommandType.CopyMoveFiles:
						Command = CommandCopyMoveFiles;
						break;

					case FileCommandType.RenameFile:
						Command = CommandRename;
						break;

					case FileCommandType.RenameFiles:
						Command = CommandRenameFiles;
						break;

					case FileCommandType.DeleteFile:
						Command = CommandDelete;
						break;

					case FileCommandType.DeleteFiles:
						Command = CommandDeleteFiles;
						break;

					case FileCommandType.CreateFolder:
						Command = CommandCreateFolder;
						break;

					case FileCommandType.CleanFolder:
						Command = CommandCleanFolder;
						break;

					case FileCommandType.DeleteFolder:
						Command = CommandDeleteFolder;
						break;

					case FileCommandType.ZipFile:
						Command = CommandZipFile;
						break;

					case FileCommandType.ZipFolder:
						Command = CommandZipFolder;
						break;

					case FileCommandType.Unzip:
						Command = CommandUnzip;
						break;

					case FileCommandType.ZipListOfFiles:
						Command = CommandZipListOfFiles;
						break;
				}
#pragma warning restore IDE0066
			}

		}

		/// <summary>
		/// Maps a command class to its kind and selects it. Any other type throws
		/// ArgumentException.
		/// </summary>
		public void SetCommand(Type commandType)
		{
			CommandType = GetCommandType(commandType);
		}

		/// <summary>
		/// Uses the enum's description text for the command kind that the class maps to.
		/// </summary>
		public string GetCommandDisplayName(Type commandType)
		{
			FileCommandType ctype = GetCommandType(commandType);

			return ctype.GetEnumDescription();
		}

		/// <summary>
		/// Uses exact type equality, so a subclass of a listed command class is not matched and
		/// throws.
		/// </summary>
		public static FileCommandType GetCommandType(Type commandType)
		{
			if (commandType == typeof(FileCommandCopyMoveFile))
				return FileCommandType.CopyMoveFile;

			if (commandType == typeof(FileCommandCopyMoveFiles))
				return FileCommandType.CopyMoveFiles;

			if (commandType == typeof(FileCommandRenameFile))
				return FileCommandType.RenameFile;

			if (commandType == typeof(FileCommandRenameFiles))
				return FileCommandType.RenameFiles;

			if (commandType == typeof(FileCommandDeleteFile))
				return FileCommandType.DeleteFile;

			if (commandType == typeof(FileCommandDeleteFiles))
				return FileCommandType.DeleteFiles;

			if (commandType == typeof(FileCommandCreateFolder))
				return FileCommandType.CreateFolder;

			if (commandType == typeof(FileCommandCleanFolder))
				return FileCommandType.CleanFolder;

			if (commandType == typeof(FileCommandDeleteFolder))
				return FileCommandType.DeleteFolder;

			if (commandType == typeof(FileCommandZipFile))
				return FileCommandType.ZipFile;

			if (commandType == typeof(FileCommandZipFolder))
				return FileCommandType.ZipFolder;

			if (commandType == typeof(FileCommandUnzip))
				return FileCommandType.Unzip;

			if (commandType == typeof(FileCommandZipListOfFiles))
				return FileCommandType.ZipListOfFiles;

			throw new ArgumentException("Unexpected File command type!");
		}
	}
}
