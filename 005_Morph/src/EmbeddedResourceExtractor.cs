using System.IO;
using System.IO.Compression;
using Morph.CSContracts.Util;
// Helper to set up the GoogleSheetsAdapter environment
static class EmbeddedResourceExtractor
{
    // Writes the embedded archive to the base folder and unpacks it
    public static void ExtractEmbeddedArchive(ScratchFolder paths)
    {
        byte[] contents = ReflectionUtil.GetEmbeddedResourceBytes(System.Reflection.Assembly.GetExecutingAssembly(), "GoogleSheetsAdapter.zip");
        string zipPath = Path.Combine(paths.GetBasePath(), "GoogleSheetsAdapter_EthElm.zip");
        File.WriteAllBytes(zipPath, contents);
        UnzipArchive(zipPath, paths);
    }
    // Unpacks the archive into the empty work folder
    public static void UnzipArchive(string pathToZip, ScratchFolder paths)
    {
        ZipArchiveUtil.UnzipFileToEmptyDirectory(pathToZip, paths.GetWorkPath());
    }
}
