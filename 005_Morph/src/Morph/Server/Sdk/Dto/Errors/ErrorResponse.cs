namespace Morph.Server.Sdk.Dto.Errors
{
    /// <summary>The body the server sends with a failed request: <c>{ "error": { "code", "message", "innererror" } }</c>.</summary>
    public class ErrorResponse
    {
        public Error error { get; set; }
    }
}
