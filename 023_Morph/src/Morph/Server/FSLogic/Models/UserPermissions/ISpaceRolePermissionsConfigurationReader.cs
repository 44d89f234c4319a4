namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// Account-space role permissions links cannot be created unless the configuration of the space roles is known.
    /// </summary>
    public interface ISpaceRolePermissionsConfigurationReader
    {
        /// <summary>
        /// Reads raw data and applies current data migration strategies.
        /// Catches exceptions and returns default value if the configuration cannot be read.
        /// </summary>
        /// <param name="raw"></param>
        /// <returns></returns>
        SpaceRolePermissionsConfiguration FromStringSafe(string raw);
    }
}
