/*
 * Imports from ServiceNow through a data connector, holding one command object for each of three
 * modes (list tables, import one table, list fields) and keeping Command pointed at the one
 * CommandType selects. Validation, parameter and column collection, description and documentation
 * go to the connector definition and the selected command only, so settings of the other two
 * commands are kept but not checked. Saving writes the connector, the command type as an attribute
 * and the selected command. Reading sets the type before reading the command so the data lands in
 * the matching object.
 */
namespace Morph.CSContracts.Actions
{
    using System;
    using System.Linq;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;

    using System.Xml.Linq;

    [DisplayName("Import from ServiceNow")]
    [HelpTopic("importServiceNow")]
    [MiniHelp("Import from ServiceNow a table or table metadata.")]
    [ActionCategory("Import", new[] { "App/Cloud" })]
    [UiOwner(CodeOwners.DorneFen)]
    [LogicOwner(CodeOwners.DorneFen)]
    public partial class ImportServiceNowAction : ActionBase, IActionWithDataConnector<ServiceNowDataConnector>,
        IActionWithDataConnector, IActionWithCommands
    {
        #region Private fields

        // Starts as a new definition so a fresh action has a connector to read into and validate.
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

        private ImportServiceNowCommandType _commandType;

        // After construction this refers to one of the three command fields below; the other two
        // keep their own state when the mode is switched.
        private ImportServiceNowCommandBase _command;

        private ImportServiceNowCommandTables _importTables;

        private ImportServiceNowCommandTable _importTable;

        private ImportServiceNowCommandTableFields _importTableFields;
        #endregion

        #region Constructors

        public ImportServiceNowAction()
            : base(1, 1)
        {
            // All three commands are built with this action as owner before CommandType is set,
            // because the setter copies one of these fields into Command; setting the type first
            // would leave Command null.
            SetImportTables(new ImportServiceNowCommandTables(this));
            SetImportTable(new ImportServiceNowCommandTable(this));
            SetImportTableFields(new ImportServiceNowCommandTableFields(this));
            CommandType = ImportServiceNowCommandType.ImportFromTable;
            IsEdited = true;
        }
        #endregion

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
        }

        public void SetDataConnectorReference(String name, bool isShared)
        {
            ActionUtil.SetDataConnectorReference(DataConnectorDefinition, name, isShared);
        }

        public ImportServiceNowCommandBase Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public ImportServiceNowCommandTables ImportTables
        {
            get { return _importTables; }
        }

        private void SetImportTables(ImportServiceNowCommandTables importTables)
        {
            this._importTables = importTables;
        }

        public ImportServiceNowCommandTable ImportTable
        {
            get { return _importTable; }
        }

        private void SetImportTable(ImportServiceNowCommandTable importTable)
        {
            this._importTable = importTable;
        }

        public ImportServiceNowCommandTableFields ImportTableFields
        {
            get { return _importTableFields; }
        }

        private void SetImportTableFields(ImportServiceNowCommandTableFields importTableFields)
        {
            this._importTableFields = importTableFields;
        }

        public DependencyKind DependencyKind
        {
            get
            {
                // All three modes only read from ServiceNow, so each maps to Inbound; any other
                // enum value, such as one cast from an integer, throws instead of picking a
                // direction.
                switch (CommandType)
                {
                    case ImportServiceNowCommandType.ImportFromTable:
                    case ImportServiceNowCommandType.ListFields:
                    case ImportServiceNowCommandType.ListTables:
                        return DependencyKind.Inbound;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Only the connector and the selected command are validated, so errors in unselected
            // commands are not reported until their mode is chosen.
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters,
                DataConnectorDefinition.FancyParameterName);
            Command.ValidateProperties(res, Module.Parameters);
        }

        public override String Description
        {
            get
            {
                // Gives null rather than a text built from settings that failed validation.
                return ArePropertiesValid ? Command.GetDescription(DataConnectorDefinition) : null;
            }
        }

        public override bool CausesSideEffects
        {
            get
            {
                // The three known modes only read data and report no side effects; any other value
                // is treated as causing side effects.
                switch (_commandType)
                {
                    case ImportServiceNowCommandType.ListFields:
                    case ImportServiceNowCommandType.ListTables:
                    case ImportServiceNowCommandType.ImportFromTable:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            Command.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // The command type is read before the command element so Command.Read fills the object
            // for the saved mode; a missing attribute falls back to ImportFromTable, the same
            // default the constructor uses.
            DataConnectorDefinition.Read(data.Element(DataConnectorElementName));
            CommandType = XmlUtil.GetXAttributeEnumValue(data, CommandTypeAttributeName,
                ImportServiceNowCommandType.ImportFromTable);
            Command.Read(data.Element(ReadCommandElementName));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(DataConnectorDefinition.Save(DataConnectorElementName));
            res.Add(XmlUtil.CreateAttribute(CommandTypeAttributeName, CommandType));
            // Only the selected command is written, so settings of unselected commands are not
            // persisted.
            res.Add(Command.Save(ReadCommandElementName));
            return res;
        }

        public override ActionBase Clone()
        {
            var res = Clone<ImportServiceNowAction>();
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            // Each command is cloned with the new action as owner, and CommandType is set last so
            // its setter points the clone's Command at the clone's own copy and not at this
            // action's object.
            res.SetImportTables((ImportServiceNowCommandTables)ImportTables.Clone(res));
            res.SetImportTable((ImportServiceNowCommandTable)ImportTable.Clone(res));
            res.SetImportTableFields((ImportServiceNowCommandTableFields)ImportTableFields.Clone(res));
            res.CommandType = CommandType;
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices,
            DataConnectorCollection sharedDataConnectors)
        {
            Command.GenerateDocumentation(step, Project, sharedDataConnectors);
        }

        public ImportServiceNowCommandType CommandType
        {
            get
            {
                return _commandType;
            }
            set
            {
                _commandType = value;
                // Values outside these three cases change the stored type but leave Command on its
                // previous object.
                switch (_commandType)
                {
                    case ImportServiceNowCommandType.ListTables:
                        Command = ImportTables;
                        break;
                    case ImportServiceNowCommandType.ImportFromTable:
                        Command = ImportTable;
                        break;
                    case ImportServiceNowCommandType.ListFields:
                        Command = ImportTableFields;
                        break;
                }
            }
        }

        public void SetCommand(Type commandType)
        {
            // GetCommandType throws for any type other than the three command classes, so Command
            // changes only for those.
            CommandType = GetCommandType(commandType);
        }

        public String GetCommandDisplayName(Type commandType)
        {
            // The name comes from the enum's description, so an unknown type throws here as well.
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        public static ImportServiceNowCommandType GetCommandType(Type commandType)
        {
            // Comparisons are exact: typeof(ImportServiceNowCommandTableFields) gives ListFields,
            // but a subclass of any of these types is not matched and reaches the exception.
            if (commandType == typeof(ImportServiceNowCommandTables))
            {
                return ImportServiceNowCommandType.ListTables;
            }

            if (commandType == typeof(ImportServiceNowCommandTable))
            {
                return ImportServiceNowCommandType.ImportFromTable;
            }

            if (commandType == typeof(ImportServiceNowCommandTableFields))
            {
                return ImportServiceNowCommandType.ListFields;
            }

            throw new ArgumentException("HSBGumventSqsn");
        }
    }
}
