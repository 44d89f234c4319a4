namespace Morph.Server.Sdk.Exceptions
{
    /// <summary>The server answered 409 Conflict.</summary>
    public class MorphApiConflictException : MorphClientBaseException
    {
        public MorphApiConflictException(string message)
            : base(message)
        {
        }
    }
}
