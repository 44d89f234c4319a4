/*
 * Contract for per-user dynamic licenses. InitAsync takes the license file details, and the other
 * calls assign, delete, revert quarantine, change, snapshot, obtain or preview. Every fallible
 * call returns an FSharpResult whose Error case carries an Exception rather than a response.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DynamicLicensing;

public interface IDynamicUserLicensesService
{
    Task InitAsync(LicenseFileDetails licenseFileDetails);

    Task<FSharpResult<DynamicUserLicenseAssignment, System.Exception>> AssignAsync(AddUserRequest request);

    Task<FSharpResult<DeleteAssignmentResponse, System.Exception>> DeleteAsync(DeleteAssignmentRequest request);

    Task<FSharpResult<RevertQuarantineResponse, System.Exception>> RevertQuarantineAsync(RevertQuarantineRequest request);

    Task<FSharpResult<ChangeAssignmentResponse, System.Exception>> ChangeAsync(ChangeAssignmentRequest request);

    Task<DynamicLicensesSnapshot> DynamicLicensesSnapshotAsync();

    Task<FSharpResult<ObtainLicenseResponse, Exception>> ObtainLicenseAsync(ObtainLicenseRequest request);
    
    /// <summary>
    /// Takes the same ObtainLicenseRequest type as ObtainLicenseAsync but returns a
    /// PreviewLicenseResponse, so one request object can serve both calls.
    /// </summary>
    Task<FSharpResult<PreviewLicenseResponse, System.Exception>> PreviewLicenseAsync(ObtainLicenseRequest request);
}
