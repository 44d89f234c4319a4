/*
 * Defines an import action that reads a table from one or more delimited text files and holds the
 * parsing options: separator, encoding, decimal and thousand separators, lines to skip, maximum
 * lines, quoting, header handling and which columns to load. ValidatePropertiesOverride checks
 * each option and requires a column list when not all columns are loaded. ReadOverride and Save
 * map the options to and from an XML element, writing ColumnNames only when LoadAllColumns is
 * false and the extra-columns flag only when it is true, so the two methods must stay in step.
 * Clone copies every option onto a base clone. GenerateDocumentation turns the options into a
 * sentence, an options paragraph and an optional column list.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;


namespace Morph.CSContracts.Actions;

using static ImportDelimitedTextStrings;

[MiniHelp("Import tabular data from a delimited text file (e.g. in CSV format).")]
[DisplayName("Import delimited text file")]
[HelpTopic("importtext")]
[ActionCategory("Import", ["File"])]
[ActionCapability(ActionCapability.ImportData)]
[System(KnownSystem.TextFile, KnownSystem.CsvFile)]
public class ImportDelimitedTextAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies, IActionWithDecimalSeparator
{
    #region Fields 

    /// <summary>
    /// Has no initializer; every constructor assigns it, passing this action as the definition's
    /// owner.
    /// </summary>
    private InputFileDefinition inputFileDefinition;
    /// <summary>
    /// Not initialised here, so a new action holds the enum's zero value, while ReadOverride falls
    /// back to DecimalSeparator.Point when the attribute is absent.
    /// </summary>
    private DecimalSeparator decimalSeparator;
    private ThousandSeparator thousandSeparator;
    /// <summary>
    /// A new action starts with false, but ReadOverride defaults this to true when the attribute is
    /// missing.
    /// </summary>
    private bool showParsingErrors;
    private bool ignoreQuoting;
    private bool addColumnsWhenRowsHaveMoreValuesThanHeaders;
    private NumericValuesTreatmentOption numericValuesTreatmentOption;
    private bool columnsDontHaveHeaders;
    private TextSeparator separator = new TextSeparator();
    private TextEncoding encoding = new TextEncoding();
    /// <summary>
    /// Starts at 0; GenerateDocumentation mentions skipped lines only when HasValue is set.
    /// </summary>
    private TypifiedNumber skipLines = new TypifiedNumber(0);
    private TypifiedNumber maxLines = new TypifiedNumber(0);
    /// <summary>
    /// A new action loads all columns, but ReadOverride defaults to false when the attribute is
    /// missing, so a stored element without it selects columns from ColumnNames.
    /// </summary>
    private bool loadAllColumns = true;
    /// <summary>
    /// Consulted only when LoadAllColumns is false: by validation, column references, saving,
    /// reading, the description and the documentation list.
    /// </summary>
    private StringCollection columnNames = new StringCollection();

    #endregion 

    #region Properties 

    public InputFileDefinition InputFileDefinition
    {
        get
        {
            return inputFileDefinition;
        }
        set
        {
            inputFileDefinition = value;
        }
    }


    public TextSeparator Separator
    {
        get
        {
            return separator;
        }
        set
        {
            separator = value;
        }
    }


    public TextEncoding Encoding
    {
        get
        {
            return encoding;
        }
        set
        {
            encoding = value;
        }
    }


    public DecimalSeparator DecimalSeparator
    {
        get
        {
            return decimalSeparator;
        }
        set
        {
            decimalSeparator = value;
        }
    }

    public ThousandSeparator ThousandSeparator
    {
        get
        {
            return thousandSeparator;
        }
        set
        {
            thousandSeparator = value;
        }
    }


    public TypifiedNumber SkipLines
    {
        get
        {
            return skipLines;
        }
        set
        {
            skipLines = value;
        }
    }


    public TypifiedNumber MaxLines
    {
        get
        {
            return maxLines;
        }
        set
        {
            maxLines = value;
        }
    }

    public bool ShowParsingErrors
    {
        get
        {
            return showParsingErrors;
        }
        set
        {
            showParsingErrors = value;
        }
    }


    public bool IgnoreQuoting
    {
        get
        {
            return ignoreQuoting;
        }
        set
        {
            ignoreQuoting = value;
        }
    }


    public bool AddColumnsWhenRowsHaveMoreValuesThanHeaders
    {
        get
        {
            return addColumnsWhenRowsHaveMoreValuesThanHeaders;
        }
        set
        {
            addColumnsWhenRowsHaveMoreValuesThanHeaders = value;
        }
    }

    public NumericValuesTreatmentOption NumericValuesTreatmentOption
    {
        get
        {
            return numericValuesTreatmentOption;
        }
        set
        {
            numericValuesTreatmentOption = value;
        }
    }


    public bool ColumnsDontHaveHeaders
    {
        get
        {
            return columnsDontHaveHeaders;
        }
        set
        {
            columnsDontHaveHeaders = value;
        }
    }

    public bool LoadAllColumns
    {
        get
        {
            return loadAllColumns;
        }
        set
        {
            loadAllColumns = value;
        }
    }

    public StringCollection ColumnNames
    {
        get
        {
            return columnNames;
        }
        set
        {
            columnNames = value;
        }
    }

    #endregion 

    #region Constructors 

    public ImportDelimitedTextAction()
    : base(1, 1)
    {
        // Creates a definition bound to this action with no file, leaving Separator at the field
        // initializer's default TextSeparator.
        InputFileDefinition = new InputFileDefinition(this);
    }

    /// <summary>
    /// The separator type defaults to Comma, replacing the field initializer's separator.
    /// </summary>
    public ImportDelimitedTextAction(string fileName, TextSeparatorType separator = TextSeparatorType.Comma)
    : base(1, 1)
    {
        InputFileDefinition = new InputFileDefinition(this, fileName);
        Separator = new TextSeparator(separator);
    }

    /// <summary>
    /// Builds a definition from a folder and several file names, so GenerateDocumentation uses the
    /// plural wording when Mode is not Single.
    /// </summary>
    public ImportDelimitedTextAction(string folderPath, IEnumerable<string> fileNames, TextSeparatorType separator = TextSeparatorType.Comma)
    : base(1, 1)
    {
        InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        Separator = new TextSeparator(separator);
    }


    #endregion 

    #region Methods 

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Each check appends to res rather than stopping, so one call reports every problem found.
        InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
        Separator.ValidateProperties(res, string.Empty);

        ValidationUtil.ValidateDecimalAndThousandSeparators(res, DecimalSeparator, ThousandSeparator);

        SkipLines.ValidateProperties(res, nameof(SkipLines), true, Module.Parameters, FirstInput, 0,
                                                     null, false,
                                                     nameof(SkipLines));
        MaxLines.ValidateProperties(res, nameof(MaxLines), false, Module.Parameters, FirstInput, 0,
                                                     null, false,
                                                     nameof(MaxLines));

        // A null list and an empty list both give this error, but only when a subset of columns is
        // requested.
        if (!LoadAllColumns && CollectionUtil.IsListNullOrEmpty(ColumnNames))
        {
            res.Add("No column names are specified.");
        }
    }

    #endregion 

    #region Implementation of IActionWithInputFile

    public string Filter
    {
        get
        {
            // The three file-dialog values come from ImportDelimitedTextStrings through the using
            // static import.
            return TextFileFilter;
        }
    }

    public string DefaultExtension
    {
        get
        {
            return TextFileDefaultExtension;
        }
    }

    public string SearchExtensions
    {
        get
        {
            return TextFileSearchExtensions;
        }
    }

    #endregion

    #region Implementation of IAction 

    public override string Description
    {
        get
        {
            // Callers get null rather than a partial sentence while any property is invalid.
            if (ArePropertiesValid == false)
            {
                return null;
            }

            // With LoadAllColumns false, the count of ColumnNames and the word column are passed
            // to QuantityString to build the column phrase.
            string tableDefinition = LoadAllColumns == true ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column");

            return $"Importing, from a delimited text file, a table definition containing {tableDefinition}, from the following {InputFileDefinition.ToString(true)}";
        }
    }

    public override InputOutputDescription InputOutputDescription
    {
        get
        {
            // When the file definition is invalid, a description with the input name, an empty
            // second value and false is returned instead of delegating.
            if (InputFileDefinition.ArePropertiesValid(this.Project, Module.Parameters, FirstInput) == false)
            {
                return new InputOutputDescription(DelimitedTextInputName, string.Empty, false);
            }
            else
            {
                return InputFileDefinition.ToInputOutputDescription(DelimitedTextInputName);
            }
        }
    }

    #endregion

    #region Implementation of IActionWithPathDependencies 

    public PathInfo[] CollectPathDependencies(ParameterCollection? parameters)
    {
        // The supplied parameters, which may be null, are used to resolve the file definition into
        // inbound path dependencies.
        return PathInfo.FromInputFileDefinition(InputFileDefinition, Project, parameters, FirstInput, DependencyKind.Inbound);
    }

    #endregion 

    #region Overrided methods 

    public override void CollectParameterNames()
    {
        // Parameter references come only from the file definition and the two line counts; column
        // names play no part here.
        this.InputFileDefinition.CollectParameterNames(this.RefParameterNames);
        SkipLines.CollectParameterNames(RefParameterNames);
        MaxLines.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
        InputFileDefinition.CollectColumnNames(RefColumnNames);
        SkipLines.CollectColumnNames(RefColumnNames);
        MaxLines.CollectColumnNames(RefColumnNames);
        // Selected column names count as references only when a subset is loaded, matching what
        // Save writes.
        if (!LoadAllColumns)
        {
            CollectColumnNames(ColumnNames);
        }
    }

    public override void ReadOverride(XElement data)
    {
        // The input file, skip lines, separator and encoding children are read unconditionally,
        // while MaxLines is guarded.
        InputFileDefinition.Read(data.Element(XmlInputFile));
        SkipLines.Read(data.Element(XmlSkipLines));
        // Without a MaxLines child the current value stays, 0 on a fresh action.
        if (data.Element(XmlMaxLines) != null)
        {
            MaxLines.Read(data.Element(XmlMaxLines));
        }
        Separator.Read(data.Element(XmlSeparator));
        Encoding.Read(data.Element(XmlTextEncoding));
        // Each missing attribute falls back to the default named in the call, for example Point
        // for the decimal separator and true for ShowParsingErrors.
        DecimalSeparator = data.GetXAttributeEnumValue<DecimalSeparator>(XmlDecimalSeparator, DecimalSeparator.Point);
        ThousandSeparator = data.GetXAttributeEnumValue<ThousandSeparator>(XmlThousandSeparator, ThousandSeparator.Default);
        ShowParsingErrors = data.GetXAttributeBoolValue(XmlShowParsingErrors, true);
        IgnoreQuoting = data.GetXAttributeBoolValue(XmlIgnoreQuoting, false);
        NumericValuesTreatmentOption = data.GetXAttributeEnumValue<NumericValuesTreatmentOption>(XmlNumericValuesTreatmentOption, NumericValuesTreatmentOption.AlwaysAsNumbers);
        ColumnsDontHaveHeaders = data.GetXAttributeBoolValue(XmlColumnsDontHaveHeaders, false);
        LoadAllColumns = data.GetXAttributeBoolValue(XmlLoadAllColumns, false);
        // Column names are read only for a subset load whose element is present; otherwise
        // ColumnNames keeps what it already held.
        if (LoadAllColumns == false)
        {
            if (data.Element(XmlColumnNames) != null)
            {
                ColumnNames.Read(data.Element(XmlColumnNames));
            }
        }
        // Read only in the all-columns case because Save writes this attribute only then;
        // otherwise the property keeps its prior value.
        if (LoadAllColumns == true)
        {
            AddColumnsWhenRowsHaveMoreValuesThanHeaders = data.GetXAttributeBoolValue(XmlAddColumnsWhenRowsHaveMoreValuesThanHeaders, false);
        }
    }

    public override XElement Save(string name)
    {
        // The base element is built first, and this action's children and attributes are appended
        // to it.
        XElement to = base.Save(name);

        to.Add(InputFileDefinition.Save(XmlInputFile), SkipLines.Save(XmlSkipLines), MaxLines.Save(XmlMaxLines), Separator.Save(XmlSeparator), Encoding.Save(XmlTextEncoding), DecimalSeparator.CreateAttribute(XmlDecimalSeparator), ThousandSeparator.CreateAttribute(XmlThousandSeparator), ShowParsingErrors.CreateAttribute(XmlShowParsingErrors), IgnoreQuoting.CreateAttribute(XmlIgnoreQuoting), NumericValuesTreatmentOption.CreateAttribute(XmlNumericValuesTreatmentOption), ColumnsDontHaveHeaders.CreateAttribute(XmlColumnsDontHaveHeaders), LoadAllColumns.CreateAttribute(XmlLoadAllColumns));

        // Exactly one of these two is written, depending on LoadAllColumns, which ReadOverride
        // relies on when reading back.
        if (!LoadAllColumns)
        {
            to.Add(ColumnNames.Save(XmlColumnNames));
        }
        else
        {
            to.Add(AddColumnsWhenRowsHaveMoreValuesThanHeaders.CreateAttribute(XmlAddColumnsWhenRowsHaveMoreValuesThanHeaders));
        }

        return to;
    }

    // creates a clone
    public override ActionBase Clone()
    {
        // Options that are objects are cloned and value options are assigned, so the copy shares
        // no separator, encoding, line count or column list with this action.
        ImportDelimitedTextAction a = base.Clone<ImportDelimitedTextAction>();

        // The clone of the file definition is given the new action as owner, so it is bound to the
        // copy rather than to this action.
        a.InputFileDefinition = InputFileDefinition.Clone(a);
        a.Separator = Separator.Clone();
        a.Encoding = Encoding.Clone();
        a.DecimalSeparator = DecimalSeparator;
        a.ThousandSeparator = ThousandSeparator;
        a.SkipLines = SkipLines.Clone();
        a.MaxLines = MaxLines.Clone();
        a.ShowParsingErrors = ShowParsingErrors;
        a.IgnoreQuoting = IgnoreQuoting;
        a.AddColumnsWhenRowsHaveMoreValuesThanHeaders = AddColumnsWhenRowsHaveMoreValuesThanHeaders;
        a.NumericValuesTreatmentOption = NumericValuesTreatmentOption;
        a.ColumnsDontHaveHeaders = ColumnsDontHaveHeaders;
        a.LoadAllColumns = LoadAllColumns;
        a.ColumnNames = ColumnNames.Clone();

        return a;
    }

    #endregion

    #region Overrided methods from ContractBase

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {

        // The format gets two arguments: the column phrase, either all columns or a counted name
        // list plus a suffix, and singular or plural file wording chosen by the definition's Mode.
        step.Description.AddText(string.Format(DocImportFrom, LoadAllColumns ? DocAllColumns : ContractsUtil.QuantityString(ColumnNames, (DocColumn)) + ColumnCountSuffix, InputFileDefinition.Mode == InputFileDefinitionMode.Single ? DocADelimitedTextFile : DocDelimitedTextFiles));

        InputFileDefinition.GenerateDocumentation(step, DocDelimitedText);

        // The options paragraph is built by concatenation in a fixed order, starting with
        // separator, encoding, decimal and thousand separators.
        string paragraph = DocImportOptions;
        paragraph += Separator.GenerateDocumentation(false);
        paragraph += DocListSeparator + Encoding.GenerateDocumentation(DocEncodingIs);
        paragraph += DocDecimal + DecimalSeparator.GetDescription().ToLower();
        // The thousand separator description receives the decimal separator as well as the
        // thousand separator.
        paragraph += DocListSeparator + TypifiedNumber.ThousandSeparatorDescription(ThousandSeparator, DecimalSeparator);

        if (SkipLines.HasValue)
        {
            // For FirstValue the skip count is taken from a column, so that column's name is
            // written instead of a number.
            if (SkipLines.Type == TypifiedNumberType.FirstValue)
            {
                paragraph += DocSkippedLinesByFirstValueIn + ContractsUtil.ColumnName(SkipLines.Value);
            }
            else
            {
                paragraph += $"{DocSkipped}{SkipLines.ToQuantityString(DocLine, DocNumberByFirstValueIn)}";
            }
        }

        if (MaxLines.HasValue)
        {
            // A null unit is passed, so the maximum is stated without a unit word.
            paragraph += $"{DocMaximumLinesLoaded}{MaxLines.ToQuantityString(null, DocNumberByFirstValueIn)}";
        }

        if (ShowParsingErrors == true)
        {
            paragraph += DocErroneousRowsLogged;
        }

        if (IgnoreQuoting == true)
        {
            paragraph += DocQuotingNotProcessed;
        }

        if (AddColumnsWhenRowsHaveMoreValuesThanHeaders == true)
        {
            paragraph += DocColumnsAddedForExtraValues;
        }

        paragraph += $"{DocNumericValuesTreatedAs}{NumericValuesTreatmentOption.GetDescription().ToLower()}";

        if (ColumnsDontHaveHeaders == true)
        {
            paragraph += DocNoColumnNames;
        }
        // A single period closes the paragraph after all optional phrases.
        paragraph += DocPeriod;

        step.AddParagraph(paragraph);

        // For a subset load the chosen column names follow the paragraph as an unordered list.
        if (LoadAllColumns == false)
        {
            step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
        }
    }

    #endregion
}
