/*
 * Prepares a development system folder on startup. When config/settings.xml is missing under the
 * system folder root, it creates a fixed set of folders, copies template XML files from the
 * application root's config folder, and then rewrites the copied settings.xml so that its logs
 * folder and license key path point inside the system folder. The existence of settings.xml is the
 * only thing checked to decide whether this work is needed. All file and path access goes through
 * the injected IFileSystem abstraction.
 */
using System.IO.Abstractions;
using System.Xml.Linq;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Bootstraps the dev mode system folder by creating the folder structure
    /// and copying template configuration files if they don't already exist.
    /// This is safe to run on every startup — it only acts when files are missing.
    /// </summary>
    public class DevModeBootstrapper
    {
        private readonly IFileSystem _fileSystem;
        private readonly string _systemFolderRoot;
        private readonly string _appRootDirectory;

        /// <summary>
        /// A null argument throws ArgumentNullException. Empty or relative paths are accepted and
        /// used as given.
        /// </summary>
        public DevModeBootstrapper(IFileSystem fileSystem, string systemFolderRoot, string appRootDirectory)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _systemFolderRoot = systemFolderRoot ?? throw new ArgumentNullException(nameof(systemFolderRoot));
            _appRootDirectory = appRootDirectory ?? throw new ArgumentNullException(nameof(appRootDirectory));
        }

        /// <summary>
        /// Ensures the system folder root contains the necessary
        /// folder structure and configuration files. Safe to run repeatedly.
        /// </summary>
        public void EnsureSystemFolderReady()
        {
            // Once this file exists, nothing else is checked. Missing folders or other template
            // files are therefore not restored on later runs.
            var settingsPath = _fileSystem.Path.Combine(_systemFolderRoot, "config", "settings.xml");

            if (_fileSystem.File.Exists(settingsPath))
            {
                Loggers.WebConsole.Debug("System folder already bootstrapped at: {SystemFolder}", _systemFolderRoot);
                return;
            }

            Loggers.WebConsole.Information("Bootstrapping system folder for development mode at: {SystemFolder}",
                _systemFolderRoot);

            // The order is required. The config folder must exist before copying, and the adapt
            // step reads the settings.xml that the copy step places in the target folder.
            CreateFolderStructure();
            CopyTemplateFiles();
            AdaptSettingsToDevFolder();

            Loggers.WebConsole.Information("System folder bootstrap completed successfully");
        }

        private void CreateFolderStructure()
        {
            // CreateDirectory also creates missing parents. For example, the Tasks entry creates
            // Spaces and Spaces/Default, and the Logs/Spaces/Default entry creates Logs/Spaces.
            var folders = new[]
            {
                // /config
                _fileSystem.Path.Combine(_systemFolderRoot, "config"),

                // /Other logs
                _fileSystem.Path.Combine(_systemFolderRoot, "Other logs"),

                // /Logs and subfolders
                _fileSystem.Path.Combine(_systemFolderRoot, "Logs"),
                _fileSystem.Path.Combine(_systemFolderRoot, "Logs", "Server log"),
                _fileSystem.Path.Combine(_systemFolderRoot, "Logs", "Debug log"),
                _fileSystem.Path.Combine(_systemFolderRoot, "Logs", "Spaces", "Default"),

                // /Spaces and subfolders
                _fileSystem.Path.Combine(_systemFolderRoot, "Spaces", "Default", "Tasks"),
            };

            foreach (var folder in folders)
            {
                // The existence check means only folders that are actually new get logged.
                if (!_fileSystem.Directory.Exists(folder))
                {
                    _fileSystem.Directory.CreateDirectory(folder);
                    Loggers.WebConsole.Debug("Created folder: {Folder}", folder);
                }
            }
        }

        private void CopyTemplateFiles()
        {
            var templateConfigDir = _fileSystem.Path.Combine(_appRootDirectory, "config");
            var targetConfigDir = _fileSystem.Path.Combine(_systemFolderRoot, "config");

            // Each name is handled on its own, so a missing template skips just that file. Only
            // settings.xml is needed by the next step.
            var filesToCopy = new[] { "mapped.xml", "DataTypesMap.xml", "registry.xml", "settings.xml" };

            foreach (var fileName in filesToCopy)
            {
                CopyFileIfNotExists(
                    _fileSystem.Path.Combine(templateConfigDir, fileName),
                    _fileSystem.Path.Combine(targetConfigDir, fileName));
            }
            
        }

        private void CopyFileIfNotExists(string sourcePath, string targetPath)
        {
            // An existing target is never overwritten, so edits a developer made to copied config
            // files are kept.
            if (_fileSystem.File.Exists(targetPath))
            {
                Loggers.WebConsole.Debug("File already exists, skipping: {File}", _fileSystem.Path.GetFileName(targetPath));
                return;
            }

            if (!_fileSystem.File.Exists(sourcePath))
            {
                Loggers.WebConsole.Debug("Template file not found, skipping: {File}", _fileSystem.Path.GetFileName(sourcePath));
                return;
            }

            // A failed copy is logged as a warning and swallowed, so the remaining templates are
            // still attempted. With overwrite set to false, a target that appears after the check
            // raises an exception that is caught here.
            try
            {
                _fileSystem.File.Copy(sourcePath, targetPath, overwrite: false);
                Loggers.WebConsole.Debug("Copied file: {File}", _fileSystem.Path.GetFileName(targetPath));
            }
            catch (Exception e)
            {
                Loggers.WebConsole.Warning(e, "Failed to copy file {FileName}", _fileSystem.Path.GetFileName(sourcePath));
            }
        }

        private void AdaptSettingsToDevFolder()
        {
            var settingsPath = _fileSystem.Path.Combine(_systemFolderRoot, "config", "settings.xml");
            
            // Reading throws if settings.xml is missing, for example when the template was
            // absent or its copy failed. That exception propagates out of EnsureSystemFolderReady.
            ServerSettings settings;
            // The read stream is disposed before File.Create below reopens the same path for
            // writing.
            using (var stream = _fileSystem.File.OpenRead(settingsPath))
            {
                settings = ServerSettings.ReadFromXml(System.Xml.Linq.XDocument.Load(stream), _systemFolderRoot);
            }

            // The logs folder always points to the Logs folder created earlier, whatever the
            // template contained.
            settings.LogsFolder = _fileSystem.Path.Combine(_systemFolderRoot, "Logs");

            // A blank or whitespace license path is left unchanged. For example, if it is
            // C:\keys\a.lic and that file exists, the file is copied to <root>\a.lic and the
            // setting is changed to that path. If the source is missing, or the copy throws, the
            // setting becomes an empty string.
            if (!string.IsNullOrWhiteSpace(settings.LicenseKeyFile))
            {
                if (_fileSystem.File.Exists(settings.LicenseKeyFile))
                {
                    var targetLicensePath = _fileSystem.Path.Combine(_systemFolderRoot, _fileSystem.Path.GetFileName(settings.LicenseKeyFile));
                    // A license file already present at the target is reused and not overwritten,
                    // but the setting still points to it.
                    if (!_fileSystem.File.Exists(targetLicensePath))
                    {
                        try
                        {
                            _fileSystem.File.Copy(settings.LicenseKeyFile, targetLicensePath);
                            Loggers.WebConsole.Debug("Copied license file to dev folder: {File}", _fileSystem.Path.GetFileName(targetLicensePath));
                        }
                        catch (Exception e)
                        {
                            Loggers.WebConsole.Warning(e, "Failed to copy license file, clearing path");
                            targetLicensePath = string.Empty;
                        }
                    }
                    settings.LicenseKeyFile = targetLicensePath;
                }
                else
                {
                    Loggers.WebConsole.Debug("Template license file not found at {Path}, clearing path", settings.LicenseKeyFile);
                    settings.LicenseKeyFile = string.Empty;
                }
            }

            // This is called after every property change and before serializing, so the saved XML
            // reflects the adapted values.
            settings.UpdateCalculableFields();
            // File.Create truncates the copied template, so the adapted settings fully replace its
            // contents.
            using (var stream = _fileSystem.File.Create(settingsPath))
            {
                settings.ToXml().Save(stream);
            }

            Loggers.WebConsole.Debug("Adapted settings.xml paths for dev folder");
        }
    }
}
