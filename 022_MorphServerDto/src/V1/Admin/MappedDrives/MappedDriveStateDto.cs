/*
 * States of a mapped drive, with Undefined as the default.
 */
namespace Morph.Server.Dto.V1.Admin.MappedDrives
{
    public enum MappedDriveStateDto
    {
        Undefined = 0,
        Mapped = 1,
        RemovalCandidate = 2,
        MappedExternally = 3,
        MapFailed = 4,
        Unreachable = 5,
        Removed = 6,
        Mapping = 7,
        Removing = 8,
        /// <summary>
        /// Alias of 4, so ToString may return either name.
        /// </summary>
        MappingFailed = MapFailed,
        NotConfigured = Undefined
    }
}
