/*
 * Wraps one engine license result, together with its environment info, and answers the questions
 * the licensing UI asks about it. Instances come from the engine's LicensingService, either for
 * the current license or as a preview for a given configuration, or from CreateDefalut as a free
 * license. The queries pattern-match on the result's cases. Error and FallbackFreeLicense both
 * carry a LicenseError, so both count as errors, and only the License case carries license
 * details. Most text and data conversions are passed on to the engine's LicensingHelpers. Both
 * fields are set only in the constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Localization;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using LicenseError = Morph.Engine.Licensing.Types.LicenseError;
using Morph.FSContracts.LicensingTypes;

namespace Morph.Licensing {
// The global namespace LicensingHelpers (015 src/LicensingHelpers) would hide the class of that name, and so would the
// engine's internal LicensingService where the engine's internals are visible (the tests).
using LicensingHelpers = Morph.Engine.Licensing.LicensingHelpers;
using LicensingService = Morph.Engine.Licensing.LicensingService;
internal class LicenseInfo {
    private LicenseResultForClients _LicenseResult;
    private EnvironmentInfo _EnvironmentInfo;

    /// <summary>
    /// The engine returns the pair as (context, result), and this overload swaps them into the main
    /// constructor's order.
    /// </summary>
    public LicenseInfo((EnvironmentInfo context, LicenseResultForClients licenseResult) result)
        : this(result.licenseResult, result.context) { }

    public LicenseInfo(LicenseResultForClients licenseResult, EnvironmentInfo licenseContext) {
        if (licenseResult == null)
            throw new ArgumentNullException(nameof(licenseResult));
        if (licenseContext == null)
            throw new ArgumentNullException(nameof(licenseContext));

        _LicenseResult = licenseResult;
        _EnvironmentInfo = licenseContext;
    }

    public static async Task<LicenseInfo> ResolveCurrentLicenseInfoAsync(CancellationToken cancellationToken)
        => new(await LicensingService.GetInstance().ResolveCurrentLicenseInfoAsync(cancellationToken));

    public static async Task<LicenseInfo> PreviewLicenseInfoAsync(LicenseConfiguration configuration, CancellationToken cancellationToken)
        => new(await LicensingService.GetInstance().PreviewLicenseInfoAsync(configuration, cancellationToken));

    /// <summary>
    /// Builds a free-license result directly, with no call to the licensing service.
    /// </summary>
    public static LicenseInfo CreateDefalut(EnvironmentInfo environmentInfo)
        => new(LicenseResultForClients.FreeLicense(), environmentInfo);

    /// <summary>
    /// Error and FallbackFreeLicense both yield their LicenseError, and every other case yields
    /// null. This is why IsError, GetError and GetErrorMessage treat a fallback free license as an
    /// error.
    /// </summary>
    private LicenseError _GetLicenseError()
        => _LicenseResult switch
           {
               LicenseResultForClients.Error error => error.Item,
               LicenseResultForClients.FallbackFreeLicense freeLicense => freeLicense.Item,
               _ => null
           };

    public bool IsError()
        => _GetLicenseError() != null;

    /// <summary>
    /// The property pattern returns false when there is no error at all.
    /// </summary>
    public bool IsValidationError()
        => _GetLicenseError() is { IsLicenseValidationError: true };

    /// <summary>
    /// Callers should check IsError first, because a result with no error throws here.
    /// </summary>
    public Error GetError() {
        var error = _GetLicenseError();
        if (error == null)
            throw new InvalidOperationException(Localizer.Localize("No license error is available."));
        return LicensingHelpers.GetLicenseError(error, _EnvironmentInfo);
    }

    /// <summary>
    /// Unlike GetError, this returns an empty string when there is no error.
    /// </summary>
    public string GetErrorMessage() {
        var error = _GetLicenseError();
        return error != null
            ? LicensingHelpers.GetErrorMessage(error)
            : string.Empty;
    }

    public CustomerInfo GetCustomerInfo()
        => LicensingHelpers.GetCustomerInfo(_LicenseResult);

    public string GetLicenseDetails() {
        // Only the License case has details, and every other case gives an empty string.
        if (!_LicenseResult.IsLicense)
            return string.Empty;
        var license = (LicenseResultForClients.License)_LicenseResult;
        var details = license.Item.LicenseDetails;
        return LicensingHelpers.GetLicenseInfo(details);
    }

    public LicenseResultForInvoicing GetLicenseResultForInvoicing()
        => LicenseResultForInvoicing.Create(_LicenseResult);

    /// <summary>
    /// A fallback free license is free as well as an error, while the Error case is never free.
    /// </summary>
    public bool IsFreeVersion()
        => _LicenseResult switch
           {
               LicenseResultForClients.License license => license.Item.LicenseDetails.IsFree,
               LicenseResultForClients.FallbackFreeLicense => true,
               _ => false
           };

    public bool IsDemoLicense()
        => _LicenseResult is LicenseResultForClients.License { Item.IsDemoLicense: true };

    public DateTime? GetExpirationDate()
        => OptionModule.ToNullable(LicensingHelpers.GetExpirationDate(_LicenseResult));

    public string GetDescriptionForLogs()
        => LicensingHelpers.GetLicenseDescriptionForLogs(_LicenseResult);

    /// <summary>
    /// Professional is checked before Plus. Any non-License result, or a license that is neither,
    /// gives an empty string.
    /// </summary>
    public string GetVersionName() {
        if (_LicenseResult is not LicenseResultForClients.License license)
            return string.Empty;
        var details = license.Item.LicenseDetails;
        if (details.IsProfessional)
            return "Professional";
        if (details.IsPlus)
            return "Plus";
        return string.Empty;
    }
}
}
