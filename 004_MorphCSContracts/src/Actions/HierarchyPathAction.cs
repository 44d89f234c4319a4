using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Works with a table or view and calculates paths similar to /home/tmp in Linux systems.
    /// The table represents a nested hierarcy if values in a given column reference another primary key column in the same table.
    /// It will not work with tables where hierarchy is defined by a join table with separate primary and parent key columns. 
    /// This action analyzes the table and calculates all paths bases on columns that represent a primary and a parent key
    /// codes.
    /// </summary>
    [DisplayName("Hierarchy path")]
    [HelpTopic("hierarchypath")]
    [MiniHelp("Calculate hierarchy paths for values that reference a parent value in the same table.")]
    [ActionCategory("Transform", new[] { "Advanced" })]
    [Capabilities.ActionCapabilityAttribute(Capabilities.ActionCapability.HierarchyDataCalculation)]
    public class HierarchyPathAction : ActionBase
    {
        #region Data members
        // This field backs PathType; Labels is the default when reading XML.
        private HierarchyPathType pathType;
        // This field backs ReversePaths; false is the default when reading XML.
        private bool reversePaths;
        #endregion Data members

        #region Constructor and properties
        /// <summary>
        /// Initializes a new instance of the HierarchyPathAction class.
        /// </summary>
        public HierarchyPathAction() : base(1, 1)
        {
        }

        /// <summary>
        /// Base column name.
        /// </summary>
        public string PrimaryKeyColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Parent column name.
        /// </summary>
        public string ParentKeyColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Path type.
        /// </summary>
        public HierarchyPathType PathType
        {
            get
            {
                return pathType;
            }
            set
            {
                pathType = value;
            }
        }

        /// <summary>
        /// Items column name.
        /// </summary>
        public string LabelsColumnName { get; set; } = string.Empty;

        /// <summary>
        /// If true, paths will be reversed.
        /// </summary>
        public bool ReversePaths
        {
            get
            {
                return reversePaths;
            }
            set
            {
                reversePaths = value;
            }
        }
        #endregion Constructor and properties

        #region Validation

        /// <summary>
        /// Gets action errors. Override to validate specific settings.
        /// </summary>
        /// <param name="res">Result.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The key and parent columns are always required; a labels column is required only for
            // the Labels path type.
            ValidationUtil.ValidateRequiredStringProperty(res, PrimaryKeyColumnName, Resources.ErrorKeyColumn, false);
            ValidationUtil.ValidateRequiredStringProperty(res, ParentKeyColumnName, Resources.ErrorParentColumn, false);
            if (PathType == HierarchyPathType.Labels)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, LabelsColumnName, Resources.ErrorLablesColumn, false);
            }
        }

        #endregion Validation

        #region Properties

        /// <summary>
        /// Description.
        /// </summary>
        public override string Description
        {
            get
            {
                // While settings are invalid this returns null; otherwise the text is fixed and
                // does not name the columns.
                if (ArePropertiesValid)
                {
                    return Resources.CalculateHierarchyPaths;
                }

                return null;
            }
        }

        /// <summary>
        /// Collects action column names that this action uses.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Both key columns are always reported, even while they are empty.
            CollectColumnNames(new[] { PrimaryKeyColumnName, ParentKeyColumnName });
            // The labels column is referenced only for the Labels path type.
            if (PathType == HierarchyPathType.Labels)
            {
                CollectColumnNames(LabelsColumnName);
            }
        }
        #endregion Properties

        #region Reading and writing

        /// <summary>
        /// Reads data from the given Xml element.
        /// </summary>
        /// <param name="data">Xml element with data.</param>
        public override void ReadOverride(XElement data)
        {
            // A missing PathType attribute falls back to Labels below.
            PrimaryKeyColumnName = XmlUtil.GetXAttributeValue(data, Resources.KeyColumnName, true, false);
            ParentKeyColumnName = XmlUtil.GetXAttributeValue(data, Resources.ParentKeyColumnName, true, false);
            PathType = XmlUtil.GetXAttributeEnumValue<HierarchyPathType>(data, Resources.PathType, HierarchyPathType.Labels);
            // The labels column is read only for Labels; otherwise LabelsColumnName keeps its
            // current value.
            if (PathType == HierarchyPathType.Labels)
            {
                LabelsColumnName = XmlUtil.GetXAttributeValue(data, Resources.ItemsColumnName, true, false);
            }

            // Older data without this attribute reads as not reversed.
            ReversePaths = XmlUtil.GetXAttributeBoolValue(data, Resources.ReversePaths, false);
        }

        /// <summary>
        /// Saves data to a XDocument object.
        /// </summary>
        /// <param name="name">Name of the root element.</param>
        /// <returns>XDocument with data.</returns>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            // Empty column names are left out of the XML instead of being written as empty
            // attributes.
            XmlUtil.AddStringAttributeIfNotEmpty(res, Resources.KeyColumnName, PrimaryKeyColumnName, false);
            XmlUtil.AddStringAttributeIfNotEmpty(res, Resources.ParentKeyColumnName, ParentKeyColumnName, false);

            // PathType is always written, so a non-Labels type is not read back as the Labels
            // default.
            res.Add(XmlUtil.CreateAttribute(Resources.PathType, PathType));
            if (PathType == HierarchyPathType.Labels)
            {
                // The labels column is stored only for Labels, which mirrors ReadOverride.
                XmlUtil.AddStringAttributeIfNotEmpty(res, Resources.ItemsColumnName, LabelsColumnName, false);
            }

            res.Add(XmlUtil.CreateAttribute(Resources.ReversePaths, ReversePaths));

            return res;
        }

        #endregion Reading and writing

        #region Duplicate

        /// <summary>
        /// Clones an action with its properties. It does not clone input and output metadata.
        /// </summary>
        /// <returns>Cloned action.</returns>
        public override ActionBase Clone()
        {
            HierarchyPathAction res = base.Clone<HierarchyPathAction>();

            res.PrimaryKeyColumnName = PrimaryKeyColumnName;
            res.ParentKeyColumnName = ParentKeyColumnName;
            res.PathType = PathType;
            // The labels column is copied even when the path type does not use it.
            res.LabelsColumnName = LabelsColumnName;
            res.ReversePaths = ReversePaths;

            return res;
        }

        #endregion Duplicate

        #region Documentation

        /// <summary>
        /// Generates documentation for an action.
        /// </summary>
        /// <param name="step">Documentation step that corresponds to the action.</param>
        /// <param name="appendices">Documentation appendices.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Main part
            string description1 = Resources.DocumentCalculateHierarchyPathIn +
                Resources.DocumentUsingValuesInColumnAsLabel + PrimaryKeyColumnName.ColumnName() +
                Resources.DocumentAndColumnWithValuesReferencingParentKeyAs + ParentKeyColumnName.ColumnName() + ".";

            // When paths are not reversed this part adds nothing.
            string description2 = this.ReversePaths ? Resources.DocumentReversePath : string.Empty;
            string description3 = this.PathType == HierarchyPathType.Labels
                ? Resources.DocumentPathWillContainValues + LabelsColumnName.ColumnName() + Resources.DocumentSegments
                : Resources.DocumentPathWillContainKeys;

            // The key columns go on the first line, followed by the reversal note and the path
            // content on the next line, ending with a period.
            string description = description1 + "\r\n" + description2 + description3 + ".";
            step.Description.AddText(description);
        }

        #endregion Documentation
    }

    /// <summary>
    /// HTTP header with a name and a value.
    /// </summary>
    public class HttpHeader : IXmlPersistable
    {
        public HttpHeader()
        {
        }

        /// <summary>
        /// Header name.
        /// </summary>
        public string Header { get; set; } = string.Empty;

        /// <summary>
        /// Header value.
        /// </summary>
        public TypifiedText Value { get; set; } = new TypifiedText(TypifiedTextType.Text);

        #region Validation

        /// <summary>
        /// Gets variable errors.
        /// </summary>
        /// <param name="res">Result collection.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="metaDataset">Metadataset.</param>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            // A header name is always required; the value does its own validation against the
            // parameters and the metadataset.
            ValidationUtil.ValidateRequiredStringProperty(res, this.Header, Resources.Header, false);
            Value.ValidateProperties(res, Resources.Value, true, parameters, metaDataset);
        }
        #endregion Validation

        #region Persistence

        /// <summary>
        /// Reads request header.
        /// </summary>
        /// <param name="data">XML element.</param>
        public void Read(XElement data)
        {
            Header = XmlUtil.GetXAttributeValue(data, Resources.Header, true, false);
            // The value is read from a child element into the existing TypifiedText.
            Value.Read(data.Element(Resources.Value));
        }

        /// <summary>
        /// Converts instance to XML.
        /// </summary>
        /// <param name="name">Root element name.</param>
        /// <returns>XML element.</returns>
        public XElement Save(string name)
        {
            // The name is written as an attribute and the value as a child element, which mirrors
            // Read.
            return new XElement(name,
                XmlUtil.CreateAttribute(Resources.Header, Header),
                Value.Save(Resources.Value));
        }
        #endregion Persistence

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns>New instance.</returns>
        public HttpHeader Clone()
        {
            // The value is cloned so that the copy and the original do not share one TypifiedText.
            return new HttpHeader
            {
                Header = Header,
                Value = Value.Clone()
            };
        }

        /// <summary>
        /// Converts instance to a string.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Returns empty only when there is neither a name nor a value object.
                if (string.IsNullOrEmpty(Header) && Value == null)
                {
                    return string.Empty;
                }

                // A missing name shows as the empty placeholder; for example, an empty name with
                // value "x" gives the placeholder, then DisplayIs, then "x".
                string header = string.IsNullOrEmpty(Header) ? Resources.DisplayEmptyValue : Header;
                string value = Value.ToString(string.Empty, Resources.DescriptionUnknown, false, string.Empty);
                if (string.IsNullOrEmpty(value))
                {
                    value = Resources.DisplayEmptyValue;
                }

                // The result reads as the name, then DisplayIs, then the value text.
                return header + Resources.DisplayIs + value;
            }
        }
    }

    /// <summary>
    /// Collection of headers.
    /// </summary>
    public class HttpHeaderCollection : XmlPersistableCollection<HttpHeader>
    {
        /// <summary>
        /// Initializes an instance.
        /// </summary>
        public HttpHeaderCollection()
        {
        }

        /// <summary>
        /// Initializes an instance and adds items.
        /// </summary>
        /// <param name="items">Headers to add.</param>
        public HttpHeaderCollection(IEnumerable<HttpHeader> items) => AddRange(items);

        /// <summary>
        /// Gets name of one item element.
        /// </summary>
        protected override string ElementName => Resources.Header;

        #region Validation

        /// <summary>
        /// Gets collection errors.
        /// </summary>
        /// <param name="res">Result collection.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="metaDataset">Metadataset.</param>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            // Each header is validated on its own first, then names are compared across the
            // collection.
            foreach (HttpHeader key in this)
            {
                key.ValidateProperties(res, parameters, metaDataset);
            }

            // Names are compared in lower case, so "Accept" and "accept" count as duplicates, as
            // HTTP header names are case-insensitive.
            ValidationUtil.ValidateDuplicateNames(res, HeadersInLowerCase, Resources.DuplicateNames, false);
        }
        #endregion Validation

        #region Miscellaneous
        /// <summary>
        /// Collects parameter names.
        /// </summary>
        /// <param name="names">Result.</param>
        public void CollectParameterNames(List<string> names)
        {
            // Only parameter-typed values contribute, and their text is the parameter name.
            foreach (var column in this.Where(c => c.Value.Type == TypifiedTextType.Parameter))
            {
                names.Add(column.Value.Value);
            }
        }

        /// <summary>
        /// Collects column names.
        /// </summary>
        /// <param name="names">Result.</param>
        public void CollectColumnNames(List<string> names)
        {
            // Expression-typed values are added whole as column names, without being parsed.
            foreach (var column in this.Where(c => c.Value.Type == TypifiedTextType.Expression))
            {
                names.Add(column.Value.Value);
            }
        }

        /// <summary>
        /// Returns all headers in lower case.
        /// </summary>
        public IEnumerable<string> HeadersInLowerCase => this.Select(c => c.Header.ToLower());

        /// <summary>
        /// Clones the collection.
        /// </summary>
        /// <returns>New collection.</returns>
        public HttpHeaderCollection Clone()
        {
            // Each header is cloned, so the new collection shares no header objects with this one.
            return new HttpHeaderCollection(this.Select(c => c.Clone()));
        }

        /// <summary>
        /// Adds all items as a table to a step.
        /// </summary>
        /// <param name="step">Step to document.</param>
        public void GenerateDocumentation(Step step)
        {
            // The table has two columns, with a name and value row first.
            var table = new Documentation.Table(2);
            table.AddRow(Resources.Header, Resources.Value);

            foreach (var value in this)
            {
                table.AddRow(
                    new Documentation.Paragraph(value.Header),
                    new Documentation.Paragraph(value.Value.ToString(string.Empty, Resources.DescriptionUnknown, true, string.Empty)));
            }
            // The table is added even when there are no headers, leaving only the first row.
            step.Items.Add(table);
        }
        #endregion Miscellaneous
    }

    /// <summary>
    /// Comparer for header collection.
    /// </summary>
    public class HttpHeaderComparer : IEqualityComparer<HttpHeader>
    {
        public HttpHeaderComparer()
        {
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        /// <param name="x">First.</param>
        /// <param name="y">Second.</param>
        /// <returns>Result.</returns>
        public bool Equals(HttpHeader x, HttpHeader y)
        {
            // A null on either side is unequal, even when both sides are null.
            if (x == null || y == null)
            {
                return false;
            }

            // Names are compared case-sensitively here, unlike the lower-cased duplicate check in
            // HttpHeaderCollection.
            if (x.Header != y.Header)
            {
                return false;
            }

            // When x has no value, y's value is not compared, so the two headers match on name
            // alone.
            if (x.Value != null && !x.Value.Equals(y.Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns hash code.
        /// </summary>
        /// <param name="obj">Header.</param>
        /// <returns>Hash code.</returns>
        public int GetHashCode(HttpHeader obj)
        {
            // The hash uses only the name, which Equals always requires to match; a null header or
            // name hashes to 0.
            return obj?.Header?.GetHashCode() ?? 0;
        }
    }
}
