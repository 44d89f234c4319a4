/*
 * Defines a workflow action that runs one of five Qlik Cloud commands through a data connector:
 * list apps, reload an app, list files, upload a file or delete a file. The constructor builds one
 * instance of each command, and the action keeps them for its whole life. Setting CommandType
 * points Command at the matching instance, so switching types preserves each command's own
 * settings. Validation, description, parameter and column collection, XML reading and saving, and
 * documentation go to the connector definition and the current Command. Side effects, dependency
 * kind and path dependencies are derived from CommandType.
 */
namespace Morph.CSContracts.Actions
{
	using System;
	using System.Xml.Linq;
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.Capabilities;
	using Morph.CSContracts.Commands;
	using Morph.CSContracts.DataConnectors;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Parameters;
	using Morph.CSContracts.Util;

    [DisplayName("Qlik Cloud command")]
    [HelpTopic("qlikcloudcommand")]
    [MiniHelp("Execute a Qlik Cloud command remotely.")]
    [ActionCategory("Workflow", "App/Cloud")]
    public class QlikCloudCommandAction : ActionBase, IActionWithDataConnector<QlikCloudDataConnector>, IActionWithDataConnector, IActionWithPathDependencies, IActionWithCommands
    {
	    private QlikCloudCommandType commandType;
	    private QlikCloudCommandBase command;
	    private QlikCloudCommandListApps commandListApps;
	    private QlikCloudCommandReloadApp commandReloadApp;
	    private QlikCloudCommandListFiles commandListFiles;
	    private QlikCloudCommandUploadFile commandUploadFile;
	    private QlikCloudCommandDeleteFile commandDeleteFile;

	    public QlikCloudCommandAction() : base(1, 1)
	    {
		    CommandListApps = new QlikCloudCommandListApps(this);
		    CommandReloadApp = new QlikCloudCommandReloadApp(this);
		    CommandListFiles = new QlikCloudCommandListFiles(this);
		    CommandUploadFile = new QlikCloudCommandUploadFile(this);
		    CommandDeleteFile = new QlikCloudCommandDeleteFile(this);
		    // Set last, after all five commands exist, so the setter gives Command a built
		    // instance. ListApps is also the default used when reading.
		    CommandType = QlikCloudCommandType.ListApps;
	    }

	    private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                return dataConnectorDefinition;
            }

            set
            {
                dataConnectorDefinition = value;
            }
        }

        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }

        public QlikCloudCommandBase Command
        {
	        get => command;
	        set => command = value;
        }

        public QlikCloudCommandListApps CommandListApps
        {
	        get => commandListApps;
	        private set => commandListApps = value;
        }

        public QlikCloudCommandReloadApp CommandReloadApp
        {
	        get => commandReloadApp;
	        private set => commandReloadApp = value;
        }

        public QlikCloudCommandListFiles CommandListFiles
        {
	        get => commandListFiles;
	        private set => commandListFiles = value;
        }

        public QlikCloudCommandUploadFile CommandUploadFile
        {
	        get => commandUploadFile;
	        private set => commandUploadFile = value;
        }

        public QlikCloudCommandDeleteFile CommandDeleteFile
        {
	        get => commandDeleteFile;
	        private set => commandDeleteFile = value;
        }

        public override bool CausesSideEffects
        {
	        get
	        {
		        // Only the two listing commands are free of side effects; reload, upload, delete
		        // and any unlisted type count as having side effects.
		        switch (CommandType)
		        {
			        case QlikCloudCommandType.ListApps:
			        case QlikCloudCommandType.ListFiles:
			        {
				        return false;
			        }
			        case QlikCloudCommandType.ReloadApp:
			        case QlikCloudCommandType.UploadFile:
			        case QlikCloudCommandType.DeleteFile:
			        {
				        return true;
			        }
			        default:
			        {
				        return true;
			        }
		        }
	        }
        }

        public DependencyKind DependencyKind
        {
	        get
	        {
		        // Listing counts as inbound, uploading as outbound, and reload and delete as
		        // commands; any other value throws ArgumentOutOfRangeException.
		        switch (CommandType)
		        {
			        case QlikCloudCommandType.ListFiles:
			        {
				        return DependencyKind.Inbound;
			        }
			        case QlikCloudCommandType.UploadFile:
			        {
				        return DependencyKind.Outbound;
			        }
			        case QlikCloudCommandType.ListApps:
			        {
				        return DependencyKind.Inbound;
			        }
			        case QlikCloudCommandType.ReloadApp:
			        {
				        return DependencyKind.Command;
			        }
			        case QlikCloudCommandType.DeleteFile:
			        {
				        return DependencyKind.Command;
			        }
			        default:
			        {
				        throw new ArgumentOutOfRangeException();
			        }
		        }
	        }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
	        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, Strings.DataConnector);

	        // Only the selected command is validated; the settings of the other four are not
	        // checked.
	        Command.ValidateProperties(res, Module.Parameters);
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return Command.GetDescription();
                }
                else
                {
                    return null;
                }
            }
        }

        public override void CollectColumnNames()
        {
	        Command.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);

	        Command.CollectParameterNames(RefParameterNames);
        }

        #region Reading and Writing

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element(Strings.DataConnectorDefinition));
            // CommandType is set before Command.Read so the command element goes into the instance
            // for the saved type, not into the default ListApps.
            CommandType = XmlUtil.GetXAttributeEnumValue(data, Strings.CommandType, QlikCloudCommandType.ListApps);
            Command.Read(data.Element(Strings.Command));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);

            res.Add(DataConnectorDefinition.Save(Strings.DataConnectorDefinition));

            res.Add(XmlUtil.CreateAttribute(Strings.CommandType, CommandType));

            // Only the current command is saved, so after a reload the other four commands keep
            // their constructor defaults.
            res.Add(Command.Save(Strings.Command));

            return res;
        }

        #endregion

        #region Cloning

        public override ActionBase Clone()
        {
            var res = base.Clone<QlikCloudCommandAction>();

            res.DataConnectorDefinition = DataConnectorDefinition.Clone();

            // Each command is cloned with the copy as its owner and replaces the instance that the
            // copy's constructor built.
            res.CommandListApps = (QlikCloudCommandListApps)CommandListApps.Clone(res);
            res.CommandReloadApp = (QlikCloudCommandReloadApp)CommandReloadApp.Clone(res);
            res.CommandListFiles = (QlikCloudCommandListFiles)CommandListFiles.Clone(res);
            res.CommandUploadFile = (QlikCloudCommandUploadFile)CommandUploadFile.Clone(res);
            res.CommandDeleteFile = (QlikCloudCommandDeleteFile)CommandDeleteFile.Clone(res);
            // Set after the commands are replaced; if it were set earlier, the copy's Command
            // would still point at the discarded instances from its constructor.
            res.CommandType = CommandType;

            return res;
        }

        #endregion

        #region Documentation

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            DataConnectorDefinition.GenerateDocumentation<QlikCloudDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, Strings.Does_the_following_with_Qlik_Cloud_remotely, Strings.For_Qlik_Cloud);

            Command.GenerateDocumentation(step);
        }
        #endregion

        public QlikCloudCommandType CommandType
        {
	        get => commandType;
	        set
	        {
		        commandType = value;

		        // A value outside the five listed cases leaves Command unchanged, while
		        // commandType still takes the new value.
		        switch (commandType)
		        {
			        case QlikCloudCommandType.ListApps:
			        {
				        Command = CommandListApps;
				        break;
			        }
			        case QlikCloudCommandType.ReloadApp:
			        {
				        Command = CommandReloadApp;
				        break;
			        }
			        case QlikCloudCommandType.ListFiles:
			        {
				        Command = CommandListFiles;
				        break;
			        }
			        case QlikCloudCommandType.UploadFile:
			        {
				        Command = CommandUploadFile;
				        break;
			        }
			        case QlikCloudCommandType.DeleteFile:
			        {
				        Command = CommandDeleteFile;
				        break;
			        }
		        }
	        }
        }

        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
	        // Only the upload command reports a path, which is its FilePath with kind Read; every
	        // other type returns an empty array.
	        switch (commandType)
	        {
		        case QlikCloudCommandType.UploadFile:
		        {
			        return new PathInfo[]
			        {
				        PathInfo.FromTypifiedPath(CommandUploadFile.FilePath, Project, parameters, FirstInput, false, DependencyKind.Read)
			        };
		        }
		        default:
		        {
			        return Array.Empty<PathInfo>();
		        }
	        }
        }

        /// <summary>
        /// Lets callers choose the command by its class: the class is mapped to the enum, and the
        /// CommandType setter then swaps Command.
        /// </summary>
        public void SetCommand(Type commandType)
        {
	        CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
	        return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Matches exact types only, so any type other than these five, including a subclass of
        /// one, ends in the ArgumentException.
        /// </summary>
        public static QlikCloudCommandType GetCommandType(Type commandType)
        {
	        if (commandType == typeof(QlikCloudCommandListApps))
	        {
		        return QlikCloudCommandType.ListApps;
	        }
	        if (commandType == typeof(QlikCloudCommandReloadApp))
	        {
		        return QlikCloudCommandType.ReloadApp;
	        }
	        if (commandType == typeof(QlikCloudCommandListFiles))
	        {
		        return QlikCloudCommandType.ListFiles;
	        }
	        if (commandType == typeof(QlikCloudCommandUploadFile))
	        {
		        return QlikCloudCommandType.UploadFile;
	        }
	        if (commandType == typeof(QlikCloudCommandDeleteFile))
	        {
		        return QlikCloudCommandType.DeleteFile;
	        }
	        throw new ArgumentException(Strings.UnsupportedCommandType);
        }
	}
}
