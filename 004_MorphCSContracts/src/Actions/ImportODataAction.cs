/*
 * Imports an entity or entity metadata over OData. The connection comes from a connector
 * definition that can refer to an OData connector or a web location connector. Three command
 * objects, for entities, a single entity and entity attributes, are created up front. The
 * CommandType setter makes one of them the current Command. Validation, naming, description,
 * persistence and documentation work on that current command after the connector. GetCommandType
 * turns a command class into its enum value for SetCommand and display names.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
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
    /// Defines action that imports data from OData.
    /// </summary>
    [DisplayName("Import from OData")]
    [HelpTopic("importodata")]
    [MiniHelp("Import from OData an entity or entity metadata.")]
    [ActionCategory("Import", "App/Cloud")]
    [Capabilities.System(SystemAttributeMode.Exclude, KnownSystem.WebApi)]
    [UiOwner(CodeOwners.DorneFen)]
    [LogicOwner(CodeOwners.DorneFen)]
    public partial class ImportODataAction : ActionBase, IActionWithDataConnector<MicrosoftODataConnector, WebLocationDataConnector>, IActionWithCommands
    {
        #region Private properties

        /// <summary>
        /// Built at construction. ReadOverride reads into this same instance, and Clone swaps in a
        /// copy.
        /// </summary>
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

        /// <summary>
        /// Change it only through CommandType, whose setter also updates _command.
        /// </summary>
        private ImportODataCommandType _commandType;

        /// <summary>
        /// The active command, normally one of the three instances below as chosen by CommandType.
        /// </summary>
        private ImportODataCommandBase _command;

        /// <summary>
        /// Command instances are created in the constructor with this action as owner and replaced
        /// only through the private setters.
        /// </summary>
        private ImportODataCommandEntities _importEntities;

        private ImportODataCommandEntity _importEntity;

        private ImportODataCommandEntityAttributes _importEntityAttributes;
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
            // Passes the connector name and shared flag straight to the connector definition.
            DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Gets or sets the current command.
        /// </summary>
        public ImportODataCommandBase Command { get => _command; set => _command = value; }

        /// <summary>
        /// Get the <see cref="ImportODataCommandEntities"/> command instance.
        /// </summary>
        public ImportODataCommandEntities ImportEntities => _importEntities;

        /// <summary>
        /// Kept private so that only the constructor and Clone can swap the instance. Clone needs
        /// it to install commands owned by the copy.
        /// </summary>
        private void SetImportEntities(ImportODataCommandEntities value) => _importEntities = value;

        /// <summary>
        /// Get the <see cref="ImportODataCommandEntity"/> command instance.
        /// </summary>
        public ImportODataCommandEntity ImportEntity => _importEntity;

        private void SetImportEntity(ImportODataCommandEntity value) => _importEntity = value;

        /// <summary>
        /// Gets the <see cref="ImportODataCommandEntityAttributes"/> command instance.
        /// </summary>
        public ImportODataCommandEntityAttributes ImportEntityAttributes => _importEntityAttributes;

        private void SetImportEntityAttributes(ImportODataCommandEntityAttributes value) => _importEntityAttributes = value;

        /// <summary>
        /// Gets the kind of dependency.
        /// </summary>
        public DependencyKind DependencyKind
        {
            // All three kinds are imports and report Inbound. An enum value not listed throws
            // ArgumentOutOfRangeException.
            get
            {
                switch (CommandType)
                {
                    case ImportODataCommandType.ImportEntities:
                    case ImportODataCommandType.ImportEntity:
                    case ImportODataCommandType.ImportEntityAttributes:
                        return DependencyKind.Inbound;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportODataAction"/> class.
        /// </summary>
        public ImportODataAction() : base(1, 1)
        {
            // The three commands are created before CommandType is set because the setter reads
            // them. Setting it earlier would leave Command null.
            this.SetImportEntities(new ImportODataCommandEntities(this));
            this.SetImportEntity(new ImportODataCommandEntity(this));
            this.SetImportEntityAttributes(new ImportODataCommandEntityAttributes(this));
            // ImportEntity is the initial kind, which is also the fallback ReadOverride uses.
            CommandType = ImportODataCommandType.ImportEntity;
            this.IsEdited = true;
        }

        #endregion

        #region Public methods

        /// <inheritdoc/>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Checks the connector first under the DC_Connection label, then the active command,
            // both against the module parameters.
            DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, DC_Connection);
            // The inactive commands are not validated.
            Command.ValidateProperties(res, this.Module.Parameters);
        }

        /// <inheritdoc/>
        public override string? Description => !this.ArePropertiesValid ? null : Command.GetDescription();

        /// <inheritdoc/>
        public override bool CausesSideEffects => CommandType != ImportODataCommandType.ImportEntities
                                                  && CommandType != ImportODataCommandType.ImportEntityAttributes
                                                  && CommandType != ImportODataCommandType.ImportEntity;

        /// <inheritdoc/>
        public override void CollectParameterNames()
        {
            // Parameters come from the connector and the active command only.
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.Command.CollectParameterNames(this.RefParameterNames);
        }

        /// <inheritdoc/>
        public override void CollectColumnNames()
        {
            // Only the active command contributes column names.
            this.Command.CollectColumnNames(this.RefColumnNames);
        }

        /// <inheritdoc/>
        public override void ReadOverride(XElement data)
        {
            // The order matters: CommandType selects the instance, then Command.Read fills it. A
            // missing attribute falls back to ImportEntity.
            this.DataConnectorDefinition.Read(data.Element(this.XE_DataConnector));
            this.CommandType = XmlUtil.GetXAttributeEnumValue<ImportODataCommandType>(data, this.XA_CommandType, ImportODataCommandType.ImportEntity);
            this.Command.Read(data.Element(this.XE_Command));
        }

        /// <inheritdoc/>
        public override XElement Save(string name)
        {
            var data = base.Save(name);

            data.Add(this.DataConnectorDefinition.Save(this.XE_DataConnector));
            data.Add(XmlUtil.CreateAttribute(this.XA_CommandType, this.CommandType));
            // Persists only the active command; the other two instances keep their settings in
            // memory but not in the saved XML.
            data.Add(this.Command.Save(this.XE_Command));

            return data;
        }

        /// <inheritdoc/>
        public override ActionBase Clone()
        {
            // Base clone first, then the connector and each command are cloned, with the commands
            // owned by res.
            var res = base.Clone<ImportODataAction>();

            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();

            res.SetImportEntities((ImportODataCommandEntities)this.ImportEntities.Clone(res));
            res.SetImportEntity((ImportODataCommandEntity)this.ImportEntity.Clone(res));
            res.SetImportEntityAttributes((ImportODataCommandEntityAttributes)this.ImportEntityAttributes.Clone(res));

            // Set after cloning the commands so that res.Command refers to the copy's own
            // instance.
            res.CommandType = this.CommandType;

            return res;
        }

        /// <inheritdoc/>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection? sharedDataConnectors)
        {
            // The active command writes the documentation, given the project and shared
            // connectors.
            this.Command.GenerateDocumentation(step, this.Project, sharedDataConnectors);
        }

        /// <summary>
        /// Gets or sets the command type.
        /// </summary>
        public ImportODataCommandType CommandType
        {
            get => _commandType;
            set
            {
                // Stores the kind, then re-points Command to the instance for that kind.
                this._commandType = value;

                // For a value outside these three cases Command is left as it was while
                // _commandType changes.
                switch (this._commandType)
                {
                    case ImportODataCommandType.ImportEntities:
                        Command = ImportEntities;
                        break;
                    case ImportODataCommandType.ImportEntity:
                        Command = ImportEntity;
                        break;
                    case ImportODataCommandType.ImportEntityAttributes:
                        Command = ImportEntityAttributes;
                        break;
                }
            }
        }

        /// <inheritdoc/>
        public void SetCommand(Type commandType)
        {
            // GetCommandType throws for an unknown class before CommandType is touched.
            CommandType = GetCommandType(commandType);
        }

        /// <inheritdoc/>
        public string GetCommandDisplayName(Type commandType)
        {
            // The display name is the mapped kind's enum description.
            return GetCommandType(commandType).GetEnumDescription();
        }

        /// <summary>
        /// Gets the command type enum value from the specified command type.
        /// </summary>
        /// <param name="commandType">The command type.</param>
        /// <returns><see cref="ImportODataCommandType"/></returns>
        /// <exception cref="ArgumentException">Thrown when the command type is unexpected.</exception>
        public static ImportODataCommandType GetCommandType(Type commandType)
        {
            // Matching is by exact type, so derived command classes fall through to the
            // ArgumentException.
            if (commandType == typeof(ImportODataCommandEntities))
            {
                return ImportODataCommandType.ImportEntities;
            }

            if (commandType == typeof(ImportODataCommandEntity))
            {
                return ImportODataCommandType.ImportEntity;
            }

            if (commandType == typeof(ImportODataCommandEntityAttributes))
            {
                return ImportODataCommandType.ImportEntityAttributes;
            }

            throw new ArgumentException(ER_UnexpectedCommandType);
        }
        #endregion
    }
}
