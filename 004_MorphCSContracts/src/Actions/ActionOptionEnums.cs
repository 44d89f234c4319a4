using System.ComponentModel;

namespace Morph.CSContracts
{
    // Option and mode enums of the actions, written from the actions that hold and save them.
    // Members are numbered from 0 in declaration order; the first member is the one the actions
    // read when the saved attribute is missing (ExcelMetadataMode excepted). Values are saved by
    // name. Where a description picks a text by the numeric value (HelperUtil.Choose), the order
    // follows that text list.
    public enum AfterFetchEmailOption
    {
        [Description("Do nothing")] DoNothing,
        [Description("Mark read")] MarkRead,
        [Description("Delete on server")] DeleteOnServer
    }
    public enum AirtableCommandType
    {
        [Description("Delete")] Delete,
        [Description("Update")] Update
    }
    /// <summary>
    /// What ExcelMetadataAction reads; its description picks "properties", "list of sheets" or
    /// "number of sheets" by this value, so the members follow that order. Sheets is read when
    /// the attribute is missing.
    /// </summary>
    public enum ExcelMetadataMode
    {
        [Description("Properties")] Properties,
        [Description("Sheets")] Sheets,
        [Description("Number of sheets")] NumberOfSheets
    }
    public enum FileCommandType
    {
        [Description("Copy move file")] CopyMoveFile,
        [Description("Copy move files")] CopyMoveFiles,
        [Description("Rename file")] RenameFile,
        [Description("Rename files")] RenameFiles,
        [Description("Delete file")] DeleteFile,
        [Description("Delete files")] DeleteFiles,
        [Description("Create folder")] CreateFolder,
        [Description("Clean folder")] CleanFolder,
        [Description("Delete folder")] DeleteFolder,
        [Description("Zip file")] ZipFile,
        [Description("Zip list of files")] ZipListOfFiles,
        [Description("Zip folder")] ZipFolder,
        [Description("Unzip")] Unzip
    }
    public enum FileSplitterMode
    {
        [Description("Split by row count")] SplitByRowCount,
        [Description("Split by column value")] SplitByColumnValue
    }
    public enum FileTransferCommandType
    {
        [Description("List files")] ListFiles,
        [Description("List folders")] ListFolders,
        [Description("Download")] Download,
        [Description("Upload")] Upload,
        [Description("Rename file")] RenameFile,
        [Description("Delete file")] DeleteFile,
        [Description("Create folder")] CreateFolder,
        [Description("Rename folder")] RenameFolder,
        [Description("Delete folder")] DeleteFolder
    }
    public enum FileTransferProtocol
    {
        [Description("Sftp")] Sftp,
        [Description("Scp")] Scp
    }
    public enum FloatingPointConversionErrorOption
    {
        [Description("Produce error")] ProduceError,
        [Description("Convert to text")] ConvertToText
    }
    public enum FolderColumn
    {
        [Description("Folder name with full path")] FolderNameWithPath,
        [Description("Folder name only")] FolderName,
        [Description("Date created")] DateCreated,
        [Description("Date modified")] DateModified,
        [Description("Read-only")] ReadOnly,
        [Description("Created By")] CreatedBy,
        [Description("Modified By")] ModifiedBy
    }
    public enum GoogleDriveCommandType
    {
        [Description("List files")] ListFiles,
        [Description("List folders")] ListFolders,
        [Description("Download file")] DownloadFile,
        [Description("Download files")] DownloadFiles,
        [Description("Download folder")] DownloadFolder,
        [Description("Upload file")] UploadFile,
        [Description("Upload files")] UploadFiles,
        [Description("Upload folder")] UploadFolder,
        [Description("Delete file")] DeleteFile,
        [Description("Delete files")] DeleteFiles,
        [Description("Create folder")] CreateFolder,
        [Description("Rename folder")] RenameFolder,
        [Description("Copy folder")] CopyFolder,
        [Description("Delete folder")] DeleteFolder
    }
    public enum OneDriveCommandType
    {
        [Description("List files")] ListFiles,
        [Description("List folders")] ListFolders,
        [Description("Download file")] DownloadFile,
        [Description("Download files")] DownloadFiles,
        [Description("Download folder")] DownloadFolder,
        [Description("Upload file")] UploadFile,
        [Description("Upload files")] UploadFiles,
        [Description("Upload folder")] UploadFolder,
        [Description("Delete file")] DeleteFile,
        [Description("Delete files")] DeleteFiles,
        [Description("Create folder")] CreateFolder,
        [Description("Rename folder")] RenameFolder,
        [Description("Copy folder")] CopyFolder,
        [Description("Delete folder")] DeleteFolder
    }
    public enum GoogleSheetsImportMode
    {
        [Description("Import table")] ImportTable,
        [Description("List sheets")] ListSheets
    }
    public enum HaltDataType
    {
        [Description("Text")] Text
    }
    public enum HaltWarnMessageType
    {
        [Description("Text")] Text,
        [Description("Expression")] Expression,
        [Description("First value")] FirstValue
    }
    public enum HaltWarnMode
    {
        [Description("Halt")] Halt,
        [Description("Warn")] Warn
    }
    public enum HierarchyPathType
    {
        [Description("Labels")] Labels,
        [Description("Primary keys")] PrimaryKeys
    }
    public enum HttpResponseBodyType
    {
        [Description("Json")] Json,
        [Description("Html")] Html,
        [Description("Plaintext")] Plaintext
    }
    public enum HttpResponseCode
    {
        [Description("Ok")] Ok,
        [Description("Created")] Created,
        [Description("Found")] Found,
        [Description("See other")] SeeOther,
        [Description("Temporary redirect")] TemporaryRedirect,
        [Description("Permanent redirect")] PermanentRedirect,
        [Description("Bad request")] BadRequest,
        [Description("Unauthorized")] Unauthorized,
        [Description("Forbidden")] Forbidden,
        [Description("Internal server error")] InternalServerError
    }
    public enum HttpResponseFileDownloadWebBrowserOption
    {
        [Description("Use default behavior")] UseDefaultBehavior,
        [Description("Show in web browser")] ShowInWebBrowser,
        // Save, the reader's default, is the browser's default behaviour: the file is sent as an attachment.
        [Description("Use default behavior")] Save = UseDefaultBehavior
    }
    public enum HttpResponseType
    {
        [Description("Success")] Success,
        [Description("File download")] FileDownload,
        [Description("Redirect")] Redirect,
        [Description("Error")] Error
    }
    public enum ImportApacheParquetMode
    {
        [Description("Columns")] Columns,
        [Description("Key value metadata")] KeyValueMetadata
    }
    public enum ImportDatasetMode
    {
        [Description("Data")] Data,
        [Description("Data metadata")] DataMetadata,
        [Description("Metadata")] Metadata
    }
    public enum ImportExcelWorksheetSource
    {
        [Description("Worksheet names")] WorksheetNames,
        [Description("Worksheet positions")] WorksheetPositions,
        [Description("Range names")] RangeNames,
        [Description("Parameter")] Parameter
    }
    public enum ImportMicrosoftDataverseCommandType
    {
        [Description("Import entity")] ImportEntity,
        [Description("Import entities")] ImportEntities,
        [Description("Import entity attributes")] ImportEntityAttributes
    }
    public enum ImportODataCommandType
    {
        [Description("Import entity")] ImportEntity,
        [Description("Import entities")] ImportEntities,
        [Description("Import entity attributes")] ImportEntityAttributes
    }
    public enum ImportPlainTextMode
    {
        [Description("Rows")] Rows,
        [Description("Single value")] LoadSingleValueFromFile
    }
    public enum ImportQvdMode
    {
        [Description("Import data")] ImportData,
        [Description("Import metadata")] ImportMetadata
    }
    public enum ImportSalesforceMode
    {
        [Description("No code")] NoCode,
        [Description("Custom SOQL")] CustomSOQL
    }
    public enum ImportServiceNowCommandType
    {
        [Description("Import from table")] ImportFromTable,
        [Description("List tables")] ListTables,
        [Description("List fields")] ListFields
    }
    public enum ImportSharePointListMode
    {
        [Description("Default view")] DefaultView,
        [Description("Selected view")] SelectedView,
        [Description("Selected columns")] SelectedColumns
    }
    public enum IncomingWebhooksCommandType
    {
        [Description("Receive")] Receive,
        [Description("Confirm")] Confirm
    }
    public enum InputFileDefinitionMode
    {
        [Description("Single")] Single,
        [Description("Multiple select")] MultipleSelect,
        [Description("Multiple search")] MultipleSearch,
        [Description("List of files")] ListOfFiles
    }
    public enum IssueAttachmentType
    {
        [Description("Server file")] ServerFile,
        [Description("Server folder")] ServerFolder,
        [Description("Web link")] WebLink,
        [Description("Catalog asset")] CatalogAsset,
        [Description("Server task")] ServerTask,
        [Description("Local")] Local
    }
    public enum IssueCommandType
    {
        [Description("List boards")] ListBoards,
        [Description("List issues")] ListIssues,
        [Description("Update issue")] UpdateIssue,
        [Description("Archive issue")] ArchiveIssue
    }
    public enum IterateWebRequestBodyType
    {
        [Description("Json")] Json,
        [Description("Column")] Column,
        [Description("Form")] Form,
        [Description("File")] File
    }
    public enum IterateWebResponseFileNameMode
    {
        [Description("Automatic")] Automatic,
        [Description("Column")] Column
    }
    public enum IterationFailureOption
    {
        [Description("Halt")] Halt,
        // The engine's other arm (a failed run moves on to the next row) and the module page read it
        [Description("Continue")] Continue
    }
    public enum IterationMode
    {
        [Description("Iterate")] Iterate,
        [Description("Iterate and append results")] IterateAndAppendResults
    }
    public enum JiraCommandType
    {
        [Description("Create issue")] CreateIssue,
        [Description("Change issue status")] ChangeIssueStatus,
        [Description("Delete issue")] DeleteIssue
    }
    public enum JiraImportMode
    {
        [Description("List issues")] ListIssues,
        [Description("List projects")] ListProjects,
        [Description("List issue statuses")] ListIssueStatuses,
        [Description("List issue types")] ListIssueTypes
    }
    public enum JsonParsingMode
    {
        [Description("Sparse")] Sparse,
        [Description("Dense")] Dense
    }
    public enum JsonPathNotFoundOption
    {
        [Description("Fail")] Fail
    }
    public enum KeepRemoveColumnsMode
    {
        [Description("Keep")] Keep,
        [Description("Remove")] Remove
    }
    public enum KeepRemoveMatchingMode
    {
        [Description("Keep")] Keep,
        [Description("Remove")] Remove
    }
    public enum LinearRegressionMode
    {
        [Description("Linear trend")] LinearTrend,
        [Description("Extra interpolate")] ExtraInterpolate
    }
    public enum MatchMode
    {
        [Description("Contains")] Contains,
        [Description("Starts with")] StartsWith,
        [Description("Ends with")] EndsWith,
        [Description("Fuzzy")] Fuzzy
    }
    public enum MergeMode
    {
        [Description("Lookup")] Lookup,
        [Description("Left join")] LeftJoin,
        [Description("Full join")] FullJoin,
        [Description("Inner join")] InnerJoin
    }
    public enum ModifyColumnNamesMode
    {
        [Description("Modify all")] ModifyAll,
        [Description("Modify all except selected")] ModifyAllExceptSelected
    }
    public enum ModifyJsonCommandType
    {
        [Description("Replace node value")] ReplaceNodeValue,
        [Description("Rename node")] RenameNode,
        [Description("Add node")] AddNode,
        [Description("Delete node")] DeleteNode,
        [Description("Format")] Format
    }
    public enum MorphServerCommandType
    {
        [Description("Run task")] RunTask,
        [Description("Enable disable task")] EnableDisableTask,
        [Description("List tasks")] ListTasks,
        [Description("List files")] ListFiles,
        [Description("List folders")] ListFolders,
        [Description("List connectors")] ListConnectors,
        [Description("Find files recursively")] FindFilesRecursively,
        [Description("Download file")] DownloadFile,
        [Description("Upload file")] UploadFile,
        [Description("Delete file")] DeleteFile,
        [Description("Rename file")] RenameFile,
        [Description("Create folder")] CreateFolder,
        [Description("Rename folder")] RenameFolder,
        [Description("Delete folder")] DeleteFolder
    }
    public enum MorphServerTaskType
    {
        [Description("List")] List,
        [Description("Parameter")] Parameter,
        [Description("First value")] FirstValue
    }
    public enum NaturalMergeMode
    {
        [Description("Lookup")] Lookup,
        [Description("Inner")] Inner,
        [Description("Left")] Left,
        [Description("Full")] Full
    }
    public enum NewGoogleSheetExistsOption
    {
        [Description("Fail")] Fail
    }
    public enum NewGoogleSpreadsheetExistsOption
    {
        [Description("Fail")] Fail
    }
    public enum NoMatchOption
    {
        [Description("Keep original")] KeepOriginal,
        [Description("Make empty")] MakeEmpty,
        [Description("Use default")] UseDefault
    }
    public enum NtfyButtonType
    {
        [Description("Open url")] OpenUrl,
        [Description("Android intent")] AndroidIntent,
        [Description("Web request")] WebRequest
    }
    public enum NtfyMessageContentType
    {
        [Description("First row")] FirstRow,
        [Description("Parameterized text")] ParameterizedText
    }
    public enum NtfyMessagePriority
    {
        [Description("Default")] Default
    }
    public enum NumericValuesTreatmentOption
    {
        [Description("Always as numbers")] AlwaysAsNumbers,
        [Description("Always as text")] AlwaysAsText,
        [Description("Make data type numeric when possible")] MakeDataTypeNumericWhenPossible,
        // Other names the text drivers (005) and the column builder read for the same three treatments.
        [Description("Treat as is")] TreatAsIs = MakeDataTypeNumericWhenPossible,
        [Description("Convert to numbers")] ConvertToNumbers = AlwaysAsNumbers,
        [Description("Keep as text")] KeepAsText = AlwaysAsText,
        [Description("Always string")] AlwaysString = AlwaysAsText,
        [Description("Guess type")] GuessType = AlwaysAsText
    }
    public enum ODataFilterComparisonOperator
    {
        [Description("Equals")] Equals,
        [Description("Not equals")] NotEquals,
        [Description("Greater than")] GreaterThan,
        [Description("Greater than or equal")] GreaterThanOrEqual,
        [Description("Less than")] LessThan,
        [Description("Less than or equal")] LessThanOrEqual,
        [Description("Contains")] Contains
    }
    public enum ODataFilterOperator
    {
        [Description("And")] And,
        [Description("None")] None,
        // ODataFilter links a filter by "or" for any operator but And and None
        [Description("Or")] Or
    }
    public enum ODataFilterType
    {
        [Description("Simple filter")] SimpleFilter,
        [Description("Custom filter")] CustomFilter,
        [Description("Group of filters")] GroupOfFilters
    }
    public enum ParseJsonColumnNamesMode
    {
        [Description("Property name")] PropertyName,
        [Description("Dot separated path")] DotSeparatedPath,
        [Description("Array item format")] ArrayItemFormat
    }
    public enum PercentileMode
    {
        [Description("Inclusive")] Inclusive,
        [Description("Exclusive")] Exclusive,
        [Description("Nearest rank")] NearestRank
    }
    public enum PipedriveEntity
    {
        [Description("Deals")] Deals,
        // The other entities the Pipedrive driver (005 PipedriveDriver) reads
        [Description("Persons")] Persons,
        [Description("Organizations")] Organizations,
        [Description("Leads")] Leads
    }
    public enum PipedriveImportDealsOption
    {
        [Description("All non deleted")] AllNonDeleted,
        // The deal statuses the Pipedrive driver asks for
        [Description("Open")] OpenDeals,
        [Description("Won")] WonDeals,
        [Description("Lost")] LostDeals,
        [Description("Deleted")] DeletedDeals
    }
    public enum PipedriveImportMode
    {
        [Description("All")] All,
        [Description("Filter")] Filter
    }
    public enum PivotColumnOrder
    {
        [Description("Sorted")] Sorted,
        [Description("First mention")] FirstMention,
        // The name the pivot runner (015 PivotHelper) reads
        Ascending = Sorted
    }
    public enum WebhookBodyType
    {
        [Description("As cell")] AsCell,
        [Description("Save to file")] SaveToFile
    }
}
