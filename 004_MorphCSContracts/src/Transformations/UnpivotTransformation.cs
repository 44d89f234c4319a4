/*
 * Configures an unpivot step with one input and one output. Columns listed in ExceptColumnNames
 * are kept as they are, and the names and values of the other columns become rows in a labels
 * column and a data column. When either target name is empty, Description and
 * GenerateDocumentation show "name" or "value" instead. Validation checks both target names as
 * column names and, only when the input dataset is calculated, checks that each excepted column
 * exists. Read and Save store the two names as attributes and the except list as a child element.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts;
namespace Morph.CSContracts.Transformations
{
    [DisplayName("Unpivot")]
    [MiniHelp("Convert a matrix table into a straight table.")]
    [ActionCategory("Transform", "Excel", "Advanced")]
    [HelpTopic("unpivot")]
    public class UnpivotTransformation : ActionBase
    {
        #region Properties
        /// <summary>
        /// Empty by default; while it stays empty, the displayed text uses "name".
        /// </summary>
        private string _labelsColumnName = String.Empty;
        /// <summary>
        /// Gets / sets the name of the column that will contain the labels.
        /// </summary>
        public string LabelsColumnName
        {
            get { return _labelsColumnName; }
            set { _labelsColumnName = value; }
        }

        /// <summary>
        /// Empty by default; while it stays empty, the displayed text uses "value".
        /// </summary>
        private string _dataColumnName = String.Empty;
        /// <summary>
        /// Gets / sets the name of the column that will contain the data values.
        /// </summary>
        public string DataColumnName
        {
            get { return _dataColumnName; }
            set { _dataColumnName = value; }
        }

        /// <summary>
        /// Starts empty. Description shows how many names it holds, and the documentation lists
        /// those names.
        /// </summary>
        private StringCollection _exceptColumnNames = new StringCollection();
        /// <summary>
        /// Gets / sets a collection of column names that should be excluded from
        /// the base of the unpivot transform.
        /// </summary>
        public StringCollection ExceptColumnNames
        {
            get { return _exceptColumnNames; }
            set { _exceptColumnNames = value; }
        }
        #endregion

        #region Native methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public UnpivotTransformation()
            : base(1, 1)
        {
            this.IsEdited = true;
        }

        /// <summary>
        /// The actual implementation of the properties validation.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateColumnName(res, this.LabelsColumnName, "Labels Column Name");
            ValidationUtil.ValidateColumnName(res, this.DataColumnName, "Data Column Name");
            // Existence can only be checked once the input dataset is calculated, so before that
            // unknown except names go unreported.
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, this.ExceptColumnNames);
            }
        }
        #endregion

        #region General Overrides
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // The sentence is built in steps. For example, with two excepted columns and
                    // both target names empty, it reports "count: 2" and names the new columns
                    // name and value.
                    var res = "Keep all columns";
                    if (this.ExceptColumnNames.Any())
                    {
                        res += ", except the selected ones, count: " + this.ExceptColumnNames.Count.ToString();
                    }
                    res += ". Then, transform both the names and the values of all other columns into new rows. The old column names will be stored in a new column called " +
                        ContractsUtil.ColumnName(String.IsNullOrEmpty(this.LabelsColumnName) ? "name" : this.LabelsColumnName);
                    res += ". All values will be stored in a column called " +
                        ContractsUtil.ColumnName(String.IsNullOrEmpty(this.DataColumnName) ? "value" : this.DataColumnName);
                    return res;
                }
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            // Only the two new output column names are passed; the except names refer to input
            // columns and are not included here.
            CollectColumnNames(new string[] { LabelsColumnName, DataColumnName });
        }
        #endregion

        #region Reading / Saving methods
        public override void ReadOverride(XElement data)
        {
            this.LabelsColumnName = XmlUtil.GetXAttributeValue(data, "labelsColumnName", true, false);
            this.DataColumnName = XmlUtil.GetXAttributeValue(data, "dataColumnName", true, false);
            // The existing collection reads the child element, so Save and Read must agree on the
            // name ExceptColumnNames.
            this.ExceptColumnNames.Read(data.Element("ExceptColumnNames"));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // Empty names are left out of the XML and match the empty defaults the properties
            // start with.
            XmlUtil.AddStringAttributeIfNotEmpty(res, "labelsColumnName", this.LabelsColumnName, false);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "dataColumnName", this.DataColumnName, false);
            res.Add(this.ExceptColumnNames.Save("ExceptColumnNames"));
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Transpose the table, keeping all columns as they are, except ", null);
            step.Description.AddColumnName(String.IsNullOrEmpty(this.LabelsColumnName) ? "name" : this.LabelsColumnName);
            step.Description.AddText(" and ", null);
            step.Description.AddColumnName(String.IsNullOrEmpty(this.DataColumnName) ? "value" : this.DataColumnName);
            step.Description.AddText(". Transform all other ", null);
            // The closing wording depends on whether any columns are excepted; if there are some,
            // their names follow the text as an unordered list item.
            if (this.ExceptColumnNames.Any())
            {
                step.Description.AddText("columns:", null);
                step.Items.Add(new List(ListType.Unordered, this.ExceptColumnNames));
            }
            else
            {
                step.Description.AddText("columns.", null);
            }
        }
        #endregion
    }
}
