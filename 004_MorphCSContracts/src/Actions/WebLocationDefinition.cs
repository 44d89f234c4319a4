using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Settings;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Defines a web location.
    /// </summary>
    public class WebLocationDefinition
    {
        /// <summary>
        /// Both members start non-null so that either branch, and Clone and Equals, can dereference
        /// them whatever Type is set.
        /// </summary>
        private WebLocationType type;
        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        private TypifiedText baseUrl = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Gets or sets the type of the web location.
        /// </summary>
        public WebLocationType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Gets or sets the data connector.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the base URL.
        /// </summary>
        public TypifiedText BaseUrl
        {
            get
            {
                return baseUrl;
            }
            set
            {
                baseUrl = value;
            }
        }

        /// <summary>
        /// Gets a description of this instance.
        /// </summary>
        public string Description
        {
            get
            {
                if (Type == WebLocationType.DataConnector)
                {
                    return DataConnectorDefinition.Description;
                }
                else
                {
                    // Any Type other than DataConnector falls through to the base URL text.
                    return BaseUrl.ToString(string.Empty, Res.SettingsBaseUrlAction, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Collects the column names.
        /// </summary>
        /// <param name="names">The names.</param>
        public void CollectColumnNames(List<string> names)
        {
            // Only the base URL can reference columns; a connector adds no column names here.
            if (Type == WebLocationType.BaseUrl)
            {
                BaseUrl.CollectColumnNames(names);
            }
        }

        /// <summary>
        /// Collect all parameter names.
        /// </summary>
        /// <param name="names">The list of names.</param>
        public void CollectParameterNames(List<string> names)
        {
            if (Type == WebLocationType.DataConnector)
            {
                DataConnectorDefinition.CollectParameterNames(names);
            }
            else if (Type == WebLocationType.BaseUrl)
            {
                BaseUrl.CollectParameterNames(names);
            }
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The res.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="metaDataset">The meta dataset.</param>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            if (Type == WebLocationType.DataConnector)
            {
                DataConnectorDefinition.ValidateProperties(res, parameters, Res.SettingsDataConnectorAction);
            }
            else if (Type == WebLocationType.BaseUrl)
            {
                // The true argument is passed only for the base URL; the connector branch has no
                // such flag.
                BaseUrl.ValidateProperties(res, Res.SettingsBaseUrlAction, true, parameters, metaDataset);
            }
        }

        /// <summary>
        /// Reads the specified XML.
        /// </summary>
        /// <param name="data">The data.</param>
        public void Read(XElement data)
        {
            // A missing type attribute is read as DataConnector, not BaseUrl.
            Type = data.GetXAttributeEnumValue(Xml.WebLocation.Type, WebLocationType.DataConnector);

            // Only the active member is read; the other keeps whatever value this instance already
            // had.
            if (Type == WebLocationType.DataConnector)
            {
                DataConnectorDefinition.Read(data.Element(Xml.WebLocation.DataConnector));
            }
            else if (Type == WebLocationType.BaseUrl)
            {
                BaseUrl.Read(data.Element(Xml.WebLocation.BaseUrl));
            }
        }

        /// <summary>
        /// Saves the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public XElement Save(string name)
        {
            // The type attribute is always written, but only the active member's element follows,
            // so the inactive member is not kept across a save and read.
            var res = new XElement(name, XmlUtil.CreateAttribute(Xml.WebLocation.Type, Type));
            if (Type == WebLocationType.DataConnector)
            {
                res.Add(DataConnectorDefinition.Save(Xml.WebLocation.DataConnector));
            }
            else if (Type == WebLocationType.BaseUrl)
            {
                res.Add(BaseUrl.Save(Xml.WebLocation.BaseUrl));
            }
            return res;
        }

        /// <summary>
        /// Makes a deep copy of this instance.
        /// </summary>
        /// <returns></returns>
        public WebLocationDefinition Clone()
        {
            // Both members are copied, including the inactive one, so switching Type on the copy
            // exposes the same settings as on the original.
            return new WebLocationDefinition()
            {
                Type = Type,
                DataConnectorDefinition = DataConnectorDefinition.Clone(),
                BaseUrl = BaseUrl.Clone()
            };
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="other">The instance to compare with.</param>
        /// <returns>Indicates whether the specified object is equal to this instance.</returns>
        public bool Equals(WebLocationDefinition other)
        {
            if (other == null)
            {
                return false;
            }
            // Both members are compared whatever the Type, so an inactive setting still affects
            // equality even though Save omits it.
            return Type == other.Type && DataConnectorDefinition.Equals(other.DataConnectorDefinition) && BaseUrl.Equals(other.BaseUrl);
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="p">The paragraph to add text to.</param>
        /// <param name="proj">The project.</param>
        /// <param name="sharedDataConnectors">The shared data connectors.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="prepend">The text to prepend.</param>
        /// <param name="append">The text to append.</param>
        public void GenerateDocumentation(Paragraph p, Project proj, DataConnectorCollection sharedDataConnectors, ParameterCollection parameters, string prepend = "", string append = "")
        {
            if (Type == WebLocationType.DataConnector)
            {
                DataConnectorDefinition.GenerateDocumentation<WebLocationDataConnector>(p, proj, sharedDataConnectors, parameters, prepend, append);
            }
            else if (Type == WebLocationType.BaseUrl)
            {
                string text = string.Empty;
                // An empty or null prepend adds nothing; otherwise it gets exactly one trailing
                // space, e.g. "Send to" becomes "Send to ".
                if (!string.IsNullOrEmpty(prepend))
                {
                    text = StringUtil.AppendIfNotEndsWith(prepend, " ", false);
                }
                // Parameter and FirstValue are described in words; any other text type is written
                // as its raw value.
                if (BaseUrl.Type == TypifiedTextType.Parameter)
                {
                    text += " the parameter " + ContractsUtil.ParameterName(BaseUrl.Value);
                }
                else if (BaseUrl.Type == TypifiedTextType.FirstValue)
                {
                    text += " the first value of column " + ContractsUtil.ColumnName(BaseUrl.Value);
                }
                else
                {
                    text += BaseUrl.Value;
                }
                // The append text gets a single leading space unless it already has one, e.g.
                // "now" becomes " now".
                if (!string.IsNullOrEmpty(append))
                {
                    text += StringUtil.PrependIfNotStartsWith(append, " ");
                }
                // The whole sentence is added as one text run.
                p.AddText(text, null);
            }
        }
    }
}
