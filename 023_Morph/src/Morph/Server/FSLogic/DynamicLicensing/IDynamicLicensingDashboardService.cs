/*
 * Pre-validates another license file and builds a licenses dashboard. Only the pre-validation
 * wraps its outcome in an FSharpResult with an Exception on error.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DynamicLicensing;

public interface IDynamicLicensingDashboardService
{
    Task<FSharpResult<LicensePrevalidationResult, System.Exception>> PreValidateLicenseFileAsync(LicenseFileDetails anotherFile);

    Task<LicensesDashboard> GetLicensesDashboardAsync(ListAssignmentsRequest request);
}
