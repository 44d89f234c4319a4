namespace Morph.DataDrivers.BridaRen.Model;
/// <summary>
/// Selects the wording of the fallback email built by BuildFallbackEmail.
/// </summary>
public enum FallbackEmailReason
{
    // BridaRen were reached successfuly but the email was not received
    VerificationEmailNotReceived,
    // BridaRen were not reached
    BridaRenUnreachable
}
