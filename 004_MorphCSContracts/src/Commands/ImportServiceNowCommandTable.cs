/*
 * Holds the settings of a ServiceNow table import and turns them into validation errors,
 * referenced names, XML, copies and step documentation. The abstract base ties each command to its
 * owning import action and exposes that action's first input dataset. Subclasses must supply a
 * description, documentation, XML read and save, and a clone. The table command stores the table
 * name, filters, an optional list of fields, an optional top-rows limit and a row-id column flag.
 * Read and Save use matching element and attribute names, so a saved command reads back into the
 * same settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Base for commands owned by an ImportServiceNowAction. The owner is set once through the
    /// constructor because the setter is private.
    /// </summary>
    public abstract class ImportServiceNowCommandBase : IActionCommand
    {
        private ImportServiceNowAction _action;

        public ImportServiceNowAction Action
        {
            get { return _action; }
            private set { _action = value; }
        }

        /// <summary>
        /// Returns null when no action is attached, so callers must check for null before using the
        /// dataset.
        /// </summary>
        public MetaDataset FirstInput => Action?.FirstInput;

        #region Constructor

        protected ImportServiceNowCommandBase(ImportServiceNowAction action)
        {
            Action = action;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// These three hooks do nothing by default, so a subclass with no parameters, columns or
        /// checks need not override them.
        /// </summary>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        { }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        { }

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        { }

        public abstract string GetDescription(DataConnectorDefinition dataConnectorDefinition);

        public abstract void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors);
        public abstract void Read(XElement data);

        public abstract XElement Save(string name);

        /// <summary>
        /// Takes the new owner so that the copy belongs to that action rather than to this
        /// command's action.
        /// </summary>
        public abstract ImportServiceNowCommandBase Clone(ImportServiceNowAction action);

        #endregion

        #region IActionCommand Members

        /// <summary>
        /// Explicit interface member: code that only knows IActionCommand still reaches the owning
        /// action, typed as ActionBase.
        /// </summary>
        ActionBase IActionCommand.Action => Action;

        #endregion
    }

    [ActionCapability(ActionCapability.ImportTable)]
    [HelpTopic("importservicenow-table")]
    public class ImportServiceNowCommandTable : ImportServiceNowCommandBase
    {
        /// <summary>
        /// The table name is resolved through module parameters and the first input when
        /// documentation is built.
        /// </summary>
        private TypifiedText _tableName = new TypifiedText(TypifiedTextType.Text);
        private ServiceNowFilterCollection _serviceNowFilters = new ServiceNowFilterCollection();
        /// <summary>
        /// When true, only the names in _fieldsCollection are meant to be imported, and validation
        /// requires at least one name.
        /// </summary>
        private bool _importSelectedFields;
        private StringCollection _fieldsCollection = new StringCollection();
        private bool _importOnlyTopRows;
        /// <summary>
        /// Defaults to a number of 10. It is validated and documented only while _importOnlyTopRows
        /// is true.
        /// </summary>
        private TypifiedNumber _topRowsCount = new TypifiedNumber("10", TypifiedNumberType.Number);
        private bool _includeRowIdsColumn;

        public TypifiedText TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public ServiceNowFilterCollection ServiceNowFilters
        {
            get { return _serviceNowFilters; }
            set { _serviceNowFilters = value; }
        }

        public bool ImportSelectedFields
        {
            get { return _importSelectedFields; }
            set { _importSelectedFields = value; }
        }

        public StringCollection FieldsCollection
        {
            get { return _fieldsCollection; }
            set { _fieldsCollection = value; }
        }

        public bool ImportOnlyTopRows
        {
            get { return _importOnlyTopRows; }
            set { _importOnlyTopRows = value; }
        }

        public TypifiedNumber TopRowsCount
        {
            get { return _topRowsCount; }
            set { _topRowsCount = value; }
        }

        public bool IncludeRowIdsColumn
        {
            get { return _includeRowIdsColumn; }
            set { _includeRowIdsColumn = value; }
        }



        #region Constructors

        /// <summary>
        /// Fields keep their initializer defaults: text table name, no filters or fields, a limit
        /// of 10 that is off, and no row-id column.
        /// </summary>
        public ImportServiceNowCommandTable(ImportServiceNowAction action) : base(action)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Every error is appended to res. The table name and the filters are always checked, while
        /// the field list and row count are checked only when their flags are on.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            int paramsCount = 1;

            TableName.ValidateProperties(res, CSTextResources.ImportServiceNow_TableCountName, true, parameters, FirstInput);

            ServiceNowFilters.ValidateProperties(res, parameters, FirstInput);

            // For example, ImportSelectedFields true with an empty list adds NoSelectedFields.
            // With the flag false, an empty list is accepted.
            if (ImportSelectedFields && !FieldsCollection.Any())
                res.Add(CSTextResources.ImportServiceNow_NoSelectedFields);

            // Unlike the table name, the count is validated with null in place of FirstInput.
            if (ImportOnlyTopRows)
                TopRowsCount.ValidateProperties(res, CSTextResources.Import_TopRows_Count_NameProper, true, parameters, null, paramsCount);

        }


        /// <summary>
        /// Builds prefix + table name text + period + connector description.
        /// dataConnectorDefinition must be non-null because its Description is read.
        /// </summary>
        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return CSTextResources.ImportServiceNow_ImportingTable + TableName.ToString(CSTextResources.ImportServiceNow_TablePropertyName, CSTextResources.Dataset_SingularText, false) + CSTextResources.DataConnector_Period + dataConnectorDefinition.Description;
        }

        /// <summary>
        /// Only the table name and the row count are searched for parameter references. The filters
        /// and the field list are not searched.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            TableName.CollectParameterNames(refParameterNames);
            TopRowsCount.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// The row-id column name goes first when enabled, followed by any column names from the
        /// table name and the count.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            if (IncludeRowIdsColumn)
                refColumnNames.Add(CSTextResources.IdColumnName);

            TableName.CollectColumnNames(refColumnNames);
            TopRowsCount.CollectColumnNames(refColumnNames);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Child elements hold the table, filters, fields and count. The three flags are attributes
        /// that default to false when missing.
        /// </summary>
        public override void Read(XElement data)
        {
            TableName.Read(data.Element(CSTextResources.ImportServiceNow_TablePropertyName_XML));
            ServiceNowFilters.Read(data.Element(CSTextResources.ImportServiceNow_ServiceNowFiltersProperty));
            FieldsCollection.Read(data.Element(CSTextResources.ImportServiceNow_FieldMappingsProperty));
            ImportSelectedFields = data.GetXAttributeBoolValue(CSTextResources.ImportSelectedFields, false);
            ImportOnlyTopRows = data.GetXAttributeBoolValue(CSTextResources.ImportOnlyTopRows, false);
            TopRowsCount.Read(data.Element(CSTextResources.ImportOnlyTopRows_Count));
            IncludeRowIdsColumn = data.GetXAttributeBoolValue(CSTextResources.ImportIncludeRowIdsColumn, false);
        }

        /// <summary>
        /// Element and attribute names match those used in Read, so the output of Save can be
        /// passed back to Read.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name, new object[]
                                                    {
                                                        TableName.Save(CSTextResources.ImportServiceNow_TablePropertyName_XML),
                                                        ServiceNowFilters.Save(CSTextResources.ImportServiceNow_ServiceNowFiltersProperty),
                                                        FieldsCollection.Save(CSTextResources.ImportServiceNow_FieldMappingsProperty),
                                                        XmlUtil.CreateAttribute(CSTextResources.ImportSelectedFields, ImportSelectedFields),
                                                        XmlUtil.CreateAttribute(CSTextResources.ImportOnlyTopRows, ImportOnlyTopRows),
                                                        TopRowsCount.Save(CSTextResources.ImportOnlyTopRows_Count),
                                                        XmlUtil.CreateAttribute(CSTextResources.ImportIncludeRowIdsColumn, IncludeRowIdsColumn)
                                                       });
        }

        public override ImportServiceNowCommandBase Clone(ImportServiceNowAction action)
        {
            // Reference members are copied through their own Clone so the copy can be edited on
            // its own. The booleans are copied by value.
            return new ImportServiceNowCommandTable(action) { TableName = TableName.Clone(), ServiceNowFilters = ServiceNowFilters.Clone(), FieldsCollection = FieldsCollection.Clone(), ImportSelectedFields = ImportSelectedFields, ImportOnlyTopRows = ImportOnlyTopRows, TopRowsCount = TopRowsCount.Clone(), IncludeRowIdsColumn = IncludeRowIdsColumn };
        }

        #endregion

        #region Documentation

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            // Resolves the table name against the module's parameters and the first input before
            // it goes into the text.
            string tName = TableName.GetTextValue(Action.Module.Parameters, Action.FirstInput, false);
            step.Description.AddText(CSTextResources.TableImport_ImportingFromTable + tName + CSTextResources.TableImport_FromTable,null);
            // Chooses the shared or embedded keyword from the definition's IsShared flag.
            string specification = Action.DataConnectorDefinition.IsShared ? CSTextResources.CommandDocumentation_SharedKeyword : CSTextResources.CommandDocumentation_EmbeddedKeyword;
            string dest = CSTextResources.CommandDocumentation_UsingConnection + specification + CSTextResources.CommandDocumentation_DataConnector;
            // A parameter-supplied connector is looked up in the shared and project collections to
            // show its real name and the parameter reference.
            if (Action.DataConnectorDefinition.Type == DataConnectorDefinitionType.Parameter)
            {
                DataConnectorBase dataConnector = Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);
                dest += CSTextResources.CommandDocumentation_SuppliedViaParameter;
                step.Description.AddText(dest,null);
                step.Description.AddText(dataConnector.Name, specification + CSTextResources.CommandDocumentation_DataConnector_Named + dataConnector.Name);
                step.Description.AddText(CSTextResources.CommandDocumentation_ParameterReference + ContractsUtil.ParameterName(Action.DataConnectorDefinition.Name),null);
            }
            else
            {
                // Otherwise the definition's own name is shown as the connector name.
                step.Description.AddText(dest + CSTextResources.CommandDocumentation_SuppliedViaParameter,null);
                step.Description.AddText(Action.DataConnectorDefinition.Name, specification + CSTextResources.CommandDocumentation_DataConnector_Named + Action.DataConnectorDefinition.Name);
            }
            // Chosen fields are shown as an unordered list. Otherwise the text says that the
            // table's fields are imported.
            if (ImportSelectedFields)
            {
                step.Description.AddText(CSTextResources.ImportServiceNow_SelectFields + ":",null);
                step.Items.Add(new List(ListType.Unordered, FieldsCollection));                
            }
            else
                step.Description.AddText(CSTextResources.ImportServiceNow_SelectTableFields,null);

            // The filter section is written only when there is at least one filter.
            if (!ServiceNowFilters.IsNullOrEmpty())
            {
                step.AddParagraph(CSTextResources.ImportServiceNow_Filters_Header);
                string filterQuery = string.Empty;
                // Each filter's query part is added in collection order to one paragraph.
                foreach (ServiceNowFilter snFilter in ServiceNowFilters)
                {
                    filterQuery += snFilter.GetQueryPart(Action) + CSTextResources.CommandDocumentation_SuppliedViaParameter;
                }
                step.AddParagraph(filterQuery);
            }

            // ToQuantityString is given both the rows wording and the all-rows wording for the
            // count.
            if (ImportOnlyTopRows)
                step.AddParagraph(CSTextResources.ImportTableTop_FirstRows +TopRowsCount.ToQuantityString(CSTextResources.Import_Table_Rows, CSTextResources.Import_All_Rows) + CSTextResources.ImportTableTop_FromSource);            

            // The row-id column gets a paragraph only when it is enabled, matching
            // CollectColumnNames.
            if (IncludeRowIdsColumn)
                step.AddParagraph(CSTextResources.ImportTableTop_IncludeRowIdsColumn);
        }

        #endregion
    }
}
