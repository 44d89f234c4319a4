namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler-specific path joining, for remote paths whose separator rules differ from the local
    /// ones.
    /// </summary>
    public interface IKnowPathCombine
    {
        /// <summary>
        /// combine path
        /// </summary>
        /// <param name="folder">starting file path</param>
        /// <param name="file">second item</param>
        string PathCombine(string folder, string file);
    }
}
