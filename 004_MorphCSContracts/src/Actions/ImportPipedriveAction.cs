/*
 * Configures an import step that fetches one kind of Pipedrive record, chosen by Entity, through a
 * referenced data connector. The properties hold the settings, and ValidatePropertiesOverride,
 * ReadOverride, Save, Clone and GenerateDocumentation each read them. ImportMode and Entity decide
 * which sub-settings take part. FilterName counts only in Filter mode. ImportDealsOption counts
 * only for deals outside Filter mode. Attributes counts only when ImportAllAttributes is false.
 * ReadOverride and Save test the same conditions, so an element written by Save is read back with
 * the same branches.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// This action imports data from Pipedrive.
    /// </summary>
    [DisplayName("Import from Pipedrive")]
    [HelpTopic("importpipedrive")]
    [MiniHelp("Import data from Pipedrive such as deals, organizations, or persons.")]
    [ActionCategory(CoreConstants.ACTION_CATEGORY_IMPORT, CoreConstants.ACTION_CATEGORY_IMPORT_APP)]
    [ActionCapabilityAttribute(ActionCapability.ImportData)]
    public class ImportPipedriveAction : ActionBase, IActionWithDataConnector<PipedriveDataConnector>
    {
        #region data members

        /// <summary>
        /// Starts as an empty definition. ReadOverride fills this instance in place through Read
        /// instead of replacing it.
        /// </summary>
        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        /// <summary>
        /// ReadOverride passes Deals as the fallback when the entity attribute is absent.
        /// </summary>
        private PipedriveEntity entity;
        /// <summary>
        /// ReadOverride passes All as the fallback when the mode attribute is absent. Filter mode
        /// switches on FilterName handling everywhere else in the class.
        /// </summary>
        private PipedriveImportMode importMode;
        /// <summary>
        /// Only read, saved and documented for deals when ImportMode is not Filter. Otherwise it
        /// keeps whatever value it already had.
        /// </summary>
        private PipedriveImportDealsOption importDealsOption;
        private TypifiedText filterName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// True by default, so a new action passes the attribute check in validation without any
        /// attributes listed.
        /// </summary>
        private bool importAllAttributes = true;
        /// <summary>
        /// Consulted only when ImportAllAttributes is false. In that case it supplies the column
        /// names, the saved attributes element and the documented list.
        /// </summary>
        private StringCollection attributes = new StringCollection();

        #endregion


        /// <summary>
        /// The constructor.
        /// </summary>
        public ImportPipedriveAction() : base(1, 1)
        {
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return dataConnectorDefinition; }
            set { dataConnectorDefinition = value; }
        }
        
        /// <summary>
        /// Forwards the connector name and shared flag to the definition, which keeps the
        /// reference.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }
        
        /// <summary>
        /// Always Inbound, because this action reads data from Pipedrive rather than writing to it.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get { return DependencyKind.Inbound; }
        }
        
        public PipedriveEntity Entity
        {
            get { return entity; }
            set { entity = value; }
        }

        public PipedriveImportMode ImportMode
        {
            get { return importMode; }
            set { importMode = value; }
        }
        
        public PipedriveImportDealsOption ImportDealsOption
        {
            get { return importDealsOption; }
            set { importDealsOption = value; }
        }

        public TypifiedText FilterName
        {
            get { return filterName; }
            set { filterName = value; }
        }

        public bool ImportAllAttributes
        {
            get { return importAllAttributes; }
            set { importAllAttributes = value; }
        }
        
        public StringCollection Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        /// <summary>
        /// The connector is always checked, and the filter name only in Filter mode. An explicit
        /// attribute selection must not be null or empty. For example, ImportAllAttributes false
        /// with zero attributes adds exactly one error.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data connector");
            if (ImportMode == PipedriveImportMode.Filter)
            {
                FilterName.ValidateProperties(res, "Filter name", true, Module.Parameters, FirstInput);
            }
            if ((!ImportAllAttributes && (CollectionUtil.IsListNullOrEmpty(this.Attributes))))
            {
                res.Add("Either attributes must be specified or 'Import all attributes' must be checked.");
            }
        }

        public override string Description
        {
            get
            {
                // Yields null while any property is invalid, so callers get no text for a
                // half-configured action.
                if (ArePropertiesValid)
                {
                    return "Import " + EnumUtil.GetEnumDescription(Entity) + " from " + DataConnectorDefinition.Description;
                }
                else
                {
                    return null;
                }
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Depends only on the connector's validity. An invalid connector gives empty
                // detail text and a false flag, whatever the entity or filter settings are.
                if (!DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                {
                    return new InputOutputDescription("The Pipedrive data", string.Empty, false);
                }
                else
                {
                    return new InputOutputDescription("The Pipedrive data", DataConnectorDefinition.Description, true);
                }
            }
        }

        public override void CollectColumnNames()
        {
            // Importing all attributes contributes no column names. Only an explicit list is
            // registered.
            if (!ImportAllAttributes)
            {
                CollectColumnNames(Attributes);
            }
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            // Parameters used by the filter name are collected only in Filter mode, matching when
            // validation checks it.
            if (ImportMode == PipedriveImportMode.Filter)
            {
                FilterName.CollectParameterNames(RefParameterNames);
            }
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element(CoreConstants.TAG_DATA_CONNECTOR_DEFINITION));
            this.Entity = XmlUtil.GetXAttributeEnumValue<PipedriveEntity>(data, CoreConstants.ATTRIBUTE_ENTITY, PipedriveEntity.Deals);
            this.ImportMode = XmlUtil.GetXAttributeEnumValue<PipedriveImportMode>(data, CoreConstants.ATTRIBUTE_IMPORT_MODE, PipedriveImportMode.All);
            // Filter mode takes precedence over the deals branch. A deals import in Filter mode
            // reads the filter name and leaves ImportDealsOption untouched.
            if (ImportMode == PipedriveImportMode.Filter)
            {
                this.FilterName.Read(data.Element(CoreConstants.TAG_FILTER_NAME));
            }
            else if (Entity == PipedriveEntity.Deals)
            {
                this.ImportDealsOption = XmlUtil.GetXAttributeEnumValue<PipedriveImportDealsOption>(data, CoreConstants.ATTRIBUTE_IMPORT_DEALS_OPTION, PipedriveImportDealsOption.AllNonDeleted);
            }

            // Falls back to true when the attribute is missing, so older or minimal elements
            // import all attributes.
            this.ImportAllAttributes = XmlUtil.GetXAttributeBoolValue(data, CoreConstants.ATTRIBUTE_IMPORT_ALL_ATTRIBUTES, true);
            if (!this.ImportAllAttributes)
            {
                // Fills the existing collection from the attributes element. This element exists
                // only when Save wrote it for a false flag.
                this.Attributes.Read(data.Element(CoreConstants.TAG_ATTRIBUTES));
            }
        }

        public override XElement Save(string name)
        {
            // The base element already carries the common action data. The Pipedrive settings are
            // appended to it.
            XElement data = base.Save(name);
            data.Add(DataConnectorDefinition.Save(CoreConstants.TAG_DATA_CONNECTOR_DEFINITION),
                XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_ENTITY, Entity),
                XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_IMPORT_MODE, ImportMode),
                XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_IMPORT_ALL_ATTRIBUTES, ImportAllAttributes));
            // Mirrors the branches in ReadOverride. A Filter-mode deals action stores a filter
            // name but no deals option.
            if (ImportMode == PipedriveImportMode.Filter)
            {
                data.Add(FilterName.Save(CoreConstants.TAG_FILTER_NAME));
            }
            else if (Entity == PipedriveEntity.Deals)
            {
                data.Add(XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_IMPORT_DEALS_OPTION, ImportDealsOption));
            }
            if (!this.ImportAllAttributes)
            {
                data.Add(Attributes.Save(CoreConstants.TAG_ATTRIBUTES));
            }

            return data;
        }

        /// <summary>
        /// Calls Clone on the connector definition, filter name and attribute collection instead of
        /// handing the same instances to the copy. Enums and the flag are value types.
        /// </summary>
        public override ActionBase Clone()
        {
            var res = base.Clone<ImportPipedriveAction>();
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.Entity = Entity;
            res.ImportMode = ImportMode;
            res.FilterName = FilterName.Clone();
            res.ImportDealsOption = ImportDealsOption;
            res.ImportAllAttributes = ImportAllAttributes;
            res.Attributes = Attributes.Clone();

            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // The filter, deals-option or import-all clause below is appended to this same
            // description sentence.
            step.Description.AddText("Import " + EnumUtil.GetEnumDescription(Entity) + " from " + DataConnectorDefinition.Description + ".");
            if (ImportMode == PipedriveImportMode.Filter)
            {
                step.Description.AddText(" Use the filter " + FilterName.ToString("named ", "given in variable ", false, string.Empty) + ".");
            }
            else if (Entity == PipedriveEntity.Deals)
            {
                // The deals option's description is lowercased to fit in the middle of the
                // sentence.
                step.Description.AddText(" Import " + EnumUtil.GetEnumDescription(ImportDealsOption).ToLower() + ".");
            }
            else
            {
                step.Description.AddText(" Import all.");
            }

            if (this.ImportAllAttributes)
            {
                step.AddParagraph("Import all attributes.");
            }
            else 
            {
                step.AddParagraph("Import the following attributes:");
                // Lists each selected attribute as one bullet of an unordered list.
                step.Items.Add(new List(ListType.Unordered, Attributes));
            }
        }
    }
}
