/*
 * Defines an action that imports rows from Excel spreadsheets, taking data from named worksheets,
 * named ranges, worksheet positions, or a worksheet named by a parameter. WorksheetSource picks
 * which of those four settings is validated, reported, read, saved and documented; the settings
 * not picked keep whatever values they hold. The input file or files are described by an
 * InputFileDefinition owned by the action, which validation, Description, path dependencies and
 * documentation all use. ReadOverride and Save carry the settings through XML, and Clone
 * deep-copies the collections and the SkipLines value so a copy shares no mutable state with the
 * original.
 */
namespace Morph.CSContracts.Actions
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Linq;
  using Morph.CSContracts.Util;
  using Morph.CSContracts.Errors;
  using Morph.CSContracts.Documentation;
  using Morph.CSContracts.Attributes;
  using Morph.CSContracts.Capabilities;
  using Morph.CSContracts.Parameters;
  using Morph.CSContracts.DataConnectors;
  using Morph.CSContracts.Interfaces;



  [DisplayName("Import Excel spreadsheet")]
  [HelpTopic("importexcel")]
  [MiniHelp("Import data from a sheet or range in an Excel spreadsheet.")]
  [ActionCategory("Import", "File")]

  [ActionCapability(ActionCapability.ImportData)]
  [SystemAttribute(KnownSystem.ExcelSpreadsheet)]
  public class ImportExcelAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
  {
    private InputFileDefinition _inputFileDefinition;
    /// <summary>
    /// Starts at the enum's default value; ReadOverride uses WorksheetNames instead when the XML
    /// has no WorksheetSource attribute.
    /// </summary>
    private ImportExcelWorksheetSource _worksheetSource;
    private StringCollection _worksheetNames = new StringCollection();
    private StringCollection _rangeNames = new StringCollection();
    private IntCollection _worksheetPositions = new IntCollection();
    /// <summary>
    /// Only validated and reported as a referenced parameter when WorksheetSource is Parameter.
    /// </summary>
    private string _worksheetParameterName = string.Empty;
    private bool _addColumnWithSheetName;
    /// <summary>
    /// Starts at zero; validation accepts any value of zero or greater.
    /// </summary>
    private TypifiedNumber _skipLines = new TypifiedNumber(0);
    private bool _columnsDontHaveHeaders;
    private FloatingPointConversionErrorOption _floatingPointConversionErrorOption;
    /// <summary>
    /// True for a newly built action, but ReadOverride reads false when the LoadAllColumns
    /// attribute is missing.
    /// </summary>
    private bool _loadAllColumns = true;
    private StringCollection _columnNames = new StringCollection();
    /// <summary>
    /// True for a newly built action, but ReadOverride reads false when the OffsetRange attribute
    /// is missing.
    /// </summary>
    private bool _offsetRange = true;



    /// <summary>
    /// Each constructor passes base(1, 1) and creates an InputFileDefinition owned by this action.
    /// This one leaves the file unset.
    /// </summary>
    public ImportExcelAction() : base(1, 1)
    {
      InputFileDefinition = new InputFileDefinition(this);
    }

    /// <summary>
    /// Creates a file definition for one named file.
    /// </summary>
    public ImportExcelAction(string fileName) : base(1, 1)
    {
      InputFileDefinition = new InputFileDefinition(this, fileName);
    }

    /// <summary>
    /// Creates a file definition for a folder and the given file names inside it.
    /// </summary>
    public ImportExcelAction(string folderPath, IEnumerable<string> fileNames) : base(1, 1)
    {
      InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
    }



    public InputFileDefinition InputFileDefinition
    {
      get => _inputFileDefinition;
      set => _inputFileDefinition = value;
    }



    public ImportExcelWorksheetSource WorksheetSource
    {
      get => _worksheetSource;
      set => _worksheetSource = value;
    }



    public StringCollection WorksheetNames
    {
      get => _worksheetNames;
      set => _worksheetNames = value;
    }



    public StringCollection RangeNames
    {
      get => _rangeNames;
      set => _rangeNames = value;
    }



    public IntCollection WorksheetPositions
    {
      get => _worksheetPositions;
      set => _worksheetPositions = value;
    }



    public string WorksheetParameterName
    {
      get => _worksheetParameterName;
      set => _worksheetParameterName = value;
    }



    public bool AddColumnWithSheetName
    {
      get => _addColumnWithSheetName;
      set => _addColumnWithSheetName = value;
    }



    public TypifiedNumber SkipLines
    {
      get => _skipLines;
      set => _skipLines = value;
    }



    public bool ColumnsDontHaveHeaders
    {
      get => _columnsDontHaveHeaders;
      set => _columnsDontHaveHeaders = value;
    }



    public bool LoadAllColumns
    {
      get => _loadAllColumns;
      set => _loadAllColumns = value;
    }



    public StringCollection ColumnNames
    {
      get => _columnNames;
      set => _columnNames = value;
    }



    public FloatingPointConversionErrorOption FloatingPointConversionErrorOption
    {
      get => _floatingPointConversionErrorOption;
      set => _floatingPointConversionErrorOption = value;
    }



    public bool OffsetRange
    {
      get => _offsetRange;
      set => _offsetRange = value;
    }




    /// <summary>
    /// Adds errors to res and does not throw. Only the setting for the current WorksheetSource is
    /// checked, so an empty list in another mode is not reported.
    /// </summary>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
      InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
      if (WorksheetSource == ImportExcelWorksheetSource.WorksheetNames)
      {
        if (!WorksheetNames.Any())
        {
          res.Add("No worksheet name(s) have been specified.");
        }
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.RangeNames)
      {
        if (!RangeNames.Any())
        {
          res.Add("No range name(s) have been specified.");
        }
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.WorksheetPositions)
      {
        if (!WorksheetPositions.Any())
        {
          res.Add("No worksheet position(s) have been specified.");
        }
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.Parameter)
      {
        // In Parameter mode the name must be set and must refer to a parameter in
        // Module.Parameters.
        ValidationUtil.ValidateRequiredParameterProperty(res, WorksheetParameterName, "WorksheetParameterName", Module.Parameters);
      }
      // decimal.Zero is the lower bound that matches the "zero or greater" wording in the error
      // text.
      SkipLines.ValidateProperties(res, "Skip lines", true, Module.Parameters, FirstInput, decimal.Zero, null, false, "zero or greater", null, null);
      // A selective load with no column names would import nothing, so this pair of settings is
      // rejected.
      if (!LoadAllColumns && !ColumnNames.Any())
      {
        res.Add("Either LoadAllColumns must be *True* or some column names must be specified in *ColumnNames*.");
      }
    }




    /// <summary>
    /// Returns null until every property validates, so callers get no text for an incomplete
    /// action.
    /// </summary>
    public override string Description
    {
      get
      {
        if (ArePropertiesValid)
        {
          // If LoadAllColumns is false, the text is a count of ColumnNames built by
          // ContractsUtil.QuantityString.
          string columns = LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column");
          return "Import " + columns + " from " + InputFileDefinition.ToString(true);
        }
        return null;
      }
    }


    public override InputOutputDescription InputOutputDescription
    {
      get
      {
        // When the file definition is invalid, this returns a "File" entry with empty text and a
        // false flag, rather than an entry built from bad settings.
        if (!InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
        {
          return new InputOutputDescription("File", string.Empty, false);
        }
        return InputFileDefinition.ToInputOutputDescription("File");
      }
    }





    /// <summary>
    /// Uses the parameters passed in rather than Module.Parameters, and marks each path as Inbound
    /// because the action reads the file.
    /// </summary>
    public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
    {
      return PathInfo.FromInputFileDefinition(InputFileDefinition, Project, parameters, FirstInput, DependencyKind.Inbound);
    }




    /// <summary>
    /// Adds to RefColumnNames every column this action refers to. The selected columns count only
    /// when LoadAllColumns is false. SkipLines may name a column, as the FirstValue branch in
    /// GenerateDocumentation shows.
    /// </summary>
    public override void CollectColumnNames()
    {
      InputFileDefinition.CollectColumnNames(RefColumnNames);
      if (!LoadAllColumns)
      {
        CollectColumnNames(ColumnNames);
      }
      SkipLines.CollectColumnNames(RefColumnNames);
    }



    /// <summary>
    /// The worksheet parameter is listed only in Parameter mode, matching the mode test in
    /// validation.
    /// </summary>
    public override void CollectParameterNames()
    {
      InputFileDefinition.CollectParameterNames(RefParameterNames);
      if (WorksheetSource == ImportExcelWorksheetSource.Parameter)
      {
        RefParameterNames.Add(WorksheetParameterName);
      }
      SkipLines.CollectParameterNames(RefParameterNames);
    }




    /// <summary>
    /// WorksheetSource must be read before the source-specific elements, because it decides which
    /// single element is read. Elements for the other modes are ignored.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
      InputFileDefinition.Read(data.Element("InputFileDefinition"));
      // Worksheet input
      WorksheetSource = XmlUtil.GetXAttributeEnumValue(data, "WorksheetSource", ImportExcelWorksheetSource.WorksheetNames);
      if (WorksheetSource == ImportExcelWorksheetSource.WorksheetNames)
      {
        WorksheetNames.Read(data.Element("WorksheetNames"));
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.RangeNames)
      {
        RangeNames.Read(data.Element("RangeNames"));
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.WorksheetPositions)
      {
        WorksheetPositions.Read(data.Element("WorksheetPositions"));
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.Parameter)
      {
        WorksheetParameterName = XmlUtil.GetXAttributeValue(data, "WorksheetParameterName", true, false);
      }
      // AddColumnWithSheetName is read only for the list-based modes. In Parameter mode it keeps
      // its prior value, even though Save always writes it.
      if (WorksheetSource.IsOneOf(ImportExcelWorksheetSource.WorksheetNames, ImportExcelWorksheetSource.RangeNames, ImportExcelWorksheetSource.WorksheetPositions))
      {
        AddColumnWithSheetName = XmlUtil.GetXAttributeBoolValue(data, "AddColumnWithSheetName", false);
      }
      SkipLines.Read(data.Element("SkipLines"));
      ColumnsDontHaveHeaders = XmlUtil.GetXAttributeBoolValue(data, "ColumnsDontHaveHeaders", false);
      LoadAllColumns = XmlUtil.GetXAttributeBoolValue(data, "LoadAllColumns", false);
      // ColumnNames is read only for a selective load whose element exists. Otherwise the existing
      // collection is kept.
      if (!LoadAllColumns && data.Element("ColumnNames") != null)
      {
        ColumnNames.Read(data.Element("ColumnNames"));
      }
      // Other input
      FloatingPointConversionErrorOption = XmlUtil.GetXAttributeEnumValue(data, "FloatingPointConversionErrorOption", FloatingPointConversionErrorOption.ProduceError);
      OffsetRange = XmlUtil.GetXAttributeBoolValue(data, "OffsetRange", false);
    }




    /// <summary>
    /// Builds on the base element. The shared attributes are always written, but only the
    /// collection or parameter name for the current WorksheetSource is saved, so the inactive lists
    /// are lost when the action is saved and read again.
    /// </summary>
    public override XElement Save(string name)
    {
      XElement res = base.Save(name);
      res.Add(
        InputFileDefinition.Save("InputFileDefinition"),
        XmlUtil.CreateAttribute("WorksheetSource", WorksheetSource),
        XmlUtil.CreateAttribute("AddColumnWithSheetName", AddColumnWithSheetName),
        SkipLines.Save("SkipLines"),
        XmlUtil.CreateAttribute("ColumnsDontHaveHeaders", ColumnsDontHaveHeaders),
        XmlUtil.CreateAttribute("FloatingPointConversionErrorOption", FloatingPointConversionErrorOption),
        XmlUtil.CreateAttribute("OffsetRange", OffsetRange),
        XmlUtil.CreateAttribute("LoadAllColumns", LoadAllColumns)
      );
      if (WorksheetSource == ImportExcelWorksheetSource.WorksheetNames)
      {
        res.Add(WorksheetNames.Save("WorksheetNames"));
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.RangeNames)
      {
        res.Add(RangeNames.Save("RangeNames"));
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.WorksheetPositions)
      {
        res.Add(WorksheetPositions.Save("WorksheetPositions"));
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.Parameter)
      {
        res.Add(XmlUtil.CreateAttribute("WorksheetParameterName", WorksheetParameterName));
      }
      // This mirrors ReadOverride, which reads ColumnNames only when LoadAllColumns is false.
      if (!LoadAllColumns)
      {
        res.Add(ColumnNames.Save("ColumnNames"));
      }
      return res;
    }




    /// <summary>
    /// Unlike Save, this copies every source setting, including the inactive ones.
    /// </summary>
    public override ActionBase Clone()
    {
      ImportExcelAction res = base.Clone<ImportExcelAction>();
      // The file definition is cloned with the new action as its owner, so the copy does not refer
      // back to the original.
      res.InputFileDefinition = InputFileDefinition.Clone(res);
      res.WorksheetSource = WorksheetSource;
      res.WorksheetNames = WorksheetNames.Clone();
      res.RangeNames = RangeNames.Clone();
      res.WorksheetPositions = WorksheetPositions.Clone();
      res.WorksheetParameterName = WorksheetParameterName;
      res.AddColumnWithSheetName = AddColumnWithSheetName;
      // SkipLines is cloned rather than assigned, so changing the copy's value cannot alter this
      // action.
      res.SkipLines = SkipLines.Clone();
      res.ColumnsDontHaveHeaders = ColumnsDontHaveHeaders;
      res.FloatingPointConversionErrorOption = FloatingPointConversionErrorOption;
      res.OffsetRange = OffsetRange;
      res.LoadAllColumns = LoadAllColumns;
      res.ColumnNames = ColumnNames.Clone();
      return res;
    }




    /// <summary>
    /// Writes a human-readable step: a summary line, the file location, the selected columns, where
    /// the data comes from, and a closing "Additional notes" paragraph.
    /// </summary>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
      // Single mode refers to a file. Other modes describe spreadsheets in a folder whose path
      // follows from the file definition's own documentation.
      step.Description.AddText(string.Format("Import {0} from {1}", LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column"), (InputFileDefinition.Mode == InputFileDefinitionMode.Single) ? "File" : "spreadsheets located in the folder, whose path is given by"), null);
      InputFileDefinition.GenerateDocumentation(step, "These are the path and name of the spreadsheet.");
      if (!LoadAllColumns)
      {
        step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
      }
      if (WorksheetSource == ImportExcelWorksheetSource.WorksheetNames)
      {
        // Exactly one name gives a sentence. Any other count, including zero, gives a heading
        // followed by a bullet list.
        if (WorksheetNames.Count == 1)
        {
          step.Items.Add(new Paragraph("The worksheet to load from is " + (WorksheetNames[0]).InDoubleQuotes() + "."));
        }
        else
        {
          step.Items.Add(new Paragraph("The worksheets to load from are:"));
          step.Items.Add(new List(ListType.Unordered, WorksheetNames));
        }
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.RangeNames)
      {
        // Same rule as for worksheet names: one range gives a sentence, any other count gives a
        // list.
        if (RangeNames.Count == 1)
        {
          step.Items.Add(new Paragraph("The range to load from is " + (RangeNames[0]).InDoubleQuotes() + "."));
        }
        else
        {
          step.Items.Add(new Paragraph("The ranges to load from are:"));
          step.Items.Add(new List(ListType.Unordered, RangeNames));
        }
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.WorksheetPositions)
      {
        // Positions are shown as ordinals. For example, a single position of 2 is rendered through
        // ToOrdinal as the worksheet's ordinal place.
        if (WorksheetPositions.Count == 1)
        {
          step.Items.Add(new Paragraph(WorksheetPositions[0].ToOrdinal() + " worksheet is to be loaded from."));
        }
        else
        {
          step.Items.Add(new Paragraph("Worksheets in the following positions are to be loaded from:"));
          step.Items.Add(new List(ListType.Unordered, from p in WorksheetPositions select (p.ToOrdinal())));
        }
      }
      else if (WorksheetSource == ImportExcelWorksheetSource.Parameter)
      {
        step.Items.Add(new Paragraph("The worksheet to load from is given by the string in the " + (WorksheetParameterName).ParameterName() + "."));
      }
      // Collects the optional notes into one string separated by " | " and emits it as a single
      // paragraph at the end.
      string loadOptions = string.Empty;
      // Worksheet options
      if (AddColumnWithSheetName)
      {
        // The sheet-name column note is written only for worksheet names, positions and range
        // names; Parameter mode adds nothing here.
        if (WorksheetSource.IsOneOf(ImportExcelWorksheetSource.WorksheetNames, ImportExcelWorksheetSource.WorksheetPositions))
        {
          loadOptions += "the name of the worksheet that only a column with the name of the source worksheet is added | ";
        }
        else if (WorksheetSource == ImportExcelWorksheetSource.RangeNames)
        {
          loadOptions += "the name of the range is added to the source file name in a column | ";
        }
      }
      // General options
      if (SkipLines.HasValue)
      {
        loadOptions = StringUtil.AppendIfNotEmpty(loadOptions, " | ");
        // A FirstValue skip is documented by the column it refers to, and any other type by a
        // count of lines.
        if (SkipLines.Type == TypifiedNumberType.FirstValue)
        {
          loadOptions += "values starting after the first occurrence of the " + (ContractsUtil.ColumnName(SkipLines.Value));
        }
        else
        {
          loadOptions += "the first " + SkipLines.ToQuantityString("line", "lines");
        }
      }
      if (ColumnsDontHaveHeaders)
      {
        loadOptions = StringUtil.AppendIfNotEmpty(loadOptions, " | ");
        loadOptions += "columns do not have name headers | ";
      }
      if (!OffsetRange)
      {
        loadOptions = StringUtil.AppendIfNotEmpty(loadOptions, " | ");
        loadOptions += "range is anchored (when modifications are appended) | ";
      }
      // Other options
      loadOptions = StringUtil.AppendIfNotEmpty(loadOptions, " | ");
      loadOptions += this.FloatingPointConversionErrorOption.ToDescription() + ".";
      step.Items.Add(new Paragraph("Additional notes: " + loadOptions));
    }

    #region IActionWithInputFile Members

    /// <summary>
    /// Uses the file-dialog filter form "description|patterns", offering both .xls and .xlsx files.
    /// </summary>
    public string Filter { get { return "Excel files (*.xls *.xlsx)|*.xls;*.xlsx"; } }
    /// <summary>
    /// New files chosen through the dialog default to the .xlsx extension.
    /// </summary>
    public string DefaultExtension { get { return ".xlsx"; } }
    public string SearchExtensions { get { return "*.xls?"; } }

    #endregion
  }
}
