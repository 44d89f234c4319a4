/*
 * Configures an import step that reads a Google Sheets workbook through a data connector.
 * Depending on ImportMode, it either imports one sheet as a table or only lists the workbook's
 * sheets. In table mode the settings name the sheet, the number of leading lines to skip, whether
 * the first row holds headers, and whether all columns or only a named subset are loaded. They
 * also set how failed floating-point conversions are handled and whether named ranges are offset.
 * Validation, description and documentation all branch on ImportMode and LoadAllColumns.
 * ReadOverride and Save use matching XML names, and the column list is stored only when a subset
 * is selected.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import Google Sheets")]
    [HelpTopic("importgooglesheets")]
    [MiniHelp("Import a sheet from a Google Sheets workbook.")]
    [ActionCategory("Import", "App/Cloud")]
    [ActionCapability(ActionCapability.ImportData)]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public class ImportGoogleSheetsAction : ActionBase, IActionWithDataConnector<GoogleDriveDataConnector>
    {
        public ImportGoogleSheetsAction()
            : base(1, 1)
        {
        }

        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();

        public DataConnectorDefinition DataConnectorDefinition
        {
            get => dataConnectorDefinition;
            set => dataConnectorDefinition = value;
        }

        public void SetDataConnectorReference(string name, bool isShared) => DataConnectorDefinition.SetReference(name, isShared);

        public DependencyKind DependencyKind => DependencyKind.Inbound;

        private TypifiedText spreadsheetName = new TypifiedText(TypifiedTextType.Text);

        public TypifiedText SpreadsheetName
        {
            get => spreadsheetName;
            set => spreadsheetName = value;
        }

        private GoogleSheetsImportMode importMode;
        public GoogleSheetsImportMode  ImportMode
        {
            get => importMode;
            set => importMode = value;
        }

        private TypifiedText sheetName = new TypifiedText();

        public TypifiedText SheetName
        {
            get => sheetName;
            set => sheetName = value;
        }

        /// <summary>
        /// Starts at zero, so no lines are skipped unless it is set.
        /// </summary>
        private TypifiedNumber skipLines = new TypifiedNumber(0);
        public TypifiedNumber SkipLines
        {
            get => skipLines;
            set => skipLines = value;
        }

        /// <summary>
        /// When true, columns are treated as unnamed and referred to as A, B, C and so on, as the
        /// generated documentation states.
        /// </summary>
        private bool columnsDontHaveHeaders;

        public bool ColumnsDontHaveHeaders
        {
            get => columnsDontHaveHeaders;
            set => columnsDontHaveHeaders = value;
        }

        /// <summary>
        /// When true, ColumnNames is ignored by collection, saving and documentation.
        /// </summary>
        private bool loadAllColumns = true;

        public bool LoadAllColumns
        {
            get => loadAllColumns;
            set => loadAllColumns = value;
        }


        /// <summary>
        /// Holds the selected columns and is used only when LoadAllColumns is false.
        /// </summary>
        private StringCollection columnNames = new StringCollection();

        public StringCollection ColumnNames
        {
            get => columnNames;
            set => columnNames = value;
        }

        private FloatingPointConversionErrorOption floatingPointConversionErrorOption;

        public FloatingPointConversionErrorOption FloatingPointConversionErrorOption
        {
            get => floatingPointConversionErrorOption;
            set => floatingPointConversionErrorOption = value;
        }

        /// <summary>
        /// Controls whether named-range reference properties are offset when a workbook range has
        /// the name of a selected column.
        /// </summary>
        private bool offsetRange = true;

        public bool OffsetRange
        {
            get => offsetRange;
            set => offsetRange = value;
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, CommonErrorStrings.ConnectionProperties);

            SpreadsheetName.ValidateProperties(res, "Spreadsheet Name", true, this.Module.Parameters, this.FirstInput);

            // In list-sheets mode only the connector and spreadsheet name are checked; the sheet,
            // skip lines and column settings are not validated.
            if (ImportMode != GoogleSheetsImportMode.ListSheets)
            {
                SheetName.ValidateProperties(res, "Sheet Name", true, this.Module.Parameters, this.FirstInput);

                // Skip Lines is required, with a minimum of 0 and no maximum.
                SkipLines.ValidateProperties(res, "Skip Lines", true, this.Module.Parameters, this.FirstInput, 0m, null, false, "Skip Lines");
                // Choosing to load a subset of columns with nothing selected is an error.
                if (!this.LoadAllColumns && CollectionUtil.IsListNullOrEmpty(this.ColumnNames))
                {
                    res.Add("There are no selected columns.");
                }
            }
        }

        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // When only a subset is loaded, the description counts the selected columns
                    // through QuantityString instead of saying all columns.
                    string columnNames = this.LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(this.ColumnNames.Count, "column");
                    return "Import " + columnNames + " from " + this.DataConnectorDefinition.Description;
                }

                return null;
            }
        }

        public override InputOutputDescription InputOutputDescription =>
            DataConnectorDefinition.ArePropertiesValid(this.Module.Parameters) ?
                    new InputOutputDescription("Spreadsheet", DataConnectorDefinition.Description, true) :
                    new InputOutputDescription("Spreadsheet", string.Empty, false);

        public override void CollectColumnNames()
        {
            // Skip Lines can refer to a column (its FirstValue form names one), so its column
            // reference is collected even when all columns load.
            SkipLines.CollectColumnNames(RefColumnNames);
            if (!LoadAllColumns)
            {
                CollectColumnNames(ColumnNames);
            }
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            SpreadsheetName.CollectParameterNames(RefParameterNames);
            SheetName.CollectParameterNames(RefParameterNames);
            SkipLines.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("DataConnector"));
            SpreadsheetName.Read(data.Element("SpreadsheetName"));
            SheetName.Read(data.Element("SheetName"));
            SkipLines.Read(data.Element("SkipLines"));
            // When these attributes are missing, both booleans read as false.
            ColumnsDontHaveHeaders = XmlUtil.GetXAttributeBoolValue(data, "ColumnsDontHaveHeaders", false);
            LoadAllColumns = XmlUtil.GetXAttributeBoolValue(data, "LoadAllColumns", false);
            ImportMode = XmlUtil.GetXAttributeEnumValue(data, "ImportMode", GoogleSheetsImportMode.ImportTable);
            // LoadAllColumns must be read before this point, because it decides whether the
            // Columns element is read at all. If the element is missing, the list keeps its
            // current contents.
            if (!this.LoadAllColumns && data.Element("Columns") != null)
            {
                ColumnNames.Read(data.Element("Columns"));
            }
            // If the attribute is missing, conversion failures default to ProduceError.
            this.FloatingPointConversionErrorOption =
                XmlUtil.GetXAttributeEnumValue(
                    data,
                    "FloatingPointConversionErrorOption",
                    FloatingPointConversionErrorOption.ProduceError);
            // If the attribute is missing, OffsetRange reads as false.
            OffsetRange = XmlUtil.GetXAttributeBoolValue(data, "OffsetRange", false);
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);

            result.Add(
                DataConnectorDefinition.Save("DataConnector"),
                SpreadsheetName.Save("SpreadsheetName"),
                SheetName.Save("SheetName"),
                SkipLines.Save("SkipLines"),
                XmlUtil.CreateAttribute("ColumnsDontHaveHeaders", ColumnsDontHaveHeaders),
                XmlUtil.CreateAttribute("FloatingPointConversionErrorOption" , FloatingPointConversionErrorOption),
                XmlUtil.CreateAttribute("OffsetRange", OffsetRange),
                XmlUtil.CreateAttribute("LoadAllColumns", LoadAllColumns),
                XmlUtil.CreateAttribute("ImportMode", ImportMode));

            // Columns are written only for a subset, which matches the condition ReadOverride uses
            // to read them back.
            if (!LoadAllColumns)
            {
                result.Add(ColumnNames.Save("Columns"));
            }

            return result;
        }

        /// <summary>
        /// Each typified setting and the column list are cloned; the plain flags and enums are
        /// copied by value.
        /// </summary>
        public override ActionBase Clone()
        {
            ImportGoogleSheetsAction clone = Clone<ImportGoogleSheetsAction>();

            clone.DataConnectorDefinition = DataConnectorDefinition.Clone();
            clone.SpreadsheetName = SpreadsheetName.Clone();
            clone.SheetName = SheetName.Clone();
            clone.SkipLines = SkipLines.Clone();
            clone.ColumnsDontHaveHeaders = ColumnsDontHaveHeaders;
            clone.LoadAllColumns = LoadAllColumns;
            clone.ColumnNames = ColumnNames.Clone();
            clone.FloatingPointConversionErrorOption = FloatingPointConversionErrorOption;
            clone.OffsetRange = OffsetRange;
            clone.ImportMode = ImportMode;
            return clone;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Table mode builds a single sentence piece by piece, adding a clause only for each
            // non-default option.
            if (ImportMode == GoogleSheetsImportMode.ImportTable)
            {
                step.Description.AddText($"Import {(LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column") + " of")} {DataConnectorDefinition.Description}");
                string desc = " using the spreadsheet named ";
                desc += $"{SpreadsheetName.ToString("", "", false)}, and the sheet named {SheetName.ToString("", "", false)}";

                if (SkipLines.HasValue)
                {
                    // The FirstValue form is described by the column name derived from its value;
                    // every other form is described as a line count.
                    if (SkipLines.Type == TypifiedNumberType.FirstValue)
                    {
                        desc += ", skipping lines before " + ContractsUtil.ColumnName(SkipLines.Value);
                    }
                    else
                    {
                        desc += ", skipping " + SkipLines.ToQuantityString("line");
                    }
                }

                if (ColumnsDontHaveHeaders)
                {
                    desc +=
                        ", and treating columns as if they were unnamed (as if they are A, B, C...)";
                }

                // This clause is added only when offsetting is turned off.
                if (!OffsetRange)
                {
                    desc +=
                        ", without offsetting named range reference properties, if there is a " +
                        "workbook range named by any of the selected columns";
                }

                // The conversion option appears through its enum description text.
                desc += $", using the {EnumUtil.GetEnumDescription(this.FloatingPointConversionErrorOption)}";

                desc += ".";

                step.Description.AddText(desc);
                // When a subset is loaded, the selected columns are listed under the sentence.
                if (!LoadAllColumns)
                {
                    step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
                }
            }

            // List-sheets mode names only the spreadsheet. A mode other than ImportTable or
            // ListSheets adds nothing to the step.
            if (ImportMode == GoogleSheetsImportMode.ListSheets)
            {
                Paragraph paragraph = new Paragraph($"List worksheets of " +
                                                    $"{SpreadsheetName.ToString("", "", false)}");

                step.AddParagraph(paragraph);
            }
        }
    }
}
