using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Google Drive connector (also used for Google Sheets). Access is read-only unless FullAccess
    /// is set; uploads, deletes and sheet exports need full access. With UseSharedDrive the shared
    /// drive SharedDriveName is the default partition, otherwise My Drive is.
    /// </summary>
    [DisplayName(ClassName)]
    [DataConnectorClass(ClassName, "Google Drive connector", CategoryName, true)]
    [System(KnownSystem.GoogleDrive)]
    public class GoogleDriveDataConnector : GoogleDataConnectorBase, IHasDefaultPartition, IHasAuthVersion
    {
        public const string ClassName = "Google Drive";
        public const string CategoryName = "Google";
        public const string MyDriveDisplayName = "My Drive";
        public const string FolderDataTypeDescription = "Google Drive folder";

        /// <summary>
        /// Google Sheets allows 60 read requests per minute and user.
        /// </summary>
        public const int SheetsRateLimit = 60;
        public const int SheetsRateLimitingPeriod = 60000;

        private const string FullAccessScope = "https://www.googleapis.com/auth/drive";
        private const string ReadOnlyScope = "https://www.googleapis.com/auth/drive.readonly";
        private const string SheetsScope = "https://www.googleapis.com/auth/spreadsheets";
        private const string SheetsReadOnlyScope = "https://www.googleapis.com/auth/spreadsheets.readonly";

        private bool fullAccess;
        private bool useSharedDrive;
        private string sharedDriveName = string.Empty;

        public bool FullAccess
        {
            get => fullAccess;
            set => fullAccess = value;
        }

        public bool UseSharedDrive
        {
            get => useSharedDrive;
            set => useSharedDrive = value;
        }

        public string SharedDriveName
        {
            get => sharedDriveName;
            set => sharedDriveName = value ?? string.Empty;
        }

        /// <summary>
        /// The shared drive's name, or the empty string for My Drive.
        /// </summary>
        public string DefaultPartition => UseSharedDrive ? SharedDriveName : string.Empty;

        public string DefaultPartitionDisplayName => UseSharedDrive ? SharedDriveName : MyDriveDisplayName;

        /// <summary>
        /// The Drive throttle starts without a quota; the Sheets one allows SheetsRateLimit calls per
        /// SheetsRateLimitingPeriod milliseconds. Each is created on first use and shared.
        /// </summary>
        public Lazy<IThrottle> Throttle { get; } = new Lazy<IThrottle>(() => new SimpleThrottle());

        public Lazy<IThrottle> SheetsThrottle { get; } = new Lazy<IThrottle>(() => new ThrottleTimeSpan(SheetsRateLimit, SheetsRateLimitingPeriod));

        /// <summary>
        /// The scopes asked for when access is granted: Drive and Sheets, read-only or full.
        /// </summary>
        public string[] Scopes => FullAccess
            ? new[] { FullAccessScope, SheetsScope }
            : new[] { ReadOnlyScope, SheetsReadOnlyScope };

        /// <summary>
        /// Stops a command that changes files when the connector was set up for reading only.
        /// </summary>
        public void EnsureFullAccess()
        {
            if (!FullAccess)
            {
                throw new InvalidOperationException($"The Google Drive connector \"{Name}\" has read-only access. Enable full access in the connector and authorize it again.");
            }
        }

        public Task RequestAccessAsync(CancellationToken cancellationToken)
            => _RequestAccessAsync(Scopes, cancellationToken);

        public Task<global::Google.Apis.Auth.OAuth2.UserCredential> ResolveCredentialsAsync(CancellationToken cancellationToken)
            => _ResolveCredentialsAsync(Scopes, cancellationToken);

        public Task TestAsync(CancellationToken cancellationToken)
            => _TestAsync(Scopes, cancellationToken);

        public override void Read(XElement data)
        {
            base.Read(data);

            FullAccess = XmlUtil.GetXAttributeBoolValue(data, "FullAccess", false);
            UseSharedDrive = XmlUtil.GetXAttributeBoolValue(data, "UseSharedDrive", false);
            SharedDriveName = XmlUtil.GetXAttributeValue(data, "SharedDriveName", true, false);
        }

        public override XElement Save(string name)
        {
            var xml = base.Save(name);

            xml.Add(XmlUtil.CreateAttribute("FullAccess", FullAccess));
            xml.Add(XmlUtil.CreateAttribute("UseSharedDrive", UseSharedDrive));
            XmlUtil.AddStringAttributeIfNotEmpty(xml, "SharedDriveName", SharedDriveName);

            return xml;
        }

        public override DataConnectorBase Clone()
        {
            var clone = Clone<GoogleDriveDataConnector>();
            clone.FullAccess = FullAccess;
            clone.UseSharedDrive = UseSharedDrive;
            clone.SharedDriveName = SharedDriveName;

            return clone;
        }

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            table.AddRow("Property", "Value");
            table.AddRow("Authorized", ContractsUtil.BoolToYesNo(WasAuthorized));
            table.AddRow("Full access", ContractsUtil.BoolToYesNo(FullAccess));
            table.AddRow("Drive", DefaultPartitionDisplayName);
            table.AddRow("Use custom OAuth app", ContractsUtil.BoolToYesNo(UseCustomOAuthApp));
            if (UseCustomOAuthApp)
            {
                table.AddRow("Client ID", ClientId);
            }
        }
    }
}
