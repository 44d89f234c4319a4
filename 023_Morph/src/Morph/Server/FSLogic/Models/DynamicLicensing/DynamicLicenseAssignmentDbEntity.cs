using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    /// <summary>
    /// A stored dynamic licence assignment of a user (a row of DynamicLicenseAssignments), as the
    /// assignments repository maps it: the fields in the order its mapper passes them.
    /// </summary>
    [Serializable]
    public sealed class DynamicLicenseAssignmentDbEntity
    {
        public DynamicLicenseAssignmentDbEntity(Guid id, DateTime lastUpdated, Guid rowVersion, string userName, string packName, string tags,
            FSharpOption<DateTime> lastTokenIssueTime, FSharpOption<DateTime> lastUserActivity, FSharpOption<string> appVersion,
            FSharpOption<string> appName, FSharpOption<DateTime> lastIssuedTokenExpirationTime, TimeSpan tokenDuration,
            FSharpOption<DateTime> quarantinedOn)
        {
            this.Id = id;
            this.LastUpdated = lastUpdated;
            this.RowVersion = rowVersion;
            this.UserName = userName;
            this.PackName = packName;
            this.Tags = tags;
            this.LastTokenIssueTime = lastTokenIssueTime;
            this.LastUserActivity = lastUserActivity;
            this.AppVersion = appVersion;
            this.AppName = appName;
            this.LastIssuedTokenExpirationTime = lastIssuedTokenExpirationTime;
            this.TokenDuration = tokenDuration;
            this.QuarantinedOn = quarantinedOn;
        }

        public Guid Id { get; }
        public DateTime LastUpdated { get; }
        public Guid RowVersion { get; }
        public string UserName { get; }
        public string PackName { get; }
        public string Tags { get; }
        public FSharpOption<DateTime> LastTokenIssueTime { get; }
        public FSharpOption<DateTime> LastUserActivity { get; }
        public FSharpOption<string> AppVersion { get; }
        public FSharpOption<string> AppName { get; }
        public FSharpOption<DateTime> LastIssuedTokenExpirationTime { get; }
        public TimeSpan TokenDuration { get; }
        public FSharpOption<DateTime> QuarantinedOn { get; }
    }
}
