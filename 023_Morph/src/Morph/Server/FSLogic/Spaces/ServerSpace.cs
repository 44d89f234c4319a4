using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Spaces
{
    /// <summary>
    /// A space of the server: its settings, security, features, access modes, locations and
    /// notification recipients, kept in the space folder as its config file (space.config.xml).
    /// </summary>
    public sealed class ServerSpace : IServerSpace
    {
        /// <summary>The config version the space file is written in (the newest the conversions reach).</summary>
        internal static int _spaceConfigVersion = 6;

        private readonly ICryptor _cryptor;
        private FSharpOption<string> _description = FSharpOption<string>.None;
        private ServerSpaceSecurity _spaceSecurity = new ServerSpaceSecurity();
        private ServerSpaceSetting _spaceSettings = new ServerSpaceSetting(string.Empty, string.Empty, string.Empty);
        private ServerSpaceFeatures _spaceFeatures = new ServerSpaceFeatures();
        private ServerSpaceAccessConfig _spaceAccessConfig = new ServerSpaceAccessConfig(Array.Empty<SpaceAuthentication>());
        private string[] _emailRecipients = Array.Empty<string>();
        private NotificationsSuppression _notificationsSuppression = NotificationsSuppression.NoSuppression;
        private ServerCrossLinks _crossLinks = new ServerCrossLinks();

        public ServerSpace(string name, SpaceStorageConfiguration spaceStorageConfiguration, ICryptor cryptor)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));
            Name = name;
            SpaceStorageConfiguration = spaceStorageConfiguration ?? throw new ArgumentNullException(nameof(spaceStorageConfiguration));
            _cryptor = cryptor;
        }

#pragma warning disable CS0067 // nothing of the space logs yet; the jobs of the space log through their own events
        public event EventHandler<LogDataEventArgs> OnLogDataEvent;
#pragma warning restore CS0067

        public string Name { get; }

        public string NameNormalized => SpaceBaseHelper.NormalizeName(Name);

        public FSharpOption<string> Description => _description;

        public ServerSpaceSecurity SpaceSecurity => _spaceSecurity;

        /// <summary>The space folder: the spaces root folder and the space name.</summary>
        public string SpaceRootFolder => SpaceStorageConfiguration.FileSystem.Path.Combine(SpaceStorageConfiguration.RootFolder, Name);

        public SpaceStorageConfiguration SpaceStorageConfiguration { get; }

        /// <summary>The config file in the space folder.</summary>
        public string SpaceConfigFilePath => SpaceStorageConfiguration.FileSystem.Path.Combine(SpaceRootFolder, SpaceConfigFileName);

        public const string SpaceConfigFileName = "space.config.xml";

        public const string DefaultSpaceName = "Default";

        public bool IsDefaultSpace => SpaceBaseHelper.NormalizedNameEquals(Name, DefaultSpaceName);

        /// <summary>Every space but the default one can be deleted.</summary>
        public bool CanBeDeleted => !IsDefaultSpace;

        public ServerSpaceSetting SpaceSettings => _spaceSettings;
        public ServerSpaceFeatures SpaceFeatures => _spaceFeatures;
        public ServerSpaceAccessConfig SpaceAccessConfig => _spaceAccessConfig;
        public LocationsCollection Locations { get; } = new LocationsCollection();
        public string[] EmailRecipients => _emailRecipients;
        public NotificationsSuppression NotificationsSuppression => _notificationsSuppression;
        public ServerCrossLinks CrossLinks => _crossLinks;

        public void SetSpaceSecurity(ServerSpaceSecurity newSpaceSecurity) => _spaceSecurity = newSpaceSecurity ?? throw new ArgumentNullException(nameof(newSpaceSecurity));
        public void SetSpaceSettings(ServerSpaceSetting settings) => _spaceSettings = settings ?? throw new ArgumentNullException(nameof(settings));
        public void SetSpaceAccessConfig(ServerSpaceAccessConfig settings) => _spaceAccessConfig = settings ?? throw new ArgumentNullException(nameof(settings));
        public void SetSpaceFeatures(ServerSpaceFeatures settings) => _spaceFeatures = settings ?? throw new ArgumentNullException(nameof(settings));
        public void SetEmailRecipients(string[] recipients) => _emailRecipients = recipients ?? Array.Empty<string>();
        public void SetDescription(FSharpOption<string> description) => _description = description ?? FSharpOption<string>.None;
        public void SetNotificationsSuppression(NotificationsSuppression notificationsSuppression) => _notificationsSuppression = notificationsSuppression ?? throw new ArgumentNullException(nameof(notificationsSuppression));
        public void SetCrossLinks(ServerCrossLinks crossLinks) => _crossLinks = crossLinks ?? throw new ArgumentNullException(nameof(crossLinks));

        public XDocument XmlSerialize()
        {
            var locations = new XElement("Locations", new XAttribute("Restrictions", Locations.LocationsRestrictions.ToString()));
            var writer = new SpaceLocationLoading.LocationXmlWriter(locations);
            foreach (var location in Locations)
            {
                writer.Invoke(location);
            }

            var features = _spaceFeatures;
            var root = new XElement("Space",
                new XAttribute("Version", _spaceConfigVersion),
                new XElement("Description", _description == null ? string.Empty : _description.Value),
                new XElement("Settings",
                    new XElement("RepositoryFile", _spaceSettings.RepositoryFile ?? string.Empty),
                    new XElement("PublicFolder", _spaceSettings.PublicFolder ?? string.Empty),
                    new XElement("UploadsFolder", _spaceSettings.UploadsFolder ?? string.Empty)),
                new XElement("Security",
                    new XElement("RunAsAccount", _spaceSecurity.RunAsAccountRef.ToStringToken()),
                    new XElement("AllowUnsignedProjects", XmlConvert.ToString(_spaceSecurity.AllowUnsignedProjects)),
                    new XElement("DisableProgramsExecution", XmlConvert.ToString(_spaceSecurity.DisableProgramsExecution))),
                new XElement("Features",
                    FeatureXml("ApiServer", features.ApiServer.Switch, null),
                    FeatureXml("DataCatalog", features.DataCatalog.Switch, null),
                    FeatureXml("Tasks", features.Tasks.Switch, null),
                    FeatureXml("WebFiles", features.WebFiles.Switch, null),
                    FeatureXml("SftpServer", features.SftpServer.Switch, features.SftpServer.RootFolder),
                    FeatureXml("WebPages", features.WebPages.Switch, features.WebPages.RootFolder),
                    FeatureXml("WebAutomation", features.WebAutomation.Switch, null),
                    FeatureXml("Connectors", features.Connectors.Switch, null)),
                new XElement("Access",
                    new XElement("Configured", _spaceAccessConfig.Configured.Select(x => x.ToXml(_cryptor)))),
                locations,
                new XElement("EmailRecipients", _emailRecipients.Select(x => new XElement("Recipient", x))),
                new XElement("NotificationsSuppression", _notificationsSuppression.AsString()));
            return new XDocument(root);
        }

        private static XElement FeatureXml(string name, SpaceFeatureToggle toggle, FSharpOption<string> rootFolder)
        {
            var element = new XElement(name, new XAttribute("Enabled", XmlConvert.ToString(toggle.IsEnabled)));
            if (rootFolder != null)
            {
                element.Add(new XAttribute("RootFolder", rootFolder.Value));
            }

            return element;
        }

        /// <summary>
        /// Reads a space written by <see cref="XmlSerialize"/>; an element that is missing keeps
        /// the value a new space has.
        /// </summary>
        public static ServerSpace XmlDeserialize(string name, XDocument document, SpaceStorageConfiguration spaceStorageConfiguration,
            ICryptor cryptor, IServerSpaceAccessConfigReader accessConfigReader)
        {
            var root = document.Root ?? throw new Exception("The space config has no root element");
            var space = new ServerSpace(name, spaceStorageConfiguration, cryptor);

            var description = (string)root.Element("Description");
            space.SetDescription(string.IsNullOrEmpty(description) ? FSharpOption<string>.None : FSharpOption<string>.Some(description));

            var settings = root.Element("Settings");
            if (settings != null)
            {
                space.SetSpaceSettings(new ServerSpaceSetting((string)settings.Element("RepositoryFile") ?? string.Empty,
                    (string)settings.Element("PublicFolder") ?? string.Empty, (string)settings.Element("UploadsFolder") ?? string.Empty));
            }

            var security = root.Element("Security");
            if (security != null)
            {
                var spaceSecurity = new ServerSpaceSecurity();
                var runAsAccount = (string)security.Element("RunAsAccount");
                if (!string.IsNullOrEmpty(runAsAccount))
                {
                    spaceSecurity.SetRunAsAccountRef(RunAsAccountRef.FromStringToken(runAsAccount));
                }

                spaceSecurity.SetUnsignedProjectsAllowance((bool?)security.Element("AllowUnsignedProjects") ?? false);
                spaceSecurity.DisableProgramsExecution = (bool?)security.Element("DisableProgramsExecution") ?? false;
                space.SetSpaceSecurity(spaceSecurity);
            }

            var featuresXml = root.Element("Features");
            if (featuresXml != null)
            {
                var features = new ServerSpaceFeatures();
                features.SetApiServer(new ApiServerFeatureConfiguration(ReadToggle(featuresXml, "ApiServer")));
                features.SetDataCatalog(new DataCatalogFeatureConfiguration(ReadToggle(featuresXml, "DataCatalog")));
                features.SetTasks(new TasksFeatureConfiguration(ReadToggle(featuresXml, "Tasks")));
                features.SetWebFiles(new WebFilesFeatureConfiguration(ReadToggle(featuresXml, "WebFiles")));
                features.SetSftpServer(new SftpServerFeatureConfiguration(ReadToggle(featuresXml, "SftpServer"), ReadRootFolder(featuresXml, "SftpServer")));
                features.SetWebPages(new WebPagesFeatureConfiguration(ReadToggle(featuresXml, "WebPages"), ReadRootFolder(featuresXml, "WebPages")));
                features.SetWebAutomation(new WebAutomationFeatureConfiguration(ReadToggle(featuresXml, "WebAutomation")));
                features.SetConnectors(new ConnectorsFeatureConfiguration(ReadToggle(featuresXml, "Connectors")));
                space.SetSpaceFeatures(features);
            }

            space.SetSpaceAccessConfig(accessConfigReader.NewFromXml(name, root.Element("Access")));

            var locations = root.Element("Locations");
            if (locations != null)
            {
                var restrictions = (string)locations.Attribute("Restrictions");
                if (!string.IsNullOrEmpty(restrictions))
                {
                    space.Locations.LocationsRestrictions = (LocationsRestrictions)Enum.Parse(typeof(LocationsRestrictions), restrictions);
                }

                foreach (var location in locations.Elements("Location"))
                {
                    space.Locations.Add(SpaceLocationLoading.LocationParser.Instance.Invoke(location));
                }
            }

            space.SetEmailRecipients(root.Element("EmailRecipients")?.Elements("Recipient").Select(x => x.Value).ToArray());
            var suppression = (string)root.Element("NotificationsSuppression");
            if (!string.IsNullOrEmpty(suppression))
            {
                space.SetNotificationsSuppression(NotificationsSuppression.NewFromString(suppression));
            }

            return space;
        }

        private static SpaceFeatureToggle ReadToggle(XElement features, string name)
            => SpaceFeatureToggle.FromBool((bool?)features.Element(name)?.Attribute("Enabled") ?? false);

        private static FSharpOption<string> ReadRootFolder(XElement features, string name)
        {
            var rootFolder = (string)features.Element(name)?.Attribute("RootFolder");
            return rootFolder == null ? FSharpOption<string>.None : FSharpOption<string>.Some(rootFolder);
        }

        public HumanReadableDescription ToHumanReadable()
        {
            var description = new HumanReadableDescription()
                .Add($"Space '{Name}'")
                .Add($"Repository file '{_spaceSettings.RepositoryFile}'")
                .Add($"Public folder '{_spaceSettings.PublicFolder}'")
                .Add($"Uploads folder '{_spaceSettings.UploadsFolder}'")
                .Add($"Run as account '{_spaceSecurity.RunAsAccountRef}'")
                .Add($"Allow unsigned projects '{_spaceSecurity.AllowUnsignedProjects}'")
                .Add($"Disable programs execution '{_spaceSecurity.DisableProgramsExecution}'");
            foreach (var feature in FeaturesOf(_spaceFeatures))
            {
                foreach (var line in feature.ToHumanReadable().Content) description.Add(line);
            }

            return description;
        }

        public HumanReadableDescription FindChanged(ServerSpaceSetting serverSettings, ServerSpaceSecurity spaceSecurity, ServerSpaceFeatures spaceFeatures)
        {
            var description = new HumanReadableDescription();
            if (serverSettings.RepositoryFile != _spaceSettings.RepositoryFile) description.Add($"Repository file '{serverSettings.RepositoryFile}'");
            if (serverSettings.PublicFolder != _spaceSettings.PublicFolder) description.Add($"Public folder '{serverSettings.PublicFolder}'");
            if (serverSettings.UploadsFolder != _spaceSettings.UploadsFolder) description.Add($"Uploads folder '{serverSettings.UploadsFolder}'");
            if (spaceSecurity.RunAsAccountRef != _spaceSecurity.RunAsAccountRef) description.Add($"Run as account '{spaceSecurity.RunAsAccountRef}'");
            if (spaceSecurity.AllowUnsignedProjects != _spaceSecurity.AllowUnsignedProjects) description.Add($"Allow unsigned projects '{spaceSecurity.AllowUnsignedProjects}'");
            if (spaceSecurity.DisableProgramsExecution != _spaceSecurity.DisableProgramsExecution) description.Add($"Disable programs execution '{spaceSecurity.DisableProgramsExecution}'");
            foreach (var (changed, current) in FeaturesOf(spaceFeatures).Zip(FeaturesOf(_spaceFeatures)))
            {
                foreach (var line in changed.ToHumanReadable(current).Content) description.Add(line);
            }

            return description;
        }

        private static IEnumerable<FeatureConfigurationBase> FeaturesOf(ServerSpaceFeatures features) => new FeatureConfigurationBase[]
        {
            features.ApiServer, features.DataCatalog, features.Tasks, features.WebFiles, features.SftpServer, features.WebPages,
            features.WebAutomation, features.Connectors,
        };
    }
}
