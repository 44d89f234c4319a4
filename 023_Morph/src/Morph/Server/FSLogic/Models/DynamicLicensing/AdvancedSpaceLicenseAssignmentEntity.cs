using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    /// <summary>
    /// A stored advanced space licence assignment (a row of AdvancedSpaceLicenseAssignments: the
    /// columns of AdvancedSpaceLicenseAssignmentRow).
    /// </summary>
    [Serializable]
    public sealed class AdvancedSpaceLicenseAssignmentEntity
    {
        public AdvancedSpaceLicenseAssignmentEntity(Guid id, DateTime lastUpdated, Guid rowVersion, string spaceName, string packName,
            FSharpOption<DateTime> lastTokenIssueTime, FSharpOption<DateTime> lastActivity, string tags)
        {
            this.Id = id;
            this.LastUpdated = lastUpdated;
            this.RowVersion = rowVersion;
            this.SpaceName = spaceName;
            this.PackName = packName;
            this.LastTokenIssueTime = lastTokenIssueTime;
            this.LastActivity = lastActivity;
            this.Tags = tags;
        }

        public Guid Id { get; }
        public DateTime LastUpdated { get; }
        public Guid RowVersion { get; }
        public string SpaceName { get; }
        public string PackName { get; }
        public FSharpOption<DateTime> LastTokenIssueTime { get; }
        public FSharpOption<DateTime> LastActivity { get; }
        public string Tags { get; }
    }
}
