namespace Morph.DataDrivers.PowerBi
{
    /// <summary>
    /// The message texts of the Power BI sign-in, looked up by name.
    /// </summary>
    internal static class Resource
    {
        public const string AuthEnterClientSecret = "Enter the tenant, the client id and the client secret of the app registration to sign in with the application secret.";
        public const string AuthenticatedUser = "Authenticated application";
        public const string EnableFabricTenantSettings = "Power BI refused the service principal. A tenant administrator must enable the Fabric tenant settings that let service principals use the Power BI APIs.";
    }
}
