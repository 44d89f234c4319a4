/*
 * Describes the target table of a TenTenData export: a path that may use parameters, an optional
 * title, description and long description, and a keyed collection of columns. The export action
 * calls ValidateProperties, CollectParameterNames and CollectColumnNames, and Read and Save
 * persist matching element and attribute names. Equals compares every part, with columns in order.
 * Clone copies the path and the columns, so the copy shares no mutable part.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class TenTenDataTableDefinition
    {
        #region Private Fields

        /// <summary>
        /// Starts as a text-typed value. Its text can come from parameters, so both validation and
        /// the path check resolve it against the module's parameters.
        /// </summary>
        private TypifiedText _tablePath = new TypifiedText(TypifiedTextType.Text);
        private string _title = string.Empty;
        private string _description = string.Empty;
        private string _longDescription = string.Empty;
        /// <summary>
        /// Keyed by column name; adding a name already present throws.
        /// </summary>
        private TenTenDataColumnCollection _columns = new TenTenDataColumnCollection();

        #endregion
        #region Constructors

        public TenTenDataTableDefinition()
        {
        }

        #endregion
        #region Public Properties
        
        /// <summary>
        /// Gets or sets the table path.
        /// </summary>
        /// <value>The path to the table or view.</value>
        public TypifiedText TablePath
        {
            get { return _tablePath; }
            set { _tablePath = value; }
        }
        
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        
        /// <summary>
        /// Gets or sets the long description.
        /// </summary>
        /// <value>The long description.</value>
        public string LongDescription
        {
            get { return _longDescription; }
            set { _longDescription = value; }
        }

        public TenTenDataColumnCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
        #endregion

        #region Public Methods

        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset firstInput)
        {
            // The path is first validated under the label "table path" with true as the third
            // argument. Its resolved text then goes to ValidationUtil.ValidateTenTenDataTablePath.
            TablePath.ValidateProperties(res, "table path", true, parameters);
            // Whatever this check reports is added to res.
            string pathError = ValidationUtil.ValidateTenTenDataTablePath(TablePath.GetTextValue(parameters));
            if (!string.IsNullOrEmpty(pathError))
            {
                res.Add(pathError);
            }

            // An empty column list is an error. Whether each column name exists in the input is
            // checked only once that input is calculated.
            if (Columns.Any() == false)
            {
                res.Add("The list of columns is empty.");
            }

            if (MetaDataset.IsCalculated(firstInput))
            {
                ValidationUtil.ValidateColumnsExistence(res, firstInput.Dataset, Columns.Names, null);
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            // Appends to the caller's list without clearing it, so names already in it stay.
            names.AddRange(Columns.Names);
        }

        public void CollectParameterNames(List<string> names)
        {
            TablePath.CollectParameterNames(names);
        }

        public void Read(XElement data)
        {
            TablePath.Read(data.Element("path"));
            // Title and the two descriptions are attributes that Save writes only when non-empty;
            // the path and columns are child elements.
            Title = XmlUtil.GetXAttributeValue(data, "title", true, false);
            Description = XmlUtil.GetXAttributeValue(data, "desc", true, false);
            LongDescription = XmlUtil.GetXAttributeValue(data, "longdesc", true, false);
            Columns.Read(data.Element("cols"));
        }

        public XElement Save(string name)
        {
            var res = new XElement(name);
            res.Add(TablePath.Save("path"));
            res.AddStringAttributeIfNotEmpty("title", Title);
            res.AddStringAttributeIfNotEmpty("desc", Description);
            res.AddStringAttributeIfNotEmpty("longdesc", LongDescription);
            res.Add(Columns.Save("cols"));
            return res;
        }

        public bool Equals(TenTenDataTableDefinition other)
        {
            if (other == null)
            {
                return false;
            }
            return TablePath.Equals(other.TablePath)
                && (Title == other.Title)
                && (Description == other.Description)
                && (LongDescription == other.LongDescription)
                && Columns.SequenceEqual(other.Columns, new TenTenDataColumnComparer());
        }

        public TenTenDataTableDefinition Clone()
        {
            // The strings are shared because they are immutable, while the path, the collection
            // and every column in it are cloned.
            return new TenTenDataTableDefinition
                {
                    TablePath = TablePath.Clone(),
                    Title = Title,
                    Description = Description,
                    LongDescription = LongDescription,
                    Columns = Columns.Clone(),
                };
        }
        #endregion
    }
}
