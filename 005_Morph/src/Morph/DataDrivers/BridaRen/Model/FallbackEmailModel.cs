namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents an email message that is constructed as a fallback (i.e., when the original email could not be sent).
/// This email typically contains order and license-related information.
/// </summary>
public sealed class FallbackEmailModel
{
    /// <summary>
    /// The builder always sets all three fields; empty defaults only show up on a model it did not
    /// build.
    /// </summary>
    public string RecipientEmail { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string TextMessage { get; set; } = string.Empty;
}
