/*
 * Holds the definition of one 10-10 data table: a table path that can depend on parameters, three
 * descriptive texts and an ordered list of columns. Read and Save move it to and from an XElement
 * with TablePath and Columns child elements and title, description and longDescription attributes,
 * so the names in the two methods must be changed together. ValidateProperties adds problems to an
 * ErrorCollection supplied by the caller instead of throwing, and the Collect methods append to
 * lists the caller owns. Equals and Clone both cover all five properties, so a new property needs
 * adding to each.
 */
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
namespace Morph.CSContracts.Transformations
{
    public class TenTenDataTableDefinition
    {
        #region Properties

        /// <summary>
        /// Backs TablePath and starts as a plain-text value, so a new definition already has a path
        /// object before Read or any assignment.
        /// </summary>
        private TypifiedText _name = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Gets / sets the path of the table.
        /// </summary>
        public TypifiedText TablePath
        {
            get { return _name; }
            set { _name = value; }
        }

        private String _title = String.Empty;
        /// <summary>
        /// Gets / sets the title of the table.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _description = String.Empty;
        /// <summary>
        /// Gets / sets the description of the table.
        /// </summary>
        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }

        private string _longDescription = String.Empty;
        /// <summary>
        /// Gets / sets the long description of the table.
        /// </summary>
        public string LongDescription
        {
            set { _longDescription = value; }
            get { return _longDescription; }
        }

        /// <summary>
        /// Starts empty, so ValidateProperties reports an error until at least one column is added.
        /// </summary>
        private TenTenDataColumnCollection _columns = new TenTenDataColumnCollection();
        /// <summary>
        /// Gets / sets the collections of columns.
        /// </summary>
        public TenTenDataColumnCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Errors build up in res rather than being thrown, so one pass reports every problem. The
        /// path is checked twice: first as a required property against the parameters, then its
        /// text is resolved with those parameters and the 10-10 path rules run on the result.
        /// Columns are checked against the input dataset only when that input is calculated,
        /// because before that there is no column list to compare with.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset firstInput)
        {
            TablePath.ValidateProperties(res, "TableName", true, parameters);
            var pathError = ValidationUtil.ValidateTenTenDataTablePath(this.TablePath.GetTextValue(parameters));
            if (pathError != null) res.Add(pathError);
            if (!Columns.Any()) res.Add("No columns are defined. A 10-10 data table must contain at least one column definition.");
            if (MetaDataset.IsCalculated(firstInput))
            {
                ValidationUtil.ValidateColumnsExistence(res, firstInput.Dataset, Columns.Names);
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            names.AddRange(Columns.Names);
        }

        /// <summary>
        /// Only the table path can refer to parameters; the texts and columns add no names here.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            this.TablePath.CollectParameterNames(names);
        }

        public void Read(XElement data)
        {
            // Children are found by name, so their order in the XML does not matter here, but the
            // names must match the ones Save writes.
            this.TablePath.Read(data.Element("TablePath"));
            this.Title = XmlUtil.GetXAttributeValue(data, "title", true, false);
            this.Description = XmlUtil.GetXAttributeValue(data, "description", true, false);
            this.LongDescription = XmlUtil.GetXAttributeValue(data, "longDescription", true, false);
            this.Columns.Read(data.Element("Columns"));
        }

        public XElement Save(string name)
        {
            XElement res = new XElement(name);
            res.Add(TablePath.Save("TablePath"));
            XmlUtil.AddStringAttributeIfNotEmpty(res, "title", Title, false);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "description", Description, false);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "longDescription", LongDescription, false);
            res.Add(Columns.Save("Columns"));
            return res;
        }

        public bool Equals(TenTenDataTableDefinition other)
        {
            if (other == null) return false;
            // Columns are compared in order, item by item, through TenTenDataColumnComparer, so
            // two definitions with the same columns in a different order are not equal.
            return
                TablePath.Equals(other.TablePath) &&
                Title == other.Title &&
                Description == other.Description &&
                LongDescription == other.LongDescription &&
                Columns.SequenceEqual(other.Columns, new TenTenDataColumnComparer());
        }

        /// <summary>
        /// Strings are immutable, so sharing them is harmless; the path and the column collection
        /// go through their own Clone calls instead of being shared by reference.
        /// </summary>
        public TenTenDataTableDefinition Clone()
        {
            return new TenTenDataTableDefinition()
            {
                TablePath = this.TablePath.Clone(),
                Title = this.Title,
                Description = this.Description,
                LongDescription = this.LongDescription,
                Columns = this.Columns.Clone()
            };
        }
        #endregion
    }
}
