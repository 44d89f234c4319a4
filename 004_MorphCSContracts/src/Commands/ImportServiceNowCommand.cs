/*
 * Defines two commands for a ServiceNow import action: one lists the fields of a named table, and
 * the other lists every table. Each command supplies the same set of overrides: validation, a
 * one-line description, parameter and column name collection, XML read and save, cloning onto
 * another action, and step documentation. The field command keeps a single piece of state, the
 * table name. That name flows through validation, name collection, persistence and cloning. The
 * table command has no state. Both build documentation the same way: the wording and link path
 * come from whether the connector is shared, and a parameter-driven connector is first resolved to
 * the actual connector.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("importservicenow-fields")]
    [ActionCapabilityAttribute(ActionCapability.ListFields)]
    public class ImportServiceNowCommandTableFields : ImportServiceNowCommandBase
    {
        /// <summary>
        /// Starts as text-typed so TableName is usable before Read or a setter replaces it.
        /// </summary>
        TypifiedText m_tableName = new TypifiedText(TypifiedTextType.Text);

        public ImportServiceNowCommandTableFields(ImportServiceNowAction action) : base(action) { }

        public TypifiedText TableName { get { return m_tableName; } set { m_tableName = value; } }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Validation is delegated to the typified text, labelled with the table-name constant
            // and given the parameters and the first input it may reference.
            this.TableName.ValidateProperties(res, ImportServiceNowAction.k_TableName, true, parameters, FirstInput);
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            // Gives "<k_TableFields> <table name text> on <connector description>." with the table
            // name rendered through its own ToString rules.
            return $"{ImportServiceNowAction.k_TableFields} {TableName.ToString(ImportServiceNowAction.k_TableName, "", false, string.Empty)} on {dataConnectorDefinition.Description}.";
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The table name is the only value here that can refer to parameters or columns, so
            // collection goes through it alone.
            TableName.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            TableName.CollectColumnNames(refColumnNames);
        }

        public override void Read(XElement data)
        {
            // Expects the child element named by k_word, the same element Save writes.
            TableName.Read(data.Element(ReadWriteXmlUtil.k_word));
        }

        public override XElement Save(string name)
        {
            // The caller picks the outer element name, and the table name is nested under k_word
            // so Read can find it.
            XElement ret = new XElement(name, TableName.Save(ReadWriteXmlUtil.k_word));

            return ret;
        }

        public override ImportServiceNowCommandBase Clone(ImportServiceNowAction action)
        {
            // The clone is bound to the action passed in, not to this command's action.
            ImportServiceNowCommandTableFields ret = new ImportServiceNowCommandTableFields(action);
            ret.TableName = TableName.Clone();
            return ret;
        }


        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            // Resolves the table name against the module parameters and the action's first input,
            // so the text shows a concrete name where one can be computed.
            string tableName = this.TableName.GetTextValue(this.Action.Module.Parameters, this.Action.FirstInput, false);

            string retMessage = $"Get fields in ServiceNow table \"{tableName}\" based on connector ";
            retMessage = StringUtil.AppendIfNotEndsWith(retMessage, ("."), false);

            // This choice sets both the "shared"/"this" wording and the prefix of the connector
            // link path.
            string targetConnectorWhere = this.Action.DataConnectorDefinition.IsShared ? DocumentationConstants.k_Shared : DocumentationConstants.k_This;
            retMessage += targetConnectorWhere + " project";


            // When a parameter selects the connector, the connector it currently points to is
            // looked up in the shared and project collections, and the text then names that
            // parameter.
            if (this.Action.DataConnectorDefinition.Type == DataConnectorDefinitionType.Parameter)
            {
                DataConnectorBase actualConnector = this.Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, this.Action.Module.Parameters);
                retMessage += ".";

                step.Description.AddText(retMessage);
                // The second argument is a link path built as where + k_DataConnectors + "\" +
                // connector name.
                step.Description.AddText(actualConnector.Name, $"{targetConnectorWhere + DocumentationConstants.k_DataConnectors}\\{actualConnector.Name}");
                step.Description.AddText($" based on the current value in {ContractsUtil.ParameterName(this.Action.DataConnectorDefinition.Name)}");
            }
            else
            {
                // For a fixed connector, the definition's own name is linked directly without any
                // lookup.
                step.Description.AddText(retMessage + ".");
                step.Description.AddText(this.Action.DataConnectorDefinition.Name, $"{targetConnectorWhere + DocumentationConstants.k_DataConnectors}\\{this.Action.DataConnectorDefinition.Name}");
            }
        }
    }


    [HelpTopic("importservicenow-tables")]
    [ActionCapabilityAttribute(ActionCapability.ListTables)]
    public class ImportServiceNowCommandTables : ImportServiceNowCommandBase
    {
        /// <summary>
        /// Lists every table, so it has no state to collect, read or save.
        /// </summary>
        public ImportServiceNowCommandTables(ImportServiceNowAction action) : base(action) { }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return $"{ImportServiceNowAction.k_Tables} on {dataConnectorDefinition.Description}.";
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {            
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {            
        }

        public override void Read(XElement data)
        {            
        }

        public override XElement Save(string name)
        {
            // Still returns an element with the caller's name, so callers can handle both commands
            // the same way.
            return new XElement(name);
        }

        public override ImportServiceNowCommandBase Clone(ImportServiceNowAction action)
        {
            return new ImportServiceNowCommandTables(action);
        }


        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            string retMessage = $"Get all tables in ServiceNow based on connector ";
            retMessage = StringUtil.AppendIfNotEndsWith(retMessage, ("."), false);

            // Ends the final sentence in both branches: after the parameter name in one, and after
            // the linked connector in the other.
            string descriptionEnd = $".";

            string targetConnectorWhere = this.Action.DataConnectorDefinition.IsShared ? DocumentationConstants.k_Shared : DocumentationConstants.k_This;
            retMessage += targetConnectorWhere + " project";


            if (this.Action.DataConnectorDefinition.Type == DataConnectorDefinitionType.Parameter)
            {
                // Resolution happens only for parameter-driven connectors, and it depends on the
                // current parameter values.
                DataConnectorBase actualConnector = this.Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, this.Action.Module.Parameters);
                retMessage += ".";

                step.Description.AddText(retMessage);
                step.Description.AddText(actualConnector.Name, $"{targetConnectorWhere + DocumentationConstants.k_DataConnectors}\\{actualConnector.Name}");
                step.Description.AddText($" based on the current value in {ContractsUtil.ParameterName(this.Action.DataConnectorDefinition.Name)}{descriptionEnd}");
            }
            else
            {
                step.Description.AddText(retMessage + ".");
                step.Description.AddText(this.Action.DataConnectorDefinition.Name, $"{targetConnectorWhere + DocumentationConstants.k_DataConnectors}\\{this.Action.DataConnectorDefinition.Name}");
                step.Description.AddText(descriptionEnd);
            }
        }
    }
}
