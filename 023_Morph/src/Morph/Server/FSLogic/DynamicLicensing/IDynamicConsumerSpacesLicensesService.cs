/*
 * Contract for consumer-space license assignments. InitAsync takes the license file details, and
 * the other calls assign, delete, change, snapshot or obtain licenses. Each fallible call returns
 * an FSharpResult whose Error case holds an Exception, so callers must check for Ok before using
 * the value.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DynamicLicensing;

public interface IDynamicConsumerSpacesLicensesService
{
    Task InitAsync(LicenseFileDetails licenseFileDetails);

    Task<FSharpResult<ConsumerSpaceLicenseAssignment, System.Exception>> AssignAsync(AddConsumerSpaceRequest request);

    Task<FSharpResult<DeleteConsumerSpaceAssignmentResponse, System.Exception>> DeleteAsync(DeleteConsumerSpaceAssignmentRequest request);

    Task<FSharpResult<ChangeAdvancedSpaceAssignmentResponse, System.Exception>> ChangeAsync(ChangeConsumerSpaceAssignmentRequest request);

    Task<ConsumerSpacesLicensesSnapshot> GetSnapshotAsync();

    Task<FSharpResult<ObtainConsumerSpaceLicenseTicket, System.Exception>> ObtainLicenseAsync(ObtainConsumerSpaceLicenseRequest request);
}
