/*
 * Loads and saves the remembered placement of the main window and the log search dialog as a
 * single XML "Configuration" element. Read keeps the built-in defaults when the file is missing or
 * cannot be loaded. It retries the load and silently swallows the final failure. Save builds the
 * whole document first, writes it to a temporary file, then lets FileSystemUtil move it over the
 * target.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Configuration;
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.Server.Monitor.Configuration;

[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
internal class AppConfiguration
{
    public AppConfiguration()
    {
    }

    /// <summary>
    /// These defaults survive whenever Read returns early or its load keeps failing.
    /// </summary>
    public LocationAndSize MainWindowLocationAndSize { get; private set; } = new("MainWindow", 700, 525);

    public LocationAndSize LogSearchDialogLocationAndSize { get; private set; } = new("LogSearchDialog", 700, 400);

    public void Read(string fileName)
    {
        // A missing file is a normal first-run case, so it is not an error.
        if (!File.Exists(fileName))
            return;

        try
        {
            // The retry helper allows up to three retries. The random interval is bounded 300 to
            // 300, so every wait is the same; after the last failure it throws into the catch
            // below.
            GenericRetryHelper
                .WithMaxRetries(3)
                .WithRandomRetryIntervalSelector(300, 300)
                .RetryOnAnyException()
                .ThrowOnFailure()
                .ForSyncAction(
                    () =>
                    {
                        var xml = XDocument.Load(fileName);
                        var cfg = xml.Element("Configuration")!;

                        MainWindowLocationAndSize.Read(cfg);
                        LogSearchDialogLocationAndSize.Read(cfg);
                    }).Run();
        }
        catch (Exception)
        {
            // Ignore any exceptions.
        }
    }

    public void Save(string fileName)
    {
        var cfgElem = new XElement("Configuration");
        
        MainWindowLocationAndSize.Save(cfgElem);
        LogSearchDialogLocationAndSize.Save(cfgElem);

        // The temp file goes to the system temp folder, so the target is only touched by the
        // replace step.
        var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var xml = new XDocument(cfgElem);
        xml.Save(tempFile);
        try
        {
            FileSystemUtil.ReplaceTargetFileWithTempFile(
                fileName, tempFile, FileExistsOptionWithRename.Overwrite, CancellationToken.None);
        }
        finally
        {
            // If the replace step fails or leaves the temp file behind, this removes it.
            if (File.Exists(tempFile))
                File.Delete(tempFile);
        }
    }

}
