namespace Morph.Server.WebConsole.Filters
{
    /// <summary>
    /// The policy names <see cref="AuthorizeAccessRolesAttribute"/> recognises.
    /// </summary>
    public static class AccessPolicies
    {
        public const string AdminAccess = "AdminAccess";
        public const string RescueAdminAccess = "RescueAdminAccess";
    }
}
