/*
 * Holds settings for a row-concatenation action: a collection of text columns, each carrying its
 * own output name, and a list of grouping columns. Read and Save map the text columns to a
 * "Columns" child and the grouping list to an "OrderByColumns" child. Clone copies both
 * collections through their Clone methods. Validation and column collection treat both lists alike
 * and check existence against the first input only when that input is calculated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class ConcatenateRowsSettings
    {
        ConcatenateTextColumnCollection columns;
        StringCollection groupColumns;
        
        public ConcatenateRowsSettings()
        {
            // Goes through the property setter and starts with one default text column, so a new
            // instance already has one entry in Columns.
            Columns = new ConcatenateTextColumnCollection(new[] { new ConcatenateTextColumn() });
            groupColumns = new StringCollection();
        }

        public ConcatenateTextColumnCollection Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        public StringCollection GroupColumns
        {
            get { return groupColumns; }
            set { groupColumns = value; }
        }

        /// <summary>
        /// With text columns, names the first output column and counts the rest, e.g. 3 columns
        /// adds "and 2 other columns"; group columns are described the same way. With no text
        /// columns, the text starts with displayName instead.
        /// </summary>
        public string GetDescription(string displayName)
        {
            if (Columns.Any())
            {
                string result = "This action concatenates data from selected columns of the Current input dataset row-by-row within each group of records (values of all columns specified in “Results per Group Defined by Columns” property), and outputs the result to “" + ContractsUtil.ColumnName(Columns[0].ColumnName);

                if (Columns.Count > 1)
                    result += $" and {Columns.Count - 1} other columns";

                if (GroupColumns.Any())
                {
                    result += " for each unique combination of values of the “" + ContractsUtil.ColumnName(GroupColumns[0]);

                    if (GroupColumns.Count > 1)
                        result += $" and {GroupColumns.Count - 1} other columns";
                }

                return result;
            }

            return displayName + " of the Current input dataset row-by-row within each group of records, and outputs the result to the ";
        }

        public void ValidateProperties(Errors.ErrorCollection res, MetaDataset firstInput)
        {
            // Each text column validates itself first; existence checks follow only when the first
            // input is calculated.
            Columns.ValidateProperties(res);
            if (MetaDataset.IsCalculated(firstInput))
            {
                ValidationUtil.ValidateColumnsExistence(res, firstInput.Dataset, Columns.Select(c => c.ColumnName));
                ValidationUtil.ValidateColumnsExistence(res, firstInput.Dataset, GroupColumns);
            }
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
            // Both lists are appended as they are, so duplicate names are kept.
            refColumnNames.AddRange(Columns.Select(c => c.ColumnName));
            refColumnNames.AddRange(GroupColumns);
        }

        public void Read(XElement data)
        {
            Columns.Read(data.Element("Columns"));
            // The grouping list lives under the "OrderByColumns" element; Save writes the same
            // name, so the two must change together.
            GroupColumns.Read(data.Element("OrderByColumns"));
        }

        public XElement Save(string name)
        {
            XElement concatenateRowsElement = new XElement(name);

            concatenateRowsElement.Add(
                Columns.Save("Columns"),
                GroupColumns.Save("OrderByColumns"));

            return concatenateRowsElement;
        }

        public ConcatenateRowsSettings Clone()
        {
            return new ConcatenateRowsSettings
            {
                Columns = Columns.Clone(),
                GroupColumns = GroupColumns.Clone()
            };
        }

        public void GenerateDocumentation(Documentation.Step step)
        {
            step.Description.AddText("This action concatenates data from selected columns of the Current input dataset row-by-row within each group of records (values of all columns specified in “Results per Group Defined by Columns” property), and outputs the result to separate columns.");
            step.Items.Add(new Documentation.List(Documentation.ListType.Unordered, Columns.Select(c => c.ColumnName).ToList()));

            // A non-empty group list is documented as the sorting key; a null or empty one
            // produces the no-sorting paragraph.
            if (!CollectionUtil.IsListNullOrEmpty(GroupColumns))
            {
                step.Items.Add(new Documentation.Paragraph("If more than one group of records is to be processed (i.e. if the Results per Group defined by Columns property has one or more columns listed), then within each group the records will be ordered by the following sorting key:"));
                step.Items.Add(new Documentation.List(Documentation.ListType.Unordered, GroupColumns.ToColumnNames()));
            }
            else
                step.Items.Add(new Documentation.Paragraph("No sorting will be performed on the input records before concatenation."));
        }
    }
}
