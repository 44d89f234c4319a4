/*
 * Declares two integer-backed enums. ActionCapability names the actions a capability can refer to,
 * and KnownSystem names the external systems and file formats that can be identified. Neither enum
 * assigns explicit values, so every member's number is its position in the declaration, counting
 * from 0. Each member carries a DescriptionAttribute with human-readable text, which can be read
 * back by reflection on the member's field. ToString and Enum.Parse work with the identifier, not
 * with that text.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Capabilities;

/// <summary>
/// Identifies a specific action capability.
/// </summary>
public enum ActionCapability
{
    /// <summary>
    /// ListFiles is value 0, so it is also default(ActionCapability). An uninitialised field or a
    /// zeroed value of this type therefore reads as ListFiles, not as "no capability".
    /// </summary>
    [Description("List files")]
    ListFiles,
    /// <summary>
    /// Values rise by one per member: ListFolders is 1, DownloadFile is 2 and DeleteFolder is 9.
    /// Inserting or reordering any member shifts the number of every member after it, so numbers
    /// already stored or exchanged would then map to different capabilities.
    /// </summary>
    [Description("List folders")]
    ListFolders,
    [Description("Download file")]
    DownloadFile,
    [Description("Download folder")]
    DownloadFolder,
    [Description("Upload file")]
    UploadFile,
    [Description("Upload folder")]
    UploadFolder,
    [Description("Delete file")]
    DeleteFile,
    [Description("Create folder")]
    CreateFolder,
    [Description("Copy folder")]
    CopyFolder,
    [Description("Delete folder")]
    DeleteFolder,

    /// <summary>
    /// Blank lines only group members visually; they do not restart numbering, so BulkExport
    /// continues the sequence as 10 and AppendRows ends this group at 16.
    /// </summary>
    [Description("Bulk export to database")]
    BulkExport,
    [Description("Aggregate data")]
    AggregateData,
    [Description("Update rows")]
    UpdateRows,
    /// <summary>
    /// DeleteRows (13) and DeleteDatabaseRows, declared further down, are separate values with
    /// different descriptions; checking for one does not match the other.
    /// </summary>
    [Description("Delete rows")]
    DeleteRows,
    [Description("Anonymize data")]
    AnonymizeData,
    /// <summary>
    /// AppendColumns is 15 and AppendColumn, declared near the end, is a different value. The
    /// singular and plural forms are not aliases of each other.
    /// </summary>
    [Description("Append columns")]
    AppendColumns,
    [Description("Append rows")]
    AppendRows,

    /// <summary>
    /// The plural file members begin at 17 and are distinct from their singular counterparts:
    /// DownloadFiles is 17 while DownloadFile is 2, and DeleteFiles is 19 while DeleteFile is 6.
    /// </summary>
    [Description("Download files")]
    DownloadFiles,
    [Description("Upload files")]
    UploadFiles,
    [Description("Delete files")]
    DeleteFiles,

    /// <summary>
    /// ListBoards is 20. This group runs on without a break to ListTordaNixConnectors, so adding a
    /// member anywhere inside it renumbers everything after the insertion point.
    /// </summary>
    [Description("List boards")]
    ListBoards,
    [Description("List issues")]
    ListIssues,
    [Description("Update issue")]
    UpdateIssue,
    [Description("Archive issue")]
    ArchiveIssue,
    [Description("Manage workflow")]
    ManageWorkflow,
    [Description("Generate data")]
    GenerateData,
    [Description("Verify data")]
    VerifyData,
    [Description("List Catalog assets")]
    ListCatalogAssets,
    [Description("List Catalog directories")]
    ListCatalogDirectories,
    [Description("Update Catalog asset metadata")]
    UpdateCatalogAssetMetadata,
    [Description("List Catalog asset fields")]
    ListCatalogAssetFields,
    [Description("Delete Catalog asset fields")]
    DeleteCatalogAssetFields,
    [Description("Delete Catalog asset")]
    DeleteCatalogAsset,
    [Description("Move Catalog asset")]
    MoveCatalogAsset,
    [Description("Rename Catalog asset")]
    RenameCatalogAsset,
    [Description("Create Catalog directory")]
    CreateCatalogDirectory,
    [Description("Delete Catalog directory")]
    DeleteCatalogDirectory,
    [Description("Move Catalog directory")]
    MoveCatalogDirectory,
    [Description("Rename Catalog directory")]
    RenameCatalogDirectory,
    [Description("Set metric")]
    SetMetric,
    [Description("Get metric")]
    GetMetric,
    [Description("Increment metric")]
    IncrementMetric,
    [Description("Set state")]
    SetState,
    [Description("Get state")]
    GetState,
    /// <summary>
    /// The description text is independent of the identifier. Renaming AskAI would leave its
    /// display text unchanged, and editing the text would not affect parsing by name.
    /// </summary>
    [Description("Ask AI")]
    AskAI,
    [Description("Cleanse data")]
    CleanseData,
    [Description("Compare tables")]
    CompareTables,
    [Description("Concatenate text")]
    ConcatenateText,
    [Description("Construct HTTP success")]
    ConstructHttpSuccess,
    [Description("Construct HTTP file download")]
    ConstructHttpFileDownload,
    [Description("Construct HTTP redirect")]
    ConstructHttpRedirect,
    [Description("Construct HTTP error")]
    ConstructHttpError,
    [Description("Construct JSON")]
    ConstructJson,
    [Description("Convert data type")]
    ConvertDataType,
    [Description("Merge data")]
    MergeData,
    [Description("Filter data")]
    FilterData,
    [Description("Delete database rows")]
    DeleteDatabaseRows,
    [Description("Rename folder")]
    RenameFolder,
    [Description("List email folders")]
    ListEmailFolders,
    [Description("Mark email read")]
    MarkEmailRead,
    [Description("Mark email unread")]
    MarkEmailUnread,
    [Description("Delete email")]
    DeleteEmail,
    [Description("Move email to folder")]
    MoveEmailToFolder,
    [Description("Enumerate rows")]
    EnumerateRows,
    [Description("List Excel sheets")]
    ListExcelSheets,
    [Description("List Excel ranges")]
    ListExcelRanges,
    [Description("Run VBA macro")]
    RunVbaMacro,
    [Description("Rename Excel sheet")]
    RenameExcelSheet,
    [Description("Delete Excel sheet")]
    DeleteExcelSheet,
    [Description("Recalculate Excel workbook")]
    RecalculateExcelWorkbook,
    [Description("Resave Excel workbook")]
    ResaveExcelWorkbook,
    [Description("Save Excel workbook as PDF")]
    SaveExcelWorkbookAsPdf,
    /// <summary>
    /// Here the description wording goes well beyond the identifier ExportData, so code that
    /// searches by identifier and code that searches by description text will not find this member
    /// the same way.
    /// </summary>
    [Description("Export data from TordaNix")]
    ExportData,
    [Description("Export to database")]
    ExportToDatabase,
    [Description("Parse JSON")]
    ParseJson,
    [Description("Receive email")]
    ReceiveEmail,
    [Description("Copy file")]
    CopyFile,
    [Description("Move file")]
    MoveFile,
    [Description("Copy files")]
    CopyFiles,
    [Description("Move files")]
    MoveFiles,
    [Description("Rename file")]
    RenameFile,
    [Description("Rename files")]
    RenameFiles,
    [Description("Clean folder")]
    CleanFolder,
    [Description("Zip file")]
    ZipFile,
    [Description("Zip folder")]
    ZipFolder,
    [Description("Unzip file")]
    UnzipFile,
    [Description("Zip many files")]
    ZipManyFiles,
    [Description("Split big file into smaller files")]
    SplitBigFileIntoSmallerFiles,
    /// <summary>
    /// The SFTP and SCP members are values of their own, separate from the general file members
    /// such as DownloadFile, UploadFile and DeleteFile. Logic that handles the general member does
    /// not cover these variants by itself.
    /// </summary>
    [Description("SFTP download")]
    SftpDownload,
    [Description("SFTP rename file")]
    SftpRenameFile,
    [Description("SFTP upload")]
    SftpUpload,
    [Description("SCP download")]
    ScpDownload,
    [Description("SCP upload")]
    ScpUpload,
    [Description("SFTP list files")]
    SftpListFiles,
    [Description("SFTP list folders")]
    SftpListFolders,
    [Description("SFTP delete file")]
    SftpDeleteFile,
    [Description("SFTP create folder")]
    SftpCreateFolder,
    [Description("SFTP rename folder")]
    SftpRenameFolder,
    [Description("SFTP delete folder")]
    SftpDeleteFolder,
    [Description("Fill cells down")]
    FillCellsDown,
    [Description("Fill cells right")]
    FillCellsRight,
    [Description("Generate project documentation")]
    GenerateProjectDocumentation,
    [Description("Generate unique identifiers")]
    GenerateUniqueIdentifiers,
    [Description("Replace values")]
    ReplaceValues,
    [Description("Hierarchy data calculation")]
    HierarchyDataCalculation,
    [Description("Import data into TordaNix")]
    ImportData,
    [Description("List issue statuses")]
    ListIssueStatuses,
    [Description("List issue types")]
    ListIssueTypes,
    [Description("List projects")]
    ListProjects,
    [Description("List entities")]
    ListEntities,
    [Description("Import entity")]
    ImportEntity,
    [Description("List entity attributes")]
    ListEntityAttributes,
    [Description("List tickets")]
    ListTickets,
    [Description("List users")]
    ListUsers,
    /// <summary>
    /// Control-flow entries such as Loop, IfThen, Call and StopWorkflow sit in the same flat list
    /// as the data and file actions; nothing in the type separates the two kinds.
    /// </summary>
    [Description("Loop")]
    Loop,
    [Description("Execute command/script")]
    ExecuteCommandOrScript,
    [Description("Send web request")]
    SendWebRequest,
    [Description("Send message")]
    SendMessage,
    [Description("Create issue")]
    CreateIssue,
    [Description("Change issue status")]
    ChangeIssueStatus,
    [Description("Delete issue")]
    DeleteIssue,
    [Description("Keep columns")]
    KeepColumns,
    [Description("Remove columns")]
    RemoveColumns,
    [Description("Label columns")]
    LabelColumns,
    [Description("Linear regression")]
    LinearRegression,
    [Description("Rename columns")]
    RenameColumns,
    [Description("Match")]
    Match,
    [Description("Obtain metadata")]
    ObtainMetadata,
    [Description("Modify JSON")]
    ModifyJson,
    [Description("Run task")]
    RunTask,
    [Description("Enable/Disable task")]
    EnableOrDisableTask,
    [Description("List tasks")]
    ListTasks,
    [Description("Find files")]
    FindFiles,
    [Description("Parse web form")]
    ParseWebForm,
    [Description("Parse XML")]
    ParseXml,
    [Description("Pivot")]
    Pivot,
    [Description("Play sound")]
    PlaySound,
    [Description("List workspaces")]
    ListWorkspaces,
    [Description("List datasets")]
    ListDatasets,
    [Description("Refresh dataset")]
    RefreshDataset,
    [Description("List dataflows")]
    ListDataflows,
    [Description("Refresh dataflow")]
    RefreshDataflow,
    [Description("List apps")]
    ListApps,
    [Description("Reload app")]
    ReloadApp,
    [Description("Regular expression")]
    RegularExpression,
    [Description("Reorder columns")]
    ReorderColumns,
    [Description("Modify column")]
    ModifyColumn,
    [Description("Sanitize text")]
    SanitizeText,
    [Description("Select columns")]
    SelectColumns,
    [Description("Send email")]
    SendEmail,
    [Description("Remember value")]
    RememberValue,
    [Description("Recall value")]
    RecallValue,
    [Description("Forget value")]
    ForgetValue,
    [Description("List keys and values")]
    ListKeysAndValues,
    [Description("Recall values")]
    RecallValues,
    [Description("Increment value")]
    IncrementValue,
    [Description("List libraries")]
    ListLibraries,
    /// <summary>
    /// Descriptions can contain a slash, as "Shift column up/down" and "Execute command/script" do,
    /// so code that splits or parses description text must not treat the slash as a separator.
    /// </summary>
    [Description("Shift column up/down")]
    ShiftColumnUpDown,
    [Description("Sort")]
    Sort,
    [Description("Split text")]
    SplitText,
    [Description("Execute SQL statement")]
    ExecuteSqlStatement,
    [Description("Create database table")]
    CreateDatabaseTable,
    [Description("Drop database table")]
    DropDatabaseTable,
    [Description("Truncate database table")]
    TruncateDatabaseTable,
    /// <summary>
    /// ListDatabaseTables and ListDatabaseFields are different values from ListTables and
    /// ListFields, which are declared after the next blank line.
    /// </summary>
    [Description("List database tables")]
    ListDatabaseTables,
    [Description("List database fields")]
    ListDatabaseFields,
    [Description("Update workflow status")]
    UpdateWorkflowStatus,
    [Description("Obtain system information")]
    ObtainSystemInformation,
    [Description("Refresh extract")]
    RefreshExtract,
    [Description("Run flow")]
    RunFlow,
    [Description("Download workbook view")]
    DownloadWorkbookView,
    [Description("To-do")]
    Todo,
    [Description("Trim table")]
    TrimTable,
    [Description("Unpivot")]
    Unpivot,
    [Description("Update database table")]
    UpdateDatabaseTable,
    [Description("List uploaded files")]
    ListUploadedFiles,
    [Description("XSLT transformation")]
    XsltTransformation,
    [Description("Create ticket")]
    CreateTicket,
    [Description("Update ticket")]
    UpdateTicket,
    [Description("Delete ticket")]
    DeleteTicket,
    [Description("Wait")]
    Wait,
    [Description("Add column")]
    AddColumn,
    [Description("Formula")]
    Formula,
    [Description("Breakpoint")]
    Breakpoint,
    [Description("Call")]
    Call,
    [Description("Python")]
    Python,
    [Description("Create buckets")]
    CreateBuckets,
    [Description("Custom list")]
    CustomList,
    [Description("Derive table")]
    DeriveTable,
    [Description("Workflow junction")]
    WorkflowJunction,
    [Description("Mutex")]
    Mutex,
    [Description("Stop workflow")]
    StopWorkflow,
    [Description("If Then")]
    IfThen,
    [Description("Statistics")]
    Statistics,
    [Description("Query database")]
    QueryDatabase,
    [Description("Append column")]
    AppendColumn,
    [Description("Paste data")]
    PasteData,
    [Description("Snapshot")]
    Snapshot,
    [Description("Receive webhook")]
    ReceiveWebhook,
    [Description("Confirm webhook processing")]
    ConfirmWebhook,
    [Description("Send webhook")]
    SendWebhook,
    [Description("List TordaNix Connectors")]
    ListTordaNixConnectors,

    /// <summary>
    /// This group follows directly on ListTordaNixConnectors, and its three members take the next
    /// numbers after it.
    /// </summary>
    [Description("List tables")]
    ListTables,
    [Description("Import table")]
    ImportTable,
    [Description("List fields")]
    ListFields,

    // The capabilities the capability discovery's rules (005 CapabilityRules) name for single commands of the
    // SQL command and file transfer actions; no member above tells these variants apart
    [Description("Execute SQL without data")]
    ExecuteNoData,
    /// <summary>
    /// These SQL variants are distinct from ExecuteSqlStatement and from one another, so a check
    /// for ExecuteSqlStatement does not match a capability recorded as ExecuteReturnsScalar.
    /// </summary>
    [Description("Execute SQL returning a recordset")]
    ExecuteReturnsRecordset,
    [Description("Execute SQL returning a scalar")]
    ExecuteReturnsScalar,
    [Description("Execute SQL returning a scalar value or default")]
    ExecuteReturnsScalarValueOrDefault,
    [Description("Execute SQL non-query")]
    ExecuteReturnsNonQuery,
    /// <summary>
    /// The download, list and upload variants are separate from DownloadFile, ListFiles and
    /// UploadFile. The variants are not declared next to their base members, so the numbers do not
    /// reveal which base action a variant belongs to.
    /// </summary>
    [Description("Download file with original name")]
    DownloadFileWithOriginalName,
    [Description("Download file with target name")]
    DownloadFileWithTargetName,
    [Description("List files with name filter")]
    ListFilesWithNameFilter,
    [Description("List files without subentries")]
    ListFilesWithoutSubentries,
    [Description("Upload file with original name")]
    UploadFileWithOriginalName,
    [Description("Download folder with original name")]
    DownloadFolderWithOriginalName,
    [Description("Download folder with target name")]
    DownloadFolderWithTargetName,
    [Description("Upload file with target name")]
    UploadFileWithTargetName,
    /// <summary>
    /// This is the final member and has no trailing comma, so appending another member needs a
    /// comma here. Adding members at the end leaves every existing number unchanged.
    /// </summary>
    [Description("Upload folder with original name")]
    UploadFolderWithOriginalName
}

/// <summary>
/// A known system identifier.
/// </summary>
public enum KnownSystem
{
    /// <summary>
    /// AwsS3 is value 0, so default(KnownSystem) and any zeroed KnownSystem field read as this
    /// system, not as "unknown". No member stands for the absence of a system.
    /// </summary>
    [Description("AWS S3")]
    AwsS3,
    [Description("AWS SES")]
    AwsSES,
    /// <summary>
    /// Numbering is positional here too: AwsSES is 1 and AwsS3Compatible is 2. Inserting a system
    /// before the end renumbers every system after it.
    /// </summary>
    [Description("S3-compatible")]
    AwsS3Compatible,
    /// <summary>
    /// The identifier and its description use different wording, so parsing by name needs
    /// "MicrosoftSQLServer" and does not accept "SQL Server".
    /// </summary>
    [Description("SQL Server")]
    MicrosoftSQLServer,
    [Description("Azure SQL Database")]
    AzureSQL,
    [Description("PostgreSQL")]
    PostgreSQL,
    [Description("Oracle")]
    Oracle,
    [Description("Snowflake")]
    Snowflake,
    [Description("BigQuery")]
    BigQuery,
    [Description("DuckDB")]
    DuckDb,
    [Description("AWS Redshift")]
    Redshift,
    [Description("MySQL")]
    MySQL,
    /// <summary>
    /// AnyODBC is a catch-all entry, as its description says, and sits among the specific
    /// databases. Code that picks a dialect per system has to treat it as a separate case.
    /// </summary>
    [Description("Any ODBC database")]
    AnyODBC,
    [Description("MariaDB")]
    MariaDb,
    [Description("SQLite")]
    Sqlite,
    [Description("Access")]
    Access,
    [Description("DB2")]
    Db2,
    [Description("DB2 for iSeries (AS/400)")]
    Db2ForISeries,
    [Description("Exasol")]
    Exasol,
    [Description("HANA")]
    Hana,
    [Description("Sybase IQ")]
    SybaseIq,
    [Description("Vertica")]
    Vertica,
    [Description("Databricks")]
    Databricks,
    /// <summary>
    /// GenericSql2003 names a standard rather than one product, and it is a value of its own,
    /// distinct from AnyODBC.
    /// </summary>
    [Description("Generic SQL:2003")]
    GenericSql2003,
    [Description("Apache Hive")]
    ApacheHive,
    [Description("AWS Athena")]
    AwsAthena,
    [Description("Teradata")]
    Teradata,
    [Description("Denodo")]
    Denodo,
    [Description("Teams")]
    Teams,
    [Description("ntfy")]
    Ntfy,
    [Description("Pushover")]
    Pushover,
    [Description("Slack")]
    Slack,
    /// <summary>
    /// SMTP and IMAP describe any server speaking that protocol. They are values separate from the
    /// named mail services that follow, such as Exchange and Gmail.
    /// </summary>
    [Description("Any SMTP email server")]
    SMTP,
    [Description("Any IMAP email server")]
    IMAP,
    [Description("Exchange")]
    Exchange,
    [Description("Gmail")]
    Gmail,
    [Description("Outlook.com")]
    Outlook,
    [Description("QlikView")]
    QlikView,
    [Description("Qlik Cloud")]
    QlikCloud,
    [Description("Qlik Sense")]
    QlikSense,
    /// <summary>
    /// This is another member whose description differs from its identifier, so looking it up by
    /// description text will not match the identifier, and the reverse also fails.
    /// </summary>
    [Description("TordaNix Hub")]
    TordaNixServer,
    [Description("Airtable")]
    Airtable,
    [Description("Azure Blob Storage")]
    AzureBlobStorage,
    [Description("ChatGPT")]
    ChatGpt,
    [Description("OpenAI-compatible")]
    OpenAiCompatible,
    /// <summary>
    /// WebApi is a general entry for HTTP APIs, distinct from the named services that offer their
    /// own APIs elsewhere in this list.
    /// </summary>
    [Description("Web API")]
    WebApi,
    [Description("TordaNix dataset")]
    TordaNixDataset,
    [Description("FTP/FTPS")]
    FtpFtps,
    [Description("Dropbox")]
    Dropbox,
    [Description("Excel spreadsheet")]
    ExcelSpreadsheet,
    /// <summary>
    /// LocalFileSystem is a system value like the remote stores, so file handling keyed on
    /// KnownSystem treats the local disk as one more case.
    /// </summary>
    [Description("Local file system")]
    LocalFileSystem,
    [Description("Power BI")]
    PowerBi,
    [Description("Salesforce")]
    Salesforce,
    [Description("SharePoint")]
    SharePoint,
    [Description("Tableau")]
    Tableau,
    [Description("SFTP")]
    Sftp,
    [Description("SCP")]
    Scp,
    [Description("Google Drive")]
    GoogleDrive,
    [Description("OneDrive")]
    OneDrive,
    [Description("Google Analytics")]
    GoogleAnalytics,
    [Description("Search Console")]
    SearchConsole,
    [Description("Jira")]
    Jira,
    [Description("Dataverse")]
    Dataverse,
    [Description("OData")]
    OData,
    [Description("Zendesk")]
    Zendesk,
    [Description("PowerShell")]
    PowerShell,
    [Description("SSH")]
    Ssh,
    [Description("Pipedrive")]
    Pipedrive,
    /// <summary>
    /// File formats such as JsonFile, CsvFile and ApacheParquet are members of the same enum as the
    /// services, so a KnownSystem value may name a format rather than a remote system.
    /// </summary>
    [Description("JSON file")]
    JsonFile,
    [Description("XML file")]
    XmlFile,
    [Description("Text file")]
    TextFile,
    [Description("CSV file")]
    CsvFile,
    [Description("Apache Parquet")]
    ApacheParquet,
    [Description("QVD file")]
    QvdFile,
    [Description("Google Sheets")]
    GoogleSheets,
    [Description("SAS")]
    Sas,
    [Description("SPSS")]
    Spss,
    /// <summary>
    /// ServiceNow is the final member and has no trailing comma. Appending after it keeps all
    /// existing numbers stable, while inserting earlier shifts them.
    /// </summary>
    [Description("ServiceNow")]
    ServiceNow
}
