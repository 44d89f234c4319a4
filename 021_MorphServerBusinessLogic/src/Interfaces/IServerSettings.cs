using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// Read view of the server settings; the folders under the system root and the log folders
    /// are the calculated values of ServerSettings.
    /// </summary>
    public partial interface IServerSettings
    {
        string LogsFolder { get; }

        string LicenseKeyFile { get; }

        string SpacesRootFolder { get; }

        string ServerLogsFolder { get; }

        string ServerDebugLogsFolder { get; }

        string CatalogResultsFolder { get; }

        string UploadsFolder { get; }

        string QuarantineFolder { get; }

        int Port { get; }

        string ProductId { get; }

        bool IsSpacesListingEnabled { get; }

        bool UseSSL { get; }

        bool DisableNtlmAuthentication { get; }

        ServerNameSetting ServerNameSetting { get; }

        OutgoingSslSettings OutgoingSsl { get; }

        LoggingSettings LoggingSettings { get; }
    }
}
