namespace Morph.Server.Sdk.Exceptions
{
    /// <summary>The server answered 401 Unauthorized.</summary>
    public class MorphApiUnauthorizedException : MorphClientBaseException
    {
        public MorphApiUnauthorizedException(string message)
            : base(message)
        {
        }
    }
}
