namespace Morph.DataDrivers.AzureBlobStorage
{
    /// <summary>
    /// Values are fixed integers, so keep them stable if they are persisted or compared as numbers.
    /// </summary>
    public enum SasScope
    {
        /// <summary>
        /// Can be blob or containter level
        /// </summary>
        Container = 0,
        Blob = 1,
    }
}
