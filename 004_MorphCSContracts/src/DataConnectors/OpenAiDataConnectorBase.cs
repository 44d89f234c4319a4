/*
 * Shared base for OpenAI-style connectors: it holds the API key and model name, leaves the base
 * URL to each subclass, and gives each instance its own request throttle.
 */
#nullable enable
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.RateLimiting;

namespace Morph.CSContracts.DataConnectors;

[System(KnownSystem.OpenAiCompatible, KnownSystem.ChatGpt)]
public abstract class OpenAiDataConnectorBase : DataConnectorBase
{
    public const string ClassName = "OpenAI";
    public const int RateLimit = 5;
    public const int RateLimitingPeriod = 1000;

    private string apiKey = string.Empty;
    private string modelName = string.Empty;
    /// <summary>
    /// Created on first access to Throttle.Value as a fixed window allowing RateLimit (5) calls per
    /// RateLimitingPeriod (1000); later accesses on the same instance share that one throttle.
    /// </summary>
    private readonly Lazy<IThrottle> throttle = new(() => new FixedWindow(RateLimit, RateLimitingPeriod));

    public abstract string BaseUrl { get; set; }
    public string ApiKey
    {
        get => apiKey;
        set => apiKey = value;
    }
    public string ModelName
    {
        get => modelName;
        set => modelName = value;
    }
    public Lazy<IThrottle> Throttle
    {
        get => throttle;
    }
}
