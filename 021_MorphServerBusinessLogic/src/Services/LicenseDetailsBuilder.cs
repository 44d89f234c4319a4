/*
 * Builds the license details shown to clients from a cached license key. It resolves the
 * client-facing license representation, the license packs, the advanced-space packs and the
 * customer info from the key's license context. Null pack results become empty options. Any
 * exception during resolution yields LicenseFileDetails.Empty() rather than propagating. Only a
 * null key throws.
 */
using Morph.Engine.Licensing;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using System;

namespace Morph.Server.BusinessLogic.Services
{

    public static class LicenseDetailsBuilder
    {
        public static LicenseFileDetails BuildLicenseFileDetails(CachedLicenseKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            try
            {
                var externalLicenseRepresentation = LicensingModule.ResolveLicenseForClients(key.LicenseContext);
                var activePacks = LicensingModule.ResolveLicensePacks(key.LicenseContext);
                var advancedSpaces = LicensingModule.ResolveAdvancedSpacesPacks(key.LicenseContext);
                var customerInfo = LicensingHelpers.GetCustomerInfo(externalLicenseRepresentation);
                return LicenseFileDetails.FromKey(
                    key.KeyFilePath,
                    OptionExt.SomeIfNotNull(activePacks.ResultValue),
                    OptionExt.SomeIfNotNull(advancedSpaces.ResultValue),
                    customerInfo,
                    externalLicenseRepresentation);
            }
            catch (Exception)
            {
                return LicenseFileDetails.Empty();
            }

        }
    }
}
