#pragma warning disable CS0162, CS0219, CS0414, CS1998
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Morph.DataDrivers.Integrators;

/// <summary>
/// Sends one JSON token as the request body; CanRetry is always true, so the same content can be
/// rebuilt for each attempt.
/// </summary>
internal sealed class JsonCommand : IntegratorCommandObject
{
    private readonly JToken payload;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="json">The individual object to be integrated.</param>
    public JsonCommand(JToken json)
    {
        payload = json ??
            throw new ArgumentNullException(nameof(json));
    }

    /// <summary>
    /// Returns true, as this type of command can be re-attempted.
    /// </summary>
    public override bool CanRetry
    {
        get { return true; }
    }

    /// <summary>
    /// Command data (JSON) to be integrated.
    /// </summary>
    public JToken GetPayload()
    {
        return payload;
    }

    public override HttpContent CreateCommandContent()
    {
        // Serialises on each call with ToString(), giving fresh StringContent per send, since a
        // sent HttpContent cannot be reused.
        return new StringContent(GetPayload().ToString(), Encoding.UTF8
            , "application/json");
    }
}
