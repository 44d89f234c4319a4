/*
 * Stores the opened-locations list as an XML file and reads it back. Save wraps the elements in a
 * single root, writes them to a temp file and replaces the database file with it, all under a
 * semaphore shared by every instance. Restore returns the root's child elements. Both methods log
 * failures instead of throwing, and Restore returns an empty array when loading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.FileManager;

public class XmlBasedLocationRepository : LocationRepository
{
    public XmlBasedLocationRepository(string databaseFilePath)
    {
        m_databaseFilePath = databaseFilePath;
    }

    private readonly string m_databaseFilePath;
    /// <summary>
    /// Static, so saves are serialized across all instances, even those pointing at different
    /// files.
    /// </summary>
    private static readonly SemaphoreSlim s_semaphore = new(1, 1);
    public override async Task Save(IEnumerable<XElement> locationsSerialized, CancellationToken token)
    {
        // Sits outside the try, so a wait cancelled by the token throws before the semaphore is
        // held and the finally Release is not reached.
        await s_semaphore.WaitAsync(token);
        try
        {
            await EnsureDirectoryExists(m_databaseFilePath, token);
            // A new GUID in the name keeps temp files from separate saves apart.
            var tempDbFile = Path.Combine(Path.GetTempPath(), $"opened_locations_{Guid.NewGuid()}.xml.tmp");
            try
            {
                var xDoc = new XDocument(new XElement(XmlElementNames.OpenedLocations, locationsSerialized));
                xDoc.Save(tempDbFile);
                await FileSystemUtil.ReplaceTargetFileWithTempFileAsync(
                    m_databaseFilePath,
                    tempDbFile,
                    FileExistsOptionWithRename.Overwrite,
                    token);
            }
            catch (Exception e)
            {
                Loggers.FileManager.Error(e, "Failed to save opened locations to the database (xml file)");
            }
            finally
            {
                // Removes the temp file if serialization failed or the replace step left it
                // behind.
                if (File.Exists(tempDbFile))
                    File.Delete(tempDbFile);
            }
        }
        finally
        {
            s_semaphore.Release();
        }
    }

    public override Task<XElement[]> Restore(CancellationToken token)
    {
        try
        {
            var doc = XDocument.Load(m_databaseFilePath);
            // A document without a root yields an empty array, and a missing or unreadable file is
            // caught below, so callers always get an array.
            return Task.FromResult(doc.Root?.Elements().ToArray() ?? Array.Empty<XElement>());
        }
        catch (Exception e)
        {
            Loggers.FileManager.Error(e, "Failed to open DB file as XDocument");
            return Task.FromResult(Array.Empty<XElement>());
        }
    }

    /// <summary>
    /// Completes synchronously and does not use the token.
    /// </summary>
    private Task EnsureDirectoryExists(string filePath, CancellationToken token)
    {
        var directory = Path.GetDirectoryName(filePath);
        // Null for a root path, empty for a bare file name with no directory.
        if (string.IsNullOrEmpty(directory))
            return Task.CompletedTask;
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);
        return Task.CompletedTask;
    }
}
