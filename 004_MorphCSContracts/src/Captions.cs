namespace Morph
{
    /// <summary>
    /// Message texts the data drivers put together for the user (SharePointLookupResolver).
    /// </summary>
    public static class Captions
    {
        /// <summary>
        /// {0} is the value that came as text where a number was expected.
        /// </summary>
        public const string NumberValuePassedAsTextLookupValue = "The lookup value \"{0}\" is text, but a numeric item id is expected. ";

        public const string IncorrectColumnConfigurationToolkitOrString = "Check the column configuration: pass numeric ids, or let the lookup values be resolved from text.";
    }
}
