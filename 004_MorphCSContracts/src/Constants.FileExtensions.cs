namespace Morph.CSContracts
{
    public static partial class Constants
    {
        public const string XLS_FILE_EXTENSION_DOT = ".xls";

        /// <summary>
        /// The BigQuery service account key file: the JSON key that ServiceAccountCredential reads.
        /// </summary>
        public const string BigQueryPrivateKeyExtension = ".json";
    }
}
