using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Сервис для получения информации о возможностях сервера
    /// </summary>
    public class ServerFeaturesService : IServerFeaturesService
    {
        private readonly ICachedLicenseManager _cachedLicenseManager;
        private readonly IIdPCredentialsManager _credentialsManager;

        /// <summary>
        /// Конструктор сервиса из зависимостей
        /// </summary>
        /// <param name="cachedLicenseManager"></param>
        /// <param name="credentialsManager"></param>
        public ServerFeaturesService(
            ICachedLicenseManager cachedLicenseManager,
            IIdPCredentialsManager credentialsManager)
        {
            _cachedLicenseManager = cachedLicenseManager;
            _credentialsManager = credentialsManager;
        }

        /// <summary>
        /// Включена ли возможность 'feature' на сервере?
        /// </summary>
        /// <param name="serverFeature">Возможность сервера</param>
        /// <returns>true, если возможность лицензирована и включена на сервере, false в противном случае</returns>
        public bool IsFeatureEnabled(ServerFeature serverFeature)
        {
            // Licensing is checked first, so an unlicensed feature is off even if its settings say
            // enabled, and an unknown feature throws before any other check.
            if (!IsFeatureLicensed(serverFeature))
            {
                return false;
            }

            // ActiveDirectory is the only feature with a runtime switch; it also needs ADSeamless
            // credentials that exist and are enabled.
            if (serverFeature == ServerFeature.ActiveDirectory)
            {
                var internalAdsCredentials = _credentialsManager.GetCredentials(WellKnownIdPId.ADSeamless);
                // Missing credentials count as disabled rather than as an error.
                var isEnabled = internalAdsCredentials?.IsEnabled ?? false;
                return isEnabled;
            }

            // Every other licensed feature is treated as enabled with no further setting.
            return true;
        }

        /// <summary>
        /// Лицензированный режим работы с Пространствами
        /// </summary>
        public SpacesLicensingMode SpacesLicensingMode 
            => _cachedLicenseManager.GetEvaluatedServerLicense().LicenseValidationResult.LicenseFeatures.SpacesLicensingMode;

        /// <summary>
        /// Лицензированное количество серверов API, доступных через балансировщик в SaaS-режиме 
        /// (int.MaxValue, если сервер развёрнут не в SaaS-режиме, или возможность недоступна по лицензии)
        /// </summary>
        public int LicensedApiServersCount 
            => _cachedLicenseManager.GetEvaluatedServerLicense().LicenseValidationResult.LicenseFeatures.LicensedAPIServersCount;

        /// <summary>
        /// Лицензированное количество Пространств в Каталоге в SaaS-режиме 
        /// (int.MaxValue, если сервер развёрнут не в SaaS-режиме, или возможность недоступна по лицензии)
        /// </summary>
        public int LicensedCatalogSpacesCount
            => _cachedLicenseManager.GetEvaluatedServerLicense().LicenseValidationResult.LicenseFeatures.LicensedCatalogSpacesCount;

        /// <summary>
        /// Специальная константа, которая обозначает бесконечное количество
        /// </summary>
        public int FeatureUnlimitedConstant => _cachedLicenseManager.FeatureUnlimitedConstant;

        /// <summary>
        /// Лицензирована ли возможность 'feature'?
        /// </summary>
        /// <param name="serverFeature">Возможность сервера</param>
        /// <returns>true, если возможность лицензирована, false в противном случае</returns>
        public bool IsFeatureLicensed(ServerFeature serverFeature)
        {
            // ActiveDirectory and ExternalIdentityProviders share the same licence flag, so licensing one always
            // licenses the other.
            var features = _cachedLicenseManager.GetEvaluatedServerLicense().LicenseValidationResult.LicenseFeatures;
            switch (serverFeature)
            {
                case ServerFeature.ActiveDirectory:
                    return features.AreExternalIdentityProvidersAllowed;
                case ServerFeature.RunAsAccounts:
                    return features.IsMultiAccountAllowed;
                case ServerFeature.ExternalServerJournal:
                    return features.IsExternalServerJournalAllowed;
                case ServerFeature.IsAnyApiServerHttpMethod:
                    return features.IsAnyApiServerHttpMethod;
                case ServerFeature.ExternalIdentityProviders:
                    return features.AreExternalIdentityProvidersAllowed;
                case ServerFeature.AreAdvancedTriggersAllowed:
                    return features.AreAdvancedTriggersAllowed;
                case ServerFeature.SftpServer:
                    return features.IsSftpServerAllowed;

                // New ServerFeature values must be added here, otherwise both IsFeatureLicensed
                // and IsFeatureEnabled throw NotSupportedException.
                default:
                    throw new NotSupportedException($"Feature '{serverFeature}' is not supported by features service");
            }
        }

        /// <summary>
        /// Получает параметры лицензии сервера и сервисов
        /// </summary>
        public ServerLicenseFeatureSet ServerLicenseFeatureSet
            => _cachedLicenseManager.GetEvaluatedServerLicense().LicenseValidationResult.LicenseFeatures;
    }
}
