/*
 * Holds the server's evaluated license in one volatile field that is replaced as a whole, so
 * readers such as CurrentLicenseStatus and GetEvaluatedServerLicense take no lock. The constructor
 * seeds it with an evaluation of an empty key and starts an hourly timer. InitAsync then loads the
 * key file named in settings, ReloadLicenseKey re-reads it on demand, and the timer re-evaluates
 * the key already cached. Every replacement after construction publishes an event on the event bus
 * pipe; the reload and timer paths, which hold the lock, include both the previous and the new
 * evaluation.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.FSLogic.DynamicLicensing;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Сервис для доступа к ключам лицензии
    /// </summary>
    public class CachedLicenseManager : ICachedLicenseManager
    {
        /// <summary>
        /// Интервал, с которым производится перезагрузка ключей
        /// </summary>
        private static readonly TimeSpan FirstRevalidationInterval = TimeSpan.FromHours(1);
        /// <summary>
        /// This is the period between later timer runs; the first run waits
        /// FirstRevalidationInterval.
        /// </summary>
        private static readonly TimeSpan RevalidationInterval      = TimeSpan.FromHours(1);
        /// <summary>
        /// Sentinel catalog count meaning unlimited, also exposed through FeatureUnlimitedConstant.
        /// </summary>
        private const           int      ulimitedPackCount         = 100000;

        /// <summary>
        /// Закешированные лицензионные ключи.
        /// </summary>
        private volatile EvaluatedServerLicense _evaluatedServerLicense;

        /// <summary>
        /// Синхронизирующий объект
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// И таймер
        /// </summary>
        private readonly Timer _refreshTimer;

        /// <summary>
        /// Наименование продукта
        /// </summary>
        private string _productId;

        /// <summary>
        /// Интерфейс вывода в лог
        /// </summary>
        private readonly IServerLogger _serverLogger;
        /// <summary>
        /// Kept so that each reload reads the key file path from the current settings, not the path
        /// seen at construction.
        /// </summary>
        private ISettingsManager _settingsService;
        private readonly ICachedLicenseKeyBuilder _cachedLicenseKeyBuilder;
        /// <summary>
        /// Receives the debug log lines and the license initialized and re-evaluated events.
        /// </summary>
        private readonly IEventBusPipe<CachedLicenseManager> _eventBusPipe;

        /// <summary>
        /// Ctor
        /// </summary>
        public CachedLicenseManager(
            ISettingsManager settingsService,
            IServerLogger serverLogger, ICachedLicenseKeyBuilder cachedLicenseKeyBuilder, IEventBusPipe<CachedLicenseManager> eventBusPipe)
        {
            _settingsService = settingsService;
            _serverLogger = serverLogger;
            _cachedLicenseKeyBuilder = cachedLicenseKeyBuilder;
            _eventBusPipe = eventBusPipe;
            _productId = settingsService.CurrentSettings.ProductId;
            // Evaluating an empty-path key up front means the field is never null, even before
            // InitAsync runs.
            var emptyServerLicense = CachedLicenseKey.NoLicenseKey("", settingsService.CurrentSettings.ProductId);
            _evaluatedServerLicense = EvaluateServerLicense(emptyServerLicense);
            // The first callback comes after one hour, then every hour; callbacks run on a
            // thread-pool thread, concurrently with other calls.
            _refreshTimer = new Timer(LicenseReEvaluationTimerHandler, null, FirstRevalidationInterval,
                RevalidationInterval);
        }

        /// <summary>
        /// Обработчик таймера для перезагрузки ключей
        /// </summary>
        private void LicenseReEvaluationTimerHandler(object state)
        {
            try
            {
                // This is the same lock ReloadLicenseKey takes, so the old and new values in each
                // event come from one uninterrupted swap.
                lock (_lock)
                {
                    _eventBusPipe.LogDebug("License key cache revalidation event triggered");
                    var oldEvaluatedServerLicense = _evaluatedServerLicense;
                    var oldCachedLicenseKey = _evaluatedServerLicense.LicenseKey;
                    // Re-evaluates the already cached key without reading the file again, so only
                    // the evaluation result can change.
                    var newEvaluatedServerLicense = EvaluateServerLicense(oldCachedLicenseKey);
                    // Assigned only after evaluation succeeds, so an evaluation that throws leaves
                    // the previous license in place.
                    _evaluatedServerLicense = newEvaluatedServerLicense;

                    _eventBusPipe.EnqueueEvent(new ServerLicenseReEvaluatedEvent(oldEvaluatedServerLicense, newEvaluatedServerLicense, LicenseReEvaluationReason.Revalidation));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed because an unhandled exception in a
                // System.Threading.Timer callback would end the process; the timer keeps firing.
                _serverLogger.LogException(ex, "RefreshTimerHandler (int) failed");
            }
        }

        /// <summary>
        /// Returns null for a blank setting, which LoadLicenseKey turns into a no-license key.
        /// </summary>
        private string GetKeyFilePathFormSettingsOrNull()
        {
            var keyFilePath = _settingsService.CurrentSettings.LicenseKeyFile;
            if (string.IsNullOrWhiteSpace(keyFilePath))
            {
                return null;
            }

            return keyFilePath.Trim();
        }

        /// <inheritdoc cref="ICachedLicenseManager.GetSignature"/>
        public string GetSignature()
        {
            try
            {
                // The signature is derived from this server's environment info; on failure the
                // caller gets a message text instead of an exception.
                return Signature.Generate(Morph.CSContracts.Util.LicensingUtil.GetServerEnvironmentInfo(_productId));
            }
            catch
            {
                return "Generating the server signature failed. Please, contact technical support.";
            }
        }

        /// <inheritdoc cref="ICachedLicenseManager.GetDebugInfo"/>
        public string GetDebugInfo()
        {
            try
            {
                // Reads the volatile field once, so the context comes from a single evaluation
                // even if a reload swaps it meanwhile.
                var licenseContext = _evaluatedServerLicense.LicenseKey.LicenseContext;
                

                var info = LicensingHelpers.GetLicenseKeyDebugInfo(licenseContext);
                return info;
            }
            catch (Exception)
            {
                return "Generating debug info failed. Please, contact technical support.";
            }
        }

        /// <inheritdoc cref="ICachedLicenseManager.CurrentLicenseStatus"/>
        public LicenseValidationResult CurrentLicenseStatus()
        {
            // Lock-free read; the volatile field ensures the most recently assigned evaluation is
            // seen.
            return _evaluatedServerLicense.LicenseValidationResult;
        }
        

        /// <inheritdoc cref="ICachedLicenseManager.GetEvaluatedServerLicense"/>
        public EvaluatedServerLicense GetEvaluatedServerLicense()
        {
            return _evaluatedServerLicense;
        }

        

        /// <summary>
        /// Перезагрузка ключа лицензии.
        /// </summary>
        public void ReloadLicenseKey()
        {
            lock (_lock)
            {
                // The path comes from current settings and the file is read from disk on every
                // call, so changed settings take effect here.
                var keyFilePath = GetKeyFilePathFormSettingsOrNull();
                var newLicenseKey = _cachedLicenseKeyBuilder.LoadLicenseKey(keyFilePath);
                var oldEvaluatedServerLicense = _evaluatedServerLicense;
                var newEvaluatedServerLicense = EvaluateServerLicense(newLicenseKey);
                _evaluatedServerLicense = newEvaluatedServerLicense;
                // The LicenseChanged reason distinguishes this event from the timer's Revalidation
                // events.
                _eventBusPipe.EnqueueEvent(new ServerLicenseReEvaluatedEvent(oldEvaluatedServerLicense, newEvaluatedServerLicense, LicenseReEvaluationReason.LicenseChanged));
            }
        }

        /// <summary>
        /// Resolves the license and returns evaluated result as <see cref="EvaluatedServerLicense"/>.
        /// Raises exceptions.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        private EvaluatedServerLicense EvaluateServerLicense(CachedLicenseKey cachedLicenseKey)
        {
            // Only a null key is rejected; a key with an empty path still goes through resolution.
            if (cachedLicenseKey == null)
            {
                throw new ArgumentNullException(nameof(cachedLicenseKey));
            }

            var licenseResult = LicensingModule.ResolveLicenseForServer(cachedLicenseKey.LicenseContext);

            var licenseContext = cachedLicenseKey.LicenseContext;
            // The resolver result has License and Error cases, and each is unpacked by casting to
            // its case type.
            if (licenseResult.IsLicense)
            {
                var licenseResultLicense = (LicenseResultForServer.License) licenseResult;
                var licenseDetails = licenseResultLicense.Item1;
                var ls = licenseResultLicense.Item2;
                var licenseInfo = LicensingHelpers.GetLicenseInfo(licenseDetails);

                // Arguments are passed by position to the ServerLicenseFeatureSet constructor. The
                // multi-spaces flag selects AnySpaceAllowed; otherwise only the default space is
                // allowed.
                var serverFeatureSet = new ServerLicenseFeatureSet(
                   ls.ExternalIdentityProvidersAllowed,
                   ls.MultiAccountsAllowed, 
                   ls.ExternalServerJournal,
                   ls.UnrestrictServerApiMethods, 
                   ls.DataCatalogAllowed,
                   ls.MultiSpacesAllowed
                        ? SpacesLicensingMode.AnySpaceAllowed
                        : SpacesLicensingMode.SingleDefaultSpaceOnly,
                   CalculateLicensedApiServersCount(
                       ls.ServerApiAllowed,
                       ls.UnrestrictServerApiSpaces),
                   CalculateLicensedCatalogSpacesCount(
                       ls.DataCatalogAllowed,
                       cachedLicenseKey),
                    ls.AdvancedTriggersAllowed,
                    ls.SftpServerAllowed
                    );
                

                // A valid license carries an empty error list.
                var licenseValidationResult = new LicenseValidationResult(true, licenseInfo, Array.Empty<string>(), serverFeatureSet);
                return new EvaluatedServerLicense(cachedLicenseKey, licenseResult, licenseValidationResult);
            }

            if (licenseResult.IsError)
            {
                var licenseResultError = (LicenseResultForServer.Error) licenseResult;
                var licenseResultErrorError = licenseResultError.Item;
                var errorMessage = LicensingHelpers.GetErrorMessage(licenseResultErrorError);
                var environmentInfo = licenseContext.EnvironmentInfo;
                var errorDetails = LicensingHelpers.GetErrorDetails(licenseResultErrorError, environmentInfo);
                // A failed result keeps the key and the raw result alongside a message and details
                // built with the server environment info.
                var licenseValidationResult = LicenseValidationResult.Fail(errorMessage, errorDetails);
                return new EvaluatedServerLicense(cachedLicenseKey, licenseResult, licenseValidationResult);
            }

            // Any other result case is unhandled here and reaches the caller as
            // NotSupportedException.
            throw new NotSupportedException();
        }

        
        private int CalculateLicensedCatalogSpacesCount(bool serverFeaturesDataCatalogAllowed, CachedLicenseKey cachedLicenseKey)
        {
            // The catalog feature itself brings one space, and each valid pack adds its capacity.
            // For packs of 5 and 10 the total is 1 + 5 + 10 = 16, while an unlimited pack sets the
            // sentinel 100000 and ends the loop.
            var totalCount = serverFeaturesDataCatalogAllowed ? 1 : 0;
            
            
            if (serverFeaturesDataCatalogAllowed)
            {
                _eventBusPipe.LogDebug("Catalog: Allowed (1)");
                // Packs are read from the license file details of the same key being evaluated,
                // and only valid packs count.
                var advSpaceLicensePackCollection = DynamicConsumerSpacesLicensesService.BuildAdvancedSpaceLicensePackCollection(LicenseDetailsBuilder.BuildLicenseFileDetails(cachedLicenseKey));
                var advSpaceLicensePacks = advSpaceLicensePackCollection.GetValidPacks();
                foreach (var advSpaceLicensePack in advSpaceLicensePacks)
                {
                    if (advSpaceLicensePack.IsUnlimited)
                    {
                        _eventBusPipe.LogDebug($"Catalog: Unlimited pack ({advSpaceLicensePack.PackName})");
                        // The sentinel replaces the running total rather than adding to it, so
                        // packs seen earlier do not push the value past the sentinel.
                        totalCount = ulimitedPackCount;
                        break;
                    }
                    else
                    {
                        _eventBusPipe.LogDebug($"Catalog: added {advSpaceLicensePack.TotalCapacity} licenses pack ({advSpaceLicensePack.PackName})");
                        totalCount += advSpaceLicensePack.TotalCapacity;
                    }
                }

                if (totalCount == ulimitedPackCount)
                {
                    _eventBusPipe.LogDebug("Catalog: total licenses Unlimited");
                }
                else
                {
                    _eventBusPipe.LogDebug($"Catalog: total licenses {totalCount}");
                }
            }
            else
            {
                _eventBusPipe.LogDebug("Catalog: Disallowed (0)");
            }
            
            return totalCount;
        }

        private int CalculateLicensedApiServersCount(bool serverFeaturesServerApiAllowed,
         bool serverFeaturesUnrestrictServerApiSpaces)
        {
            // The API server count is 0 without the feature, int.MaxValue when spaces are
            // unrestricted, and 1 otherwise.
            if (!serverFeaturesServerApiAllowed)
                return 0;
            
            if (serverFeaturesUnrestrictServerApiSpaces)
                return int.MaxValue;

            return 1;
        }
        
        /// <inheritdoc cref="ICachedLicenseManager.InitAsync"/>
        public Task InitAsync()
        {
            // Completes synchronously and does not take the lock used by ReloadLicenseKey and the
            // timer.
            var keyFilePath = GetKeyFilePathFormSettingsOrNull();
            var fromDisk = _cachedLicenseKeyBuilder.LoadLicenseKey(keyFilePath);
            _evaluatedServerLicense = EvaluateServerLicense(fromDisk);
            // The initialized event carries the loaded key rather than its evaluation.
            _eventBusPipe.EnqueueEvent(new ServerLicenseInitializedEvent(fromDisk));
            return Task.CompletedTask;
        }
        /// <inheritdoc cref="ICachedLicenseManager.GetLicenseHash"/>
        public string GetLicenseHash()
        {
            // The hash for logs comes from the context of the current evaluation's key.
            return LicensingHelpers.GetKeyFileHashForLogs(_evaluatedServerLicense.LicenseKey.LicenseContext);
        }

        /// <inheritdoc cref="ICachedLicenseManager.GetLicenseContent"/>
        public Stream GetLicenseContent()
        {
            // Content is null for no-license keys and for key files of 1,000,000 bytes or more,
            // and MemoryStream rejects a null buffer with ArgumentNullException.
            return new MemoryStream(_evaluatedServerLicense.LicenseKey.Content);
        }

        public int FeatureUnlimitedConstant => ulimitedPackCount;
    }
}
