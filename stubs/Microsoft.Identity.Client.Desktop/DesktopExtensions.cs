// Stand-in for Microsoft.Identity.Client.Desktop (the MSAL package that adds the Windows embedded browser), which
// NuGet does not serve: the builder is returned as it is, so the interactive sign-in runs with the web view that the
// served Microsoft.Identity.Client has on the platform (none here: the sign-in then fails with MSAL's own error).
namespace Microsoft.Identity.Client.Desktop
{
    public static class DesktopExtensions
    {
        public static PublicClientApplicationBuilder WithWindowsEmbeddedBrowserSupport(this PublicClientApplicationBuilder builder)
        {
            return builder;
        }
    }
}
