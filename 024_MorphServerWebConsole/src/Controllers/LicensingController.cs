/*
 * Lets admins download dynamic licence assignments as CSV. The report service returns the fields
 * that match the query. The fields are written to a random .csv temp file, and that file is
 * returned as an "assignments.csv" download. The format parameter is never read.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Morph.DataDrivers.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Abstractions;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.DynamicLicensing.Implementation;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Results;

namespace Morph.Server.WebConsole.Controllers;

[AuthorizeAccessRoles(Policy = "AdminAccess")]
public class LicensingController : WebController
{
    public async Task<IActionResult> AssignedLicenses([FromServices] IFileSystem fileSystem ,[FromServices] IDynamicLicensesAssignmentsReportService assignmentsReportService, [FromQuery] string format, [FromQuery] string query, CancellationToken cancellationToken)
    {
        var fields = await assignmentsReportService.ExportAssignmentsAsync(new ExportAssignmentsRequest(query)).ConfigureAwait(false);

        // The final true argument and the ".csv" extension go to the helper. The name comes from
        // the file system's temp folder, so the same IFileSystem is used later to delete it.
        string fileName = FileSystemUtil.GetRandomTempFileNameInFolder(fileSystem.Path.GetTempPath(), ".csv", true);

        try
        {
            DelimitedTextExportDriver.RunQuickExport(fileName, fields, cancellationToken);
            return new RemoveOnDownloadPhysicalFileResult(fileName, "text/csv")
            {
                FileDownloadName = "assignments.csv"
            };
        }
        catch (Exception)
        {
            // The temp file is deleted only when the export or the result construction throws. On
            // success it is handed to the returned result. The rethrow keeps the original
            // exception.
            fileSystem.File.Delete(fileName);
            throw;
        }
    }
}
