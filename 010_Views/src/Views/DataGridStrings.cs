namespace Views
{
    /// <summary>
    /// Texts of the filter window's result grid (a resource class the tree does not hold; each text is read off its
    /// name, the hit count's format being the count with group separators).
    /// </summary>
    internal static class DataGridStrings
    {
        public const string HeaderColumnName_Occurrences = "Occurrences";
        public const string DataGridHitText = "Hits: ";
        public const string DataGridHitFormatting = "N0";
    }
}
