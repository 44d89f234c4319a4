/*
 * Request body for saving a space's general settings: folders, notification suppression, program
 * execution, email recipients and unsigned projects.
 */
using Morph.Server.Dto.Validators;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    // This type is instantiated using JSON serialization only'
    public sealed class SpaceSaveGeneralRequestDto
    {
        public string PublicFolder { get; set; } = string.Empty;

        public string UploadsFolder { get; set; } = string.Empty;

        public NotificationsSuppressionModeDto NotificationsSuppression { get; set; }

        public bool DisableProgramsExecution { get; set; }

        /// <summary>
        /// Defaults to an empty array, so an omitted recipients field results in no recipients
        /// rather than null.
        /// </summary>
        public string[] EmailRecipients { get; set; } = new string[] { };

        public bool AllowUnsignedProjects { get; set; }
    }
}
