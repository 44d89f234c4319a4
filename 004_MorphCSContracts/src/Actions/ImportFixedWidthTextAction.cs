/*
 * Defines an import module for text files with fixed-width columns. It holds the settings for that
 * import: the input file definition, encoding, decimal and thousand separators, skip and maximum
 * line counts, column widths, an optional column for leftover text, and how numeric values are
 * treated. It validates, describes, serializes, clones and documents those settings. Validation,
 * Description and InputOutputDescription all pass the module's parameters and first input to
 * InputFileDefinition. ReadOverride and Save use the same element and attribute names, including
 * "MaxRowsToRead" for MaxLines, so the two must be changed together.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The Import fixed width text module.
    /// </summary>
    [DisplayName("Import fixed width text")]
    [HelpTopic("importfixedwidthtext")]
    [MiniHelp("Import tabular data with fixed width columns from a text file.")]
    [ActionCategory("Import", "File")]
    [ActionCapability(ActionCapability.ImportData)]
    [System(KnownSystem.TextFile)]
    public class ImportFixedWidthTextAction: ActionBase, IActionWithInputFile, IActionWithPathDependencies, IActionWithDecimalSeparator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportFixedWidthTextAction" /> class.
        /// </summary>
        public ImportFixedWidthTextAction()
            : base(1, 1)
        {
            // The file definition is given this instance as its owner; Clone rebuilds it against
            // the new copy rather than sharing this one.
            InputFileDefinition = new InputFileDefinition(this);
        }

        /// the input file definition
        public InputFileDefinition InputFileDefinition { get; set; }
        /// the text encodings
        public TextEncoding Encoding { get; set; } = new TextEncoding();
        /// the decimal separator
        public DecimalSeparator DecimalSeparator { get; set; }
        /// the thousand separator
        public ThousandSeparator ThousandSeparator { get; set; }
        /// the number of lines to skip
        public TypifiedNumber SkipLines { get; set; } = new TypifiedNumber(0);
        /// maximum number of line to return
        public TypifiedNumber MaxLines { get; set; } = new TypifiedNumber(0);
        /// specifies weather the first line contains headers for the columns
        public bool FirstLineContainsHeaders { get; set; } = true;
        /// the collection of the columns to import
        public FixedWidthColumnCollection Columns { get; set; } = new FixedWidthColumnCollection();
        /// specifies weather to put any left over symbols into a new columns.
        public bool PutRemainingSymbolsIntoColumn { get; set; }
        /// the name of the new column for the left over symbols
        public string RemainingSymbolsColumnName { get; set; } = string.Empty;
        /// the numeric values treatment options
        public NumericValuesTreatmentOption NumericValuesTreatmentOption { get; set; }

        /// Validates the properties for this instance.
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
            ValidationUtil.ValidateDecimalAndThousandSeparators(res, DecimalSeparator, ThousandSeparator);


            // Both line counts are checked with identical bounds arguments; only the third
            // argument differs between SkipLines (true) and MaxLines (false).
            SkipLines.ValidateProperties(res, "Skip lines", true, Module.Parameters, FirstInput, 0, null, false, "Module definition", null, null);
            
            MaxLines.ValidateProperties(res, "Maximum lines", false, Module.Parameters, FirstInput, 0, null, false, "Module definition", null, null);
            
            // An empty column list passes validation as long as the remaining-symbols column is
            // turned on.
            if (!Columns.Any() && !PutRemainingSymbolsIntoColumn)
                res.Add("Specify the table columns!");
            
            if (PutRemainingSymbolsIntoColumn)
                ValidationUtil.ValidateRequiredStringProperty(res, RemainingSymbolsColumnName, "Remaining symbols column name", false);
            
            if (Columns.Any())
            {
                foreach (var c in Columns)
                {
                    // Each column narrower than 1 adds its own error. For example, widths {5, 0,
                    // -2} add two errors, both naming "Width" without saying which column failed.
                    if(c.Width < 1)
                        res.AddError(new InvalidPropertyValueError("Width", "Width should be greater than zero!"));
                }
            }
            
        }

        /// Returns module description for display in the workspace tree
        public override string Description
        {
            get
            {
                // Returns null while any property is invalid. With three valid columns, the text
                // starts "Import " + QuantityString(3, "column"). The remaining-symbols column is
                // not counted.
                if (ArePropertiesValid)
                    return "Import " + ContractsUtil.QuantityString(Columns.Count, "column") + " from " + InputFileDefinition.ToString(true);

                return null;
            }
        }

        /// InputOutputDescription
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // An invalid file definition yields an output description with empty text and a
                // false flag instead of partial file details.
                if (!InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
                    return new InputOutputDescription("Output", string.Empty, false);

                return InputFileDefinition.ToInputOutputDescription("Output");
            }
        }

        /// Returns a list of path dependencies
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // The file paths are reported as Inbound dependencies, resolved with the caller's
            // parameters rather than Module.Parameters.
            return PathInfo.FromInputFileDefinition(
                InputFileDefinition,
                Project,
                parameters,
                FirstInput,
                DependencyKind.Inbound);
        }

        /// Collects the column names this module depends on.
        public override void CollectColumnNames()
        {
            InputFileDefinition.CollectColumnNames(RefColumnNames);
            // Declared column names go through the base helper. The remaining-symbols name is
            // added only when enabled, so a leftover name in a disabled setting is not reported.
            CollectColumnNames(Columns.Names);

            if(PutRemainingSymbolsIntoColumn)
                RefColumnNames.Add(RemainingSymbolsColumnName);
            
            SkipLines.CollectColumnNames(RefColumnNames);
            MaxLines.CollectColumnNames(RefColumnNames);
        }

        /// Collects the parameter names this module depends on.
        public override void CollectParameterNames()
        {
            // Only the file definition and the two line counts can refer to parameters; column
            // names are not collected here.
            InputFileDefinition.CollectParameterNames(RefParameterNames);
            SkipLines.CollectParameterNames(RefParameterNames);
            MaxLines.CollectParameterNames(RefParameterNames);
        }

        /// Read values from xml module definition element
        public override void ReadOverride(XElement data)
        {
            // These elements are treated as required. MaxRowsToRead is optional, so a definition
            // lacking it keeps MaxLines at its default of 0.
            InputFileDefinition.Read(data.Element("InputFileDefinition")!);
            SkipLines.Read(data.Element("SkipLines")!);

            if (data.Element("MaxRowsToRead") != null)
                MaxLines.Read(data.Element("MaxRowsToRead")!);

            Encoding.Read(data.Element("Encoding")!);
            // Missing attributes fall back to Point, Default, true, false and AlwaysAsNumbers
            // respectively for the settings read below.
            DecimalSeparator = XmlUtil.GetXAttributeEnumValue<DecimalSeparator>(data, "DecimalSeparator", CSContracts.DecimalSeparator.Point);
            ThousandSeparator = XmlUtil.GetXAttributeEnumValue<ThousandSeparator>(data, "ThousandSeparator", CSContracts.ThousandSeparator.Default);

            FirstLineContainsHeaders = XmlUtil.GetXAttributeBoolValue(data, "FirstLineContainsHeaders", true);
            Columns.Read(data.Element("Columns")!);

            PutRemainingSymbolsIntoColumn = XmlUtil.GetXAttributeBoolValue(data, "PutRemainingSymbolsIntoColumn", false);
            
            // The name is read only when the flag is set; otherwise the property keeps its current
            // value, which is an empty string on a new instance. Save mirrors this by writing the
            // name only when enabled.
            if(PutRemainingSymbolsIntoColumn)
                RemainingSymbolsColumnName = XmlUtil.GetXAttributeValue(data, "RemainingSymbolsColumnName", true, false);
            
            NumericValuesTreatmentOption = XmlUtil.GetXAttributeEnumValue<NumericValuesTreatmentOption>(data, "NumericValuesTreatmentOption", CSContracts.NumericValuesTreatmentOption.AlwaysAsNumbers);
        }

        /// Save to xml and return result
        public override XElement Save(string name)
        {
            var res = base.Save(name);


            // Column names are written only when the first line has no headers. This matches
            // GenerateDocumentation, which lists names in that case and positions otherwise. The
            // call must come before Columns.Save in the array below.
            Columns.ShouldSaveNames(!FirstLineContainsHeaders);

            // MaxLines is stored under "MaxRowsToRead" so that ReadOverride finds it again.
            res.Add(new object[]
            {
                InputFileDefinition.Save("InputFileDefinition"),
                SkipLines.Save("SkipLines"),
                MaxLines.Save("MaxRowsToRead"),
                Encoding.Save("Encoding"),
                XmlUtil.CreateAttribute("DecimalSeparator", DecimalSeparator),
                XmlUtil.CreateAttribute("ThousandSeparator", ThousandSeparator),
                XmlUtil.CreateAttribute("FirstLineContainsHeaders", FirstLineContainsHeaders),
                Columns.Save("Columns"),
                XmlUtil.CreateAttribute("PutRemainingSymbolsIntoColumn", PutRemainingSymbolsIntoColumn)
            });

            if (PutRemainingSymbolsIntoColumn)
                res.Add(XmlUtil.CreateAttribute("RemainingSymbolsColumnName", RemainingSymbolsColumnName));

            res.Add(XmlUtil.CreateAttribute("NumericValuesTreatmentOption", NumericValuesTreatmentOption));

            return res;
        }

        /// Make an exact copy of this object graph
        public override ActionBase Clone()
        {
            // Each reference-type setting is cloned so that the copy and the original share no
            // mutable objects. Enums, flags and the string are assigned directly.
            var res = base.Clone<ImportFixedWidthTextAction>();

            res.InputFileDefinition = InputFileDefinition.Clone(res);
            res.SkipLines = SkipLines.Clone();
            res.MaxLines = MaxLines.Clone();
            res.Encoding = Encoding.Clone();
            res.DecimalSeparator = DecimalSeparator;
            res.ThousandSeparator = ThousandSeparator;
            res.FirstLineContainsHeaders = FirstLineContainsHeaders;
            res.Columns = Columns.Clone();
            res.PutRemainingSymbolsIntoColumn = PutRemainingSymbolsIntoColumn;
            res.RemainingSymbolsColumnName = RemainingSymbolsColumnName;
            res.NumericValuesTreatmentOption = NumericValuesTreatmentOption;
            
            return res;
        }

        /// Used by the different output formats to generate documentation for the action with the parameters needed to be able to use it.
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Any mode other than Single is described as reading all files.
            step.Description.AddText($"This module reads {(InputFileDefinition.Mode != InputFileDefinitionMode.Single ? "all files" : "a single file")} into memory.", null);

            InputFileDefinition.GenerateDocumentation(step, "In-memory table");
            
            step.AddParagraph("The following columns will be imported. " + (FirstLineContainsHeaders ? "The first line contains column headers" : "Columns are not defined by the first line of the file") + ".");

            var t = new Documentation.Table(2);

            // With headers, rows identify columns by 1-based position. For example, a second
            // column of width 8 gives the row "2", "8".
            if(FirstLineContainsHeaders)
            {
                t.AddRow("Column number", "Width");
                
                for (var n = 0; n < Columns.Count; n++)
                    t.AddRow((n + 1).ToString(), Columns[n].Width.ToString());
            }
            else
            {
                t.AddRow("Column name", "Width");
                
                foreach (var column in Columns)
                    t.AddRow(column.Name.EscapeForMarkdown(), column.Width.ToString());
            }
            
            step.Items.Add(t);

            // The paragraph is kept so that the combined settings sentence built below can be
            // appended to it at the end.
            var paragraph = step.AddParagraph("Remaining symbols are " + (PutRemainingSymbolsIntoColumn ? "put into the " + ContractsUtil.ColumnName(RemainingSymbolsColumnName) + "." : "ignored."));

            var description = "The encoding of this file is ";

            description += Encoding.GenerateDocumentation("default");

            description += ". Decimal separator: " + DecimalSeparator.GetEnumDescription().ToLower();

            description += ". " + ThousandSeparator.ToDisplayName(DecimalSeparator, true);

            // A FirstValue type names the source column. A Parameter type is always described. A
            // plain number is described only when positive, so the default 0 adds nothing.
            if (SkipLines.HasValue)
            {
                if (SkipLines.Type == TypifiedNumberType.FirstValue)
                    description += ". Skip lines equals the first imported row's value of " + ContractsUtil.ColumnName(SkipLines.Value);
                else if (SkipLines.Type == TypifiedNumberType.Parameter ||
                         (SkipLines.IntNumberValue != null) && (SkipLines.IntNumberValue > 0))
                {
                    description += ". Skip the first " + SkipLines.ToQuantityString("line", "lines");
                }
            }

            // MaxLines is mentioned only when its value text is non-empty and resolves to a
            // positive integer; 0 adds nothing to the text.
            if (!String.IsNullOrEmpty(MaxLines.Value) && ((MaxLines.IntNumberValue != null) && (MaxLines.IntNumberValue > 0)))
                description += ". Read not more than the first " + MaxLines.ToQuantityString(null, "lines");
            
            description += ". Numeric values are treated as " + NumericValuesTreatmentOption.GetEnumDescription().ToLower();
            
            // Each segment above begins with ". ", so this final period closes the last sentence.
            description += ".";

            paragraph.AddText(description, null);
        }

        /// Gets the filter for the Open File dialog.
        public string Filter => "All files|*.*";

        /// Gets the default extension.
        public string DefaultExtension => ".txt";
        
        /// Gets the search extensions.
        public string SearchExtensions => "*.*";
    }
}
