/*
 * Declares shared option vocabularies for the program: enums that name the choices for commands,
 * imports, exports, layouts and dependencies, two tables of single-character and short-string
 * constants, and two event handler delegate types. Many enum members carry a System.ComponentModel
 * Description attribute, which can be read through reflection; its text is a readable label, while
 * the member name and number identify the choice in code. Several enums give one number more than
 * one name through aliases, so different readers can use their own names for the same stored
 * value. Unless a member is given a value, its number is one more than the member before it,
 * starting at zero; an alias resets this count to the aliased value. Reordering or inserting
 * members therefore shifts every later number. No type here holds state or runs logic.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    /// <summary>
    /// Ten commands numbered 0 to 9 in declared order, with ListFiles first, so
    /// default(AmazonCommandType) is ListFiles. The same member name carries different numbers
    /// across the cloud command enums. ListFolders is 1 here but 9 in the Azure and Dropbox lists,
    /// so values from one of these enums must be matched to another by name, not cast by number.
    /// </summary>
    public enum AmazonCommandType
    {
        [Description("List files")] ListFiles,
        [Description("List folders")] ListFolders,
        [Description("Download file")] DownloadFile,
        [Description("Download folder")] DownloadFolder,
        [Description("Upload file")] UploadFile,
        [Description("Upload folder")] UploadFolder,
        [Description("Delete file")] DeleteFile,
        [Description("Create folder")] CreateFolder,
        [Description("Copy folder")] CopyFolder,
        [Description("Delete folder")] DeleteFolder
    }
    /// <summary>
    /// None comes after the layouts, so default(AnalysisViewLayoutMode) is FiltersAndObjects, not None.
    /// </summary>
    public enum AnalysisViewLayoutMode
    {
        /// <summary>
        /// FiltersAndObjects is 0, Filters 1, Objects 2 and None 3, and every alias below takes one
        /// of these numbers. A test such as mode == LayoutChart is therefore true exactly when mode
        /// is Objects.
        /// </summary>
        FiltersAndObjects,
        Filters,
        Objects,
        None,
        // The layout the workspace table sets when it opens an analysis object in a closed analysis panel
        Free,
        // The names the work area reads
        LayoutAnalysis = FiltersAndObjects,
        LayoutFilters = Filters,
        LayoutChart = Objects,
        LayoutNone = None,
        // The names the analysis chart host reads, by the panels they show: filters and objects, the filters
        // alone, the objects alone, neither
        FilterAndAccordingOutputTableAndGraphic = FiltersAndObjects,
        GraphicToFullScreen = Filters,
        OutputTableAndGraphicToFullScreen = Objects,
        FilterAndAccordingOutputModuleVoice = None,
        // The names the analysis workspace reads, by the panels it shows: both, the top (objects) alone, the bottom
        // (filters) alone, only the data grid
        All = FiltersAndObjects,
        TopOnly = Objects,
        BottomOnly = Filters,
        DataGrid = None,
        // The names the workflow app control sets from its filters and objects panel buttons
        MultipleObjectsWithFilters = FiltersAndObjects,
        OnlyFilters = Filters,
        OnlyObjects = Objects,
        NoFiltersNoObjects = None,
        // The names the server's analysis view layouts read: the default of a view (the default of the document, its
        // filters), and the data grid alone that a client's layout gets where it names none
        Standard = Filters,
        /// <summary>
        /// This name is lowercase, and Enum.Parse without ignoreCase matches names
        /// case-sensitively, so only the exact text "table" parses to None (3).
        /// </summary>
        table = None,
        // The names the analysis window's two toggles set (the list toggle shows its facet list, the filters; the
        // grid toggle the objects): both, the grid alone, the list alone
        Both = FiltersAndObjects,
        /// <summary>
        /// Grid is Objects (2) and List is Filters (1). This set has no name for None or Free.
        /// </summary>
        Grid = Objects,
        List = Filters
    }
    /// <summary>
    /// Unknown is 0 and so the default, which means an unset column type reads as Unknown rather
    /// than a real type. The declared order fixes Text at 1 through Timestamp at 7.
    /// </summary>
    public enum ApacheParquetColumnType
    {
        [Description("Unknown")] Unknown,
        [Description("Text")] Text,
        [Description("64-bit integer")] Int64,
        [Description("Float")] Float,
        [Description("Double")] Double,
        [Description("Boolean")] Boolean,
        [Description("UUID")] Uuid,
        [Description("Timestamp")] Timestamp,
    }
    /// <summary>
    /// Uncompressed is 0, so an unset compression reads as none. The nine codecs follow at 1 to 9,
    /// Snappy first and Lz4Hadoop last, and carry no Description labels.
    /// </summary>
    public enum ApacheParquetCompression
    {
        Uncompressed,
        Snappy,
        Gzip,
        Brotli,
        Zstd,
        Lz4,
        Lz4Frame,
        Lzo,
        Bz2,
        Lz4Hadoop,
    }
    /// <summary>
    /// Two ways to read Int96 columns. Timestamps (0) is the default.
    /// </summary>
    public enum ApacheParquetInt96Handling
    {
        [Description("Timestamps")] Timestamps,
        [Description("Decimal numbers")] DecimalNumbers,
    }
    public enum AppendPosition
    {
        Bottom,
        Right
    }
    /// <summary>
    /// Explicit, Parameter and FirstValue hold 0, 1 and 2. These are the same numbers as Text,
    /// Parameter and FirstValue in CatalogAssetDefinitionType, so a cast between the two enums
    /// keeps each choice in place. Inserting a member into either enum would break this match.
    /// </summary>
    public enum AssetParameterType
    {
        [Description("Explicit")] Explicit,
        [Description("Parameter")] Parameter,
        [Description("First column value")] FirstValue
    }
    /// <summary>
    /// InteractiveMsal is 0, so an unset authentication type reads as the interactive MSAL sign-in
    /// rather than a container SAS.
    /// </summary>
    public enum AzureBlobStorageAuthenticationType
    {
        [Description("Interactive MSAL")] InteractiveMsal,
        [Description("Container SAS")] ContainerSas
    }
    /// <summary>
    /// Thirteen commands numbered 0 to 12. Up to CreateFolder (10), this list matches the Dropbox
    /// list member for member. Dropbox then inserts RenameFolder at 11, which moves its CopyFolder
    /// and DeleteFolder to 12 and 13, while here they are 11 and 12.
    /// </summary>
    public enum AzureBlobStorageCommandType
    {
        [Description("List files")] ListFiles,
        [Description("Download file")] DownloadFile,
        [Description("Download list of files")] DownloadFiles,
        [Description("Download folder")] DownloadFolder,
        [Description("Upload file")] UploadFile,
        [Description("Upload list of files")] UploadFiles,
        [Description("Upload folder")] UploadFolder,
        [Description("Delete file")] DeleteFile,
        [Description("Delete list of files")] DeleteFiles,
        [Description("List folders")] ListFolders,
        [Description("Create folder")] CreateFolder,
        [Description("Copy folder")] CopyFolder,
        [Description("Delete folder")] DeleteFolder
    }
    public enum BarCompositionType { Neighbors, Overlap, Bullet }
    /// <summary>
    /// Follows the .NET event shape of sender plus event arguments, so a handler for it takes the
    /// raising object and a BooleanEventArgs.
    /// </summary>
    public delegate void BooleanEventHandler(object sender, BooleanEventArgs e);
    /// <summary>
    /// ContinueOnManualRun is 0, so a breakpoint with no mode set reads as the
    /// break-and-continue-on-manual-run kind. Constant is 1 and OnCondition is 2.
    /// </summary>
    public enum BreakpointChangeStateMode
    {
        [Description("Break, continue on manual run")] ContinueOnManualRun,
        [Description("Constant breakpoint state")] Constant,
        [Description("Break on condition")] OnCondition
    }
    /// <summary>
    /// The member for Microsoft SQL Server is named Sql, while each of the others is named after
    /// its database. BigQuery is 0 and the default.
    /// </summary>
    public enum BulkExportDbType
    {
        [Description("BigQuery")] BigQuery,
        [Description("Microsoft SQL Server")] Sql,
        [Description("Oracle")] Oracle,
        [Description("PostgreSQL")] PostgreSQL,
        [Description("Snowflake")] Snowflake
    }
    /// <summary>
    /// Nine column kinds numbered 0 to 8, with DateAsNumber first. Weekday appears twice, as a
    /// number (6) and as a name (7), so each can be chosen on its own.
    /// </summary>
    public enum CalendarColumn
    {
        [Description("Date as number")] DateAsNumber,
        [Description("Formatted date")] FormattedDate,
        [Description("Year")] Year,
        [Description("Month number")] MonthNumber,
        [Description("Month name")] MonthName,
        [Description("Day")] Day,
        [Description("Day of week (number)")] DayOfWeekNumber,
        [Description("Day of week (name)")] DayOfWeekName,
        [Description("Weekend flag")] WeekendFlag
    }
    /// <summary>
    /// Each Description is the date pattern itself. DMYY carries d/M/yy, with unpadded day and
    /// month and a two-digit year. YYYYMMDD carries yyyy/MM/dd, with a four-digit year and
    /// zero-padded month and day.
    /// </summary>
    public enum CalendarDateFormat
    {
        [Description("d/M/yy")] DMYY,
        [Description("yyyy/MM/dd")] YYYYMMDD
    }
    public enum CalendarDateType { Date, Today, Days }
    public enum CallMode
    {
        NoResultTable,
        ReturnResultTable,
        CaptureErrors
    }
    /// <summary>
    /// The three modes line up by number with CallMode: DontReturnAnything and NoResultTable are 0,
    /// ReturnOutput and ReturnResultTable are 1, and CaptureErrorsAndContinue and CaptureErrors are
    /// 2.
    /// </summary>
    public enum CallPythonMode
    {
        [Description("Don't return anything")] DontReturnAnything,
        [Description("Return output dataset")] ReturnOutput,
        [Description("Capture errors and continue")] CaptureErrorsAndContinue
    }
    /// <summary>
    /// CurrentProject (0) is the default working directory.
    /// </summary>
    public enum CallPythonWorkingDirectoryMode
    {
        [Description("Current project's directory")] CurrentProject,
        [Description("Python script's directory")] PythonScript,
        [Description("Other")] Other
    }
    public enum CallableUnitType { Module, Project, Workflow = Project } // Workflow: the name the dependency list reads for a called project
    public delegate void CancelObjectEventHandler(object sender, CancelObjectEventArgs e);
    /// <summary>
    /// Text is 0, Parameter 1 and FirstValue 2. Path equals Text and Column equals FirstValue, so
    /// Parameter is the only value here with a single name.
    /// </summary>
    public enum CatalogAssetDefinitionType
    {
        Text, Parameter, FirstValue,
        // The names the catalog asset editor (010 Views.CatalogAssetEditor) gives them: an item asked for by its path,
        // a value of a column
        Path = Text, Column = FirstValue
    }
    /// <summary>
    /// Eighteen actions numbered 0 to 17, with ListItems first. The member names say Item and
    /// Directory where the labels say asset and collection, so the text users see and the names in
    /// code differ.
    /// </summary>
    public enum CatalogCommandActionType
    {
        [Description("List Catalog assets")] ListItems,
        [Description("List Catalog collections")] ListDirectories,
        [Description("Add/update asset fields")] AddOrUpdateFields,
        [Description("Update asset description")] UpdateAssetDescription,
        [Description("List asset fields")] ListFields,
        [Description("Delete asset fields")] DeleteFields,
        [Description("Delete asset")] DeleteItem,
        [Description("Move asset")] MoveItem,
        [Description("Rename asset")] RenameItem,
        [Description("Create collection")] CreateDirectory,
        [Description("Delete collection")] DeleteDirectory,
        [Description("Move collection")] MoveDirectory,
        [Description("Rename collection")] RenameDirectory,
        [Description("Set metric value")] SetMetric,
        [Description("Get metric value")] GetMetric,
        [Description("Increment metric")] IncrementMetric,
        [Description("Set state")] SetState,
        [Description("Get state")] GetState
    }
    /// <summary>
    /// All (0) is the default, so an unset mode reads as deleting every field rather than only the
    /// selected ones.
    /// </summary>
    public enum CatalogCommandDeleteFieldsMode
    {
        [Description("Delete all fields")] All,
        [Description("Delete selected fields")] Selected
    }
    /// <summary>
    /// Overwrite is 0, so the default replaces existing data. In CopyFolderExistsOption and
    /// DownloadFolderExistsOption the order differs and Fail is 0.
    /// </summary>
    public enum CatalogCommandOverwriteBehavior
    {
        [Description("Overwrite existing")] Overwrite,
        [Description("Fail")] Fail,
        [Description("Do nothing")] DoNothing,
    }
    public enum CatalogItemDesignatorType
    {
        [Description("By item path")] Path,
        [Description("Explicitly")] Explicit
    }
    /// <summary>
    /// Unknown is last, at 2, not 0, so default(CatalogMetricThresholdType) is Fixed rather than
    /// Unknown.
    /// </summary>
    public enum CatalogMetricThresholdType
    {
        Fixed,
        SharedMemory,
        Unknown
    }
    public enum CategorySortType { Values, Series, Column }
    /// <summary>
    /// Single-character counterparts of several string constants in Constants. Dot and Point are
    /// the same '.' character under two names. Quote holds the single quote and DoubleQuote the
    /// double quote.
    /// </summary>
    public static class CharConstants
    {
        /// <summary>
        /// Every field is const, so its value is copied into each using assembly at compile time. A
        /// changed value reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const char Ampersand = '&';
        public const char Asterisk = '*';
        public const char Comma = ',';
        public const char Dot = '.';
        public const char Colon = ':';
        public const char Quote = '\'';
        public const char DoubleQuote = '"';
        public const char Backtick = '`';
        public const char Space = ' ';
        public const char Semicolon = ';';
        public const char Slash = '/';
        public const char Tilde = '~';
        public const char BackSlash = '\\';
        public const char OpenSquareBracket = '[';
        public const char CloseSquareBracket = ']';
        public const char Pipe = '|';
        public const char Point = '.';
        public const char Question = '?';
        public const char Exclamation = '!';
        public const char Zero = '0';
        /// <summary>
        /// NewLine is the line feed alone. The carriage-return-plus-line-feed pair needs two
        /// characters, so it exists only as the string Constants.CrLf.
        /// </summary>
        public const char NewLine = '\n';
        public const char CarriageReturn = '\r';
        public const char Tab = '\t';
        public const char Dash = '-';
        public const char Underscore = '_';
        public const char VerticalTab = '\v';
        public const char FormFeed = '\f';
        public const char DollarSign = '$';
        public const char AtSign = '@';
    }
    public enum ChartStyle
    {
        Horizontal,
        Vertical,
        Pie,
        Scatter
    }
    /// <summary>
    /// Text, Number and Boolean are 0 to 2, one lower than the same kinds in DbColumnType, which
    /// starts with Other at 0. A direct cast between the two enums would be off by one.
    /// </summary>
    public enum CheckBoxParameterValueType
    {
        [Description("Text")] Text,
        [Description("Number")] Number,
        [Description("Boolean")] Boolean
    }
    /// <summary>
    /// Delete is 0, so an unset option reads as deleting subfolders rather than DoNothing (2).
    /// </summary>
    public enum CleanSubfoldersOption
    {
        Delete,
        CleanRecursively,
        DoNothing
    }
    public enum CleanUpColumnsMode
    {
        [Description("Column")] Single,
        [Description("All columns")] All,
        [Description("Selected columns")] Selected
    }
    /// <summary>
    /// Each format name is a plain string, and all of them start with the same prefix. Clipboard
    /// data stored under one of these names can be read back only by asking for the identical
    /// string. Renaming one therefore stops pasting of data copied by code that still uses the old
    /// text.
    /// </summary>
    public static class ClipboardFormatConstants
    {
        public const string ClipboardFormatModule = "TordaNix Module";
        public const string ClipboardFormatGroup = "TordaNix Group";
        public const string ClipboardFormatTable = "TordaNix Table";
        public const string ClipboardFormatAction = "TordaNix Action";
        public const string ClipboardFormatDataConnectors = "TordaNix Data Connectors";
        public const string ClipboardFormatCondition = "TordaNix Condition";
        public const string ClipboardFormatConditionColumn = "TordaNix Condition Column";
        public const string ClipboardFormatParameters = "TordaNix Parameters";
        public const string ClipboardFormatAnalysisObject = "TordaNix Analysis Object";
        public const string ClipboardFormatPdfReportPage = "TordaNix PDF Report Page";
        public const string ClipboardFormatPdfReportObject = "TordaNix PDF Report Object";
        public const string ClipboardFormatDatasetColumns = "TordaNix Dataset Columns";
        public const string ClipboardFormatDatasetCells = "TordaNix Dataset Cells";
    }
    /// <summary>
    /// Members have no explicit values, so each number is its position from zero. Inserting or
    /// reordering members changes the number of every later member; adding new members at the end
    /// keeps existing numbers.
    /// </summary>
    public enum CodeOwners
    {
        Andrew_Wellazo,
        Constantin_Bridarix,
        Eugene_Zaltezo,
        Oleksandr_Nornerel,
        Vitaly_Belridor,
        Vladyslav_Dallaria,
        Andrew_Rybka,
        BelriRo,
        Caldanex_Bridarix,
        Caltavel_Wellazo,
        DorneFen,
        ElriVik,
        Eugene_Slobodianiuk,
        Galmeno_Belridor,
        JaldaVo,
        Prileren_Zaltezo,
        TelneTro
    }
    /// <summary>
    /// Rename is 0, so by default a clashing new column gets renamed rather than skipped or failing
    /// the run.
    /// </summary>
    public enum ColumnExistsOption
    {
        [Description("Rename new column")] Rename,
        [Description("Do not create new column")] DoNothing,
        [Description("Fail")] Fail
    }
    /// <summary>
    /// Rightmost is 0, Leftmost 1 and AfterColumn 2. After repeats AfterColumn with the same label,
    /// and First and Last map to Leftmost and Rightmost, so default(ColumnPosition) is Rightmost.
    /// </summary>
    public enum ColumnPosition { [Description("Rightmost")] Rightmost, [Description("Leftmost")] Leftmost, [Description("After column")] AfterColumn, [Description("After column")] After = AfterColumn,
        // The names the workspace table reads when columns are dropped before the first or after the last column
        First = Leftmost, Last = Rightmost }
    public enum ColumnSelectorParameterMode
    {
        [Description("Single column selector")] SingleColumnSelector,
        [Description("Multiple column selector")] MultipleColumnSelector,
        [Description("Single column selector")] Single = SingleColumnSelector, // the names another version of the catalog client reads
        [Description("Multiple column selector")] Multiple = MultipleColumnSelector,
        /// <summary>
        /// The explicit 2 equals what counting would give after Multiple (1), and ColumnNamesSource
        /// follows at 3. The explicit number keeps ColumnDataSource at 2 even if the aliases above
        /// are moved.
        /// </summary>
        [Description("Column data source")] ColumnDataSource = 2, // the modes the server task DTO builder maps (024 TaskDtoBuilder)
        [Description("Column names source")] ColumnNamesSource = 3
    }
    public enum ComplexityLevel { Beginner, Advanced, Expert }
    /// <summary>
    /// All (0) is the default. AllExceptSelected (2) takes the columns that Selected (1) leaves
    /// out.
    /// </summary>
    public enum ConcatenateColumnsMode
    {
        [Description("All columns")] All,
        [Description("Selected columns")] Selected,
        [Description("All except selected columns")] AllExceptSelected,
    }
    public enum ConcatenateTextMode { Rows, Columns }
    public static partial class Constants
    {
        /// <summary>
        /// Constants is partial, so other declarations may add members to this class, and any name
        /// added elsewhere must not clash with these.
        /// </summary>
        public const string Ampersand = "&";
        public const string Asterisk = "*";
        public const string Backslash = "\\";
        /// <summary>
        /// CrLf is a carriage return followed by a line feed, while NewLine is the line feed alone.
        /// Splitting CrLf-ended text on NewLine therefore leaves a trailing \r on each piece.
        /// </summary>
        public const string CrLf = "\r\n";
        public const string NewLine = "\n";
        public const string CarriageReturn = "\r";
        public const string Colon = ":";
        public const string ColonWithSpace = ": ";
        public const string Comma = ",";
        public const string CommaWithSpace = ", ";
        public const string Dash = "-";
        public const string Dot = ".";
        public const string Pipe = "|";
        public const string Plus = "+";
        public const string Space = " ";
        public const string SpaceDashSpace = " - ";
        public const string Semicolon = ";";
        public const string Tab = "\t";
        public const string OpenCurlyBrace = "{";
        public const string CloseCurlyBrace = "}";
        public const string OpenSquareBracket = "[";
        public const string CloseSquareBracket = "]";
        public const string OpenParenthesis = "(";
        public const string CloseParenthesis = ")";
        public const string OpenAngleBracket = "<";
        public const string CloseAngleBracket = ">";
        public const string Underscore = "_";
        public const string Question = "?";
        public const string Quote = "'";
        public const string DoubleQuote = "\"";
        public const string Backtick = "`";
        /// <summary>
        /// Three dot characters, not the single ellipsis character.
        /// </summary>
        public const string Ellipsis = "...";
        public const string Exclamation = "!";
        public const string EqualsSign = "=";
        public const string Sharp = "#";
        public const string Slash = "/";
        public const string Tilde = "~";
        public const string Percentage = "%";
        public const string AtSign = "@";
        public const string DollarSign = "$";
        public const string EmptyString = "";
        /// <summary>
        /// Holds the same two characters as CrLf.
        /// </summary>
        public const string SqlNewLine = "\r\n";
        public const string SqlIndent = "    ";
        /// <summary>
        /// Written as one literal rather than built from SqlNewLine and SqlIndent, so a change to
        /// either of those must be copied here by hand to keep the three consistent.
        /// </summary>
        public const string SqlNewLineWithIndent = "\r\n    ";
        public const string Na = "N/A";
        public const string Greater = ">";
        public const string Less = "<";
        /// <summary>
        /// The × character, not the letter x, so text built with it does not match a search for x.
        /// </summary>
        public const string MultiplicationSign = "×";
        public const string Zero = "0";
        public const string VerticalTab = "\v";
        public const string FormFeed = "\f";
    }
    /// <summary>
    /// ObjectPerRowArrayFromObjects (0) is the default: one object per row, gathered into an array.
    /// ArrayPerColumn (1) gives one array per column instead.
    /// </summary>
    public enum ConstructJsonMode
    {
        [Description("Object per row, array from objects")] ObjectPerRowArrayFromObjects,
        [Description("Array per column")] ArrayPerColumn
    }
    /// <summary>
    /// The same three options with the same numbers as DownloadFolderExistsOption, with Fail at 0,
    /// so both default to Fail.
    /// </summary>
    public enum CopyFolderExistsOption
    {
        [Description("Fail")] Fail,
        [Description("Overwrite")] Overwrite,
        [Description("Copy missing files")] CopyMissingFiles
    }
    /// <summary>
    /// Each label shows its style for a bucket from 0 to 10 and the open ranges beside it. Signs
    /// writes 0 &lt; X &lt; 10, Words writes 0 to 10, and Dots writes 0 .. 10.
    /// </summary>
    public enum CreateBucketsLabelStyle
    {
        [Description("0 < X < 10, <0, >10")] Signs,
        [Description("0 to 10, less than 0, greater than 10")] Words,
        [Description("0 .. 10, <0, >10")] Dots
    }
    /// <summary>
    /// Decides which bucket takes a value on a boundary. With buckets 0–10 and 10–20, the value 10
    /// falls in 10–20 under LowerInclusiveUpperExclusive (0, the default) and in 0–10 under
    /// LowerExclusiveUpperInclusive.
    /// </summary>
    public enum CreateBucketsMode
    {
        [Description("Lower boundary inclusive, upper exclusive")] LowerInclusiveUpperExclusive,
        [Description("Lower boundary exclusive, upper inclusive")] LowerExclusiveUpperInclusive
    }
    public enum CreateListMode
    {
        [Description("1 column")] OneColumn,
        [Description("2 columns")] TwoColumns
    }
    public enum CreateTableDataTypesMode { Simple, Advanced }
    /// <summary>
    /// List is 0 and Parameter 1. Explicit and SharedDataConnector both equal List, so once stored
    /// as a number the three cannot be told apart.
    /// </summary>
    public enum DataConnectorDefinitionType { List, Parameter,
        // The names the engine's connector dependencies (015 ModelDependencies) and the Airtable export read
        Explicit = List, ParameterContent = Parameter, SharedDataConnector = List }
    public enum DataTypeConversion
    {
        [Description("Text to Date")] TextToDate,
        [Description("Text to Number")] TextToNumber,
        [Description("Everything to Text")] EverythingToText,
        [Description("Empty to text or number")] EmptyToTextOrNumber
    }
    /// <summary>
    /// KeepOriginal (0) is the default, so an unset option keeps the original value rather than
    /// raising an error or halting.
    /// </summary>
    public enum DataTypeConversionFailureOption { KeepOriginal, GenerateError, Halt }
    /// <summary>
    /// AddNewColumns (0) is the default. The member named Fail carries the label for halting
    /// project execution.
    /// </summary>
    public enum DatasetAppendMode
    {
        [Description("Add new columns")] AddNewColumns,
        [Description("Ignore new columns and warn")] IgnoreAndWarn,
        [Description("Halt project execution")] Fail
    }
    public enum DatasetExportMode
    {
        [Description("Create or overwrite")] CreateOrOverwrite,
        [Description("Append or create")] AppendOrCreate
    }
    public enum DatasetImportExportMode { Local, Server }
    /// <summary>
    /// ConvertToUtc is 0, ConvertToLocalTime 1, DiscardTimezone 2 and String 3. None adds no value
    /// of its own, so a value named None reads as a UTC conversion.
    /// </summary>
    public enum DateTimeOffsetConversionMode { ConvertToUtc, ConvertToLocalTime, DiscardTimezone, String,
        // The database readers' default (DataReaderBase): the conversion AddObject takes when none is given
        None = ConvertToUtc }
    public enum DateTimePartDisplayType { English, Local, Number }
    /// <summary>
    /// Numbered 0 to 10 in order. Other is 0 and the default, Unknown is 7, and the three members
    /// below follow at 8, 9 and 10.
    /// </summary>
    public enum DbColumnType
    {
        [Description("Other")] Other,
        [Description("Text")] Text,
        [Description("Number")] Number,
        [Description("Boolean")] Boolean,
        [Description("Date")] Date,
        [Description("Date with time")] DateTime,
        [Description("Unique identifier")] UUID,
        [Description("Unknown")] Unknown,
        // A date-with-time column that the bulk export writes in the timestamp format (BigQuery TIME columns).
        [Description("Date with time")] DateTimeForceTimeMode,
        // A whole-number column, as the database rows trigger's column list (024 DbRowsAddedPollerTriggerDtoMapper) names
        // one apart from a number that may have a fraction; the readers here give every number column as Number.
        [Description("Integer")] Integer,
        // A Unicode text column (NTEXT), which the PostgreSQL bulk export writes as text like Text.
        [Description("Unicode text")] NText
    }
    /// <summary>
    /// INT is 0 through GUID at 13, and VARBINARY, MERGE and JSON follow at 14, 15 and 16.
    /// </summary>
    public enum DbColumnTypeExtended { INT, BIGINT, DECIMAL, REAL, DOUBLE_PRECISION, CHAR, VARCHAR, NVARCHAR, NTEXT, DATE, DATETIME, DATETIME_SECONDARY, BOOLEAN, GUID,
        // Kinds the key drivers probe the dialect for (IsExtendedDbColumnTypeSupported); no dialect here gives them.
        VARBINARY, MERGE, JSON }
    // DecimalSeparator stands in DecimalSeparator.cs (the fuller copy: Dot, Comma, AdhereTo_AUX_StandardSetting); this
    // file's copy (Point, Comma) moved unchanged into TordaNixEnums.DecimalSeparator.cs, out.
    /// <summary>
    /// Same four spaces as Constants.SqlIndent.
    /// </summary>
    public static class DelimiterConstants
    {
        public const string FourSpaces = "    ";
    }
    /// <summary>
    /// Fifteen kinds numbered 0 to 14, with Inbound first and so the default.
    /// </summary>
    public enum DependencyKind { Inbound, Outbound, Command, Call, CallAndReturn, Read, Write, UseToDepend, Source, Union, UnionTo, UnionFrom, Composite, ComposedOf, ModuleCallable } // UseToDepend: an action takes another table as input (ModelDependencies' table and group dependencies)
    // The last seven (Source ... ModuleCallable) are the kinds the module diagram's
    // dependency connectors draw (upper route, crossing, split, bars; a callable module's subtitle); this engine sets none of them yet.
    public enum DependencyType
    {
        [Description("Tables")] Tables,
        [Description("Groups")] Groups,
        [Description("Calls")] Calls,
        [Description("Connectors")] DataConnectors,
        [Description("Files/folders")] Paths,
        [Description("Programs")] Programs,
        // The singular names the dependency editors read
        Table = Tables,
        Group = Groups,
        Call = Calls,
        Connector = DataConnectors,
        Path = Paths,
        Program = Programs
    }
    /// <summary>
    /// NoGrouping (0) is the default and treats the whole table as one total. MatchingColumns (1)
    /// splits it into groups of matching column values.
    /// </summary>
    public enum DistributeTotalGroupingMode
    {
        [Description("No grouping, break down one total value")] NoGrouping,
        [Description("Groups defined by matching columns")] MatchingColumns
    }
    public enum DocumentationTableOrder
    {
        [Description("By execution order")] ByExecutionOrder,
        [Description("By groups")] ByGroups
    }
    public enum DownloadFolderExistsOption
    {
        [Description("Fail")] Fail,
        [Description("Overwrite")] Overwrite,
        [Description("Copy missing files")] CopyMissingFiles
    }
    /// <summary>
    /// Fourteen commands numbered 0 to 13. RenameFolder (11) has no counterpart in the Azure or
    /// Amazon command lists.
    /// </summary>
    public enum DropboxCommandType
    {
        [Description("List files")] ListFiles,
        [Description("Download file")] DownloadFile,
        [Description("Download list of files")] DownloadFiles,
        [Description("Download folder")] DownloadFolder,
        [Description("Upload file")] UploadFile,
        [Description("Upload list of files")] UploadFiles,
        [Description("Upload folder")] UploadFolder,
        [Description("Delete file")] DeleteFile,
        [Description("Delete list of files")] DeleteFiles,
        [Description("List folders")] ListFolders,
        [Description("Create folder")] CreateFolder,
        [Description("Rename folder")] RenameFolder,
        [Description("Copy folder")] CopyFolder,
        [Description("Delete folder")] DeleteFolder,
    }
    public enum EmailAttachmentsSimpleFilter { Any, Present, NotPresent }
    /// <summary>
    /// Fail (0) is the default. AddColumnWithResult (2) is the only option whose label records the
    /// outcome in the data.
    /// </summary>
    public enum EmailCommandFailureOption
    {
        [Description("Fail")] Fail,
        [Description("Warn")] Warn,
        [Description("Add column with operation result")] AddColumnWithResult
    }
    public enum EmailCommandType
    {
        [Description("List folders")] ListFolders,
        [Description("Mark as read")] MarkAsRead,
        [Description("Mark as unread")] MarkAsUnread,
        [Description("Delete")] Delete,
        [Description("Delete permanently")] DeletePermanently,
        [Description("Move to folder")] MoveToFolder,
    }
    /// <summary>
    /// None is 0, so an unset encryption setting reads as no encryption.
    /// </summary>
    public enum EmailEncryption { None, SSL, TLS }
    /// <summary>
    /// Unknown is 0 and the default. The first ten sources run from 0 to 9, ending at
    /// RequestIdentity, and the four below continue at 10 to 13.
    /// </summary>
    public enum EndpointAssignedParameterBindingSource
    {
        [Description("Unkown")] Unknown,
        [Description("Query parameter")] UrlQueryParameter,
        [Description("Request header")] RequestHeader,
        [Description("Request body")] RequestBody,
        [Description("Request IP address")] RequestIp,
        [Description("Request URL")] RequestUrl,
        [Description("Request HTTP method")] RequestHttpMethod,
        [Description("Url route parameter")] UrlPathSegmentParameter,
        [Description("Custom value")] CustomValue,
        [Description("Request identity")] RequestIdentity,
        // The sources another version of the endpoint client reads and writes (new values after the last).
        [Description("Form field")] HttpRequestFormField,
        [Description("Cookie value")] HttpRequestCookieValue,
        [Description("Key in the request parameter")] KeyInTheRequestParameter,
        [Description("Cache key")] CacheKey
    }
    /// <summary>
    /// Failed is 0, so an unmarked sample reads as failed.
    /// </summary>
    public enum EndpointSampleType
    {
        [Description("Failed")] Failed,
        [Description("Succeeded")] Succeeded
    }
    /// <summary>
    /// Production is 0, so the default environment is Production, not Sandbox.
    /// </summary>
    public enum EnvironmentType
    {
        [Description("Production")] Production,
        [Description("Sandbox")] Sandbox
    }
    public enum ExcelCommandListSheetsRangesMode
    {
        [Description("Sheets only")] Sheets,
        [Description("Named ranges only")] NamedRanges,
        [Description("Sheets and named ranges")] SheetsAndNamedRanges
    }
    public enum ExcelCommandMacroFailureOption { Fail, Warn }
    public enum ExcelCommandType
    {
        [Description("List sheets/ranges")] ListSheetsRanges,
        [Description("Run VBA macro")] RunVbaMacro,
        [Description("Rename sheet")] RenameSheet,
        [Description("Delete sheet")] DeleteSheet,
        [Description("Recalculate workbook")] RecalculateWorkbook,
        [Description("Re-save")] ReSave,
        [Description("Save as PDF")] SavePdf
    }
    /// <summary>
    /// Create (0) is the default. Replace (2) replaces a sheet or range, and ReplaceTable (3)
    /// replaces a table.
    /// </summary>
    public enum ExcelExportMode
    {
        [Description("Create new file")] Create,
        [Description("Create new sheet in existing file")] CreateNewSheet,
        [Description("Replace sheet/range in existing file")] Replace,
        [Description("Replace table in existing file")] ReplaceTable,
    }
    public enum ExchangeOnlineAuthenticationType
    {
        [Description("OAuth")] OAuth,
        [Description("Windows integrated")] WindowsIntegrated
    }
    /// <summary>
    /// Start (0) is the default. The labels pair it with Finish (1) as beginning and ending
    /// enforcement of exclusive access.
    /// </summary>
    public enum ExclusiveAccessMode
    {
        [Description("Enforce exclusive access")] Start,
        [Description("Stop enforcing exclusive access")] Finish
    }
    /// <summary>
    /// TableEmpty is 0, TableNotEmpty 1, ConditionAllRows 2 and ConditionAnyRow 3. The two table
    /// checks carry no row condition, while the last two test a condition against rows.
    /// </summary>
    public enum ExecutionConditionType
    {
        [Description("Table is empty")] TableEmpty,
        [Description("Table is NOT empty")] TableNotEmpty,
        [Description("The condition is true for EVERY row")] ConditionAllRows,
        [Description("The condition is true for ANY row")] ConditionAnyRow
    }
    public enum ExistingGoogleSheetNotFoundOption
    {
        [Description("Fail")] Fail,
        [Description("Create sheet")] Create
    }
    /// <summary>
    /// Uses the same Fail 0 and Create 1 as ExistingGoogleSheetNotFoundOption, so a cast between
    /// the two keeps each choice.
    /// </summary>
    public enum ExistingGoogleSpreadsheetNotFoundOption
    {
        [Description("Fail")] Fail,
        [Description("Create")] Create
    }
    /// <summary>
    /// Fail (0) is the default. By its label, WriteNull writes null only where nulls are allowed.
    /// </summary>
    public enum ExportApacheParquetCellMismatchOption
    {
        [Description("Fail")] Fail,
        [Description("Write null (if nulls are allowed)")] WriteNull
    }
    public enum ExportApacheParquetColumnsMode
    {
        [Description("Export all columns, auto-detect formats")] All,
        [Description("Export selected columns")] Selected
    }
    public enum ExportDbBatchFailureOption { Halt, FlagBatches }
    /// <summary>
    /// Automatic (0) is the default mapping.
    /// </summary>
    public enum ExportDbColumnMappingMode
    {
        Automatic,
        Explicit
    }
    /// <summary>
    /// ExportNull (0) is the default, so a type mismatch writes NULL unless FailBatch is chosen.
    /// </summary>
    public enum ExportDbColumnTypeMismatchOption
    {
        [Description("Export as NULL")] ExportNull,
        [Description("Fail batch")] FailBatch
    }
    public enum ExportFileMode
    {
        [Description("Create new file")] Create,
        [Description("Append to file (or create)")] AppendCreate
    }
    public enum ExportGoogleSheetsMode
    {
        SelectExistingSpreadsheet,
        CreateNewSpreadsheet
    }
    public enum ExportGoogleSheetsSheetMode
    {
        SelectExisting,
        CreateNew
    }
    public enum ExportPlainTextMode
    {
        /// <summary>
        /// Matches ExportFileMode by number and label (create is 0, append-or-create is 1), though
        /// the second member is named Append here and AppendCreate there.
        /// </summary>
        [Description("Create new file")] Create,
        [Description("Append to file (or create)")] Append
    }
    public enum ExportPowerBiFailureOption
    {
        [Description("Halt project execution")] Halt,
        [Description("Add new column and flag rows that failed")] FlagFailedRows
    }
    public enum ExportXmlFileLayout { [Description("Row-based")] RowBased, [Description("Column-based")] ColumnBased }
    /// <summary>
    /// Fail (0) is the default for a prohibited character. Remove is 1 and Ignore is 2.
    /// </summary>
    public enum ExportXmlProhibitedCharacterOption { [Description("Fail")] Fail, [Description("Remove the character")] Remove, [Description("Ignore")] Ignore }
    public enum ExtractJsonColumnNamesMode
    {
        [Description("Property name")] PropertyName,
        [Description("Explicit")] Explicit
    }
    public enum FailDoNothingOption
    {
        [Description("Fail")] Fail,
        [Description("Do nothing")] DoNothing
    }
    /// <summary>
    /// DoNotFetch (0) is the default, so attachments are not fetched unless another mode is set.
    /// </summary>
    public enum FetchEmailAttachmentsMode { DoNotFetch, CreateSubfolder, SaveIntoOneFolder }
    public enum FetchEmailMode
    {
        LastMessages,
        LastHours,
        AfterDateTime
    }
    /// <summary>
    /// Twelve columns numbered 0 to 11. DateLastAccessed is last at 11, after URL, apart from
    /// DateCreated (4) and DateModified (5).
    /// </summary>
    public enum FileColumn
    {
        [Description("File name with full path")] FileNameWithPath,
        [Description("File name only")] FileName,
        [Description("File extension")] FileExtension,
        [Description("Size")] Size,
        [Description("Date created")] DateCreated,
        [Description("Date modified")] DateModified,
        [Description("Read-only")] ReadOnly,
        [Description("MIME type")] MimeType,
        [Description("Created By")] CreatedBy,
        [Description("Modified By")] ModifiedBy,
        [Description("URL")] URL,
        [Description("Date last accessed")] DateLastAccessed
    }
}
