namespace Morph.CSContracts
{
    ///<summary>
    /// Additional standard words
    ///</summary>
    public static class StandardWords
    {
        ///<summary>
        /// Empty
        ///</summary>
        public const string Empty = "<empty>";

        ///<summary>
        /// True
        ///</summary>
        public const string True = "true";

        ///<summary>
        /// False
        ///</summary>
        public const string False = "false";
    }
}
