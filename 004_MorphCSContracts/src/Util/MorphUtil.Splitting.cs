namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Message texts of the file splitter, read as MorphUtil members. They are resource texts: each is the
    /// marker made from its name alone ("_" + name); no text is made up.
    /// </summary>
    public static partial class MorphUtil
    {
        public static string PathIsTooLong => "_" + nameof(PathIsTooLong);
        public static string CannotEvaluateChunkSizeAsNumber => "_" + nameof(CannotEvaluateChunkSizeAsNumber);
        public static string ExceededMaxValuesForSplittingByColumn => "_" + nameof(ExceededMaxValuesForSplittingByColumn);
        public static string CannotResolveValueFromColumnInRow => "_" + nameof(CannotResolveValueFromColumnInRow);
    }
}
