namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts and XML names of the Parquet and Airtable import actions. It stands in the actions' namespace,
    /// so those actions find it before DataConnectors.StringConstants (the connectors' documentation headers),
    /// while files outside this namespace that import Morph.CSContracts and Morph.CSContracts.DataConnectors
    /// keep finding only the connectors' one.
    /// </summary>
    public static class StringConstants
    {
        // XML names: Save writes and ReadOverride reads each under the same constant.
        public const string InputFileDefinitionId = "InputFile";
        public const string ModeId = "Mode";
        public const string UseObjectPathsAsColumnNamesId = "UseObjectPathsAsColumnNames";
        public const string Int96HandlingId = "Int96Handling";
        public const string UseTopRowsId = "UseTopRows";
        public const string TopRowsId = "TopRows";
        public const string UseSkipRowsId = "UseSkipRows";
        public const string SkipRowsId = "SkipRows";
        public const string LoadAllColumnsId = "LoadAllColumns";
        public const string ColumnNamesId = "ColumnNames";
        public const string DataConnectorDefinitionId = "DataConnector";
        public const string TableNameId = "TableName";
        public const string UseFilterId = "UseFilter";
        public const string FilterId = "Filter";
        public const string ImportSystemIdId = "ImportSystemId";
        public const string ImportSystemTimestampId = "ImportSystemTimestamp";
        public const string EnforceResultTableSchemaId = "EnforceResultTableSchema";
        public const string ImportAllColumnsId = "ImportAllColumns";

        // The names the Airtable driver gives the record id and creation time columns.
        public const string RecordId = "_Id";
        public const string RecordCreatedTimestamp = "_Created";

        // File dialog filter ("label|pattern", as the file dialog takes it), default extension and search pattern of Parquet files.
        public const string ApacheParquetFilter = "Parquet Files (*.parquet)|*.parquet";
        public const string ParquetDefaultExtension = ".parquet";
        public const string ParquetSearchExtensions = ".parquet";

        public const string Parquet = "Parquet file";
        public const string ApacheParquet = "Apache Parquet";

        public const string DataConnectorDefinitionCaption = "Connector";
        public const string TableNameCaption = "Table name";
        public const string FilterCaption = "Filter";
        public const string TopRowsCaption = "Top rows";
        public const string Table = "Table";
        public const string LoadTopRowsCaption = "Top rows";
        public const string SkipRowsCaption = "Skip rows";
        public const string RowCountCaption = "zero or greater";
        public const string ColumnNamesCannotBeEmpty = "Column names cannot be empty.";

        public const string AllColumns = "all columns";
        public const string Column = "column";
        public const string TheColumnNames = " (listed below)";
        public const string Row = "row";
        public const string Rows = "rows";
        public const string Point = ".";
        public const string File = "file";
        public const string Folder = "folder";

        public const string Space = " ";
        public const string TablePrefix = "table ";
        /// <summary>Prefix of a table name given by a parameter.</summary>
        public const string For = "given by parameter ";
        /// <summary>Wraps a table name given as text.</summary>
        public const string UnknownExpression = "\"";

        /// <summary>{0}: the columns read; {1}: the file, folder or table they are read from.</summary>
        public const string ImportColumnsFromFormat = "Import {0} from the {1}. ";
        /// <summary>{0}: file or folder.</summary>
        public const string ImportFileInformationFromFormat = "Import the file information (key-value metadata) of the Parquet {0} given below. ";
        public const string LoadTopRows = " Load the top ";
        public const string LoadTopRowsUsingValueFrom = " Load the top rows, as many as the first value of column ";
        public const string SkipTopRows = " Skip the top ";
        public const string SkipTopRowsUsingValueFrom = " Skip the top rows, as many as the first value of column ";
        public const string UseObjectPathsAsColumnNames = " Object paths are used as column names.";
        public const string Int96Handling = " INT96 values are read as ";
        public const string ImportRowsUsingFilter = " Import only the rows that match the filter ";
        public const string ImportTopRows = " Import the top ";
        public const string ImportTopRowsUsingValueFrom = " Import the top rows, as many as the first value of column ";
        public const string EnforceResultTableSchema = " The result table has all columns of the table schema, also those without values.";
        public const string ImportSystemId = " The record id is imported into column _Id.";
        public const string ImportSystemTimestamp = " The record creation time is imported into column _Created.";
    }
}
