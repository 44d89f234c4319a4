namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Message texts of the file splitter, read as MorphUtil members. They are resource texts: each is the
    /// marker made from its name alone ("#" + name); no text is made up.
    /// </summary>
    public static partial class MorphUtil
    {
        public static string PathIsTooLong => "#" + nameof(PathIsTooLong);
        public static string CannotEvaluateChunkSizeAsNumber => "#" + nameof(CannotEvaluateChunkSizeAsNumber);
        public static string ExceededMaxValuesForSplittingByColumn => "#" + nameof(ExceededMaxValuesForSplittingByColumn);
        public static string CannotResolveValueFromColumnInRow => "#" + nameof(CannotResolveValueFromColumnInRow);
    }
}
