namespace Morph.Server.WebConsole.Helper;

/// <summary>
/// Shared layout for SP user-home logo and hero hosting: one subfolder per resource under
/// <see cref="Morph.Server.FSLogic.Models.IServerSpace.ApplicationData"/> / <see cref="BrandingFolderName"/> / ….
/// </summary>
public static class BrandingPaths
{
    /// <summary>
    /// No leading slash, so the derived URLs are relative, e.g. LogoUrl is "api/v1/user-home/logo".
    /// </summary>
    public const string UserHomeRoute = "api/v1/user-home";

    public const string LogoSubPath = "logo";
    public const string LogoUrl = UserHomeRoute + "/" + LogoSubPath;

    public const string HeroSubPath = "hero";
    public const string HeroUrl = UserHomeRoute + "/" + HeroSubPath;

    /// <summary>
    /// Folder under the space's application data; logo and hero each get their own subfolder inside
    /// it.
    /// </summary>
    public const string BrandingFolderName = "branding";
}
