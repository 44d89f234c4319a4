namespace Morph.CSContracts
{
    /// <summary>
    /// Resource strings read as Strings.DataConnectorWebControl_&lt;key&gt; (the field names that the connector dialogs
    /// validate): each is the marker made from its key alone ("_" + key); no text is decoded.
    /// </summary>
    public static partial class Strings
    {
        public const string DataConnectorWebControl_HeaderName = "_DataConnectorWebControl_HeaderName";
        public const string DataConnectorWebControl_HeaderValue = "_DataConnectorWebControl_HeaderValue";
        public const string DataConnectorWebControl_Password = "_DataConnectorWebControl_Password";
        public const string DataConnectorWebControl_Token = "_DataConnectorWebControl_Token";
        public const string DataConnectorWebControl_UserName = "_DataConnectorWebControl_UserName";
    }
}
