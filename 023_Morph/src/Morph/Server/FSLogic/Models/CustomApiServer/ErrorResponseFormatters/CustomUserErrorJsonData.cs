using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// The JSON body of an error: its code and message, serialized under these field names.
    /// </summary>
    [Serializable]
    public sealed class CustomUserErrorJsonData
    {
        public string code;
        public string message;
    }
}
