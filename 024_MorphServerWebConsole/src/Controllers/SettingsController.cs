/*
 * Exports dynamic-license assignments that match a query string as a downloadable CSV file. The
 * report service's result is written to a randomly named file in the system temp folder. That file
 * is handed to RemoveOnDownloadPhysicalFileResult for download. If the export throws, the temp
 * file is deleted and the exception is rethrown.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.DataDrivers.Text;
using Morph.Server.BusinessLogic;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Results;
using System;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers
{
  [ApiVersionNeutral]
  [AuthorizeAccessRoles(Policy = "AdminAccess")]
  public class SettingsController : WebController
  {
    public async Task<IActionResult> AssignedLicenses(
      [FromServices] IFileSystem fileSystem,
      [FromServices] IDynamicLicensesAssignmentsReportService assignmentsReportService,
      [FromQuery] string format,
      [FromQuery] string query,
      CancellationToken cancellationToken)
    {
      var assignments = await assignmentsReportService.ExportAssignmentsAsync(new ExportAssignmentsRequest(query));

      var headers = assignments;

      string tmpFile = CSContracts.Util.FileSystemUtil.GetRandomTempFileNameInFolder(fileSystem.Path.GetTempPath(), ".csv", true);
      try
      {
        DelimitedTextExportDriver.RunQuickExport(tmpFile, headers, cancellationToken);
        // On success the file is not deleted here, because the result still has to stream it, and
        // the download name is always assignments.csv.
        return new RemoveOnDownloadPhysicalFileResult(tmpFile, "text/csv") { FileDownloadName = "assignments.csv" };
      }
      catch (Exception)
      {
        // Removes the partly written temp file so that failed exports do not leave files behind.
        fileSystem.File.Delete(tmpFile);
        throw;
      }
    }
  }
}
