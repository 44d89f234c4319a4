/*
 * Holds the settings of a column-concatenation action. These are the output column name, a
 * separator, flags for duplicates, empty values and keeping source columns, and a mode saying
 * which columns take part. The column list is used only in the Selected and AllExceptSelected
 * modes; every method that uses the list checks the mode the same way and ignores the list in All
 * mode. Read and Save map the settings to and from one XML element, using the same attribute and
 * child names. Clone builds a copy whose separator and column list come from their own Clone
 * calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class ConcatenateColumnsSettings
    {
        string newColumnName;
        TextSeparator separator;
        bool removeDuplicates;
        bool ignoreEmptyValues;
        bool dontRemoveConcatenatedColumns;
        ConcatenateColumnsMode columnsMode;
        StringCollection columns;

        /// <summary>
        /// Defaults: an empty output name, IgnoreEmptyValues on, the other flags off and the mode
        /// at the enum's default value. Read falls back to the same flag defaults when attributes
        /// are missing.
        /// </summary>
        public ConcatenateColumnsSettings()
        {
            newColumnName = string.Empty;
            separator = new TextSeparator();
            ignoreEmptyValues = true;
            columns = new StringCollection();
        }

        public string NewColumnName
        {
            get { return newColumnName; }
            set { newColumnName = value; }
        }

        public TextSeparator Separator
        {
            get { return separator; }
            set { separator = value; }
        }

        public bool RemoveDuplicates
        {
            get { return removeDuplicates; }
            set { removeDuplicates = value; }
        }

        public bool IgnoreEmptyValues
        {
            get { return ignoreEmptyValues; }
            set { ignoreEmptyValues = value; }
        }

        public bool DontRemoveConcatenatedColumns
        {
            get { return dontRemoveConcatenatedColumns; }
            set { dontRemoveConcatenatedColumns = value; }
        }

        public ConcatenateColumnsMode ColumnsMode
        {
            get { return columnsMode; }
            set { columnsMode = value; }
        }

        public StringCollection Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        /// <summary>
        /// Picks the text by mode; any mode not matched below returns the generic result string. In
        /// All mode the output name is quoted without a closing mark.
        /// </summary>
        public string GetDescription()
        {
            string result = "This action concatenates data from selected columns of the Current and Lookup datasets side-by-side, and outputs the result to a new column specified in the “New Column Name” property.";

            if (ColumnsMode == ConcatenateColumnsMode.All)
                return "This action concatenates texts of all columns of the dataset, and outputs the result to a new column “" + NewColumnName;
            else if (ColumnsMode == ConcatenateColumnsMode.Selected)
            {
                // Expects at least two columns, which ValidateProperties requires for Selected
                // mode. Exactly two names both; otherwise the first two are named and the rest
                // counted, e.g. 3 columns gives "1 more column" and 5 gives "3 more columns".
                if (Columns.Count == 2)
                    return $"This action concatenates the “{ContractsUtil.ColumnName(Columns[0])}” and “{ContractsUtil.ColumnName(Columns[1])}” columns, and outputs the result to “{NewColumnName}";
                else
                    return "This action concatenates the “" + ContractsUtil.ColumnName(Columns[0]) + "”, “" + ContractsUtil.ColumnName(Columns[1]) + "” and " + (Columns.Count - 2 == 1 ? "1 more column" : $"{Columns.Count - 2} more columns") + $", and outputs the result to “{NewColumnName}";
            }
            else if (ColumnsMode == ConcatenateColumnsMode.AllExceptSelected)
            {
                // Expects at least one column, which ValidateProperties requires for this mode.
                // With 4 excluded columns the first is named and the text adds "and 3 more
                // columns".
                if (Columns.Count == 1)
                    return "This action concatenates all columns except the “" + ContractsUtil.ColumnName(Columns[0]) + "” column, and outputs the result to “" + NewColumnName;
                else
                    return $"This action concatenates all columns except the “{ContractsUtil.ColumnName(Columns[0])}” column and {Columns.Count - 1} more columns, and outputs the result to “{NewColumnName}";
            }
            else
                return result;
        }

        /// <summary>
        /// Checks run in order and report into res: the output name must be present and a valid
        /// column name, then the separator validates itself.
        /// </summary>
        public void ValidateProperties(Errors.ErrorCollection res, MetaDataset firstInput)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "New Column Name", false);
            ValidationUtil.ValidateColumnName(res, NewColumnName, "New Column Name");
            Separator.ValidateProperties(res, string.Empty);
            if (ColumnsMode.IsOneOf(ConcatenateColumnsMode.Selected, ConcatenateColumnsMode.AllExceptSelected))
            {
                // Only the first failing check reports: count errors come first. The existence
                // check against the first input's dataset runs only when the count is fine and
                // that input is calculated.
                if (ColumnsMode == ConcatenateColumnsMode.AllExceptSelected && !Columns.Any())
                    res.Add("At least one column should be selected");
                else if (ColumnsMode == ConcatenateColumnsMode.Selected && Columns.Count < 2)
                    res.Add("At least two columns should be selected");
                else if (MetaDataset.IsCalculated(firstInput))
                    ValidationUtil.ValidateColumnsExistence(res, firstInput.Dataset, Columns);
            }
        }

        /// <summary>
        /// Appends to the caller's list without removing duplicates, so the output name and a
        /// listed column with the same name both appear.
        /// </summary>
        public void CollectColumnNames(List<string> refColumnNames)
        {
            refColumnNames.Add(NewColumnName);
            if (ColumnsMode.IsOneOf(ConcatenateColumnsMode.Selected, ConcatenateColumnsMode.AllExceptSelected))
                refColumnNames.AddRange(Columns.Select(c => c));
        }

        public void Read(XElement data)
        {
            // The output name is read with the required flag set; the other flags default to
            // false, true and false when absent.
            NewColumnName = data.GetXAttributeValue("newColumn", true);
            RemoveDuplicates = data.GetXAttributeBoolValue("removeDuplicates", false);
            IgnoreEmptyValues = data.GetXAttributeBoolValue("ignoreEmptyValues", true);
            DontRemoveConcatenatedColumns = data.GetXAttributeBoolValue("dontRemoveConcatenatedColumns", false);
            Separator.Read(data.Element("Separator"));
            ColumnsMode = data.GetXAttributeEnumValue("columnScope", ConcatenateColumnsMode.All);
            // In All mode the Columns child is not read, so the existing Columns collection keeps
            // its contents.
            if (ColumnsMode.IsOneOf(ConcatenateColumnsMode.Selected, ConcatenateColumnsMode.AllExceptSelected))
                Columns.Read(data.Element("Columns"));
        }

        public XElement Save(string name)
        {
            XElement concatenateColumnsElement = new XElement(name);

            // The newColumn attribute is left out when the name is empty.
            concatenateColumnsElement.AddStringAttributeIfNotEmpty("newColumn", NewColumnName);

            concatenateColumnsElement.Add(
                XmlUtil.CreateAttribute("removeDuplicates", RemoveDuplicates),
                XmlUtil.CreateAttribute("ignoreEmptyValues", IgnoreEmptyValues),
                XmlUtil.CreateAttribute("dontRemoveConcatenatedColumns", DontRemoveConcatenatedColumns),
                Separator.Save("Separator"),
                XmlUtil.CreateAttribute("columnScope", ColumnsMode));

            // Mirrors Read: the Columns child is written only in the list modes, so a list kept in
            // All mode is not saved.
            if (ColumnsMode.IsOneOf(ConcatenateColumnsMode.Selected, ConcatenateColumnsMode.AllExceptSelected))
                concatenateColumnsElement.Add(Columns.Save("Columns"));

            return concatenateColumnsElement;
        }

        /// <summary>
        /// Separator and Columns go through their own Clone calls; the other values are copied as
        /// plain values.
        /// </summary>
        public ConcatenateColumnsSettings Clone()
        {
            return new ConcatenateColumnsSettings
            {
                NewColumnName = NewColumnName,
                RemoveDuplicates = RemoveDuplicates,
                IgnoreEmptyValues = IgnoreEmptyValues,
                DontRemoveConcatenatedColumns = DontRemoveConcatenatedColumns,
                Separator = Separator.Clone(),
                ColumnsMode = ColumnsMode,
                Columns = Columns.Clone()
            };
        }

        public void GenerateDocumentation(Documentation.Step step)
        {
            Documentation.Paragraph description = step.Description;

            // The mode is cast to int and passed with three phrases listed in All, Selected,
            // AllExceptSelected order.
            description.AddText($"This action concatenates data from selected columns of the Current and Lookup datasets side-by-side, and outputs the result to a new column “{ContractsUtil.ColumnName(NewColumnName)}”. Specifically, concatenated will be data from the {HelperUtil.Choose((int)ColumnsMode, "all columns", "selected columns", "all except selected columns")} of the Current dataset");

            if (ColumnsMode.IsOneOf(ConcatenateColumnsMode.Selected, ConcatenateColumnsMode.AllExceptSelected))
                step.Items.Add(new Documentation.List(Documentation.ListType.Unordered, Columns.ToColumnNames()));

            // Each enabled flag appends its own clause after a semicolon, so with all three on the
            // paragraph has four clauses.
            string paragraphText = string.Empty +
                $"Data in concatenated columns will be joined together with the following separator: `{Separator.GenerateDocumentation(true)}`";

            if (RemoveDuplicates)
                paragraphText += "; any duplicate values will be excluded from join";
            if (IgnoreEmptyValues)
                paragraphText += "; any empty values will be excluded from join";
            if (DontRemoveConcatenatedColumns)
                paragraphText += "; concatenated source columns will be preserved in the output dataset";

            step.AddParagraph(paragraphText);
        }
    }
}
