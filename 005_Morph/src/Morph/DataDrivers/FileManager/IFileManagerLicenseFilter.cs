/*
 * Lets a license check inspect a file task together with the location it targets.
 */
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileManager
{
    public interface IFileManagerLicenseFilter
    {
        void FilterOperation(ILocation location, FileTask task);
    }
}
