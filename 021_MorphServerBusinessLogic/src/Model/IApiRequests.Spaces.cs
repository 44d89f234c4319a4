/*
 * Request models for space operations: creating a space, saving its configuration, access rules,
 * locations and general settings, and pointing it at a repository file. The mutable request
 * classes start with empty-string or empty-list defaults, so a caller fills in only what it needs.
 * The constructor-based classes are immutable and throw ArgumentNullException for their required
 * arguments. SpaceRepositoryFileSource is a small case hierarchy, FromSpace or New, that a caller
 * pattern-matches to decide where a new space's repository comes from.
 */
namespace Morph.Server.BusinessLogic.Model
{
	using System;
	using System.Collections.Generic;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Models.Spaces;

    public class SpaceCreateRequest
    {
        public string SpaceName { get; set; } = string.Empty;
        public string PublicFolder { get; set; } = string.Empty;
        public string UploadsFolder { get; set; } = string.Empty;
        /// <summary>
        /// Unless replaced, a create request uses the FromSpace case with the space name "default"
        /// and RepositoryEncryptionConfig.None.
        /// </summary>
        public SpaceRepositoryFileSource SpaceRepositoryFileSource { get; set; } = new SpaceRepositoryFileSource.FromSpace("default", RepositoryEncryptionConfig.None);
        public RunAsAccountRef RunAsAccountRef { get; set; } = RunAsAccountRef.Default;
    }

    /// <summary>
    /// The protected constructor stops the base from being created directly; the nested sealed
    /// FromSpace and New classes are the cases defined here, each carrying its own
    /// RepositoryEncryptionConfig.
    /// </summary>
    public abstract class SpaceRepositoryFileSource
    {
        protected SpaceRepositoryFileSource()
        {
        }

        public sealed class FromSpace : SpaceRepositoryFileSource
        {
            /// <summary>
            /// Both arguments are required and null throws ArgumentNullException, so a constructed
            /// FromSpace never holds a null name or encryption config.
            /// </summary>
            public FromSpace(string spaceName, RepositoryEncryptionConfig repositoryEncryptionConfig)
            {
                SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
                RepositoryEncryptionConfig = repositoryEncryptionConfig ?? throw new ArgumentNullException(nameof(repositoryEncryptionConfig));
            }

            public string SpaceName { get; }
            public RepositoryEncryptionConfig RepositoryEncryptionConfig { get; }
        }

        public sealed class New : SpaceRepositoryFileSource
        {
            /// <summary>
            /// As with FromSpace, both arguments are required; an empty password string is accepted
            /// and only null is rejected.
            /// </summary>
            public New(string writePassword, RepositoryEncryptionConfig repositoryEncryptionConfig)
            {
                WritePassword = writePassword ?? throw new ArgumentNullException(nameof(writePassword));
                RepositoryEncryptionConfig = repositoryEncryptionConfig ?? throw new ArgumentNullException(nameof(repositoryEncryptionConfig));
            }

            public string WritePassword { get; }
            public RepositoryEncryptionConfig RepositoryEncryptionConfig { get; }
        }
    }

	public class SpaceSaveConfigurationRequest
    {
        /// <summary>
        /// Only spaceName and featuresConfiguration are null-checked; the two F# options are stored
        /// as given, and since FSharpOption None is null in C#, None passes through unchanged.
        /// </summary>
        public SpaceSaveConfigurationRequest(string spaceName, FSharpOption<RunAsAccountRef> runAsAccountRef, FSharpOption<string> description,
            ServerSpaceFeatures featuresConfiguration)
        {
            SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            RunAsAccountRef = runAsAccountRef;
            Description = description;
            ServerSpaceFeatures = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        }

        public string SpaceName { get; }
        public FSharpOption<RunAsAccountRef> RunAsAccountRef { get; }
        public FSharpOption<string> Description { get; }
        public ServerSpaceFeatures ServerSpaceFeatures { get; }
    }

    public class SpaceSaveAccessConfigRequest
    {
        public string SpaceName { get; set; } = string.Empty;
        public bool AllowAnonymousAccess { get; set; }
        public bool AllowPwdProtectedAccess { get; set; }
        /// <summary>
        /// Nullable, unlike the other string in this request.
        /// </summary>
        public string? PwdProtectedPassword { get; set; }
    }

    public class SpaceSaveLocationsRequest
    {
        public string SpaceName { get; set; } = string.Empty;
        public List<LocationBase> Locations { get; set; } = new List<LocationBase>();
    }

    public class SpaceUpdateRepositoryRequest
    {
        public string SpaceName { get; set; } = string.Empty;
        public string RepositoryFilePath { get; set; } = string.Empty;
        /// <summary>
        /// Starts as None until a caller sets it.
        /// </summary>
        public FSharpOption<string> RepositoryReadPassword { get; set; } = FSharpOption<string>.None;
    }

    public class SpaceSaveGeneralRequest
    {
        /// <summary>
        /// Only spaceName is null-checked; the folders and emailRecipients are stored as passed and
        /// may be null.
        /// </summary>
        public SpaceSaveGeneralRequest(string spaceName, string publicFolder,
            string uploadsFolder, string[] emailRecipients, NotificationsSuppression notificationsSuppression,
            bool disableProgramsExecution, bool allowUnsignedProjects)
        {
            SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            PublicFolder = publicFolder;
            EmailRecipients = emailRecipients;
            UploadsFolder = uploadsFolder;
            NotificationsSuppression = notificationsSuppression;
            DisableProgramsExecution = disableProgramsExecution;
            AllowUnsignedProjects = allowUnsignedProjects;
        }

        /// <summary>
        /// Validation field. Not null.
        /// </summary>
        public string SpaceName { get; }

        public string PublicFolder { get; }

        /// <summary>
        /// The only property in this class with a public setter, so UploadsFolder can still change
        /// after construction.
        /// </summary>
        public string UploadsFolder { get; set; }

        public string[] EmailRecipients { get; }

        public NotificationsSuppression NotificationsSuppression { get; }

        public bool DisableProgramsExecution { get; }

        public bool AllowUnsignedProjects { get; }
    }
}
