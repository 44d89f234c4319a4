namespace Morph.Server.Sdk.Exceptions
{
    /// <summary>The server answered 404 Not Found.</summary>
    public class MorphApiNotFoundException : MorphClientBaseException
    {
        public MorphApiNotFoundException(string message)
            : base(message)
        {
        }
    }
}
