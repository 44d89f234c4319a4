namespace Morph.Server.WebConsole.Helper;

/// <summary>
/// All limits use decimal units, so 2_000_000 is 2 MB rather than 2 MiB (2_097_152).
/// </summary>
public static class FileUploadConstants
{
    /// <summary>
    /// Request body ceiling of 200 * 10^9 bytes, far above any per-file limit below, which is
    /// enforced separately.
    /// </summary>
    public const long MaxRequestBodySizeBytes = 200_000_000_000L; // 200GB

    public const long MultipartBodyLengthLimitBytes = 200_000_000_000L; // 200GB

    public const long RepositoryFileMaxBytes = 20_000_000L; // 20 MB

    public const long LicenseFileMaxBytes = 2_000_000L; // 2 MB

    public const long GatewayKeyPairMaxBytes = 2_000_000L; // 2 MB

    public const long WebSpaceLogoMaxBytes = 10_000_000L; // 10 MB

    /// <summary>Home page SP logo ceiling.</summary>
    public const long HomePageLogoMaxBytes = 2_000_000L; // 2 MB

    /// <summary>
    /// Home page hero ceiling (decimal 5 MB). Body size limits are separate.
    /// </summary>
    public const long HomePageHeroMaxBytes = 5_000_000L; // 5 MB
}
