using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Network;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The desktop's configuration (Global.Configuration): its settings, the server links, the licence mode and the
    /// placements of its windows. It is kept as TordaNix.config.xml in the desktop data folder under one Configuration
    /// element, the file the launcher also reads (Morph.Launcher.DesktopConfiguration: LicenseKeyPath,
    /// DataTypesMapFilePath, UseServerRepository, DataConnectorRepositoryFileName, ServerLinks); every other setting is
    /// an element named after its member, the settings classes write their own elements.
    /// </summary>
    internal sealed class DesktopConfiguration
    {
        #region Settings

        public string WorkingDirectory { get; set; } = string.Empty;

        public LicenseMode2 LicenseMode { get; set; } = LicenseMode2.NoKey;

        public string LicenseKeyFilePath { get; set; } = string.Empty;

        public string DataTypesMapFilePath { get; set; } = string.Empty;

        public bool UseServerRepository { get; set; }

        public string DataConnectorRepositoryFileName { get; set; } = string.Empty;

        public string ServerConnectorName { get; set; } = string.Empty;

        public string LastSharedDataConnectorName { get; set; } = string.Empty;

        public bool UseServerLinkInDialogs { get; set; }

        public ServerLinkCollection ServerLinks { get; set; } = new ServerLinkCollection();

        public SslManagerConfiguration SslManagerConfiguration { get; set; } = SslManagerConfiguration.Default;

        public AppMode AppMode { get; set; } = AppMode.WorkflowEditor;

        public WindowState MainWindowState { get; set; } = WindowState.Normal;

        public bool ShowSideBar { get; set; } = true;

        public bool ShowModuleBar { get; set; } = true;

        /// <summary>
        /// The side bar's column width as ConfigurationUtil.GridLengthToString writes it; empty for the default.
        /// </summary>
        public string SideBarWidth { get; set; } = string.Empty;

        public ColumnStatistic ColumnBarAggregationType { get; set; }

        public bool FirstScreenCompleted { get; set; }

        public bool ThirdPartyServicesConsentGiven { get; set; }

        public bool UseExtendedSearch { get; set; }

        /// <summary>
        /// The names of the one-time migrations already done (AutoSignInMigration adds its own).
        /// </summary>
        public List<string> Migrations { get; set; } = new List<string>();

        public DisplayOptions Preferences { get; set; } = new DisplayOptions();

        public CatalogConfiguration CatalogConfiguration { get; } = new CatalogConfiguration();

        public HomeScreenConfiguration HomeScreenConfiguration { get; } = new HomeScreenConfiguration();

        public WorkflowEditorConfiguration WorkflowEditorConfiguration { get; } = new WorkflowEditorConfiguration();

        public ModuleDiagramConfiguration ModuleDiagramConfiguration { get; } = new ModuleDiagramConfiguration();

        public ActionCatalogConfiguration ActionCatalog { get; } = new ActionCatalogConfiguration();

        /// <summary>
        /// The Find Actions window's recent searches. They last for the session: their conditions have no saved form.
        /// </summary>
        public Morph.CSContracts.FindActions.ActionSearchCollection RecentActionSearches { get; set; } = new Morph.CSContracts.FindActions.ActionSearchCollection();

        public Location ColorGradientDialogLocation { get; } = new Location();

        public SendSaveDialogConfiguration SendSaveDialogConfiguration { get; } = new SendSaveDialogConfiguration();

        public AddDataDialogConfiguration AddDataDialogConfiguration { get; } = new AddDataDialogConfiguration();

        public DatasetEditorWindowConfiguration DatasetEditorWindowConfiguration { get; } = new DatasetEditorWindowConfiguration();

        public ParametersDialogConfiguration ParametersDialogConfiguration { get; } = new ParametersDialogConfiguration();

        public DataConnectorsDialogConfiguration DataConnectorsDialogConfiguration { get; } = new DataConnectorsDialogConfiguration();

        public EmbeddedDataConnectorsDialogConfiguration EmbeddedDataConnectorsDialogConfiguration { get; } = new EmbeddedDataConnectorsDialogConfiguration();

        public FileManagerConfiguration FileManagerConfiguration { get; } = new FileManagerConfiguration();

        /// <summary>
        /// The user's own colours of the colour pickers (charts, reports).
        /// </summary>
        public ColorPalette CustomColors { get; } = new ColorPalette("CustomColors");

        public QuickTutorialConfiguration QuickTutorialConfiguration { get; } = new QuickTutorialConfiguration();

        /// <summary>
        /// The news feed setting (on or off) that the news settings dialog edits.
        /// </summary>
        public XmlPersistedOptions News { get; } = new XmlPersistedOptions("News");

        /// <summary>
        /// When and how the desktop last looked for updates (DesktopUpdateChecker).
        /// </summary>
        public UpdateSettings CheckUpdatesConfiguration { get; } = new UpdateSettings("CheckUpdatesConfiguration");

        public Morph.Configuration.Explorer.ExplorerConfiguration ExplorerConfiguration { get; } = new Morph.Configuration.Explorer.ExplorerConfiguration();

        /// <summary>
        /// The lists of the recent-items managers (Global.RecentProjectsManager ...), which read and write them by
        /// their property names; each is saved as an element of that name.
        /// </summary>
        public ListSetting RecentProjects { get; set; } = new ListSetting(nameof(RecentProjects));

        public ListSetting RecentRepositories { get; set; } = new ListSetting(nameof(RecentRepositories));

        public ListSetting RecentDataConnectors { get; set; } = new ListSetting(nameof(RecentDataConnectors));

        public ListSetting RecentQueries { get; set; } = new ListSetting(nameof(RecentQueries));

        public ListSetting FavoriteProjects { get; set; } = new ListSetting(nameof(FavoriteProjects));

        private IEnumerable<ListSetting> RecentLists()
        {
            yield return RecentProjects;
            yield return RecentRepositories;
            yield return RecentDataConnectors;
            yield return RecentQueries;
            yield return FavoriteProjects;
        }

        public DesktopConfiguration()
        {
            ExplorerConfiguration.InitializeWindowLocationsAndSizes();
        }

        #endregion

        #region Window placements

        public LocationAndSize MainWindowLocationAndSize { get; } = new LocationAndSize(1024, 768);
        public LocationAndSize TableMetadataDialogLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize ReceiveDatasetFromServerDialogLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize PublishProjectDialogLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize PublishDatasetDialogLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize OpenProjectFromServerDialogLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize OpenProjectFromServerSimpleDialogLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize LineageWindowLocationAndSize { get; } = new LocationAndSize(800, 600);
        public LocationAndSize FilterProfileColumnWindowLocationAndSize { get; } = new LocationAndSize(600, 500);
        public LocationAndSize UseDataConnectorDialogLocationAndSize { get; } = new LocationAndSize(600, 450);
        public LocationAndSize ThumbnailEditorDialogLocationAndSize { get; } = new LocationAndSize(600, 450);
        public LocationAndSize SqlExpressionDialogLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize SearchDatasetWindowLocationAndSize { get; } = new LocationAndSize(700, 500);
        public LocationAndSize RunProgressWindowLocationAndSize { get; } = new LocationAndSize(600, 400);
        public LocationAndSize ExceptionDialogLocationAndSize { get; } = new LocationAndSize(600, 400);
        public LocationAndSize ErrorsDialogLocationAndSize { get; } = new LocationAndSize(700, 450);
        public LocationAndSize CellProfilerWindowLocationAndSize { get; } = new LocationAndSize(500, 600);

        public Location PreferencesDialogLocation { get; } = new Location();
        public Location DocumentationDialogLocation { get; } = new Location();

        public MainWindowSettings CapabilitiesDialogConfiguration { get; } = new MainWindowSettings("CapabilitiesDialogConfiguration");
        public SecondaryWindowSettings SalesforceFieldSelectorDialogConfiguration { get; } = new SecondaryWindowSettings("SalesforceFieldSelectorDialogConfiguration");
        public ViewSettings2 SelectActionDialogConfiguration { get; } = new ViewSettings2("SelectActionDialogConfiguration");
        public LayoutSettings3 SuggestionsDialogConfiguration { get; } = new LayoutSettings3("SuggestionsDialogConfiguration");
        public AutoSaveSettings ExpressionDialogConfiguration { get; } = new AutoSaveSettings("ExpressionDialogConfiguration");
        public WindowLayoutSettings3 QueryWindowConfiguration { get; } = new WindowLayoutSettings3("QueryWindowConfiguration");
        /// <summary>The analysis panel of the work area: its height and splitter width, the chart and cross table dialog placements.</summary>
        public WindowLayoutSettings AnalysisViewConfiguration { get; } = new WindowLayoutSettings("AnalysisViewConfiguration");
        public LayoutSettings FindActionsWindowConfiguration { get; } = new LayoutSettings("FindActionsWindowConfiguration");
        public WindowSettings3 ParameterizedTextDialogConfiguration { get; } = new WindowSettings3("ParameterizedTextDialogConfiguration");

        /// <summary>
        /// The plain window placements by their element names (the member names).
        /// </summary>
        private IEnumerable<(string Name, LocationAndSize Value)> LocationsAndSizes()
        {
            yield return (nameof(MainWindowLocationAndSize), MainWindowLocationAndSize);
            yield return (nameof(TableMetadataDialogLocationAndSize), TableMetadataDialogLocationAndSize);
            yield return (nameof(ReceiveDatasetFromServerDialogLocationAndSize), ReceiveDatasetFromServerDialogLocationAndSize);
            yield return (nameof(PublishProjectDialogLocationAndSize), PublishProjectDialogLocationAndSize);
            yield return (nameof(PublishDatasetDialogLocationAndSize), PublishDatasetDialogLocationAndSize);
            yield return (nameof(OpenProjectFromServerDialogLocationAndSize), OpenProjectFromServerDialogLocationAndSize);
            yield return (nameof(OpenProjectFromServerSimpleDialogLocationAndSize), OpenProjectFromServerSimpleDialogLocationAndSize);
            yield return (nameof(LineageWindowLocationAndSize), LineageWindowLocationAndSize);
            yield return (nameof(FilterProfileColumnWindowLocationAndSize), FilterProfileColumnWindowLocationAndSize);
            yield return (nameof(UseDataConnectorDialogLocationAndSize), UseDataConnectorDialogLocationAndSize);
            yield return (nameof(ThumbnailEditorDialogLocationAndSize), ThumbnailEditorDialogLocationAndSize);
            yield return (nameof(SqlExpressionDialogLocationAndSize), SqlExpressionDialogLocationAndSize);
            yield return (nameof(SearchDatasetWindowLocationAndSize), SearchDatasetWindowLocationAndSize);
            yield return (nameof(RunProgressWindowLocationAndSize), RunProgressWindowLocationAndSize);
            yield return (nameof(ExceptionDialogLocationAndSize), ExceptionDialogLocationAndSize);
            yield return (nameof(ErrorsDialogLocationAndSize), ErrorsDialogLocationAndSize);
            yield return (nameof(CellProfilerWindowLocationAndSize), CellProfilerWindowLocationAndSize);
        }

        /// <summary>
        /// Puts the plain window placements back to the defaults a new configuration holds; the main window's only when
        /// asked (the preferences dialog resets the dialogs' placements).
        /// </summary>
        public void ResetWindowLocationsAndSizes(bool includeMainWindow)
        {
            var defaults = new DesktopConfiguration().LocationsAndSizes().ToDictionary(x => x.Name, x => x.Value);
            foreach (var (name, value) in LocationsAndSizes())
            {
                if (!includeMainWindow && name == nameof(MainWindowLocationAndSize))
                {
                    continue;
                }
                value.Left = defaults[name].Left;
                value.Top = defaults[name].Top;
                value.Width = defaults[name].Width;
                value.Height = defaults[name].Height;
            }
        }

        #endregion

        #region Read and save

        /// <summary>
        /// Reads the configuration element; what it lacks keeps its default.
        /// </summary>
        public void Read(XElement config)
        {
            WorkingDirectory = XmlUtil.GetXElementValue(config, "WorkingDirectory", string.Empty);
            LicenseMode = XmlUtil.GetXElementEnumValue(config, "LicenseMode", LicenseMode2.NoKey);
            LicenseKeyFilePath = XmlUtil.GetXElementValue(config, "LicenseKeyPath", string.Empty);
            DataTypesMapFilePath = XmlUtil.GetXElementValue(config, "DataTypesMapFilePath", string.Empty);
            UseServerRepository = XmlUtil.GetXElementBoolValue(config, "UseServerRepository", false);
            DataConnectorRepositoryFileName = XmlUtil.GetXElementValue(config, "DataConnectorRepositoryFileName", string.Empty);
            ServerConnectorName = XmlUtil.GetXElementValue(config, "ServerConnectorName", string.Empty);
            LastSharedDataConnectorName = XmlUtil.GetXElementValue(config, "LastSharedDataConnectorName", string.Empty);
            UseServerLinkInDialogs = XmlUtil.GetXElementBoolValue(config, "UseServerLinkInDialogs", false);
            AppMode = XmlUtil.GetXElementEnumValue(config, "AppMode", AppMode.WorkflowEditor);
            MainWindowState = XmlUtil.GetXElementEnumValue(config, "MainWindowState", WindowState.Normal);
            ShowSideBar = XmlUtil.GetXElementBoolValue(config, "ShowSideBar", true);
            ShowModuleBar = XmlUtil.GetXElementBoolValue(config, "ShowModuleBar", true);
            SideBarWidth = XmlUtil.GetXElementValue(config, "SideBarWidth", string.Empty);
            ColumnBarAggregationType = XmlUtil.GetXElementEnumValue(config, "ColumnBarAggregationType", default(ColumnStatistic));
            FirstScreenCompleted = XmlUtil.GetXElementBoolValue(config, "FirstScreenCompleted", false);
            ThirdPartyServicesConsentGiven = XmlUtil.GetXElementBoolValue(config, "ThirdPartyServicesConsentGiven", false);
            UseExtendedSearch = XmlUtil.GetXElementBoolValue(config, "UseExtendedSearch", false);

            XElement migrations = config.Element("Migrations");
            Migrations = migrations == null ? new List<string>() : migrations.Elements("Migration").Select(el => el.Value).ToList();

            // The launcher reads a single ServerLink element as the one selected link where no ServerLinks list stands.
            ServerLinks = new ServerLinkCollection();
            if (config.Element("ServerLinks") != null)
            {
                ServerLinks.Read(config.Element("ServerLinks"));
            }
            else if (config.Element("ServerLink") != null)
            {
                ServerLinks.Read(new XElement("ServerLinks", config.Element("ServerLink")));
            }

            SslManagerConfiguration = ReadSslManagerConfiguration(config.Element("SslManagerConfiguration"));

            Preferences.ReadFromXml(config);
            ExplorerConfiguration.Read(config);
            CatalogConfiguration.Read(config);
            HomeScreenConfiguration.Read(config);
            WorkflowEditorConfiguration.Read(config);
            ModuleDiagramConfiguration.Read(config);
            ActionCatalog.Read(config);
            ReadLocation(config, nameof(ColorGradientDialogLocation), ColorGradientDialogLocation);
            SendSaveDialogConfiguration.Read(config);
            AddDataDialogConfiguration.Read(config);
            DatasetEditorWindowConfiguration.Read(config);
            ParametersDialogConfiguration.Read(config);
            DataConnectorsDialogConfiguration.Read(config);
            EmbeddedDataConnectorsDialogConfiguration.ReadConfiguration(config);
            FileManagerConfiguration.Read(config);
            CustomColors.Read(config);
            QuickTutorialConfiguration.Read(config);
            if (config.Element(News.GetName()) != null)
            {
                News.ReadXml(config);
            }
            CheckUpdatesConfiguration.LoadSettings(config);
            foreach (ListSetting list in RecentLists())
            {
                list.Load(config);
            }

            foreach (var (name, value) in LocationsAndSizes())
            {
                XElement element = config.Element(name);
                if (element != null)
                {
                    value.Read(element);
                }
            }
            ReadLocation(config, nameof(PreferencesDialogLocation), PreferencesDialogLocation);
            ReadLocation(config, nameof(DocumentationDialogLocation), DocumentationDialogLocation);

            CapabilitiesDialogConfiguration.Load(config);
            SalesforceFieldSelectorDialogConfiguration.Load(config);
            SelectActionDialogConfiguration.Load(config);
            SuggestionsDialogConfiguration.LoadFromXml(config);
            ExpressionDialogConfiguration.LoadFromXml(config);
            QueryWindowConfiguration.LoadFromXml(config);
            AnalysisViewConfiguration.LoadFromXml(config);
            FindActionsWindowConfiguration.LoadFromXml(config);
            ParameterizedTextDialogConfiguration.Load(config);
        }

        /// <summary>
        /// Writes the configuration as one Configuration element.
        /// </summary>
        public XElement Save()
        {
            var config = new XElement("Configuration",
                new XElement("WorkingDirectory", WorkingDirectory ?? string.Empty),
                new XElement("LicenseMode", LicenseMode),
                new XElement("LicenseKeyPath", LicenseKeyFilePath ?? string.Empty),
                new XElement("DataTypesMapFilePath", DataTypesMapFilePath ?? string.Empty),
                new XElement("UseServerRepository", UseServerRepository),
                new XElement("DataConnectorRepositoryFileName", DataConnectorRepositoryFileName ?? string.Empty),
                new XElement("ServerConnectorName", ServerConnectorName ?? string.Empty),
                new XElement("LastSharedDataConnectorName", LastSharedDataConnectorName ?? string.Empty),
                new XElement("UseServerLinkInDialogs", UseServerLinkInDialogs),
                new XElement("AppMode", AppMode),
                new XElement("MainWindowState", MainWindowState),
                new XElement("ShowSideBar", ShowSideBar),
                new XElement("ShowModuleBar", ShowModuleBar),
                new XElement("SideBarWidth", SideBarWidth ?? string.Empty),
                new XElement("ColumnBarAggregationType", ColumnBarAggregationType),
                new XElement("FirstScreenCompleted", FirstScreenCompleted),
                new XElement("ThirdPartyServicesConsentGiven", ThirdPartyServicesConsentGiven),
                new XElement("UseExtendedSearch", UseExtendedSearch),
                new XElement("Migrations", Migrations.Select(name => new XElement("Migration", name))),
                ServerLinks.Save("ServerLinks"),
                SaveSslManagerConfiguration(SslManagerConfiguration));

            Preferences.WriteToXml(config);
            ExplorerConfiguration.Save(config);
            CatalogConfiguration.Save(config);
            HomeScreenConfiguration.Save(config);
            WorkflowEditorConfiguration.Save(config);
            ModuleDiagramConfiguration.Save(config);
            ActionCatalog.Save(config);
            config.Add(ColorGradientDialogLocation.Save(nameof(ColorGradientDialogLocation)));
            SendSaveDialogConfiguration.Save(config);
            AddDataDialogConfiguration.Save(config);
            DatasetEditorWindowConfiguration.Save(config);
            ParametersDialogConfiguration.Save(config);
            DataConnectorsDialogConfiguration.Save(config);
            EmbeddedDataConnectorsDialogConfiguration.SaveConfiguration(config);
            FileManagerConfiguration.Save(config);
            CustomColors.Save(config);
            QuickTutorialConfiguration.Save(config);
            News.WriteXml(config);
            CheckUpdatesConfiguration.SaveSettings(config);
            foreach (ListSetting list in RecentLists())
            {
                list.Save(config);
            }

            foreach (var (name, value) in LocationsAndSizes())
            {
                config.Add(value.Save(name));
            }
            config.Add(PreferencesDialogLocation.Save(nameof(PreferencesDialogLocation)));
            config.Add(DocumentationDialogLocation.Save(nameof(DocumentationDialogLocation)));

            CapabilitiesDialogConfiguration.Save(config);
            SalesforceFieldSelectorDialogConfiguration.Save(config);
            SelectActionDialogConfiguration.Save(config);
            SuggestionsDialogConfiguration.SaveToXml(config);
            ExpressionDialogConfiguration.SaveToXml(config);
            QueryWindowConfiguration.SaveToXml(config);
            AnalysisViewConfiguration.SaveToXml(config);
            FindActionsWindowConfiguration.SaveToXml(config);
            ParameterizedTextDialogConfiguration.Save(config);
            return config;
        }

        /// <summary>
        /// Reads the file; a missing file leaves the defaults.
        /// </summary>
        public void Read(string fileName)
        {
            if (File.Exists(fileName))
            {
                Read(XDocument.Load(fileName).Element("Configuration"));
            }
        }

        /// <summary>
        /// Writes the file through a temp file, so that a failed write leaves the old file whole.
        /// </summary>
        public void Save(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            string tempFile = fileName + ".tmp";
            new XDocument(Save()).Save(tempFile);
            File.Move(tempFile, fileName, true);
        }

        private static void ReadLocation(XElement config, string name, Location location)
        {
            XElement element = config.Element(name);
            if (element != null)
            {
                location.Read(element);
            }
        }

        /// <summary>
        /// The SSL settings: the older protocols allowed, the handling of invalid certificates and, for a whitelist, its
        /// host and fingerprint pairs.
        /// </summary>
        private static SslManagerConfiguration ReadSslManagerConfiguration(XElement element)
        {
            if (element == null)
            {
                return SslManagerConfiguration.Default;
            }
            var protocols = new SslProtocolsConfiguration
            {
                AllowSsl30 = XmlUtil.GetXAttributeBoolValue(element, "AllowSsl30", false),
                AllowTls10 = XmlUtil.GetXAttributeBoolValue(element, "AllowTls10", false),
                AllowTls11 = XmlUtil.GetXAttributeBoolValue(element, "AllowTls11", false),
            };
            var handling = XmlUtil.GetXAttributeEnumValue(element, "InvalidCertificateHandling", InvalidSslCertificateHandling.Forbid);
            var whitelist = element.Elements("Certificate")
                .Select(el => (XmlUtil.GetXAttributeValue(el, "Host", string.Empty), XmlUtil.GetXAttributeValue(el, "Fingerprint", string.Empty)))
                .ToList();
            return new SslManagerConfiguration(protocols, handling, whitelist);
        }

        private static XElement SaveSslManagerConfiguration(SslManagerConfiguration configuration)
        {
            var element = new XElement("SslManagerConfiguration",
                new XAttribute("AllowSsl30", configuration.SslProtocols.AllowSsl30),
                new XAttribute("AllowTls10", configuration.SslProtocols.AllowTls10),
                new XAttribute("AllowTls11", configuration.SslProtocols.AllowTls11),
                new XAttribute("InvalidCertificateHandling", configuration.InvalidCertificateHandling));
            if (configuration.CertificatesWhilelist != null)
            {
                foreach (var (host, fingerprint) in configuration.CertificatesWhilelist.Entries)
                {
                    element.Add(new XElement("Certificate", new XAttribute("Host", host), new XAttribute("Fingerprint", fingerprint)));
                }
            }
            return element;
        }

        #endregion
    }
}
