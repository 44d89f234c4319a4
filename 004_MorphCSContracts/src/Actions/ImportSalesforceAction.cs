/*
 * Imports Salesforce records through a data connector, either with a hand-written SOQL Statement
 * (CustomSOQL mode) or with a structured SalesforceQuery (any other mode). DataConnectorDefinition
 * identifies the connector. It is validated, collected, saved, read, cloned and documented
 * alongside the mode-specific part. Mode decides whether Statement or Query is validated,
 * persisted and documented. CustomSoqlParseObjects is saved and read in every mode but affects
 * only the CustomSOQL documentation.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Attributes;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using ParameterCollection = Morph.CSContracts.Parameters.ParameterCollection;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.DataServices;
using List = Morph.CSContracts.Documentation.List;
using Morph.CSContracts.Actions.Salesforce;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import from Salesforce")]
    [HelpTopic("importsalesforce")]
    [MiniHelp("Import records from a Salesforce object, and, optionally, its child/parent objects.")]
    [ActionCategory("Import", "App/Cloud")]
    [ActionCapability(ActionCapability.ImportData)]
    public class ImportSalesforceAction : ActionBase, IActionWithDataConnector<SalesforceDataConnector>
    {
        #region Constructors

        /// <summary>
        /// No setup is needed: every property has an inline initializer.
        /// </summary>
        public ImportSalesforceAction()
            : base(1, 1)
        {
        }

        #endregion

        #region Instance properties

        DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        /// <summary>
        /// How to describe the data connector.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Forwards the connector's name and shared flag to the definition, which keeps the
        /// reference.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Always Inbound, since this action only reads from the connector.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get { return DependencyKind.Inbound; }
        }

        /// <summary>
        /// ReadOverride uses NoCode when the "mode" attribute is missing.
        /// </summary>
        ImportSalesforceMode _mode;
        public ImportSalesforceMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Used only in CustomSOQL mode; its text can hold parameter references, which
        /// CollectParameterNames extracts.
        /// </summary>
        string _statement = string.Empty;
        public string Statement
        {
            get { return _statement; }
            set { _statement = value; }
        }
        /// <summary>
        /// A new action starts with true, but ReadOverride uses false when
        /// custom_soql_parse_objects is absent, so the two starting points differ.
        /// </summary>
        bool _customSoqlParseObjects = true;
        public bool CustomSoqlParseObjects
        {
            get { return _customSoqlParseObjects; }
            set { _customSoqlParseObjects = value; }
        }
        /// <summary>
        /// Holds the structured query for every mode other than CustomSOQL.
        /// </summary>
        SalesforceQuery _query = new SalesforceQuery();
        public SalesforceQuery Query
        {
            get { return _query; }
            set { _query = value; }
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// The connector is checked in every mode, reported under "Instance". CustomSOQL then
        /// requires a non-empty Statement, and every other mode hands validation to Query.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Instance");
            if (Mode == ImportSalesforceMode.CustomSOQL)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, Statement, "Statement", false);
            }
            else
            {
                Query.ValidateProperties(res, Module.Parameters, FirstInput);
            }
        }

        /// <summary>
        /// Returns null while invalid; otherwise the object wording comes from Query.ObjectName
        /// with singular and plural forms.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    if (Mode == ImportSalesforceMode.CustomSOQL)
                    {
                        return "Import records using custom Salesforce SOQL statement from " + DataConnectorDefinition.Description;
                    }
                    else
                    {
                        return "Import records from Salesforce " + Query.ObjectName.ToString("object", "objects", false, string.Empty) + " from " +
                         DataConnectorDefinition.Description;
                    }
                }
                return null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Depends only on the connector definition, not on Statement or Query.
                if (!DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                {
                    return new InputOutputDescription("Salesforce", string.Empty, false);
                }
                return new InputOutputDescription("Salesforce", DataConnectorDefinition.Description, true);
            }
        }

        /// <summary>
        /// Only NoCode adds column names; CustomSOQL and any other mode add none.
        /// </summary>
        public override void CollectColumnNames()
        {
            switch (Mode)
            {
                case ImportSalesforceMode.NoCode:
                    Query.CollectColumnNames(RefColumnNames);
                    break;

            }
        }

        /// <summary>
        /// Connector parameters are always collected. In CustomSOQL mode, parameter names are
        /// pulled from the Statement text; otherwise Query reports its own.
        /// </summary>
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            if (Mode == ImportSalesforceMode.CustomSOQL)
            {
                CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(Statement));
            }
            else
            {
                Query.CollectParameterNames(RefParameterNames);
            }
        }

        /// <summary>
        /// Mode is read first because it decides whether the statement attribute or the query
        /// element is loaded.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("data_connector"));
            Mode = XmlUtil.GetXAttributeEnumValue<ImportSalesforceMode>(data, "mode", ImportSalesforceMode.NoCode);
            if (Mode == ImportSalesforceMode.CustomSOQL)
            {
                Statement = XmlUtil.GetXAttributeValue(data, "statement", true, false);
            }
            else
            {
                Query.Read(data.Element("query"));
            }
            CustomSoqlParseObjects = XmlUtil.GetXAttributeBoolValue(data, "custom_soql_parse_objects", false);
        }

        /// <summary>
        /// Writes the same names ReadOverride reads; the flag attribute comes last, outside the
        /// mode branch.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(DataConnectorDefinition.Save("data_connector"), XmlUtil.CreateAttribute("mode", Mode));
            if (Mode == ImportSalesforceMode.CustomSOQL)
            {
                res.Add(XmlUtil.CreateAttribute("statement", Statement));
            }
            else
            {
                res.Add(Query.Save("query"));
            }
            res.Add(XmlUtil.CreateAttribute("custom_soql_parse_objects", CustomSoqlParseObjects));
            return res;
        }

        /// <summary>
        /// Connector and query are cloned so the copy does not share those objects; Statement is a
        /// string and can be assigned directly.
        /// </summary>
        public override ActionBase Clone()
        {
            ImportSalesforceAction action = Clone<ImportSalesforceAction>();
            action.DataConnectorDefinition = DataConnectorDefinition.Clone();
            action.Mode = Mode;
            action.Statement = Statement;
            action.CustomSoqlParseObjects = CustomSoqlParseObjects;
            action.Query = Query.Clone();
            return action;
        }
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Both branches open with the same connector sentence. CustomSOQL then adds the
            // statement, passed along with the appendices and the project's
            // DocumentationAppendixThreshold, and a sentence saying whether it is parsed or run as
            // is.
            switch (Mode)
            {
                case ImportSalesforceMode.CustomSOQL:
                    DataConnectorDefinition.GenerateDocumentation<SalesforceDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, "This action imports records from the following Salesforce object(s) and the child/parent objects that directly relate to them, if any, from", "data source");
                    step.AddParagraph("The SOQL statement is:");
                    DocumentationUtil.AddParameterizedText(Statement, step, appendices, Table.Group.Project.DocumentationAppendixThreshold);
                    step.AddParagraph("The specified statement will be " + (CustomSoqlParseObjects ? "parsed to automatically import child/parent objects" : "executed as is") + ".");
                    break;
                default:
                    DataConnectorDefinition.GenerateDocumentation<SalesforceDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, "This action imports records from the following Salesforce object(s) and the child/parent objects that directly relate to them, if any, from", "data source");
                    Query.GenerateDocumentation(step);
                    break;
            }
        }
        #endregion
    }
}
