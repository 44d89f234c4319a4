/*
 * Exports license assignments asynchronously as an array of Field values for one request.
 */
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DynamicLicensing;

public interface IDynamicLicensesAssignmentsReportService
{
    Task<Field[]> ExportAssignmentsAsync(ExportAssignmentsRequest request);
}
