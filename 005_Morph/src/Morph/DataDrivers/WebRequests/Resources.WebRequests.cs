namespace Morph.DataDrivers.Properties
{
    /// <summary>
    /// The texts of the data drivers that the web request driver reads (the JSON body formatter, the form content and
    /// the web location helper), looked up by name.
    /// </summary>
    public static partial class Resources
    {
        public static string JsonNullRepresentationNull => "null";
        public static string JsonNullRepresentationNil => "nil";
        public static string True => "true";
        public static string False => "false";

        /// <summary>
        /// A text is parsed as the value of the one property of this wrapping object, so bare scalars parse too.
        /// </summary>
        public static string JsonBodyContentPrefix => "{\"item\":";
        public static string JsonBodyContentSuffix => "}";
        public static string JsonBodyContentItem => "item";

        public static string HttpHeaderValueUrlEncodedContentType => "application/x-www-form-urlencoded";
        public static string WebErrorPropertyCannotBeWritten => "A cell holding an error cannot be written into the JSON body.";
        public static string WebInvalidLocationConfiguration => "The web location is not configured correctly.";
    }
}
