/*
 * Declares a space's configuration: description, security, storage, settings, features, access,
 * locations, recipients, notification suppression and cross links. It adds a setter for each
 * mutable part, XML serialization and human-readable descriptions, on top of IHasOnLogEvent and
 * IServerSpaceLight. Storage configuration, root folder, locations and the default and deletable
 * flags have getters only.
 */
using System.Xml.Linq;

using Microsoft.FSharp.Core;

using Morph.Scheduler;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.Spaces;


namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents a Morph Space
    /// </summary>
    public interface IServerSpace : IHasOnLogEvent, IServerSpaceLight
    {
        FSharpOption<string> Description { get; }

        ServerSpaceSecurity SpaceSecurity { get; }

        string SpaceRootFolder { get; }

        SpaceStorageConfiguration SpaceStorageConfiguration { get; }

        bool IsDefaultSpace { get; }

        bool CanBeDeleted { get; }

        void SetSpaceSecurity(ServerSpaceSecurity newSpaceSecurity);

        XDocument XmlSerialize();

        ServerSpaceSetting SpaceSettings { get; }
        ServerSpaceFeatures SpaceFeatures { get; }
        ServerSpaceAccessConfig SpaceAccessConfig { get; }
        LocationsCollection Locations { get; }
        string[] EmailRecipients { get; }
        NotificationsSuppression NotificationsSuppression { get; }
        ServerCrossLinks CrossLinks { get; }

        void SetSpaceSettings(ServerSpaceSetting settings);
        void SetSpaceAccessConfig(ServerSpaceAccessConfig settings);
        void SetSpaceFeatures(ServerSpaceFeatures settings);
        void SetEmailRecipients(string[] recipients);
        void SetDescription(FSharpOption<string> description);

        void SetNotificationsSuppression(NotificationsSuppression notificationsSuppression);
        void SetCrossLinks(ServerCrossLinks crossLinks);

        HumanReadableDescription ToHumanReadable();
        /// <summary>
        /// Takes the same three parts that SpaceSettings, SpaceSecurity and SpaceFeatures expose
        /// and returns a HumanReadableDescription, the same type ToHumanReadable returns.
        /// </summary>
        HumanReadableDescription FindChanged(ServerSpaceSetting serverSettings, ServerSpaceSecurity spaceSecurity, ServerSpaceFeatures spaceFeatures);
    }
}
