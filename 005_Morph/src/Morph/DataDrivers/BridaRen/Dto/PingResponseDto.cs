namespace Morph.DataDrivers.BridaRen.Dto;

/// <summary>
/// Reply to a connectivity check. Callers compare Ping against "Pong".
/// </summary>
public sealed class PingResponseDto
{
    /// <summary>
    /// API server sets this value to "Pong".
    /// </summary>
    public string Ping { get; set; }
}
