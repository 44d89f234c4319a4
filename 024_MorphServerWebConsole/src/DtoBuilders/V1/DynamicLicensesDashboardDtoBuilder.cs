/*
 * Builds the V1 dynamic-licenses dashboard DTO from one LicensesDashboard. It combines the dynamic
 * user license packs, assignments, pack summaries and pack errors, the installed license details
 * and the advanced-space licenses, each mapped by its own builder. The caller's signature string
 * is attached to the result as given.
 */
using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class DynamicLicensesDashboardDtoBuilder
    {
        /// <summary>
        /// Only the model itself is checked for null; its parts are read directly, and a null
        /// advanced-spaces part is rejected in BuildAdvancedSpaceLicenses.
        /// </summary>
        public static DynamicLicensesDashboardDto ToDto(LicensesDashboard model, string signature)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));

            return new DynamicLicensesDashboardDto
            {
                LicensePacks = model.DynamicUserLicenses.LicensePacks.Select(LicensePackItemDtoBuilder.ToDto).ToArray(),
                AssignedLicenses = model.DynamicUserLicenses.LicenseAssignments.Select(DynamicLicenseAssigmentDtoBuilder.ToDto).ToArray(),
                LicensePacksSummary = model.DynamicUserLicenses.LicensePacksSummary.Select(LicensePackItemDtoBuilder.ToDto).ToArray(),
                LicensePackErrors = model.DynamicUserLicenses.LicensePackErrors.Select(LicensePackErrorDtoBuilder.ToDto).ToArray(),
                InstalledLicenseDetails = InstalledLicenseDetailsDtoBuilder.ToDto(model.LicenseDetails),
                ConsumerSpaceLicenses = BuildAdvancedSpaceLicenses(model.AdvancedSpaces),
                Signature = signature
            };
        }

        /// <summary>
        /// Advanced spaces are returned in the ConsumerSpaceLicenses slot. Their packs are mapped
        /// by a ToDto on the DTO type itself, not by a builder in this folder.
        /// </summary>
        static Server.Dto.V1.Admin.ConsumerSpaceLicenses.ConsumerSpaceLicensesDto BuildAdvancedSpaceLicenses(AdvancedSpacesPart modelAdvancedSpaces)
        {
            if (modelAdvancedSpaces == null) throw new ArgumentNullException(nameof(modelAdvancedSpaces));

            return new Server.Dto.V1.Admin.ConsumerSpaceLicenses.ConsumerSpaceLicensesDto
            {
                AssignedLicenses = modelAdvancedSpaces.LicenseAssignments.Select(ConsumerSpaceLicenseAssignmentDtoBuilder.ToDto).ToArray(),
                LicensePackErrors = modelAdvancedSpaces.LicensePackErrors.Select(LicensePackErrorDtoBuilder.ToDto).ToArray(),
                LicensePacks = modelAdvancedSpaces.LicensePacks.Select(ConsumerSpaceLicensePackItemMetricsDto.ToDto).ToArray()
            };
        }
    }
}
