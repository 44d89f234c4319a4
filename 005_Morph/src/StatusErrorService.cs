using Morph.DataDrivers.Integrators;

/// <summary>
/// Translates an error message provided by a remote service into a human-readable format.
/// </summary>
internal sealed class StatusErrorService : IntegratorErrorService
{
    /// <summary>
    /// Generic reason phrases per status; codes not listed give no message.
    /// </summary>
    public StatusErrorService() : base()
    {
        KnownErrorMessages = new() 
        {
            { 400, "Bad Request" },
            { 401, "Unauthorized" },
            { 402, "Payment Required" },
            { 403, "Forbidden" },
            { 404, "Not found" },
            { 410, "Gone" },
            { 415, "Unsupported Media Type" },
            { 422, "Unprocessable Entity" },
            { 429, "Too Many Requests" },
            { 500, "Internal Server Error" },
            { 501, "Not Implemented" },
            { 503, "Service Unavailable" }
        };
    }
}
