/*
 * Repository permissions with the codes 1 through 8. These are plain sequential codes, not bit
 * flags: ListConnectors|CreateConnector gives 3, which equals UpdateConnector.
 */
namespace Morph.DataDrivers.RepositoryProviders.Model
{
    public enum RepositoryAccessPermission
    {
        ListConnectors = 0x1,
        CreateConnector = 0x2,
        UpdateConnector = 0x3,
        DeleteConnector = 0x4,
        CopyToClipboardConnector = 0x5,

        ConfigureBaseSettings = 0x6,

        AuthorizePerSpace = 0x7,

        AuthorizePerUser = 0x8
    }
}
