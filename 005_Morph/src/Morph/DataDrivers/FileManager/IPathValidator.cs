/*
 * Normalizes paths and checks whether a candidate path stays under a root.
 */
namespace Morph.DataDrivers.FileManager
{
    public interface IPathValidator
    {
        string NormalizePath(string path);

        bool IsAtOrBelowRoot(string rootPath, string candidatePath);
    }
}
