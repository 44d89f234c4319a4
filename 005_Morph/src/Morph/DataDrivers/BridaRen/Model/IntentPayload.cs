namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents intent-to-buy payload with additional information from user.
/// </summary>
/// <remarks>
/// Although API types both properties as <c>string?</c>, TordaNix UI expects non-null values.
/// <see cref="BridaRenClient"/>
/// </remarks>
public sealed class IntentPayload
{
    /// <summary>
    /// Declared non-null while starting as null; callers must set both before use.
    /// </summary>
    public string Notes { get; set; } = null!;
    public string LicensesCountText { get; set; } = null!;
}
