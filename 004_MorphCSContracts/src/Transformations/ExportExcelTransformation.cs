namespace Morph.CSContracts.Transformations
{
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;

    /// <summary>
    /// An action that exports the current dataset into an Excel file.
    /// </summary>
    [HelpTopic("exportexcel")]
    [DisplayName("Export into Excel file")]
    [MiniHelp("Export current dataset into a new or existing Excel spreadsheet (.xlsx).")]
    [ActionCategory("Export", "File")]
    public class ExportExcelTransformation : ActionBase
    {
        /// <summary>
        /// The file name.
        /// </summary>
        private TypifiedPath fileName = new TypifiedPath();

        /// <summary>
        /// The worksheet name.
        /// </summary>
        private TypifiedText worksheetName = new TypifiedText("Sheet1", TypifiedTextType.Text);

        /// <summary>
        /// The range name
        /// </summary>
        private string rangeName = string.Empty;

        /// <summary>
        /// The export mode.
        /// </summary>
        private ExcelExportMode exportMode;

        /// <summary>
        /// True to create a named range for the output.
        /// </summary>
        private bool createNamedRange;

        /// <summary>
        /// The file exists action
        /// </summary>
        private FileExistsActionWithRename fileExistsAction = FileExistsActionWithRename.HaltProjectExecution;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportExcelTransformation"/> class.
        /// </summary>
        public ExportExcelTransformation() : base(1, 1)
        {
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public TypifiedPath FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the worksheet.
        /// </summary>
        /// <value>The name of the worksheet.</value>
        public TypifiedText WorksheetName
        {
            get { return worksheetName; }
            set { worksheetName = value; }
        }

        /// <summary>
        /// Gets or sets the export mode.
        /// </summary>
        /// <value>The export mode.</value>
        public ExcelExportMode ExportMode
        {
            get { return exportMode; }
            set { exportMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a named range should be created.
        /// </summary>
        /// <value><c>true</c> if a named range should be created; otherwise, <c>false</c>.</value>
        public bool CreateNamedRange
        {
            get { return createNamedRange; }
            set { createNamedRange = value; }
        }

        /// <summary>
        /// Gets or sets the name of the range.
        /// </summary>
        /// <value>The name of the range.</value>
        public string RangeName
        {
            get { return rangeName; }
            set { rangeName = value; }
        }

        /// <summary>
        /// Gets or sets the action to take when the file exists.
        /// </summary>
        /// <value>The file exists action.</value>
        public FileExistsActionWithRename FileExistsAction
        {
            get { return fileExistsAction; }
            set { fileExistsAction = value; }
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">List of errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            FileName.ValidateProperties(res, "File or directory name", true, proj.Parameters);
            // Content checks on the worksheet name run only if the basic validation succeeded, so
            // GetTextValue is not called on an invalid value.
            var isWorksheetNameValid = WorksheetName.ValidateProperties(res, "Worksheet name", true, proj.Parameters);
            // In Replace mode the worksheet name is not checked for forbidden characters.
            if (this.ExportMode != ExcelExportMode.Replace && isWorksheetNameValid)
            {
                var wsNameErrorMessage = ValidateWorksheetName(WorksheetName.GetTextValue(proj.Parameters));
                if (!string.IsNullOrEmpty(wsNameErrorMessage))
                {
                    res.AddError(new InvalidPropertyValueError(nameNodeWorksheetName, wsNameErrorMessage, null));
                }
            }

            if (CreateNamedRange)
            {
                // Both checks run on an empty name, so the required-name error and the character
                // error below can be reported together.
                ValidationUtil.ValidateRequiredStringProperty(res, this.RangeName, "Range name", false);
                var invalidRangeNameMessage = ValidateRangeName(this.RangeName);
                if (!string.IsNullOrEmpty(invalidRangeNameMessage))
                {
                    res.AddError(new InvalidPropertyValueError("range-name", invalidRangeNameMessage, null));
                }
            }
        }

        /// <summary>
        /// Gets the description of this step.
        /// </summary>
        /// <returns></returns>
        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                {
                    return null;
                }

                return "Write the current dataset to " + FileName.ToString(true);
            }
        }

        /// <summary>
        /// Gets the input/output description.
        /// </summary>
        /// <value>The input/output description.</value>
        public override Morph.CSContracts.Documentation.InputOutputDescription InputOutputDescription
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return new Morph.CSContracts.Documentation.InputOutputDescription("Current dataset", FileName.ToString(false));
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the transformation has side effects.
        /// </summary>
        /// <value>
        ///   <c>True</c> if the results must be completely evaluated.
        /// </value>
        public override bool CausesSideEffects => !IsSkipped;

        /// <summary>
        /// Collects the parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            FileName.CollectParameterNames(RefParameterNames);
            WorksheetName.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Reads the transformation properties of derived classes from XML.
        /// </summary>
        /// <param name="data">The XML data to read from.</param>
        public override void ReadOverride(XElement data)
        {
            FileName.Read(data.Element(nameNodeDestination));
            WorksheetName.Read(data.Element(nameNodeWorksheetName));
            ExportMode = XmlUtil.GetXAttributeEnumValue(data, "export-mode", ExcelExportMode.Create);
            CreateNamedRange = XmlUtil.GetXAttributeBoolValue(data, "named-range", false);
            // The range name is read regardless of CreateNamedRange, so it persists while the
            // option is switched off.
            this.RangeName = XmlUtil.GetXAttributeValue(data, "range-name", true, false);
            // FileExistsAction is read only for Create, the only mode in which Save writes it.
            if (this.ExportMode == ExcelExportMode.Create)
            {
                this.FileExistsAction = XmlUtil.GetXAttributeEnumValue(data, "file-exists-action", FileExistsActionWithRename.HaltProjectExecution);
            }
        }

        /// <summary>
        /// Saves the transformation properties of derived classes into XML.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The XML element.</returns>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            data.Add(FileName.Save(nameNodeDestination), WorksheetName.Save(nameNodeWorksheetName), new XAttribute("export-mode", ExportMode), new XAttribute("named-range", CreateNamedRange));
            // An empty range name is omitted from the XML and reads back as an empty string.
            XmlUtil.AddStringAttributeIfNotEmpty(data, "range-name", this.RangeName, false);
            if (this.ExportMode == ExcelExportMode.Create)
            {
                data.Add(new XAttribute("file-exists-action", this.FileExistsAction));
            }

            return data;
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step to which the documentation should be appended.</param>
        /// <param name="appendices">The documentation appendices.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Then ", null);
            if (ExportMode == ExcelExportMode.Replace)
            {
                step.Description.AddText("replace the content of worksheet " + WorksheetName.ToString("\"") + " in ", null);
                step.Description.AddFileName(FileName.ToString(quoted: false));
                step.Description.AddText(".", null);
            }
            else if (this.ExportMode == ExcelExportMode.Create)
            {
                step.Description.AddText("create a new Excel file named ", null);
                step.Description.AddFileName(FileName.ToString(quoted: false));
                step.Description.AddText($" containing a worksheet named {WorksheetName.ToString("\"")}.", null);
                if (CreateNamedRange)
                {
                    step.Description.AddText($" The name of the exported range is {StringUtil.InDoubleQuotes(this.RangeName)}.", null);
                }
            }
            else
            {
                step.Description.AddText("write to worksheet " + WorksheetName.ToString("\"") + " in ", null);
                step.Description.AddFileName(FileName.ToString(quoted: false));
                step.Description.AddText(".", null);
                if (CreateNamedRange)
                {
                    step.Description.AddText($" The name of the exported range is {StringUtil.InDoubleQuotes(this.RangeName)}.", null);
                }
            }

            if (this.ExportMode == ExcelExportMode.Create)
            {
                StepHelper.AddHint(step.Description, this.FileExistsAction);
            }
        }

        /// <summary>
        /// Returns null if the name can be used for a named range, otherwise an error message.
        /// Range names are presented in the spreadsheet's Name Manager.
        /// These are the rules when defining a valid range name:
        /// <list type="bullet">
        /// <item><description>The name must begin with a letter (regardless whether lowercase or uppercase) or an underscore (_).</description></item>
        /// <item><description>The name can not contain spaces. The underscore works as a space putting several words together in a single word.</description></item>
        /// <item><description>The name must be unique in the range of use (worksheet or workbook scope).</description></item>
        /// <item><description>
        /// The name cannot be a reference in the same format as a cell. E.g., you cannot use: `A1`, `$C$3`, or the like. The only exception to this rule is the already mentioned Print_Area and Print_Titles with capital P and capital T.
        /// </description></item>
        /// <item><description>The name can not be longer than 255 characters (although Name Manager's width will stop the text input at the 162th character.)</description></item>
        /// </list>
        /// </summary>
        /// <param name="name">The name of the range.</param>
        /// <returns>Null if the name is valid.</returns>
        public static string ValidateRangeName(string name)
        {
            // The character class includes letters, digits, underscores and dots, so for
            // example "My.Range_1" passes and "My Range" fails on the space.
            if (!Regex.IsMatch(name, "^[\\w\\.]+$"))
            {
                return "Range name may only contain letters, numbers, underscores and dots.";
            }

            // Names that pass the character check can still start with a digit, so "1abc" is
            // rejected here.
            if (Regex.IsMatch(name, "^\\d") || Regex.IsMatch(name, "^'") || Regex.IsMatch(name, "^\""))
            {
                return "Range name must not start with digits or quotes.";
            }

            // Only characters and the first character are checked here; uniqueness,
            // cell-reference-like names and length are not.
            return null;
        }

        /// <summary>
        /// Validates the worksheet name.
        /// </summary>
        /// <param name="name">The name of the worksheet.</param>
        /// <returns>Null if the name is valid.</returns>
        public static string ValidateWorksheetName(string name)
        {
            var invalidCharacters = new char[]
            {
                '\\',
                '/',
                '?',
                '*',
                '[',
                ']',
                ':'
            };
            // Only the seven listed characters are rejected; name length and empty names are not
            // checked here.
            if (name.IndexOfAny(invalidCharacters) != -1)
            {
                return "Worksheet name may not contain any of the following characters: " + "  \\  /  ?  *  [  ]  :";
            }

            return null;
        }
    }
}
