/*
 * Builds a report of dynamic license assignments as an array of Field pairs.
 * ExportAssignmentsAsync reads licensed users from dynamicLicensesService, turns each license type
 * into text with dynamicLicenseTypeToString, and collapses repeated identities into one entry
 * each.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.FSLogic.Types;
using Morph.Server.FSLogic.Interfaces.Services;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts;

namespace Morph.Server.FSLogic.DynamicLicensing
{
    [Serializable]
    public class DynamicLicensesAssignmentsReportService : IDynamicLicensesAssignmentsReportService
    {
        internal FSharpFunc<string, Unit> logInfo;
        /// <summary>
        /// Must be assigned before ExportAssignmentsAsync runs, because it is dereferenced there
        /// without a check.
        /// </summary>
        internal IDynamicUserLicensesService dynamicLicensesService;

        public async Task<Field[]> ExportAssignmentsAsync(ExportAssignmentsRequest request)
        {
            // Each user yields a Field of identity name and a comment such as "Professional (5
            // licenses)". Grouping by Id then keeps only the first comment seen for a repeated
            // identity.
            var result = await (from item in dynamicLicensesService.GetLicensedUsers()
                                let type = dynamicLicenseTypeToString(item.Key.LicenseRequested)
                                let comment = type is null
                                                ? ""
                                                : $"{type} ({item.Key.LicensePackage.Amount} licenses)"
                                select new Field(item.Key.Identity.Name, comment) into out_field
                                group out_field by out_field.Id into g
                                select new Field(g.Key, g.First().Name))
                                .ToArrayAsync();
            return result;
        }

        /// <summary>
        /// Any value other than Professional or Viewer maps to "Unknown type".
        /// </summary>
        internal string dynamicLicenseTypeToString(DynamicLicenseType x) => x switch
        {
            _ when x == DynamicLicenseType.Professional => "Professional",
            _ when x == DynamicLicenseType.Viewer => "Viewer",
            _ => "Unknown type"
        };
    }
}
