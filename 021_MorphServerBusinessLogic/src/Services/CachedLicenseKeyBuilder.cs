/*
 * Builds CachedLicenseKey values either from raw key bytes or from a key file path, each carrying
 * the license context used later for evaluation. Failures while decoding or reading the key become
 * a key with a NoLicense context for this server's environment rather than an exception.
 */
using System;
using System.Text;
using System.IO.Abstractions;
using Morph.CSContracts.Util;
using Morph.FSContracts.LicensingTypes;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Доменный сервис для построения сущностей <see cref="CachedLicenseKey"/>.
    /// </summary>
    public class CachedLicenseKeyBuilder : ICachedLicenseKeyBuilder
    {
        /// <summary>
        /// Сервис доступа к файловой системе
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Наименование продукта
        /// </summary>
        private readonly string _productId;

        /// <summary>
        /// Ctor
        /// </summary>
        public CachedLicenseKeyBuilder(IFileSystem fileSystem,ISettingsManager settingsService)
        {
            _fileSystem = fileSystem;
            // The product id is read once here, so later settings changes do not affect keys built
            // by this instance.
            _productId = settingsService.CurrentSettings.ProductId;
        }

        /// <see cref="ICachedLicenseKeyBuilder.BuildFromContent"/>
        public CachedLicenseKey BuildFromContent(string virtKeyPath, byte[] licenseContent)
        {
            var environmentInfo = LicensingUtil.GetServerEnvironmentInfo(_productId);
            LicenseContext licenseContext;
            try {
                // The key bytes are decoded as ASCII text before being handed to the licensing
                // context.
                var keyContentEncoded = Encoding.ASCII.GetString(licenseContent);
                licenseContext = LicenseContext.NewLicenseContext((LicenseSource.NewKeyFile((virtKeyPath, KeyFileResult.NewKeyData(keyContentEncoded))), environmentInfo));
            } catch (Exception) {
                licenseContext = LicenseContext.NoLicense(environmentInfo);
            }
            // Keys built from content have no file, so their write time is DateTime.MinValue. The
            // refresh evaluator therefore sees any existing file at that path as changed.
            return new CachedLicenseKey(virtKeyPath, DateTime.MinValue, licenseContent, licenseContext);
        }

        /// <see cref="ICachedLicenseKeyBuilder.LoadLicenseKey"/>
        public CachedLicenseKey LoadLicenseKey(string licenseKeyPath)
        {
            CachedLicenseKey nolicenseKey()
            {
                var licenseContext = LicenseContext.NoLicense(LicensingUtil.GetServerEnvironmentInfo(_productId));
                // The fallback key keeps the given path but has a default write time and null
                // content.
                return new CachedLicenseKey(licenseKeyPath, default, default, licenseContext);
            }

            try
            {
                // A null, empty or whitespace path means no key is configured.
                if (string.IsNullOrWhiteSpace(licenseKeyPath))
                {
                    return nolicenseKey();
                }

                licenseKeyPath = licenseKeyPath.Trim();

                var fileInfo = _fileSystem.FileInfo.FromFileName(licenseKeyPath);
                var lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                // Files of 1,000,000 bytes or more keep null content, yet their license context is
                // still built from the path on the next line.
                var licenseKeyContent = fileInfo.Length < 1000000 ? _fileSystem.File.ReadAllBytes(licenseKeyPath) : null;
                var licenseContext = LicensingUtil.GetServerLicenseContext(licenseKeyPath, _productId);
                var cachedLicenseKey = new CachedLicenseKey(licenseKeyPath, lastWriteTimeUtc, licenseKeyContent, licenseContext);
                return cachedLicenseKey;
            }
            catch 
            {
                // Any exception, for example from reading the length of a missing file, yields the
                // no-license key instead of propagating.
                return nolicenseKey();
            }
        }
    }
}
