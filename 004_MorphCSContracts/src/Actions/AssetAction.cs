using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Encapsulates an action to use custom catalog assets
    /// </summary>

    [DisplayName("Custom action")]
    [MiniHelp("Allows using Catalog assets inside workflows similarly to regular (built-in) actions")]
    public class AssetAction : ActionBase
    {
        /// <summary>
        /// Null means no id was read or assigned; Save then writes no assetId attribute, so a
        /// reload keeps it null.
        /// </summary>
        private Guid? _assetId = null;
        private CatalogResultType _catalogResultType = CatalogResultType.ComputedDataset;
        private string _assetPath = string.Empty;
        private string _assetName = string.Empty;
        private string _assetIconName = string.Empty;
        private string _assetDescription = string.Empty;
        /// <summary>
        /// Starts as an empty collection; Save writes no assetParameters element when it is empty,
        /// and ReadOverride reads that element whether or not it exists.
        /// </summary>
        private AssetParameterCollection _assetParameters = new AssetParameterCollection();

        /// <summary>
        /// Default constructor
        /// </summary>
        public AssetAction() : base(1, 1)
        {
        }

        /// <summary>
        /// Reference to custom action path
        /// </summary>
        public string AssetPath { get => _assetPath; set => _assetPath = value; }

        /// <summary>
        /// Reference to custom action id (useful to resolve potential name clashes, since this property is guaranteed to be unique)
        /// </summary>
        public Guid? AssetId { get => _assetId; set => _assetId = value; }

        /// <summary>
        /// Returns the name of the custom action being referenced
        /// </summary>
        public string AssetName { get => _assetName; set => _assetName = value; }

        /// <summary>
        /// Returns the icon of the custom action being referenced
        /// </summary>
        public string AssetIconName { get => _assetIconName; set => _assetIconName = value; }

        /// <summary>
        /// Returns the description of the custom action being referenced
        /// </summary>
        public string AssetDescription { get => _assetDescription; set => _assetDescription = value; }

        /// <summary>
        /// Returns the result type of the custom action being referenced
        /// </summary>
        public CatalogResultType AssetResultType { get => _catalogResultType; set => _catalogResultType = value; }

        /// <summary>
        /// Contains the assigned parameters for the custom action
        /// </summary>
        public AssetParameterCollection AssetParameters { get => _assetParameters; set => _assetParameters = value; }

        /// <summary>
        /// Description override
        /// </summary>
        public override string Description
        {
            get
            {
                // Returns null while the settings are invalid, so callers must tolerate a missing
                // description.
                if (ArePropertiesValid)
                {
                    // A stored description wins; otherwise the text is built from the name, e.g.
                    // Execute asset "Sales" for AssetName Sales.
                    return (string.IsNullOrEmpty(AssetDescription) ? "Execute asset " + StringUtil.InDoubleQuotes(AssetName) : AssetDescription);
                }
                return null;
            }
        }


        /// <summary>
        /// Icon image being delegated from the referenced action
        /// </summary>
        public override string ImageName { get => string.IsNullOrEmpty(AssetIconName) ? string.Empty : "assetIcon:" + AssetIconName; }

        /// <summary>
        /// Validates action settings
        /// </summary>
        /// <param name="res">Error collection to fill in case an error is detected</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Path is the only required asset attribute; name, icon and description may stay
            // empty.
            ValidationUtil.ValidateRequiredStringProperty(res, AssetPath, "asset path");
            // Passes FirstInput so FirstValue parameters can be checked against the input columns.
            AssetParameters.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        /// <summary>
        /// Collects parameter names, if any
        /// </summary>
        public override void CollectParameterNames() => AssetParameters.CollectParameterNames(RefParameterNames);

        /// <summary>
        /// Collects columns, if any
        /// </summary>
        public override void CollectColumnNames() => AssetParameters.CollectColumnNames(RefColumnNames);

        /// <summary>
        /// XML reading of the action
        /// </summary>
        /// <param name="data">Xml node containing the custom action configuration</param>
        public override void ReadOverride(XElement data)
        {
            // Path, name, icon and description read as optional, so an attribute missing from the
            // XML does not fail the read.
            AssetPath = XmlUtil.GetXAttributeValue(data, "assetPath", true);
            AssetId = XmlUtil.GetXAttributeNullableGuidValue(data, "assetId");
            AssetName = XmlUtil.GetXAttributeValue(data, "assetName", true);
            AssetIconName = XmlUtil.GetXAttributeValue(data, "assetIconName", true);
            AssetDescription = XmlUtil.GetXAttributeValue(data, "assetDescription", true);
            // A missing resultType falls back to ComputedDataset, the same default as the field.
            AssetResultType = XmlUtil.GetXAttributeEnumValue(data, "resultType", CatalogResultType.ComputedDataset);

            // Reads after the attributes; the element may be absent because Save skips an empty
            // collection.
            AssetParameters.Read(data.Element("assetParameters"));
        }

        /// <summary>
        /// XML writing of this action
        /// </summary>
        /// <param name="name">XML tag to use</param>
        public override XElement Save(string name)
        {
            // Base attributes come first, then the asset ones are appended to the same element.
            XElement res = base.Save(name);
            // Path is always written, even when empty, unlike the optional name, icon and
            // description.
            res.Add(XmlUtil.CreateAttribute("assetPath", AssetPath));
            XmlUtil.AddStringAttributeIfNotEmpty(res, "assetName", AssetName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "assetIconName", AssetIconName);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "assetDescription", AssetDescription);
            res.Add(XmlUtil.CreateAttribute("resultType", AssetResultType));

            // Writing only a present id keeps the attribute out of the XML, matching the nullable
            // read.
            if (AssetId.HasValue)
            {
                res.Add(XmlUtil.CreateAttribute("assetId", AssetId));
            }

            // Skipped for null or empty collections, so ReadOverride must cope with a missing
            // element.
            if (!CollectionUtil.IsListNullOrEmpty(AssetParameters))
            {
                res.Add(AssetParameters.Save("assetParameters"));
            }

            return res;
        }

        /// <summary>
        /// Generates a copy of this action
        /// </summary>
        public override ActionBase Clone()
        {
            var res = Clone<AssetAction>();
            res.AssetId = AssetId;
            res.AssetPath = AssetPath;
            res.AssetName = AssetName;
            res.AssetIconName = AssetIconName;
            res.AssetDescription = AssetDescription;
            res.AssetResultType = AssetResultType;
            // Copies the collection so edits to the clone's list do not change this action's list.
            res.AssetParameters = AssetParameters.Clone();
            return res;
        }

        /// <summary>
        /// Provides documentation at the workflow step level
        /// </summary>
        /// <param name="step">Documentation step being generated, to be filled with details</param>
        /// <param name="appendices">Output container for possibly nested, more detailed documentation</param>
        /// <param name="sharedDataConnectors">Documentation output connectors</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Only the name is documented; parameters and appendices are not added.
            step.Description.AddText("Custom action " + StringUtil.InDoubleQuotes(AssetName) + " executed using Catalog asset connection");
        }
    }
}
