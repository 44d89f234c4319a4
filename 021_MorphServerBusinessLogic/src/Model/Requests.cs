using System;
using System.Linq;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// Request to set new license: path to the file on the server physical machine
    /// </summary>
    public class SaveLicenseFilePathRequest
    {
        /// <summary>
        /// Path to license file on this machine
        /// </summary>
        public string LicenseFilePath { get; set; }
    }


    /// <summary>
    /// Request to save mail settings.
    /// Unfortunately, as Swagger specification don't expose web API request initiated from F#,
    /// we must create temporary POCO-type requests and mapping conventions to circumvene the issue.
    /// Whole architecture well require another big reorganization to address this gap. For now, temp fix.
    /// </summary>
    public class SaveMailSettingsRequest
    {
        /// <summary>
        /// Email provider config POCO
        /// </summary>
        public EmailProviderConfigBase ProviderConfig { get; }

        /// <summary>
        /// Optional common settings, may be null
        /// </summary>
        public FSharpOption<EmailSendingCommon> Common { get; }

        /// <summary>
        /// Basic ctor
        /// </summary>
        public SaveMailSettingsRequest(EmailProviderConfigBase emailProviderConfig, FSharpOption<EmailSendingCommon> common)
        {
            ProviderConfig = emailProviderConfig ?? throw new ArgumentNullException(nameof(emailProviderConfig));
            // A null FSharpOption is how F# represents None, so a null here means no common
            // settings.
            Common = common; // can be null
        }
    }

    /// <summary>
    /// Request to save server settings
    /// </summary>
    public class SaveServerSettingsRequest
    {
        public string LogsFolder { get; set; }
        public string ServerHost { get; set; }
        /// <summary>
        /// A null ServerPort means no port was supplied in the request.
        /// </summary>
        public int? ServerPort { get; set; }
        public bool IsSpacesListingEnabled { get; set; }

        [Obsolete("This functionality is not supported anymore.")]
        public OutgoingSslSettings OutgoingSslSettings { get; set; }
    }

    /// <summary>
    /// Request to save Active Directory data
    /// </summary>
    public class SaveActiveDirectorySettingsRequest
    {
        /// <summary>
        /// HasData tells whether the Server, UserLogin and Password fields carry settings for
        /// Active Directory.
        /// </summary>
        public bool HasData { get; set; }
        public string Server { get; set; }
        public string UserLogin { get; set; }
        public string Password { get; set; }
    }
}
