namespace Views
{
    /// <summary>
    /// The status texts of a computation tile (ComputationItemControl): its result, row count and finish time. The
    /// resource set holds no entry for them; each text is read off its name, as in Morph.Properties.Resources.
    /// </summary>
    internal static class Resx
    {
        public const string ERROR_2 = "Errors: ";

        public const string SENTENCE_LETTER = ".";

        public const string DATASET_3 = "Dataset: ";

        public const string ROW_COUNT_FORMAT = "N0";

        public const string ROW_3 = " rows";

        public const string DATASET_4 = "Dataset";

        public const string FILE_6 = "File";

        public const string NO_RESULT_7 = "No result";

        public const string TODAY_TIME_VISUALIZING = "Today";

        public const string YESTERDAY_TIME_VISUALIZING = "Yesterday";

        public const string EXECUTION_TIME_1 = "Executed";
    }
}
