/*
 * Imports data from Microsoft Dataverse through a data connector by running one of three commands:
 * import entities, import an entity, or import entity attributes. The constructor creates one
 * instance of each command. The CommandType setter points Command at the matching instance, so
 * switching kinds keeps each command's own settings in memory. Validation, parameter and column
 * collection, description, persistence and documentation all go through the current Command, after
 * the connector where it takes part. GetCommandType maps a command class to its enum value for
 * SetCommand and for display names.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Defines action that imports data from Microsoft Dataverse.
    /// </summary>
    [DisplayName("Import from Microsoft Dataverse")]
    [HelpTopic("importmicrosoftdataverse")]
    [MiniHelp("Import an entity from Microsoft Dataverse or entity metadata.")]
    [ActionCategory("Import", "App/Cloud")]
    [UiOwner(CodeOwners.DorneFen)]
    [LogicOwner(CodeOwners.DorneFen)]
    public partial class ImportMicrosoftDataverseAction : ActionBase, IActionWithDataConnector<MicrosoftDataverseDataConnector>, IActionWithCommands
    {
        #region Private properties

        /// <summary>
        /// Created up front. ReadOverride fills this instance, and Clone replaces it with a copy.
        /// </summary>
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

        /// <summary>
        /// Assign through CommandType rather than directly, so that _command stays matched to it.
        /// </summary>
        private ImportMicrosoftDataverseCommandType _commandType;

        /// <summary>
        /// The command that validation, description, persistence and documentation use. It is
        /// normally one of the three instances below, as chosen by CommandType.
        /// </summary>
        private ImportMicrosoftDataverseCommandBase _command;

        /// <summary>
        /// One instance per command kind. All three are created with this action as owner, and only
        /// the private setters replace them.
        /// </summary>
        private ImportMicrosoftDataverseCommandEntities _importEntities;

        private ImportMicrosoftDataverseCommandEntity _importEntity;

        private ImportMicrosoftDataverseCommandEntityAttributes _importEntityAttributes;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the connector definition.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get => _dataConnectorDefinition;
            set => _dataConnectorDefinition = value;
        }

        /// <inheritdoc/>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            // Forwards the connector name and shared flag to the connector definition unchanged.
            DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Gets or sets the current command.
        /// </summary>
        public ImportMicrosoftDataverseCommandBase Command { get => _command; set => _command = value; }

        /// <summary>
        /// Get the <see cref="ImportMicrosoftDataverseCommandEntities"/> command instance.
        /// </summary>
        public ImportMicrosoftDataverseCommandEntities ImportEntities => _importEntities;

        /// <summary>
        /// Private so that only the constructor and Clone replace the instance. Clone uses it to
        /// give the copy commands owned by the copy.
        /// </summary>
        private void SetImportEntities(ImportMicrosoftDataverseCommandEntities value) => _importEntities = value;

        /// <summary>
        /// Get the <see cref="ImportMicrosoftDataverseCommandEntity"/> command instance.
        /// </summary>
        public ImportMicrosoftDataverseCommandEntity ImportEntity => _importEntity;

        private void SetImportEntity(ImportMicrosoftDataverseCommandEntity value) => _importEntity = value;

        /// <summary>
        /// Gets the <see cref="ImportMicrosoftDataverseCommandEntityAttributes"/> command instance.
        /// </summary>
        public ImportMicrosoftDataverseCommandEntityAttributes ImportEntityAttributes => _importEntityAttributes;

        private void SetImportEntityAttributes(ImportMicrosoftDataverseCommandEntityAttributes value) => _importEntityAttributes = value;

        /// <summary>
        /// Gets the kind of dependency.
        /// </summary>
        public DependencyKind DependencyKind
        {
            // Every command kind here only imports, so each yields Inbound. A new enum member
            // throws ArgumentOutOfRangeException until it is listed here.
            get
            {
                switch (CommandType)
                {
                    case ImportMicrosoftDataverseCommandType.ImportEntities:
                    case ImportMicrosoftDataverseCommandType.ImportEntity:
                    case ImportMicrosoftDataverseCommandType.ImportEntityAttributes:
                        return DependencyKind.Inbound;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportMicrosoftDataverseAction"/> class.
        /// </summary>
        public ImportMicrosoftDataverseAction() : base(1, 1)
        {
            // The commands must exist before CommandType is assigned, because the setter copies
            // the matching instance into Command. The other order would leave Command null.
            this.SetImportEntities(new ImportMicrosoftDataverseCommandEntities(this));
            this.SetImportEntity(new ImportMicrosoftDataverseCommandEntity(this));
            this.SetImportEntityAttributes(new ImportMicrosoftDataverseCommandEntityAttributes(this));
            // ImportEntity is the starting kind, the same value ReadOverride uses when the
            // attribute is missing.
            CommandType = ImportMicrosoftDataverseCommandType.ImportEntity;
            this.IsEdited = true;
        }

        #endregion

        #region Public methods

        /// <inheritdoc/>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The connector is validated first, under the DC_Connection label, then the current
            // command. Both are validated against the module parameters.
            DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, DC_Connection);
            // Only the active command is validated; settings held by the two inactive commands are
            // not checked.
            Command.ValidateProperties(res, this.Module.Parameters);
        }

        /// <inheritdoc/>
        public override string? Description => !this.ArePropertiesValid ? null : Command.GetDescription();

        /// <inheritdoc/>
        public override bool CausesSideEffects => CommandType != ImportMicrosoftDataverseCommandType.ImportEntities
                                                  && CommandType != ImportMicrosoftDataverseCommandType.ImportEntityAttributes
                                                  && CommandType != ImportMicrosoftDataverseCommandType.ImportEntity;

        /// <inheritdoc/>
        public override void CollectParameterNames()
        {
            // Gathers parameters from the connector and the active command only.
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.Command.CollectParameterNames(this.RefParameterNames);
        }

        /// <inheritdoc/>
        public override void CollectColumnNames()
        {
            // Column names come entirely from the active command.
            this.Command.CollectColumnNames(this.RefColumnNames);
        }

        /// <inheritdoc/>
        public override void ReadOverride(XElement data)
        {
            // CommandType must be set before Command.Read, since the setter decides which instance
            // receives the command element. A missing attribute selects ImportEntity.
            this.DataConnectorDefinition.Read(data.Element(this.XE_DataConnector));
            this.CommandType = XmlUtil.GetXAttributeEnumValue<ImportMicrosoftDataverseCommandType>(data, this.XA_CommandType, ImportMicrosoftDataverseCommandType.ImportEntity);
            this.Command.Read(data.Element(this.XE_Command));
        }

        /// <inheritdoc/>
        public override XElement Save(string name)
        {
            var data = base.Save(name);

            // Only the active command is written, so settings on the other two instances are lost
            // on a save-and-reload.
            data.Add(this.DataConnectorDefinition.Save(this.XE_DataConnector));
            data.Add(XmlUtil.CreateAttribute(this.XA_CommandType, this.CommandType));
            data.Add(this.Command.Save(this.XE_Command));

            return data;
        }

        /// <inheritdoc/>
        public override ActionBase Clone()
        {
            // After the base clone, the connector and all three commands are replaced with clones,
            // each command clone owned by res.
            var res = base.Clone<ImportMicrosoftDataverseAction>();

            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();

            res.SetImportEntities((ImportMicrosoftDataverseCommandEntities)this.ImportEntities.Clone(res));
            res.SetImportEntity((ImportMicrosoftDataverseCommandEntity)this.ImportEntity.Clone(res));
            res.SetImportEntityAttributes((ImportMicrosoftDataverseCommandEntityAttributes)this.ImportEntityAttributes.Clone(res));

            // Assigned after the commands are cloned so that the setter points res.Command at the
            // copy's own instance, not the original's.
            res.CommandType = this.CommandType;

            return res;
        }

        /// <inheritdoc/>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection? sharedDataConnectors)
        {
            // Documentation comes entirely from the active command, which also receives the
            // project and any shared connectors.
            this.Command.GenerateDocumentation(step, this.Project, sharedDataConnectors);
        }

        /// <summary>
        /// Gets or sets the command type.
        /// </summary>
        public ImportMicrosoftDataverseCommandType CommandType
        {
            get => _commandType;
            set
            {
                // The value is stored first and then Command is re-synced from it.
                this._commandType = value;

                // A value outside the three listed kinds stores the new type but leaves Command
                // pointing at the previous instance.
                switch (this._commandType)
                {
                    case ImportMicrosoftDataverseCommandType.ImportEntities:
                        Command = ImportEntities;
                        break;
                    case ImportMicrosoftDataverseCommandType.ImportEntity:
                        Command = ImportEntity;
                        break;
                    case ImportMicrosoftDataverseCommandType.ImportEntityAttributes:
                        Command = ImportEntityAttributes;
                        break;
                }
            }
        }

        /// <inheritdoc/>
        public void SetCommand(Type commandType)
        {
            // An unknown class throws in GetCommandType before CommandType is changed.
            CommandType = GetCommandType(commandType);
        }

        /// <inheritdoc/>
        public string GetCommandDisplayName(Type commandType)
        {
            // The display name is the enum description of the mapped kind; unknown classes throw
            // the same ArgumentException.
            return GetCommandType(commandType).GetEnumDescription();
        }

        /// <summary>
        /// Gets the command type enum value from the specified command type.
        /// </summary>
        /// <param name="commandType">The command type.</param>
        /// <returns><see cref="ImportMicrosoftDataverseCommandType"/></returns>
        /// <exception cref="ArgumentException">Thrown when the command type is unexpected.</exception>
        public static ImportMicrosoftDataverseCommandType GetCommandType(Type commandType)
        {
            // Uses exact type equality, so a class derived from one of these command types is not
            // matched and ends in the ArgumentException.
            if (commandType == typeof(ImportMicrosoftDataverseCommandEntities))
            {
                return ImportMicrosoftDataverseCommandType.ImportEntities;
            }

            if (commandType == typeof(ImportMicrosoftDataverseCommandEntity))
            {
                return ImportMicrosoftDataverseCommandType.ImportEntity;
            }

            if (commandType == typeof(ImportMicrosoftDataverseCommandEntityAttributes))
            {
                return ImportMicrosoftDataverseCommandType.ImportEntityAttributes;
            }

            throw new ArgumentException(ER_UnexpectedCommandType);
        }

        #endregion
    }
}
