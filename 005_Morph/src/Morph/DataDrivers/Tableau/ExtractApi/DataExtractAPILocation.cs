/*
 * Two process-wide static folder paths, TDE32Folder and TDE64Folder, which stay null until
 * assigned.
 */
using System.IO.Compression;

namespace Morph.DataDrivers.Tableau.ExtractApi;

public static class DataExtractAPILocation
{
    public static string TDE32Folder;

    public static string TDE64Folder;
}
