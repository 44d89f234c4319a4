/*
 * Abstract storage for serialized locations. Save writes a set of XML elements, and Restore
 * returns them as an array.
 */
namespace Morph.DataDrivers.FileManager
{
    public abstract class LocationRepository
    {
        public abstract Task Save(
            IEnumerable<System.Xml.Linq.XElement> locationsSerialized,
            CancellationToken token);

        public abstract Task<System.Xml.Linq.XElement[]> Restore(
            CancellationToken token);
    }
}
