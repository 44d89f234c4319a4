namespace Morph.CSContracts
{
    /// <summary>
    /// Whether the server connector talks plain HTTP or has been moved to HTTPS for good.
    /// </summary>
    public enum MorphServerHttpSecurityState
    {
        PlainHttp,
        ForcedHttps,
        // Plain HTTP forced by the server SDK's setting (its ForceHttp).
        ForcedHttp
    }
}
