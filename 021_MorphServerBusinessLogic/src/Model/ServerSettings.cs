/*
 * Holds server-wide configuration and converts it to and from an XML document. ReadFromXml passes
 * the document through a shared conversion factory, builds an instance whose sections start as
 * defaults, and fills scalars and any sections that are present. It then calls
 * UpdateCalculableFields to derive folder paths from LogsFolder and the system folder root. ToXml
 * writes back only the persisted fields; the derived folders and the root itself are rebuilt from
 * the constructor argument. Clone round-trips through ToXml and ReadFromXml, and ToHumanReadable
 * describes either the full settings or only the values that changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Scheduler;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Model
{
    [Serializable]
    public class ServerSettings : IServerSettings, ICloneable, ISystemCoreSettings
    {
        /// <summary>
        /// One conversion factory is shared by all instances and applied to every document that
        /// ReadFromXml reads.
        /// </summary>
        private static readonly ServerSettingsConversionFactory ServerSettingsConversionFactory = 
            new ServerSettingsConversionFactory();

        /// <summary>
        /// ToXml does not write this value; ReadFromXml and Clone receive it separately, and
        /// UpdateCalculableFields derives the spaces, catalog, uploads and quarantine folders from
        /// it.
        /// </summary>
        private string systemFolderRoot;

		/// <summary>
		/// Every section starts as a fresh default object, so sections missing from the XML keep
		/// these defaults after ReadFromXml; the derived folder paths stay null until
		/// UpdateCalculableFields runs.
		/// </summary>
		public ServerSettings(string systemFolderRoot)
        {
            this.systemFolderRoot = systemFolderRoot;
            OutgoingSsl = OutgoingSslSettings.AllowAnything;
            LoggingSettings = new LoggingSettings();
            SslSettings = new SslSettings();
            MappedDriveSettings = new MappedDriveSettingCollection();
            RunAsAccountsConfigurations = new ExternalRunAsAccountSettingsCollection();
            EmailSendingSettings = new EmailSendingSettings();
            WebHookGatewayConfiguration = new WebHookGatewayConfiguration();
            ActionJournalConfiguration = new ActionJournalConfiguration();
            SftpServerConfiguration = new SftpServerConfiguration();
            ServerNameSetting = new ServerNameSetting();
            UserHomePageSettings = new UserHomePageSettings();
        }

		public string LogsFolder { get; set; }

		public string LicenseKeyFile { get; set; }

        public string SpacesRootFolder { get; set; }

        /// <summary>
        /// Derived from LogsFolder by UpdateCalculableFields and not persisted, like the other
        /// private-set folder paths below.
        /// </summary>
        public string ServerLogsFolder { get; private set; }

        public string ServerDebugLogsFolder { get; private set; }

        public string CatalogResultsFolder { get; private set; }

        public string UploadsFolder { get; private set; }

        public string QuarantineFolder { get; private set; }

		public int Port { get; set; }

        public string ProductId { get; set; }

        public bool IsSpacesListingEnabled { get; set; }

		public OutgoingSslSettings OutgoingSsl { get; set; }

		public LoggingSettings LoggingSettings { get; set; }

		public SslSettings SslSettings { get; private set; }

		public MappedDriveSettingCollection MappedDriveSettings { get; private set; }

        public ExternalRunAsAccountSettingsCollection RunAsAccountsConfigurations { get; private set; }

		public EmailSendingSettings EmailSendingSettings { get; private set; }

        public WebHookGatewayConfiguration WebHookGatewayConfiguration { get; set; }

        public ActionJournalConfiguration ActionJournalConfiguration { get; set; }

        public SftpServerConfiguration SftpServerConfiguration { get; set; }

        public ServerNameSetting ServerNameSetting { get; private set; }

        public UserHomePageSettings UserHomePageSettings { get; private set; }

        /// <summary>
        /// A read-only view of SslSettings.ForceSSL, not stored separately.
        /// </summary>
        public bool UseSSL
        {
            get { return SslSettings.ForceSSL; }
        }

        public bool DisableNtlmAuthentication { get; set; }

        // =======================

        public void UpdateCalculableFields()
        {
            // With LogsFolder "D:\Logs" on Windows, ServerLogsFolder becomes "D:\Logs\Server log"
            // and ServerDebugLogsFolder "D:\Logs\Debug log"; a blank LogsFolder leaves both at
            // their previous values, which are null on a new instance.
            if (!String.IsNullOrWhiteSpace(LogsFolder))
            {
                ServerLogsFolder = Path.Combine(LogsFolder, "Server log");
                ServerDebugLogsFolder = Path.Combine(LogsFolder, "Debug log");
            }

            // Unlike the folders below, this is assigned without a blank check, so each call
            // overwrites any value set through the public setter; root "D:\Morph" gives
            // "D:\Morph\Spaces".
            SpacesRootFolder = Path.Combine(systemFolderRoot, "Spaces");

            if (!String.IsNullOrWhiteSpace(systemFolderRoot))
            {
                // Path.Combine keeps the forward slash inside the second part, so root "D:\Morph"
                // gives "D:\Morph\Catalog/Results".
                CatalogResultsFolder = Path.Combine(systemFolderRoot, "Catalog/Results");
            }

            if (!String.IsNullOrWhiteSpace(systemFolderRoot))
            {
                UploadsFolder = Path.Combine(systemFolderRoot, "Uploads");
            }

            if (!String.IsNullOrWhiteSpace(systemFolderRoot))
            {
                QuarantineFolder = Path.Combine(systemFolderRoot, "Quarantine");
            }
        }

        /// <summary>
        /// Lists the main scalar values and folders, then joins the logging and SSL sections' own
        /// descriptions under headings.
        /// </summary>
        public HumanReadableDescription ToHumanReadable()
        {
            var descr = new HumanReadableDescription();

            descr.Add(String.Format("System folder: '{0}'", systemFolderRoot));
            descr.Add(String.Format("Logs folder: '{0}'", LogsFolder));
            descr.Add(String.Format("LicenseKeyFile: '{0}'", LicenseKeyFile));
            descr.Add(String.Format("SpacesRootFolder: '{0}'", SpacesRootFolder));
            descr.Add(String.Format("ServerLogsFolder: '{0}'", ServerLogsFolder));
            descr.Add(String.Format("CatalogResultsFolder: '{0}'", CatalogResultsFolder));
            descr.Add(String.Format("UploadsFolder: '{0}'", UploadsFolder));
            descr.Add(String.Format("Port: '{0}'", Port));
            descr.Add(String.Format("IsSpacesListingEnabled: {0}", IsSpacesListingEnabled));
            descr.Add(String.Format("DisableNtlmAuthentication: {0}", DisableNtlmAuthentication));
            descr.Join("Logging:", LoggingSettings.ToHumanReadable());
            descr.Join("SSL:", this.SslSettings.ToHumanReadable());

            return descr;
        }

        /// <summary>
        /// Adds a line only for fields whose value differs from prevSettings, showing the new
        /// value. For example, Port 80 before and 8080 now adds "Port: '8080'", and identical
        /// settings give an empty description. Strings compare by value, so null and empty count as
        /// different.
        /// </summary>
        public HumanReadableDescription ToHumanReadable(ServerSettings prevSettings)
        {
            if (prevSettings == null)
            {
                throw new ArgumentNullException(nameof(prevSettings));
            }

            var descr = new HumanReadableDescription();

            if (prevSettings.LogsFolder != LogsFolder) { descr.Add(String.Format("Logs folder: '{0}'", LogsFolder)); }
            if (prevSettings.LicenseKeyFile != LicenseKeyFile) { descr.Add(String.Format("LicenseKeyFile: '{0}'", LicenseKeyFile)); }
            if (prevSettings.SpacesRootFolder != SpacesRootFolder) { descr.Add(String.Format("SpacesRootFolder: '{0}'", SpacesRootFolder)); }
            if (prevSettings.ServerLogsFolder != ServerLogsFolder) { descr.Add(String.Format("ServerLogsFolder: '{0}'", ServerLogsFolder)); }
            if (prevSettings.CatalogResultsFolder != CatalogResultsFolder) { descr.Add(String.Format("CatalogResultsFolder: '{0}'", CatalogResultsFolder)); }
            if (prevSettings.UploadsFolder != UploadsFolder) { descr.Add(String.Format("UploadsFolder: '{0}'", UploadsFolder)); }
            if (prevSettings.QuarantineFolder != QuarantineFolder) { descr.Add(String.Format("QuarantineFolder: '{0}'", QuarantineFolder)); }
            if (prevSettings.Port != Port) { descr.Add(String.Format("Port: '{0}'", Port)); }
            if (prevSettings.IsSpacesListingEnabled != IsSpacesListingEnabled) { descr.Add(String.Format("IsSpacesListingEnabled: '{0}'", IsSpacesListingEnabled)); }

            return descr;
        }

        public XDocument ToXml()
        {
            // The Version attribute records DocumentVersion.ServerSettings; derived folder paths
            // are left out because ReadFromXml rebuilds them.
            var xdoc = new XDocument(new XDeclaration("1.0", "utf-8", null),
              new XElement("MorphServerSettings",
                  new XAttribute("Version", DocumentVersion.ServerSettings),
                  new XElement("LogsFolder", LogsFolder),
                  new XElement("LicenseKeyFile", LicenseKeyFile),
                  new XElement("Port", Port),
                  new XElement("ProductId", ProductId),
                  new XElement("IsSpacesListingEnabled", IsSpacesListingEnabled),
                  new XElement("DisableNtlmAuthentication", DisableNtlmAuthentication),
                  this.LoggingSettings.ToXml(),
                  this.SslSettings.ToXml(),
                  MappedDriveSettings.ToXml("DriveMappings"),
                  EmailSendingSettings.ToXml("EmailSending"),
                  RunAsAccountsConfigurations.ToXml("RunAsAccounts"),
                  WebHookGatewayConfiguration.ToXml("WebHookGateway"),
                  ActionJournalConfiguration.ToXml("ActionJournal"),
                  OutgoingSsl.ToXml("OutgoingSslConnections"),
                  SftpServerConfiguration.ToXml("SftpServer"),
                  UserHomePageSettings.ToXml("UserHomePage")
                  ));

            // ServerHost and ServerPort are written only when set, so a setting with neither reads
            // back as None for both.
            this.ServerNameSetting.ServerHost.MatchSome(serverHost =>
                xdoc.Root.Add(new XElement("ServerHost", serverHost)));

            this.ServerNameSetting.ServerPort.MatchSome(serverPort =>
                xdoc.Root.Add(new XElement("ServerPort", serverPort.ToString())));

            return xdoc;
        }

        /// <summary>
        /// Rejects null so the section reference that ToXml dereferences stays set;
        /// ServerNameSetting and UserHomePageSettings have private setters, so methods like this
        /// are their public replacement route.
        /// </summary>
        public void ReplaceServerNameSetting(ServerNameSetting serverNameSetting)
        {
            if (serverNameSetting == null)
            {
                throw new ArgumentNullException(nameof(serverNameSetting));
            }

            ServerNameSetting = serverNameSetting;
        }

        public void ReplaceUserHomePageSettings(UserHomePageSettings userHomePageSettings)
        {
            if (userHomePageSettings == null)
            {
                throw new ArgumentNullException(nameof(userHomePageSettings));
            }

            UserHomePageSettings = userHomePageSettings;
        }

        public void ReplaceOutgoingSslSettings(OutgoingSslSettings outgoingSslSettings)
        {
            if (outgoingSslSettings == null)
            {
                throw new ArgumentNullException(nameof(outgoingSslSettings));
            }

            OutgoingSsl = outgoingSslSettings;
        }

        // =======================

        public static ServerSettings ReadFromXml(XDocument xdoc, string systemFolderRoot)
        {
            // A null document throws ArgumentNullException.
            if (xdoc == null)
            {
                throw new ArgumentNullException(nameof(xdoc));
            }

            // The conversion factory runs before any element is read, so every read below sees its
            // output rather than the raw input.
            xdoc = ServerSettingsConversionFactory.Convert(xdoc);

            var settings = new ServerSettings(systemFolderRoot);

            var root = xdoc.Element("MorphServerSettings");

            // Missing scalar elements fall back to defaults: empty strings for the folders and
            // ProductId, 0 for Port, true for IsSpacesListingEnabled and false for
            // DisableNtlmAuthentication.
            settings.LogsFolder = XmlUtil.GetXElementValue(root, "LogsFolder", "");

            settings.LicenseKeyFile = XmlUtil.GetXElementValue(root, "LicenseKeyFile", "");
            settings.Port = XmlUtil.GetXElementIntValue(root, "Port", 0);
            settings.ProductId = XmlUtil.GetXElementValue(root, "ProductId", "");

            settings.IsSpacesListingEnabled = XmlUtil.GetXElementBoolValue(root, "IsSpacesListingEnabled", true);
            settings.DisableNtlmAuthentication = XmlUtil.GetXElementBoolValue(root, "DisableNtlmAuthentication", false);

            // A missing ServerHost reads as null and becomes None; a missing ServerPort becomes
            // None through the nullable int.
            settings.ServerNameSetting = new ServerNameSetting(XmlUtil.GetXElementValue(root, "ServerHost", null).SomeIfNotNull(),
                XmlUtil.GetXElementNullableIntValue(root, "ServerPort").SomeIfNotNullNullable());

            settings.LoggingSettings = LoggingSettings.ReadFromXml(root.Element("LoggingSettings"));
            // If the SslSettings element is absent, SslSettings.ReadFromXml receives null and
            // throws ArgumentNullException.
            settings.SslSettings = SslSettings.ReadFromXml(root.Element("SslSettings"));

            // The optional sections below are applied only when their element exists, and
            // otherwise the constructor defaults stay; for example, OutgoingSsl remains
            // AllowAnything. Drive mappings, email and run-as accounts fill the existing
            // collections, while the other sections are replaced by new objects.
            if (root.Element("DriveMappings") != null)
            {
                settings.MappedDriveSettings.FillFromXml(root.Element("DriveMappings"));
            }

            var emailSendingSettingsNode = root.Element("EmailSending");
            if (emailSendingSettingsNode != null)
            {
                settings.EmailSendingSettings.FillFromXml(emailSendingSettingsNode);
            }

            var runAsAccConf = root.Element("RunAsAccounts");
            if (runAsAccConf != null)
            {
               settings.RunAsAccountsConfigurations.FillFromXml(runAsAccConf);
            }

            var webHookConfiguration = root.Element("WebHookGateway");
            if (webHookConfiguration != null)
            {
                var whGth = WebHookGatewayConfiguration.NewFromXml(webHookConfiguration);
                settings.WebHookGatewayConfiguration = whGth;
            }

            var journalConfiguration = root.Element("ActionJournal");
            if (journalConfiguration != null)
            {
                var journalConf = ActionJournalConfiguration.NewFromXml(journalConfiguration);
                settings.ActionJournalConfiguration = journalConf;
            }

            var outgoingSslNode = root.Element("OutgoingSslConnections");
            if (outgoingSslNode != null)
            {
                settings.OutgoingSsl = OutgoingSslSettings.NewFromXml(outgoingSslNode);
            }

            var sftpServerNode = root.Element("SftpServer");
            if (sftpServerNode != null)
            {
                settings.SftpServerConfiguration = SftpServerConfiguration.NewFromXml(sftpServerNode);
            }

            var userHomePageNode = root.Element("UserHomePage");
            if (userHomePageNode != null)
            {
                settings.UserHomePageSettings = UserHomePageSettings.NewFromXml(userHomePageNode);
            }

            // Runs after all reads so the derived folders reflect the loaded LogsFolder and the
            // given systemFolderRoot.
            settings.UpdateCalculableFields();
            return settings;
        }

        // =======================

        public object Clone()
        {
            // Copies by writing to XML and reading back with the same systemFolderRoot, so only
            // what ToXml writes carries over; derived folders are recomputed, and a hand-set
            // SpacesRootFolder is replaced by the root's Spaces folder.
            return ReadFromXml(this.ToXml(), this.systemFolderRoot);
        }
    }
}
