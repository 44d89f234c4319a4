/*
 * Describes a Microsoft Dataverse step that imports one entity by name. The import can be limited
 * to selected columns, narrowed by OData filters and capped to a number of top rows. The entity
 * name and row count are typified values, the filters and column list are collections, and two
 * flags turn column selection and the row cap on. Read, Save and Clone carry every setting.
 * Validation and documentation use the column list and row count only when their flag is set.
 */
using Microsoft.IdentityModel.Tokens;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// A command describing how to import an entity by its name.
    /// </summary>
    [HelpTopic("importmicrosoftdataverse-entity")]
    [ActionCapability(ActionCapability.ImportEntity)]
    public class ImportMicrosoftDataverseCommandEntity : ImportMicrosoftDataverseCommandBase
    {
        private TypifiedText entityName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// This field has no initializer, so it holds the enum's zero value until Read, which uses
        /// Unknown when the attribute is absent.
        /// </summary>
        private ODataColumnType entityType;
        private ODataFilterCollection odataFilters = new ODataFilterCollection();
        /// <summary>
        /// The column list is saved and cloned even while this flag is false; only validation and
        /// documentation depend on the flag.
        /// </summary>
        private bool importSelectedColumns = false;
        private StringCollection attributeCollections = new StringCollection();

        private bool importOnlyTopRows = false;

        /// <summary>
        /// Named with the top-rows resource text and typed as a number; it is validated and
        /// documented only when ImportOnlyTopRows is true.
        /// </summary>
        private TypifiedNumber topRowsCount = new TypifiedNumber(Resources.TopRowsCountText, TypifiedNumberType.Number);

        public ImportMicrosoftDataverseCommandEntity(ImportMicrosoftDataverseAction action) : base(action)
        {
        }

        public TypifiedText EntityName
        {
            get { return this.entityName; }
            set { this.entityName = value; }
        }

        public ODataColumnType EntityType
        {
            get { return this.entityType; }
            set { this.entityType = value; }
        }

        public ODataFilterCollection ODataFilters
        {
            get { return this.odataFilters; }
            set { this.odataFilters = value; }
        }

        public bool ImportSelectedColumns
        {
            get { return this.importSelectedColumns; }
            set { this.importSelectedColumns = value; }
        }

        public StringCollection AttributeCollections
        {
            get { return this.attributeCollections; }
            set { this.attributeCollections = value; }
        }

        public bool ImportOnlyTopRows
        {
            get { return this.importOnlyTopRows; }

            set { this.importOnlyTopRows = value; }
        }

        public TypifiedNumber TopRowsCount
        {
            get { return this.topRowsCount; }

            set { this.topRowsCount = value; }
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The fixed value 1 is passed only to the row-count check below.
            int defaultValue = 1;

            // The entity name and the filters are always checked; the column list and row count
            // are checked only when their flags call for it.
            this.entityName.ValidateProperties(res, Resources.EntityText, true, parameters, this.FirstInput);

            this.odataFilters.ValidateProperties(res, parameters, this.FirstInput);

            // Validate that the columns aren't empty
            if (this.ImportSelectedColumns && !this.AttributeCollections.Any())
            {
                // A flag set with an empty list adds one error; columns listed while the flag is
                // off are not checked.
                res.Add(Resources.YouMustAddAtLeastOneColumn);
            }

            // validate the top rows
            if (this.ImportOnlyTopRows)
            {
                // Unlike the entity name, the row count is checked with null in place of the first
                // input dataset.
                this.topRowsCount.ValidateProperties(res, Resources.TopRowsText, true, parameters, null, defaultValue);
            }
        }

        public override string GetDescription()
        {
            // The entity name is shown quoted, with the not-specified text as fallback, and the
            // sentence ends with a full stop.
            return Resources.ImportTheText + this.entityName.ToString(Resources.QuoteText, Resources.NotSpecifiedText, false) + Resources.DotText;
        }

        /// <summary>
        /// Row count parameters are collected even when ImportOnlyTopRows is false; the filters and
        /// column list are not walked here.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.EntityName.CollectParameterNames(refParameterNames);
            this.TopRowsCount.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.EntityName.CollectColumnNames(refColumnNames);
            this.TopRowsCount.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Missing flag attributes read as false and a missing entity type reads as Unknown; each
        /// child element is passed to its own collection or typified value to parse.
        /// </summary>
        public override void Read(XElement data)
        {
            this.EntityName.Read(data.Element(Resources.EntityElementText));
            this.ODataFilters.Read(data.Element(Resources.ODataFiltersText));
            this.AttributeCollections.Read(data.Element(Resources.AttributeCollectionsText));
            this.ImportSelectedColumns = data.GetXAttributeBoolValue(Resources.ImportSelectedColumnsText, false);
            this.ImportOnlyTopRows = data.GetXAttributeBoolValue(Resources.ImportOnlyTopRowsText, false);
            this.TopRowsCount.Read(data.Element(Resources.TopRowsElementText));
            this.EntityType = data.GetXAttributeEnumValue<ODataColumnType>(Resources.EntityTypeText, ODataColumnType.Unknown);
        }

        public override XElement Save(string name)
        {
            // Children and attributes use the same resource names that Read looks up.
            return new XElement(name, 
                this.EntityName.Save(Resources.EntityElementText),
                this.ODataFilters.Save(Resources.ODataFiltersText),
                this.AttributeCollections.Save(Resources.AttributeCollectionsText),
                XmlUtil.CreateAttribute(Resources.ImportSelectedColumnsText, this.ImportSelectedColumns),
                XmlUtil.CreateAttribute(Resources.ImportOnlyTopRowsText, this.ImportOnlyTopRows),
                this.TopRowsCount.Save(Resources.TopRowsElementText),
                XmlUtil.CreateAttribute(Resources.EntityTypeText, this.EntityType));
        }

        public override ImportMicrosoftDataverseCommandBase Clone(ImportMicrosoftDataverseAction action)
        {
            // The object initializer replaces each reference-type setting with its own Clone()
            // result; the flags and entity type copy by value.
            return new ImportMicrosoftDataverseCommandEntity(action)
            {
                EntityName = this.EntityName.Clone()
                , ODataFilters = this.ODataFilters.Clone()
                , AttributeCollections = this.AttributeCollections.Clone()
                , ImportSelectedColumns = this.ImportSelectedColumns
                , ImportOnlyTopRows = this.ImportOnlyTopRows
                , TopRowsCount = this.TopRowsCount.Clone()
                , EntityType = this.EntityType
            };
        }

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            // The entity name is resolved against the module parameters and first input, not shown
            // raw and quoted as in GetDescription.
            string entityName = this.EntityName.GetTextValue(this.Action.Module.Parameters, this.Action.FirstInput, false);
            step.Description.AddText(Resources.ImportText + entityName + Resources.EntitySuffixText);

            this.Action.DataConnectorDefinition.GenerateDocumentation<MicrosoftDataverseDataConnector>(step.Description
                                                    , proj
                                                    , sharedDataConnectors
                                                    , this.Action.Module.Parameters
                                                    , Resources.GetAvailableEntitiesText
                                                    , string.Empty
                                                );

            // With selected columns on, the column list becomes an unordered bullet list;
            // otherwise a single sentence says all columns are used.
            if (this.ImportSelectedColumns)
            {
                step.Description.AddText(Resources.UsingTheSelectColumnListText);
                step.Items.Add(new List(ListType.Unordered, this.AttributeCollections));
            }
            else
            {
                step.Description.AddText(Resources.SelectingAllAvailableColumnsText);
            }

            // Add the OData filters section
            if (!this.ODataFilters.IsListNullOrEmpty())
            {
                step.AddParagraph(Resources.ByApplyingTheFollowingFiltersText);
                // Each filter's query part is followed by the filter line text, and all parts are
                // joined into one paragraph; with filters A and B the result is A, separator, B,
                // separator.
                string filterPart = string.Empty;
                foreach (ODataFilter filter in this.ODataFilters)
                {
                    filterPart += filter.GetQueryPart(this.Action, ODataColumnType.Unknown, true) + Resources.FilterLine;
                }

                step.AddParagraph(filterPart);
            }

            if (this.ImportOnlyTopRows)
            {
                // The row count is phrased through ToQuantityString with the two row resources and
                // closed with a full stop.
                step.AddParagraph(Resources.OnlyTheTopText + this.TopRowsCount.ToQuantityString(Resources.Rows, Resources.RowWithinTheTable) + Resources.DotText);
            }
        }
    }
}
