namespace Morph.Server.Sdk.Dto
{
    /// <summary>The result of a request whose answer has no body.</summary>
    public sealed class NoContentResult
    {
    }

    /// <summary>The body of a request that sends none.</summary>
    public sealed class NoContentRequest
    {
    }
}
