/*
 * Converts the settings of delimited-text export and import actions into flat option structs for a
 * text driver. Each struct is filled either from its action or from static factories and an
 * explicit constructor that supply fixed values. Separators become chars or strings and encodings
 * become System.Text.Encoding objects along the way. All fields are public and mutable, so a
 * caller can adjust a copy after building it.
 */
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Text;

/// <summary>
/// Being a struct, a default(...) instance has null Separator and Encoding, so usable values come
/// from Default() or the action constructor.
/// </summary>
public struct DelimitedTextExportDriverOptions {
    
    /// <summary>
    /// Kept as a string produced by the separator's ToString, whereas the import side keeps a char
    /// array from ToChars.
    /// </summary>
    public string Separator;
    public char DecimalSeparator;
    public System.Text.Encoding Encoding;
    public WrapTextMode WrapTextMode;

    public bool DontWriteColumnHeaders;
    public bool PreserveFormatting;
    public bool AppendExistingFile;
    public FileExistsOptionWithRename FileExistsOption;
    public bool WrapEmptyStrings;
    
    
    public DelimitedTextExportDriverOptions( ExportDelimitedTextAction tran ) {
        Separator = tran.Separator.ToString();
        DecimalSeparator = tran.DecimalSeparator.DecimalSeparatorToChar();
        // The action's DontWriteBom flag is passed into ToEncoding, so the BOM choice travels
        // inside the Encoding object rather than in a field of its own.
        Encoding = tran.Encoding.ToEncoding( tran.DontWriteBom );
        this.WrapTextMode = tran.WrapTextMode;
        
        DontWriteColumnHeaders = tran.DontWriteColumnHeaders;
        PreserveFormatting = tran.PreserveFormatting;
        
        // True only for AppendCreate; every other mode leaves it false.
        AppendExistingFile = tran.ExportFileMode == ExportFileMode.AppendCreate;
        // Only a new-file export uses the action's file-exists choice. Append and replace modes
        // force Overwrite, so in append mode AppendExistingFile is true and FileExistsOption is
        // Overwrite.
        FileExistsOption = tran.ExportFileMode == ExportFileMode.Create ? tran.FileExistsOption: FileExistsOptionWithRename.Overwrite;
        // Always false here because no action setting is read for it, so empty-string wrapping is
        // never switched on through this constructor.
        WrapEmptyStrings = false;
    }

    /// <summary>
    /// Builds options without an action, setting every field explicitly in the initializer.
    /// </summary>
    public static DelimitedTextExportDriverOptions Default() {
        return new DelimitedTextExportDriverOptions {
            Separator = new TextSeparator( TextSeparatorType.Tab ).ToString(), // tab by default
            DecimalSeparator = Morph.CSContracts.DecimalSeparator.Dot.DecimalSeparatorToChar(), // dot by default
            Encoding = System.Text.Encoding.UTF8, // UTF-8 by default
            WrapTextMode = WrapTextMode.Auto, // wrap in double quotes only strings that contain the text separator
            DontWriteColumnHeaders = false, // By default, we write the column headers
            PreserveFormatting = true, // we respect the formatting and the assigned DisplayFormats 
            AppendExistingFile = false, // By default, we create a new file, replacing the existing one
            FileExistsOption = FileExistsOptionWithRename.Overwrite, // By default, we overwrite the existing file
            WrapEmptyStrings = false // By default, we don't wrap empty strings in double quotes
        };
    }
    
    
    /// <summary>
    /// Returns exactly what Default() returns; each call yields an independent value copy.
    /// </summary>
    public static DelimitedTextExportDriverOptions CreateForQuickExport() {
        return Default();
    }
    

    
}
    
    
/// <summary>
/// The action constructor, the explicit constructor and the factories differ in how MaxLines and
/// ColumnNames are filled.
/// </summary>
public struct DelimitedTextImportDriverOptions {
        
    /// <summary>
    /// An array because ToChars can yield more than one separator character; CreateDefault wraps
    /// its single char in a one-element array.
    /// </summary>
    public char[] TextSeparator;
    public char DecimalSeparator;
    public char ThousandSeparator;
    public System.Text.Encoding Encoding;
    public int SkipLines;
    public int MaxLines;
    public bool IgnoreQuoting;
    public bool ShowParsingErrors;
    public NumericValuesTreatmentOption NumericValuesTreatment;
        
        
    public bool ColumnsDontHaveHeaders;
    public bool LoadAllColumns;
    public bool LoadAllValues;
    public List<string> ColumnNames;

    /// <summary>
    /// SkipLines and MaxLines are resolved through GetIntValue against the runtime parameters and
    /// the action's first input. A result without a value becomes 0 via GetValueOrDefault.
    /// </summary>
    public DelimitedTextImportDriverOptions(ImportDelimitedTextAction tran, ParameterCollection parameters) {
            
        this.TextSeparator = tran.Separator.ToChars();
        this.DecimalSeparator = tran.DecimalSeparator.DecimalSeparatorToChar();
        // The decimal separator is passed in as well, so both separators come from the same
        // action.
        this.ThousandSeparator = tran.ThousandSeparator.ThousandSeparatorToChar(tran.DecimalSeparator);
        this.Encoding = tran.Encoding.ToEncoding(false); // ignoring the byte order mark set in import action - by default the driver will skip the BOM if it's present
        this.SkipLines = tran.SkipLines.GetIntValue(parameters, tran.FirstInput).GetValueOrDefault();
        this.MaxLines = tran.MaxLines.GetIntValue(parameters, tran.FirstInput).GetValueOrDefault();
        this.IgnoreQuoting = tran.IgnoreQuoting;
        this.ShowParsingErrors = tran.ShowParsingErrors;
        this.NumericValuesTreatment = tran.NumericValuesTreatmentOption;
        this.ColumnsDontHaveHeaders = tran.ColumnsDontHaveHeaders;
        this.LoadAllColumns = tran.LoadAllColumns;
        this.LoadAllValues = tran.AddColumnsWhenRowsHaveMoreValuesThanHeaders;
        // Copies the action's list into a new List, so later edits to the action's list don't
        // reach these options.
        this.ColumnNames = new( tran.ColumnNames );
    }
        
        
    /// <summary>
    /// A null maxLines is stored as 0, the same value the factories use. Unlike the other paths,
    /// columnNames is kept by reference and stays null when omitted.
    /// </summary>
    public DelimitedTextImportDriverOptions(
        TextSeparator textSeparator, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, TextEncoding textEncoding, int skipLines, int? maxLines, bool ignoreQuoting,
        bool showParsingErrors = false, NumericValuesTreatmentOption numericValuesTreatment = NumericValuesTreatmentOption.TreatAsIs
        , bool columnsDontHaveHeaders = false
        , bool loadAllColumns = true
        , bool loadAllValues = false
        , List<string> columnNames = null
    ) {
            
        this.TextSeparator = textSeparator.ToChars();
        this.DecimalSeparator = decimalSeparator.DecimalSeparatorToChar();
        this.ThousandSeparator = thousandSeparator.ThousandSeparatorToChar(decimalSeparator);
        this.Encoding = textEncoding.ToEncoding(false);
        this.SkipLines = skipLines;
        this.MaxLines = (maxLines != null) ? maxLines.Value : 0;
        this.IgnoreQuoting = ignoreQuoting;
        this.ShowParsingErrors = showParsingErrors;
        this.NumericValuesTreatment = numericValuesTreatment;
        this.ColumnsDontHaveHeaders = columnsDontHaveHeaders;
        this.LoadAllColumns = loadAllColumns;
        this.LoadAllValues = loadAllValues;
        this.ColumnNames = columnNames;
    }


    /// <summary>
    /// Uses the same conversions as the explicit constructor, with MaxLines 0, all columns loaded,
    /// extra values not loaded, and an empty ColumnNames list instead of null.
    /// </summary>
    public static DelimitedTextImportDriverOptions CreateForColumnsList(
            TextSeparator textSeparator, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, TextEncoding encoding, int skipLines, bool ignoreQuoting, bool columnsDontHaveHeaders
        ) {
        return new DelimitedTextImportDriverOptions {
            TextSeparator = textSeparator.ToChars(),
            DecimalSeparator = decimalSeparator.DecimalSeparatorToChar(),
            ThousandSeparator = thousandSeparator.ThousandSeparatorToChar(decimalSeparator),
            Encoding = encoding.ToEncoding( false ),
            SkipLines = skipLines,
            MaxLines = 0,
            ShowParsingErrors = false,
            IgnoreQuoting = ignoreQuoting,
            NumericValuesTreatment = NumericValuesTreatmentOption.TreatAsIs,
            ColumnsDontHaveHeaders = columnsDontHaveHeaders,
            LoadAllColumns = true,
            LoadAllValues = false,
            ColumnNames = new(),
        };
    }


    /// <summary>
    /// Takes a ready separator char and Encoding. Decimal and thousand separators are fixed to dot
    /// and comma rather than converted from action settings.
    /// </summary>
    public static DelimitedTextImportDriverOptions CreateDefault(char textSeparator, System.Text.Encoding encoding ) {
        return new DelimitedTextImportDriverOptions {
            TextSeparator = new[] { textSeparator },
            DecimalSeparator = '.',
            ThousandSeparator = Morph.CSContracts.ThousandSeparator.Comma.ThousandSeparatorToChar( Morph.CSContracts.DecimalSeparator.Dot ),
            Encoding = encoding,
            SkipLines = 0,
            MaxLines = 0,
            ShowParsingErrors = false,
            IgnoreQuoting = false,
            NumericValuesTreatment = NumericValuesTreatmentOption.TreatAsIs,
            ColumnsDontHaveHeaders = false,
            LoadAllColumns = true,
            LoadAllValues = false,
            ColumnNames = new(),
        };
    }
}
