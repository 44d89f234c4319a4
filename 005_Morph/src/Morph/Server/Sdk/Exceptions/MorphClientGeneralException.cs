namespace Morph.Server.Sdk.Exceptions
{
    /// <summary>
    /// An error the server reported with a code of its own that the client has no typed exception for.
    /// </summary>
    public class MorphClientGeneralException : MorphClientBaseException
    {
        public MorphClientGeneralException(string code, string message)
            : base(message)
        {
            Code = code;
        }

        /// <summary>The error code from the server's error body.</summary>
        public string Code { get; }
    }
}
