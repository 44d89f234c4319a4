/*
 * Saves debug information from the cached license manager into a text file with a fixed name in
 * the configured logs folder, and reads that file back with its last write time. Each call works
 * out the path again, so a changed LogsFolder setting takes effect on the next save or read.
 * Neither operation throws: saving reports failure as false, and reading returns a ServerDebugInfo
 * that carries the exception. LogLicenseChanged just saves the file again.
 */
using Morph.Server.BusinessLogic.Interfaces;
using System;
using System.IO;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Сервис работы с отладочной информацией о сервере
    /// </summary>
    public class ServerDebugInfoService : IServerDebugInfoService
    {
        /// <summary>
        /// Each save overwrites this file, so only the latest debug information is kept.
        /// </summary>
        private const string debugInfoFile = "debuginfo.txt";
        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystem _fileSystem;
        private readonly ICachedLicenseManager _cachedLicenseManager;

        private string GetLogFilePath()
        {
            // Read from the current settings on every call rather than stored at construction.
            var logsFolder = _settingsManager.CurrentSettings.LogsFolder;
            return _fileSystem.Path.Combine(logsFolder, debugInfoFile);
        }

        /// <summary>
        /// Конструктор сервиса из зависимостей
        /// </summary>
        /// <param name="settingsManager"></param>
        /// <param name="fileSystem"></param>
        /// <param name="cachedLicenseManager"></param>
        public ServerDebugInfoService(
            ISettingsManager settingsManager,
            IFileSystem fileSystem,
            ICachedLicenseManager cachedLicenseManager)
        {
            _settingsManager = settingsManager;
            _fileSystem = fileSystem;
            _cachedLicenseManager = cachedLicenseManager;
        }

        /// <inheritdoc/>
        public bool TrySaveDebugInfoIntoFile()
        {
            try
            {
                var debugInfo = _cachedLicenseManager.GetDebugInfo();
                var logFilePath = GetLogFilePath();
                _fileSystem.File.WriteAllText(logFilePath, debugInfo, System.Text.Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
                // Any failure, from GetDebugInfo or from the write, becomes false, and its cause
                // is dropped.
                return false;
            }
        }

        /// <inheritdoc/>
        public ServerDebugInfo GetDebugInfoFileContent()
        {
            try
            {
                var logFilePath = GetLogFilePath();
                var fileContent = _fileSystem.File.ReadAllText(logFilePath, System.Text.Encoding.UTF8);
                var fileInfo = _fileSystem.FileInfo.FromFileName(logFilePath);
                // LastWriteTime is local time and marks the last successful save of the file.
                var generatedOn = fileInfo.LastWriteTime;
                return new ServerDebugInfo { Content = fileContent, GeneratedOn = generatedOn };
            }
            catch (Exception ex)
            {
                // Content stays null and GeneratedOn stays default, for example when no save has
                // happened yet.
                return new ServerDebugInfo { Exception = ex };
            }
        }

        /// <inheritdoc/>
        public void LogLicenseChanged()
        {
            // The result is ignored, so the caller never learns that a save failed.
            TrySaveDebugInfoIntoFile();
        }
    }
}
