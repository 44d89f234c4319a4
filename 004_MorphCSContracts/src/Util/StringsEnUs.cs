namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The English texts the desktop controls show beside their values.
    /// </summary>
    public static class StringsEnUs
    {
        /// <summary>The note beside a combo box value that is no longer among the choices.</summary>
        public const string NotFound = "not found";
    }
}
