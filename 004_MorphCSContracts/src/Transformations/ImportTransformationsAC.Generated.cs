/*
 * Defines three import actions: native dataset files, delimited text files and Excel spreadsheets.
 * Each action holds its settings, checks them in ValidatePropertiesOverride, builds its summary
 * and documentation text from them, and writes and reads them as XML through Save and
 * ReadOverride. Each keeps an InputFileDefinition for the files to read; its constructors build it
 * with no file, with one file, or with a folder and a list of names. The dataset action can
 * instead read a path through a data connector, and its Mode decides which of the two groups of
 * settings its overriding methods validate, describe, collect and persist. Filter,
 * DefaultExtension and SearchExtensions supply file-dialog patterns through IActionWithInputFile.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;

using SD = System.Diagnostics;
using SDD = System.Drawing.Design;
using SCM = System.ComponentModel;
using SCMD = System.ComponentModel.Design;
using SWF = System.Windows.Forms;

using WU = Morph.CSContracts.Util.WPFUtil;
using C = Morph.CSContracts;
using CA = Morph.CSContracts.Attributes;
using DC = Morph.CSContracts.DataConnectors;
using DCT = Morph.CSContracts.Types;
using DT = Morph.CSContracts.Types;
using E = Morph.CSContracts.Errors;
using F = Morph.FSContracts;
using PB = Morph.CSContracts.Parameters;
using TT = Morph.CSContracts.Types;
using DX = Morph.CSContracts.Documentation;
using U = Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Implements the "Import dataset" action
    /// </summary>
    [
    CA.HelpTopic("importdataset"),
    CA.DisplayName("Import dataset"),
    CA.ActionCategory("Import", new [] {"File"}),
    CA.MiniHelp("Import dataset from a file in the native TordaNix format.")
    ]
    public class ImportDatasetTransformation : ActionBase, IActionWithInputFile
    {
    /// <summary name="ImportDatasetTransformation">
    /// $constructor()
    /// </summary>
    public ImportDatasetTransformation() : base(1, 1)
    {
        // The definition is created with only its owning action, so InputFileDefinition is set
        // even when no file is known yet.
        @InputFileDefinition = new InputFileDefinition(this);
    }
    
    /// <summary name="ImportDatasetTransformation">
    /// $constructor(FilePath_string:String)
    /// </summary>
    public ImportDatasetTransformation(string fileName) : base(1, 1)
    {
        // Single-file form: the definition receives one path.
        @InputFileDefinition = new InputFileDefinition(this, fileName);
    }
    
    /// <summary name="ImportDatasetTransformation">
    /// $constructor(FolderPath_string:String, FileNames_string_list:String list)
    /// </summary>
    public ImportDatasetTransformation(string folderPath, IEnumerable<string> fileNames) : base(1, 1)
    {
        // Multi-file form: a folder path plus the names of the files to take from it.
        @InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
    }
    
    /// <summary name="ImportDatasetTransformation">
    /// $constructor(DataconnectorDefinition_DataconnectorDefinition_ref:$DataconnectorDefinition$, ServerFilePath_string:String)
    /// </summary>
    public ImportDatasetTransformation(DC.DataConnectorDefinition dataconnectorDefinition, string serverFilePath) : this()
    {
        // This constructor chains to the parameterless one first, so InputFileDefinition exists
        // even in Server mode and a later switch to Local finds it ready.
        @Mode = C.DatasetImportExportMode.Server;
        @DataConnectorDefinition = dataconnectorDefinition;
        // Only Value is assigned, so the existing TypifiedText keeps the Text type given by its
        // field initializer.
        @ServerFilePath.Value = serverFilePath;
    }

    // Chooses between local input files and a data connector path; ReadOverride treats a missing
    // Mode attribute as Local.
    private DatasetImportExportMode @mode;

    /// <summary name="Mode">
    /// $readwrite-property(Mode:DatasetImportExportMode)
    /// </summary>
    public DatasetImportExportMode @Mode
    {
        get
        {
            return @mode;
        }
        set
        {
            @mode = value;
        }
    }

    private InputFileDefinition @inputFileDefinition;

    /// <summary name="InputFileDefinition">
    /// $readwrite-property(InputFileDefinition:InputFileDefinition)
    /// </summary>
    public InputFileDefinition @InputFileDefinition
    {
        get
        {
            return @inputFileDefinition;
        }
        set
        {
            @inputFileDefinition = value;
        }
    }

    // Created at field initialization so the Server branches of validation, reading and saving
    // never meet a null connector definition.
    private DC.DataConnectorDefinition @dataConnectorDefinition = new DC.DataConnectorDefinition();

    /// <summary name="DataConnectorDefinition">
    /// $readwrite-property(DataConnectorDefinition:DataconnectorDefinition)
    /// </summary>
    public DC.DataConnectorDefinition @DataConnectorDefinition
    {
        get
        {
            return @dataConnectorDefinition;
        }
        set
        {
            @dataConnectorDefinition = value;
        }
    }

    // Text-typed value; the server constructor writes only its Value.
    private DT.TypifiedText @serverFilePath = new DT.TypifiedText(TypifiedTextType.Text);

    /// <summary name="ServerFilePath">
    /// $readwrite-property(ServerFilePath:typifiedtext)
    /// </summary>
    public DT.TypifiedText @ServerFilePath
    {
        get
        {
            return @serverFilePath;
        }
        set
        {
            @serverFilePath = value;
        }
    }
        
    // Only the settings of the active mode are validated. For example, in Local mode an empty
    // server path raises no error, and in Server mode the input files are not checked.
    protected override void ValidatePropertiesOverride(Project proj, E.ErrorCollection res)
    {
        if (@Mode == C.DatasetImportExportMode.Local)
            @InputFileDefinition.ValidateProperties(res, proj.Parameters);
        else
        {
            // Both server settings receive the project parameters, like the local branch, and
            // CollectParameterNames gathers parameter names from both of them.
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, @"DataConnectorDefinition");
            @ServerFilePath.ValidateProperties(res, @"Path in Dataconnector", true, proj.Parameters);
        }
    }
        
    // Returns null while the properties are invalid; otherwise one sentence such as "Import from "
    // plus the input file text and a closing period.
    public override string Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                // Local mode describes the files with ToString(true); Server mode combines the
                // path text with the connector's own Description.
                if (@Mode == C.DatasetImportExportMode.Local)
                    return @"Import from " + @InputFileDefinition.ToString(true) + ".";
                else
                    return @"Import from " + ServerFilePath.ToString("") + " in the " + DataConnectorDefinition.Description + ".";
                    
                
            }
            return null;
        }
    }
        
    // Same mode split as Description, but local files use ToString(false), the server path is
    // formatted with "parameter!", and the result is labelled "Sources".
    public override C.Documentation.InputOutputDescription InputOutputDescription
    {
        get
        {
            if (@ArePropertiesValid)
            {
                string description = (@Mode==C.DatasetImportExportMode.Local)?@InputFileDefinition.ToString(false):
                    ServerFilePath.ToString("parameter!") + " in the " + DataConnectorDefinition.Description;
                return new C.Documentation.InputOutputDescription(@"Sources", description);
            }
            return null;
        }
    }

    // Only Local mode contributes column names; a data connector import adds none.
    public override void CollectColumnNames()
    {
        if (@Mode == C.DatasetImportExportMode.Local)
            @InputFileDefinition.CollectColumnNames(RefColumnNames);
    }

    // In Server mode both the connector definition and the path are scanned, so parameters used in
    // either are reported.
    public override void CollectParameterNames()
    {
        if (@Mode == C.DatasetImportExportMode.Local)
            @InputFileDefinition.CollectParameterNames(RefParameterNames);
        else
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            ServerFilePath.CollectParameterNames(RefParameterNames);
        }
    }

    // Mode is read first because it decides which child elements are read; the objects of the
    // other mode keep whatever values they already had.
    public override void ReadOverride(XElement data)
    {
        @Mode = U.XmlUtil.GetXAttributeEnumValue<C.DatasetImportExportMode>(data, @"Mode", C.DatasetImportExportMode.Local);
        
        // Local mode reads only the "InputFile" element.
        if (@Mode == C.DatasetImportExportMode.Local)
            @InputFileDefinition.Read(data.Element(@"InputFile"));
        else
        {
            // Server mode reads the "Dataconnector" and "ServerFilePath" elements instead.
            DataConnectorDefinition.Read(
                data.Element(@"Dataconnector"));
                
            ServerFilePath.Read(data.Element(@"ServerFilePath"));
        }
    }

    // Starts from the base element, adds Mode, then writes only the settings of the active mode.
    // The inactive mode's settings are not written, so they are absent when the saved XML is read
    // back.
    public override XElement Save(string name)
    {
        XElement data = base.Save(name);
        // The enum is written through its string form, and ReadOverride parses it back with
        // GetXAttributeEnumValue.
        data.Add(new XAttribute(@"Mode", Mode));
        if (@Mode == C.DatasetImportExportMode.Local)
            data.Add(@InputFileDefinition.Save(@"InputFile"));
        else
        {
            data.Add(DataConnectorDefinition.Save(@"Dataconnector"), ServerFilePath.Save(@"ServerFilePath"));
        }
        return data;
    }

    public override void GenerateDocumentation(C.Documentation.Step step, C.Documentation.Appendices appendices)
    {
        // Local mode: the wording depends on the file mode. SingleFile gives "Import a single
        // file.", and any other mode gives "Import multiple files.", before the definition adds
        // its own details.
        if (@Mode == C.DatasetImportExportMode.Local)
        { 
            step.Description.AddText(@"Import " + ((@InputFileDefinition.Mode==C.InputFileMode.SingleFile)?@"a single file":@"multiple files") + @".");
            @InputFileDefinition.GenerateDocumentation(step);
        }
        else
        {
            // Server mode documents the connector with the MorphServerDataConnector type argument,
            // the prefix "Use the " and the suffix ".", then adds the path on its own line.
            DataConnectorDefinition.GenerateDocumentation<DC.MorphServerDataConnector>(step.Description, Project, @"Use the ", @".");
            step.Description.AddText(@"Path in the datoconnector: " + ServerFilePath.ToString("") + @".");
        }
    }
        
    // File-dialog filter in the "description|pattern" form; only the native dataset extension is
    // offered.
    public string Filter
    {
        get { return @"TordaNix dataset files(*.telvotra)|*.telvotra"; }
    }
        
    // Extension given without a leading dot.
    public string DefaultExtension
    {
        get { return @"telvotra"; }
    }

    // Same single extension, in the same dot-less form used by the other actions' semicolon lists.
    public string SearchExtensions
    {
        get { return @"telvotra"; }
    }
    }
        
    /// <summary>
    /// Implements the "Import delimited text file" action
    /// </summary>
    [
    CA.HelpTopic("importdelimitedtext"), 
    CA.ActionCategory("Import", new [] {"File"}), 
    CA.MiniHelp("Import tabular data from a delimited text file (e.g. in CSV format)."),
    CA.DisplayName("Import delimited text file")
    ]
    public class ImportDelimitedTextTransformation : ActionBase, IActionWithInputFile
    {
    /// <summary name="ImportDelimitedTextTransformation">
    /// $constructor()
    /// </summary>
    public ImportDelimitedTextTransformation() : base(1, 1)
    {
        // Default construction leaves the separator at the field's initial TextSeparator.
        @InputFileDefinition = new InputFileDefinition(this);
    }
    
    /// <summary name="ImportDelimitedTextTransformation">
    /// $constructor(FilePath_string:String, Separator_TextSeparatorType:TextSeparatorType)
    /// </summary>
    public ImportDelimitedTextTransformation(string fileName, TextSeparatorType separator = TextSeparatorType.Comma) : base(1, 1)
    {
        // The separator argument defaults to Comma when a caller omits it.
        @InputFileDefinition = new InputFileDefinition(this, fileName);
        // Replaces the field's initial separator with one built from the requested type.
        @Separator = new TextSeparator(separator);
    }
    
    /// <summary name="ImportDelimitedTextTransformation">
    /// $constructor(FolderPath_string:String, FileNames_string_list:String list, Separator_TextSeparatorType:TextSeparatorType)
    /// </summary>
    public ImportDelimitedTextTransformation(string folderPath, IEnumerable<string> fileNames, TextSeparatorType separator = TextSeparatorType.Comma) : base(1, 1)
    {
        @InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        // Same separator handling as the single-file constructor.
        @Separator = new TextSeparator(separator);
    }

    private InputFileDefinition @inputFileDefinition;

    /// <summary name="InputFileDefinition">
    /// $readwrite-property(InputFileDefinition:InputFileDefinition)
    /// </summary>
    public InputFileDefinition @InputFileDefinition
    {
        get
        {
            return @inputFileDefinition;
        }
        set
        {
            @inputFileDefinition = value;
        }
    }

    // Initial separator, replaced by the file-taking constructors and by ReadOverride.
    private TextSeparator @textSeparator = new TextSeparator();

    /// <summary name="Separator">
    /// $readwrite-property(Separator:TextSeparator)
    /// </summary>
    public TextSeparator @Separator
    {
        get
        {
            return @textSeparator;
        }
        set
        {
            @textSeparator = value;
        }
    }

    // Text encoding, read from the "TextEncoding" element and saved under that name.
    private TextEncoding @textEncoding = new TextEncoding();

    /// <summary name="Encoding">
    /// $readwrite-property(Encoding:TextEncoding)
    /// </summary>
    public TextEncoding @Encoding
    {
        get
        {
            return @textEncoding;
        }
        set
        {
            @textEncoding = value;
        }
    }

    // No initializer, so a new action holds the enum's default value; ReadOverride uses Point when
    // the attribute is missing.
    private DecimalSeparator @decimalSeparator;

    /// <summary name="DecimalSeparator">
    /// $readwrite-property(DecimalSeparator:DecimalSeparator)
    /// </summary>
    public DecimalSeparator @DecimalSeparator
    {
        get
        {
            return @decimalSeparator;
        }
        set
        {
            @decimalSeparator = value;
        }
    }

    // Number of leading lines to skip; starts at 0.
    private DT.TypifiedNumber @skipLines = new DT.TypifiedNumber(0);

    /// <summary name="SkipLines">
    /// $readwrite-property(SkipLines:typifiednumber)
    /// </summary>
    public DT.TypifiedNumber @SkipLines
    {
        get
        {
            return @skipLines;
        }
        set
        {
            @skipLines = value;
        }
    }

    // Upper limit on loaded lines; starts at 0, and the documentation mentions it only when it is
    // above 0.
    private DT.TypifiedNumber @maxLines = new DT.TypifiedNumber(0);

    /// <summary name="MaxLines">
    /// $readwrite-property(MaxLines:typifiednumber)
    /// </summary>
    public DT.TypifiedNumber @MaxLines
    {
        get
        {
            return @maxLines;
        }
        set
        {
            @maxLines = value;
        }
    }

    // Starts false here, but ReadOverride sets it to true when the attribute is missing.
    private bool @showParsingErrors;

    /// <summary name="ShowParsingErrors">
    /// $readwrite-property(ShowParsingErrors:bool)
    /// </summary>
    public bool @ShowParsingErrors
    {
        get
        {
            return @showParsingErrors;
        }
        set
        {
            @showParsingErrors = value;
        }
    }

    // When set, the documentation states that quoted strings are not processed as single fields.
    private bool @ignoreQuoting;

    /// <summary name="IgnoreQuoting">
    /// $readwrite-property(IgnoreQuoting:bool)
    /// </summary>
    public bool @IgnoreQuoting
    {
        get
        {
            return @ignoreQuoting;
        }
        set
        {
            @ignoreQuoting = value;
        }
    }

    // When set, the documentation states that the first line holds no column names.
    private bool @columnsDontHaveHeaders;

    /// <summary name="ColumnsDontHaveHeaders">
    /// $readwrite-property(ColumnsDontHaveHeaders:bool)
    /// </summary>
    public bool @ColumnsDontHaveHeaders
    {
        get
        {
            return @columnsDontHaveHeaders;
        }
        set
        {
            @columnsDontHaveHeaders = value;
        }
    }

    // Starts true here, but ReadOverride sets it to false when the attribute is missing, which
    // then makes ColumnNames required.
    private bool @loadAllColumns = true;

    /// <summary name="LoadAllColumns">
    /// $readwrite-property(LoadAllColumns:bool)
    /// </summary>
    public bool @LoadAllColumns
    {
        get
        {
            return @loadAllColumns;
        }
        set
        {
            @loadAllColumns = value;
        }
    }

    // Used only when LoadAllColumns is false; validation rejects it if it is empty in that case.
    private StringCollection @columnNames = new StringCollection();

    /// <summary name="ColumnNames">
    /// $readwrite-property(ColumnNames:string_list)
    /// </summary>
    public StringCollection @ColumnNames
    {
        get
        {
            return @columnNames;
        }
        set
        {
            @columnNames = value;
        }
    }

    // Always written by Save, but read only when its element is present, so XML without it keeps
    // this default.
    private ExternalProgramInfo @externalProgramInfo = new ExternalProgramInfo();

    /// <summary name="ExternalProgramInfo">
    /// $readwrite-property(ExternalProgramInfo:ExternalProgramInfo)
    /// </summary>
    public ExternalProgramInfo @ExternalProgramInfo
    {
        get
        {
            return @externalProgramInfo;
        }
        set
        {
            @externalProgramInfo = value;
        }
    }
        
    // All settings are checked regardless of content; Separator and SkipLines may add errors next
    // to the file checks.
    protected override void ValidatePropertiesOverride(Project proj, E.ErrorCollection res)
    {
        @InputFileDefinition.ValidateProperties(res, proj.Parameters);
        Separator.ValidateProperties(res);
        // minValue 0 rejects negative counts; SkipLines passes true as its third argument where
        // MaxLines passes false.
        SkipLines.ValidateProperties(res, @"Lines to skip", true, proj.Parameters, minValue: 0);
        MaxLines.ValidateProperties(res, @"Maximum lines", false, proj.Parameters, minValue: 0);

        // A column subset must name at least one column.
        if (!LoadAllColumns && !ColumnNames.Any())
            res.Add(@"The list of column name(s) for the load cannot be empty.");
    }
        
    // Null while invalid. Otherwise, with LoadAllColumns false and three names, the result is
    // "Load 3 columns from " plus the file text and a period; a single name gives "1 column".
    public override string Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                string columns = LoadAllColumns?@"all columns":(ColumnNames.Count==1)?@"1 column":ColumnNames.Count + @" columns";
                string s = @"Load " + columns + @" from " + @InputFileDefinition.ToString(true) + @".";
                return s;
            }
            return null;
        }
    }
        
    // Labels the input "Text files" and uses the shorter ToString(false) file text.
    public override C.Documentation.InputOutputDescription InputOutputDescription
    {
        get
        {
            if (@ArePropertiesValid)
                return new C.Documentation.InputOutputDescription(@"Text files", @InputFileDefinition.ToString(false));
            return null;
        }
    }
        
    // Only the file definition and the two line counts can carry parameters here; separator and
    // encoding are not scanned.
    public override void CollectParameterNames()
    {
        @InputFileDefinition.CollectParameterNames(RefParameterNames);
        SkipLines.CollectParameterNames(RefParameterNames);
        MaxLines.CollectParameterNames(RefParameterNames);
    }
        
    // The file definition's columns are gathered first, then the chosen subset when not all
    // columns are loaded.
    public override void CollectColumnNames()
    {
        @InputFileDefinition.CollectColumnNames(RefColumnNames);
        if (!LoadAllColumns)
            CollectColumnNames(ColumnNames);
    }
        
    // Reads each child element and attribute back into its property. MaxLines, ColumnNames and
    // ExternalProgram are read only when their elements exist, so XML lacking them keeps the
    // current values.
    public override void ReadOverride(XElement data)
    {
        @InputFileDefinition.Read(data.Element(@"InputFile"));
        SkipLines.Read(data.Element(@"SkipLines"));
        if (data.Element(@"MaxLines") != null) MaxLines.Read(data.Element(@"MaxLines"));
        Separator.Read(data.Element(@"Separator"));
        Encoding.Read(data.Element(@"TextEncoding"));
        // Falls back to Point when the attribute is absent.
        this.DecimalSeparator = U.XmlUtil.GetXAttributeEnumValue<DecimalSeparator>(data, @"DecimalSeparator",  C.DecimalSeparator.Point);
        ShowParsingErrors = U.XmlUtil.GetXAttributeBoolValue(data, @"ShowParsingErrors", true);
        IgnoreQuoting = U.XmlUtil.GetXAttributeBoolValue(data, @"IgnoreQuoting", false);
        ColumnsDontHaveHeaders = U.XmlUtil.GetXAttributeBoolValue(data, @"ColumnsDontHaveHeaders", false);
        // A missing attribute yields false, which switches the action to loading the listed
        // columns only.
        LoadAllColumns = U.XmlUtil.GetXAttributeBoolValue(data, @"LoadAllColumns", false);
        // ColumnNames is read only for a column subset, matching Save, which writes it only in
        // that case.
        if (!LoadAllColumns)
        {
            if (data.Element(@"ColumnNames") != null)
                ColumnNames.Read(data.Element(@"ColumnNames"));
        }

        if (data.Element(@"ExternalProgram") != null)
            this.ExternalProgramInfo.Read(data.Element(@"ExternalProgram"));
    }
        
    // Writes the base element, then the file, line-count, separator and encoding elements and the
    // flag attributes in one call. ColumnNames follows only for a subset, and ExternalProgram is
    // always added last.
    public override XElement Save(string name)
    {
        XElement data = base.Save(name);
            
        data.Add(@InputFileDefinition.Save(@"InputFile"), SkipLines.Save(@"SkipLines"), MaxLines.Save(@"MaxLines"),
            Separator.Save(@"Separator"), Encoding.Save(@"TextEncoding"),
            new XAttribute(@"DecimalSeparator", @DecimalSeparator),
            new XAttribute(@"ShowParsingErrors", ShowParsingErrors),
            new XAttribute(@"IgnoreQuoting", IgnoreQuoting),
            new XAttribute(@"ColumnsDontHaveHeaders", ColumnsDontHaveHeaders),
            new XAttribute(@"LoadAllColumns", LoadAllColumns)
            );
        if (!LoadAllColumns)
            data.Add(ColumnNames.Save(@"ColumnNames"));
        // Always written, whereas ReadOverride tolerates its absence.
        data.Add(ExternalProgramInfo.Save(@"ExternalProgram"));
        return data;
    }
        
    // First sentence: "Import all columns from ..." or, for a subset, the QuantityString text
    // followed by a colon; it ends with a single file or with plural files, depending on the file
    // mode.
    public override void GenerateDocumentation(C.Documentation.Step step, C.Documentation.Appendices appendices)
    {
        step.Description.AddText(string.Format(@"Import {0} from {1}",
            LoadAllColumns ? @"all columns" : (U.ContractsUtil.QuantityString(ColumnNames, @"column") + @":"),
            @InputFileDefinition.Mode == C.InputFileMode.SingleFile ? @"a delimited text file." : @"delimited text files."));
        @InputFileDefinition.GenerateDocumentation(step);

        // The options line starts with the separator, encoding and decimal separator and then
        // appends only the options that apply, so one period closes the sentence.
        var str = @"Import options: ";
        str += Separator.GenerateDocumentation(false);
        str += @", " + Encoding.GenerateDocumentation();
        str += @", decimal " + U.EnumUtil.GetEnumDescription(DecimalSeparator).ToLower();
        // Both checks must pass. An empty or zero SkipLines adds nothing, while "3" adds the
        // skipped-lines phrase; MaxLines uses the same rule.
        if (!String.IsNullOrEmpty(SkipLines.Value) && SkipLines.IntNumberValue > 0) str += @", skipped " + SkipLines.ToQuantityString(@"line");
        if (!String.IsNullOrEmpty(MaxLines.Value) && MaxLines.IntNumberValue > 0) str += @", maximum lines loaded: " + MaxLines.ToString();
        if (ShowParsingErrors) str += @", erroneous rows recorded in log";
        if (IgnoreQuoting) str += @", quoted strings not processed as single fields";
        if (ColumnsDontHaveHeaders) str += @", no column names in the first line";
        str += @".";
                
        step.Description.AddText(str);
        // The column subset is listed as an unordered list after the options sentence.
        if (!LoadAllColumns)
            step.Items.Add(new C.Documentation.List(C.Documentation.ListType.Unordered, ColumnNames));
        // External program details are documented last, after the column list.
        this.ExternalProgramInfo.GenerateDocumentation(step);
    }
        
    // Dialog filter that groups four text extensions under one description.
    public string Filter
    {
        get { return @"Delimited text files (*.csv, *.tsv, *.tab, *.txt)|*.csv;*.tsv;*.tab;*.txt"; }
    }
        
    // CSV is the default extension for new file names.
    public string DefaultExtension
    {
        get { return @"csv"; }
    }
        
    // The same four extensions as in Filter, separated by semicolons and without dots.
    public string SearchExtensions
    {
        get { return @"csv;tsv;tab;txt"; }
    }
    }
        
    /// <summary>
    /// Implements the "Import Excel spreadsheet" action
    /// </summary>
    [
    CA.DisplayName("Import Excel spreadsheet"),
    CA.HelpTopic("importexcel"), 
    CA.ActionCategory("Import", new [] {"File"}), 
    CA.MiniHelp("Import data from a sheet or range in an Excel spreadsheet.")
    ]
    public class ImportExcelTransformation : ActionBase, IActionWithInputFile
    {
    /// <summary name="ImportExcelTransformation">
    /// $constructor()
    /// </summary>
    public ImportExcelTransformation() : base(1, 1)
    {
        // As with the other actions, the definition starts with only its owning action.
        @InputFileDefinition = new InputFileDefinition(this);
    }
    
    /// <summary name="ImportExcelTransformation">
    /// $constructor(FilePath_string:String)
    /// </summary>
    public ImportExcelTransformation(string fileName) : base(1, 1)
    {
        @InputFileDefinition = new InputFileDefinition(this, fileName);
    }
    
    /// <summary name="ImportExcelTransformation">
    /// $constructor(FolderPath_string:String, FileNames_string_list:String list)
    /// </summary>
    public ImportExcelTransformation(string folderPath, IEnumerable<string> fileNames) : base(1, 1)
    {
        @InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
    }

    private InputFileDefinition @inputFileDefinition;

    /// <summary name="InputFileDefinition">
    /// $readwrite-property(InputFileDefinition:InputFileDefinition)
    /// </summary>
    public InputFileDefinition @InputFileDefinition
    {
        get
        {
            return @inputFileDefinition;
        }
        set
        {
            @inputFileDefinition = value;
        }
    }

    // Holds a sheet name or a range address, per the label passed in ValidatePropertiesOverride.
    private DT.TypifiedText @worksheetName = new DT.TypifiedText();

    /// <summary name="WorksheetName">
    /// $readwrite-property(WorksheetName:typifiedtext)
    /// </summary>
    public DT.TypifiedText @WorksheetName
    {
        get
        {
            return @worksheetName;
        }
        set
        {
            @worksheetName = value;
        }
    }

    // Lines to skip, starting at 0; checked with minValue 0.
    private DT.TypifiedNumber @skipLines = new DT.TypifiedNumber(0);

    /// <summary name="SkipLines">
    /// $readwrite-property(SkipLines:typifiednumber)
    /// </summary>
    public DT.TypifiedNumber @SkipLines
    {
        get
        {
            return @skipLines;
        }
        set
        {
            @skipLines = value;
        }
    }

    private bool @columnsDontHaveHeaders;

    /// <summary name="ColumnsDontHaveHeaders">
    /// $readwrite-property(ColumnsDontHaveHeaders:bool)
    /// </summary>
    public bool @ColumnsDontHaveHeaders
    {
        get
        {
            return @columnsDontHaveHeaders;
        }
        set
        {
            @columnsDontHaveHeaders = value;
        }
    }

    // Starts true here; ReadOverride sets it to false when the attribute is missing.
    private bool @loadAllColumns = true;

    /// <summary name="LoadAllColumns">
    /// $readwrite-property(LoadAllColumns:bool)
    /// </summary>
    public bool @LoadAllColumns
    {
        get
        {
            return @loadAllColumns;
        }
        set
        {
            @loadAllColumns = value;
        }
    }

    // Column subset, used and validated only when LoadAllColumns is false.
    private StringCollection @columnNames = new StringCollection();

    /// <summary name="ColumnNames">
    /// $readwrite-property(ColumnNames:string_list)
    /// </summary>
    public StringCollection @ColumnNames
    {
        get
        {
            return @columnNames;
        }
        set
        {
            @columnNames = value;
        }
    }

    // Becomes ProduceError when the attribute is missing on read; its label is always added to the
    // documentation.
    private FloatingPointConversionErrorOption @floatingPointConversionErrorOption;

    /// <summary name="FloatingPointConversionErrorOption">
    /// $readwrite-property(FloatingPointConversionErrorOption:FloatingPointConversionErrorOption)
    /// </summary>
    public FloatingPointConversionErrorOption @FloatingPointConversionErrorOption
    {
        get
        {
            return @floatingPointConversionErrorOption;
        }
        set
        {
            @floatingPointConversionErrorOption = value;
        }
    }

    // Starts true here, but reads as false when the attribute is missing; when false, the
    // documentation says the address is absolute.
    private bool @offsetRange = true;

    /// <summary name="OffsetRange">
    /// $readwrite-property(OffsetRange:bool)
    /// </summary>
    public bool @OffsetRange
    {
        get
        {
            return @offsetRange;
        }
        set
        {
            @offsetRange = value;
        }
    }
        
    // Checks the file definition, the worksheet or range text, the skip count (at least 0) and a
    // non-empty column subset.
    protected override void ValidatePropertiesOverride(Project proj, E.ErrorCollection res)
    {
        @InputFileDefinition.ValidateProperties(res, proj.Parameters);
        WorksheetName.ValidateProperties(res, @"Worksheet name or range address", true, proj.Parameters);
        SkipLines.ValidateProperties(res, @"Lines to skip", true, proj.Parameters, minValue: 0);
        if (!LoadAllColumns && !ColumnNames.Any())
            res.Add(@"The list of column name(s) for the load cannot be empty.");
    }
        
    // Built the same way as the delimited text Description, for example "Load 1 column from ..."
    // for a single named column.
    public override string Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                var columns = LoadAllColumns?@"all columns":(ColumnNames.Count==1)?@"1 column":ColumnNames.Count + @" columns";
                string s = @"Load " + columns + @" from " + @InputFileDefinition.ToString(true) + @".";
                return s;
            }
            return null;
        }
    }
        
    // Labels the input "Excel file" and uses the shorter ToString(false) file text.
    public override C.Documentation.InputOutputDescription InputOutputDescription
    {
        get
        {
            if (@ArePropertiesValid)
                return new C.Documentation.InputOutputDescription(@"Excel file", @InputFileDefinition.ToString(false));
            return null;
        }
    }

    // The file definition's columns come first, then the subset when not all columns are loaded.
    public override void CollectColumnNames()
    {
        @InputFileDefinition.CollectColumnNames(RefColumnNames);
        if (!LoadAllColumns)
            CollectColumnNames(ColumnNames);
    }

    // The worksheet or range text can carry parameters, so it is scanned along with the file
    // definition and SkipLines.
    public override void CollectParameterNames()
    {
        @InputFileDefinition.CollectParameterNames(RefParameterNames);
        WorksheetName.CollectParameterNames(RefParameterNames);
        SkipLines.CollectParameterNames(RefParameterNames);
    }

    // ColumnNames is read only for a subset and only when its element exists; the flag and option
    // attributes fall back to false, false and ProduceError.
    public override void ReadOverride(XElement data)
    {
        @InputFileDefinition.Read(data.Element(@"InputFile"));
        WorksheetName.Read(data.Element(@"WorksheetName"));
        SkipLines.Read(data.Element(@"SkipLines"));
        ColumnsDontHaveHeaders = U.XmlUtil.GetXAttributeBoolValue(data, @"ColumnsDontHaveHeaders", false);
        LoadAllColumns = U.XmlUtil.GetXAttributeBoolValue(data, @"LoadAllColumns", false);
        if (!LoadAllColumns)
        {
            if (data.Element(@"ColumnNames") != null)
                ColumnNames.Read(data.Element(@"ColumnNames"));
        }
        FloatingPointConversionErrorOption = U.XmlUtil.GetXAttributeEnumValue<FloatingPointConversionErrorOption>(data, @"FloatingPointConversionErrorOption",  C.FloatingPointConversionErrorOption.ProduceError);
        OffsetRange = U.XmlUtil.GetXAttributeBoolValue(data, @"OffsetRange", false);
    }

    // The worksheet, skip-count, flag and option values are written together; ColumnNames follows
    // only for a subset, and there is no external program element.
    public override XElement Save(string name)
    {
        XElement data = base.Save(name);
            
        data.Add(@InputFileDefinition.Save(@"InputFile"), WorksheetName.Save(@"WorksheetName"),
            SkipLines.Save(@"SkipLines"), new XAttribute(@"ColumnsDontHaveHeaders", ColumnsDontHaveHeaders),
            new XAttribute(@"FloatingPointConversionErrorOption", @FloatingPointConversionErrorOption),
            new XAttribute(@"OffsetRange", OffsetRange),
            new XAttribute(@"LoadAllColumns", LoadAllColumns)
            );
        if (!LoadAllColumns)
            data.Add(ColumnNames.Save(@"ColumnNames"));
        return data;
    }

    public override void GenerateDocumentation(C.Documentation.Step step, C.Documentation.Appendices appendices)
    {
        // The plural form ends with a period and the singular form does not; the options sentence
        // follows.
        step.Description.AddText(string.Format(@"Import {0} from {1}", 
            LoadAllColumns ? @"all columns" : (U.ContractsUtil.QuantityString(ColumnNames, @"column") + @":"),
            @InputFileDefinition.Mode == C.InputFileMode.SingleFile ? @"Excel file" : @"Excel files."));
        @InputFileDefinition.GenerateDocumentation(step);

        var str = @"Import options: ";
        // The worksheet text is formatted with "parameter!", the same format used for the dataset
        // action's server path in its InputOutputDescription.
        str += @"worksheet " + WorksheetName.ToString("parameter!");
        // Any non-empty SkipLines text is mentioned, including 0, because there is no
        // positive-count check here.
        if (!String.IsNullOrEmpty(SkipLines.Value)) str += @", skipped " + SkipLines.ToQuantityString(@"line");
        if (ColumnsDontHaveHeaders) str += @", no column names in the first line";
        // The absolute-address note appears only when OffsetRange is false.
        if (!OffsetRange) str += @", address is absolute";
        // The label of the chosen conversion option is always appended before the closing period.
        str += @", " + FloatingPointConversionErrorOption.GetLabel();
        str += @".";
        step.Description.AddText(str);
        // The column subset is listed as an unordered list after the options sentence.
        if (!LoadAllColumns)
            step.Items.Add(new C.Documentation.List(C.Documentation.ListType.Unordered, ColumnNames));
    }
        
    // Dialog filter for the three spreadsheet extensions.
    public string Filter
    {
        get { return @"Excel worksheets (*.xls, *.xlsx, *.xlsm)|*.xls;*.xlsx;*.xlsm"; }
    }
        
    // New files default to the xlsx extension.
    public string DefaultExtension
    {
        get { return @"xlsx"; }
    }

    // The same three extensions as in Filter, separated by semicolons and without dots.
    public string SearchExtensions
    {
        get { return @"xls;xlsx;xlsm"; }
    }
    }
}
