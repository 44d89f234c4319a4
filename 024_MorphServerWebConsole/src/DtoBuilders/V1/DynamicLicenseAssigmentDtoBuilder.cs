/*
 * Turns the dynamic-licensing models into V1 response DTOs: the whole list of license assignments,
 * and the results of changing, deleting and reverting assignments. Each entry point checks its
 * argument for null. It then runs every assignment through the single-assignment ToDto, which in
 * turn builds the status DTO through ToStatusDto and ToStatusDataDto. ToStatusDataDto picks one
 * status case by a fixed order of checks.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class DynamicLicenseAssigmentDtoBuilder
    {
        public static DynamicLicenseAssignmentsListDto ToDto(LicensesDashboard dynamicLicensesDashboard)
        {
            if (dynamicLicensesDashboard == null) throw new ArgumentNullException(nameof(dynamicLicensesDashboard));
            // Only the assignments of the dashboard's dynamic user licenses are mapped; the packs
            // and errors on the same dashboard are ignored here.
            return new DynamicLicenseAssignmentsListDto
            {
                Values = dynamicLicensesDashboard.DynamicUserLicenses.LicenseAssignments.Select(ToDto).ToArray()
            };
        }

        /// <summary>
        /// Each changed record goes through the matching ToDto overload, so the response lists the
        /// records in their updated form, in the same order.
        /// </summary>
        internal static ChangeAssignmentResponseDto ToDto(ChangeAssignmentResponse r)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            return new ChangeAssignmentResponseDto
            {
                Values = r.ChangedRecords.Select(ToDto).ToArray()
            };
        }

        /// <summary>
        /// Only the records that could not be removed are returned; an empty array means every
        /// requested deletion went through.
        /// </summary>
        internal static object ToDto(DeleteAssignmentResponse r)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            return new DeleteAssignmentResponseDto
            {
                NotRemovedRecords = r.NotRemovedRecords.Select(ToDto).ToArray()
            };
        }

        /// <summary>
        /// Copies the assignment's fields one for one, except Status, which is turned into a data
        /// part plus readable text, and LastUserActivity, which goes through AsNullable so the DTO
        /// carries a nullable value.
        /// </summary>
        public static DynamicLicenseAssignmentDto ToDto(DynamicUserLicenseAssignment dynamicUserLicenseAssignment)
        {
            if (dynamicUserLicenseAssignment == null) throw new ArgumentNullException(nameof(dynamicUserLicenseAssignment));
            return new DynamicLicenseAssignmentDto
            {
                Id = dynamicUserLicenseAssignment.Id,
                Status = ToStatusDto(dynamicUserLicenseAssignment),
                Tags = dynamicUserLicenseAssignment.Tags,
                PackName = dynamicUserLicenseAssignment.PackName,
                UserName = dynamicUserLicenseAssignment.UserName,
                LastUserActivity = dynamicUserLicenseAssignment.LastUserActivity.AsNullable(),
                UserFieldsRowVersion = dynamicUserLicenseAssignment.UserFieldsRowVersion
            };
        }

        /// <summary>
        /// Wraps the single restored assignment, mapped by the single-assignment ToDto, in the
        /// revert response.
        /// </summary>
        internal static RevertDeletionResponseDto ToDto(RevertQuarantineResponse revertQuarantineResponse)
        {
            if (revertQuarantineResponse == null) throw new ArgumentNullException(nameof(revertQuarantineResponse));
            return new RevertDeletionResponseDto
            {
                Value = ToDto(revertQuarantineResponse.Value)
            };
        }

        /// <summary>
        /// Pairs the structured status with the model's own readable text for the same assignment,
        /// so a client can branch on the data and show the text.
        /// </summary>
        public static DynamicLicenseAssignmentStatusDto ToStatusDto(DynamicUserLicenseAssignment dynamicUserLicenseAssignment)
        {
            var status = dynamicUserLicenseAssignment.Status;
            return new DynamicLicenseAssignmentStatusDto(ToStatusDataDto(status), dynamicUserLicenseAssignment.StatusAsReadableText());
        }

        /// <summary>
        /// The order of checks sets the priority: Expired wins over everything, then Quarantined,
        /// Oversubscribed, MissingPack, Unused and finally InUse. For example, a
        /// RemovedButQuarantined status whose IsExpired is true is reported as Expired, not
        /// Quarantined. A status that matches none of these cases throws NotSupportedException.
        /// </summary>
        static DynamicLicenseAssignmentStatusDataDto ToStatusDataDto(DynamicLicenseAssignmentStatus status)
        {
            if (status == null) throw new ArgumentNullException(nameof(status));

            switch (status)
            {
                case var _ when status.IsExpired:
                    return new DynamicLicenseAssignmentStatusDataDto.Expired();
                case DynamicLicenseAssignmentStatus.RemovedButQuarantined e:
                    return new DynamicLicenseAssignmentStatusDataDto.Quarantined(e.till);
                default:
                    break;
            }

            if (status.IsOversubscribed)
                return new DynamicLicenseAssignmentStatusDataDto.Oversubscribed();

            if (status.IsAnMissingPack)
                return new DynamicLicenseAssignmentStatusDataDto.MissingPack();

            if (status.IsUnused)
                return new DynamicLicenseAssignmentStatusDataDto.Unused();

            // The version is filled only when an application is set and is a Named application;
            // any other application type leaves the InUse version null.
            if (status is DynamicLicenseAssignmentStatus.InUse f)
            {
                string? version = null;
                if (!f.r.application.IsNone && f.r.application is UserApplicationType.Named namedApplication)
                {
                    version = namedApplication.version.ToString();
                }
                return new DynamicLicenseAssignmentStatusDataDto.InUse(version);
            }

            throw new NotSupportedException("not supported type of DynamicLicenseAssignmentStatus");
        }
    }
}
