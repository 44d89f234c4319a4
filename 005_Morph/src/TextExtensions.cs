/// <summary>
/// Provides string blank checks and comparisons of OAuth2 session tokens. Each token comparison
/// treats a null session, a null token and an empty token alike, trims surrounding whitespace, and
/// compares ordinally.
/// </summary>
internal static class TextExtensions {
    /// <summary>
    /// True for null, empty or whitespace-only strings.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static bool IsBlank(this string value) {
        return string.IsNullOrWhiteSpace(value);
    }
    /// <summary>
    /// A null session or null refresh token counts as empty. For example, " abc " matches "abc",
    /// and a null session matches one whose refresh token is "".
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static bool HasSameRefreshToken(this Morph.CSContracts.OAuth2.OAuth2SessionToken first, Morph.CSContracts.OAuth2.OAuth2SessionToken second) {
        string firstToken = first?.RefreshToken?.Trim();
        if (firstToken == null) {
            firstToken = string.Empty;
        }
        string secondToken = second?.RefreshToken?.Trim() ?? string.Empty;
        return string.Equals(firstToken, secondToken, System.StringComparison.Ordinal);
    }
    /// <summary>
    /// Equal only if the refresh tokens match and the access tokens, normalized the same way, match
    /// as well.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static bool HasSameSessionTokens(this Morph.CSContracts.OAuth2.OAuth2SessionToken first, Morph.CSContracts.OAuth2.OAuth2SessionToken second) {
        if (!HasSameRefreshToken(first, second)) {
            return false;
        }
        string firstToken = first?.AccessToken?.Trim();
        if (firstToken == null) {
            firstToken = string.Empty;
        }
        string secondToken = second?.AccessToken?.Trim() ?? string.Empty;
        return string.Equals(firstToken, secondToken, System.StringComparison.Ordinal);
    }
    /// <summary>
    /// Exact negation of IsBlank.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static bool IsNotBlank(this string value) {
        return !string.IsNullOrWhiteSpace(value);
    }
}
