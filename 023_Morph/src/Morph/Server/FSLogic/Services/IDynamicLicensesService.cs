/*
 * Contract for the server side of dynamic licensing: it loads or replaces the license file,
 * manages per-user assignments, hands out licenses and raises an event when the dashboard data
 * changes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.Services {
  public interface IDynamicLicensesService {
    Task ChangeLicenseAsync(LicenseFileDetails licenseFileDetails);
    Task InitAsync(LicenseFileDetails licenseFileDetails);
    /// <summary>
    /// Each mutating call returns an F# result whose error case holds the Exception for a failed
    /// request.
    /// </summary>
    Task<FSharpResult<DynamicLicenseAssignment, Exception>> AssignAsync(AddUserRequest request);
    Task<FSharpResult<DeleteAssignmentResponse, Exception>> DeleteAsync(DeleteAssignmentRequest request);
    Task<FSharpResult<RevertQuarantineResponse, Exception>> RevertQuarantineAsync(RevertQuarantineRequest request);
    Task<FSharpResult<ChangeAssignmentResponse, Exception>> ChangeAsync(ChangeAssignmentRequest request);
    Task<ListAssignmentsResponse> ListAssignmentsAsync(ListAssignmentsRequest request);
    /// <summary>
    /// Export yields an array of Field values, unlike listing, which returns a response object.
    /// </summary>
    Task<Field[]> ExportAssignmentsAsync(ExportAssignmentsRequest request);
    Task<FSharpResult<ObtainLicenseResponse, Exception>> ObtainLicenseAsync(ObtainLicenseRequest request);
    /// <summary>
    /// Checks another license file and returns a prevalidation result.
    /// </summary>
    Task<FSharpResult<LicensePrevalidationResult, Exception>> PrevalidateLicenseFileAsync(LicenseFileDetails anotherFile);
    event EventHandler<DashboardChangedEventArgs> Changed;
  }
}
