/*
 * Decides whether the server's cached license key should be reloaded by comparing it with the key
 * file on disk. Both methods take the current evaluated license from the cached license manager.
 * They answer true when the key file has vanished, or when its last write time differs from the
 * cached one by more than 200 ms. CanRefreshLicenseKey also returns false for any path other than
 * the one the cached key came from.
 */
using System;
using System.IO.Abstractions;
using Morph.FSContracts.LicensingTypes;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Помощник для определения необходимости перезагрузки ключа на основание состояния файловой системы
    /// </summary>
    public class CachedLicenseFileCanRefreshEvaluator : ICachedLicenseFileCanRefreshEvaluator
    {
        /// <summary>
        /// Сервис доступа к файловой системе
        /// </summary>
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Сервис для кэширования ключей
        /// </summary>
        private readonly ICachedLicenseManager _cachedLicenseManager;

        /// <summary>
        /// Ctor
        /// </summary>
        public CachedLicenseFileCanRefreshEvaluator(IFileSystem fileSystem, ICachedLicenseManager cachedLicenseManager)
        {
            _fileSystem = fileSystem;
            _cachedLicenseManager = cachedLicenseManager;
        }

        /// <see cref="ICachedLicenseFileCanRefreshEvaluator.CanRefreshLicenseKey"/>
        public bool CanRefreshLicenseKey(string licenseFilePath)
        {
            // The path is trimmed so that one with stray spaces still matches the cached path,
            // which the key builder also stores trimmed.
            if (licenseFilePath != null) licenseFilePath = licenseFilePath.Trim();

            var evaluatedServerLicense = _cachedLicenseManager.GetEvaluatedServerLicense();
            var serverLicenseLicenseKey = evaluatedServerLicense.LicenseKey;
            var serverLicenseKeyFilePath = serverLicenseLicenseKey.KeyFilePath;

            // The comparison is ordinal and ignores case, so "Keys/A.lic" and "keys/a.lic" count
            // as the same file.
            if(!string.Equals(serverLicenseKeyFilePath,licenseFilePath,StringComparison.OrdinalIgnoreCase))
                return false;

            // A deleted key file counts as a change, so a reload is allowed.
            if (!_fileSystem.File.Exists(licenseFilePath))
                return true;

            var fileInfo = _fileSystem.FileInfo.FromFileName(licenseFilePath);
            var cachedLastWriteTime = serverLicenseLicenseKey.LastWriteTimeUtc;
            var currentLastWriteTime = fileInfo.LastWriteTimeUtc;

            // Duration makes the difference absolute. A file time 150 ms earlier or later than the
            // cached one gives false, while 250 ms either way gives true.
            var difference = currentLastWriteTime.Subtract(cachedLastWriteTime).Duration();
            return difference > TimeSpan.FromMilliseconds(200);
        }

        /// <see cref="ICachedLicenseFileCanRefreshEvaluator.EvaluateCanRefreshCurrentLicenseKey"/>
        public bool EvaluateCanRefreshCurrentLicenseKey()
        {
            var evaluatedServerLicense = _cachedLicenseManager.GetEvaluatedServerLicense();
            var cachedLicenseKey = evaluatedServerLicense.LicenseKey;
            var licensePath = cachedLicenseKey.KeyFilePath;

            // With no cached key path there is no file whose change could justify a reload.
            if (string.IsNullOrWhiteSpace(licensePath)) return false;

            if (!_fileSystem.File.Exists(licensePath))
                return true;

            var fileInfo = _fileSystem.FileInfo.FromFileName(licensePath);
            var cachedLastWriteTime = cachedLicenseKey.LastWriteTimeUtc;
            var currentLastWriteTime = fileInfo.LastWriteTimeUtc;

            var difference = currentLastWriteTime.Subtract(cachedLastWriteTime).Duration();
            return difference > TimeSpan.FromMilliseconds(200);
        }
    }
}
