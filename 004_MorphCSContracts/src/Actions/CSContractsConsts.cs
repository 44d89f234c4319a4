namespace Morph.CSContracts
{
    /// <summary>
    /// Names of the two items of the web request's name/value pairs (URL parameters, JSON and form
    /// properties): the pairs save their items under them, and validation and documentation show
    /// them as the items' names and column headers. DefaultFormFileFieldName is the form field a
    /// file is posted under unless another is given.
    /// </summary>
    public static class CSContractsConsts
    {
        public const string FormValueName = "Name";
        public const string FormValueTypeName = "Value";
        public const string JsonValueName = "Name";
        public const string JsonValueTypeName = "Value";
        public const string UrlParameterValueName = "Parameter";
        public const string UrlParameterNameName = "Value";
        public const string DefaultFormFileFieldName = "file";
    }
}
