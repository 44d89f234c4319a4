using System;

namespace Morph.WebHook.ApiModels
{
    public class DropboxTriggerConfigDto: WebHookConfigDto
    {
        public DropboxTriggerConfigDto()
        {
            // The Discriminator is set from the class name, so renaming the class changes the
            // serialized value.
            Discriminator = nameof(DropboxTriggerConfigDto);
        }

        /// <summary>
        /// Account ID of authorized Dropbox account
        /// </summary>
        public string AccountId { get; set; }
        
        /// <remarks>
        /// Use AuthorizedByDisplayName property instead (&lt;1.4.1.*)
        /// </remarks>
        [Obsolete("Use AuthorizedByDisplayName property instead (<1.4.1.*)", true)]
        public string AccountDisplayName
        {
            get => AuthorizedByDisplayName;
            set => AuthorizedByDisplayName = value;
        }

        /// <summary>
        /// Both tokens are sent as plain strings with the config.
        /// </summary>
        public string RefreshToken { get; set; }
        public string InitialAccessToken { get; set; }

        /// <summary>
        /// Path to a folder to track.
        /// </summary>
        public string Path { get; set; }
        
        /// <summary>
        /// Narrow down trigger messages to files with specific extensions only
        /// </summary>
        public string[] Extensions { get; set; }
        
        /// <summary>
        /// Extend integration to also monitor all files in inner folders of a tracked folder
        /// </summary>
        public bool IncludeSubfolders { get; set; }
        
        /// <remarks>
        /// Use AuthorizedByUserName property instead (&lt;1.4.1.*)
        /// </remarks>
        [Obsolete("Use AuthorizedByUserName property instead (<1.4.1.*)", true)]
        public string AccountEmail
        {
            get => AuthorizedByUserName;
            set => AuthorizedByUserName = value;
        }
    }
}
