namespace Morph.Server.Sdk.Exceptions
{
    /// <summary>The server answered 403 Forbidden.</summary>
    public class MorphApiForbiddenException : MorphClientBaseException
    {
        public MorphApiForbiddenException(string message)
            : base(message)
        {
        }
    }
}
