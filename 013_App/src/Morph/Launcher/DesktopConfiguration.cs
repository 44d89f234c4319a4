/*
 * Reads the desktop launcher settings from an XML file in the desktop data folder whose root
 * element is Configuration. Read loads everything in one pass: the license key path, the data
 * types map (which it also registers with DataAccessorsFactory), the repository choice and the
 * server links. The narrower public readers reload the file and refresh only their own part, so
 * each call sees the file's current contents. Every public reader passes its exceptions to
 * Global.HandleException with a description of the operation. Properties already set before a
 * failure keep their values.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace Morph.Launcher
{
    /// <summary>
    /// Settings of the desktop launcher read from TordaNix.config.xml in the desktop data folder;
    /// every public read method reports its own errors and does not throw.
    /// </summary>
    internal class DesktopConfiguration
    {
        public string DataConnectorRepositoryFileName { get; set; } = string.Empty;
        public bool UseServerRepository { get; set; } = false;
        public string LicenseKeyFilePath{ get; set; } = string.Empty;
        public string DataTypesMapFilePath { get; set; } = string.Empty;
        public ServerLinkCollection ServerLinks { get; set; } = new ServerLinkCollection();

        /// <summary>
        /// The path is rebuilt from Global.DesktopDataPath on each access, so a changed data path
        /// takes effect on the next read.
        /// </summary>
        private string DesktopConfigFilePath => Path.Combine(Global.DesktopDataPath, "TordaNix.config.xml");

        public void Read()
        {
            try
            {
                XElement elConfig = XDocument.Load(DesktopConfigFilePath).Element("Configuration");

                LicenseKeyFilePath = elConfig.GetXElementValue("LicenseKeyPath", "");
                DataTypesMapFilePath = elConfig.GetXElementValue("DataTypesMapFilePath", "");

                var dataTypesMap = new DataTypesMap();
                // If loading or registering the map throws, the repository settings and server
                // links below are not read in this call.
                dataTypesMap.ReadFile(DataTypesMapFilePath, Global.DesktopExeFolderPath);
                DataAccessorsFactory.StoreDataTypesMap(dataTypesMap);
                
                ReadRepositorySettings(elConfig);
                ReadServerLinks(elConfig);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "read TordaNix Desktop configuration");
            }
        }

        public void ReadLicenseSettings()
        {
            try
            {
                XElement elConfig = XDocument.Load(DesktopConfigFilePath).Element("Configuration");

                LicenseKeyFilePath = elConfig.GetXElementValue("LicenseKeyPath", "");
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "read license settings from TordaNix Desktop configuration");
            }
        }

        public void ReadRepositorySettings()
        {
            try
            {
                XElement elConfig = XDocument.Load(DesktopConfigFilePath).Element("Configuration");

                ReadRepositorySettings(elConfig);
                // Server links are needed only when the repository lives on a server, so a
                // file-based setup skips them.
                if (this.UseServerRepository)
                    ReadServerLinks(elConfig);                
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "read repository settings from TordaNix Desktop configuration");
            }
        }

        private void ReadRepositorySettings(XElement elConfig)
        {

            UseServerRepository = elConfig.GetXElementBoolValue("UseServerRepository", false);
            DataConnectorRepositoryFileName = elConfig.GetXElementValue("DataConnectorRepositoryFileName", "");
        }

        public void ReadServerLinks()
        {
            try
            {
                XElement elConfig = XDocument.Load(DesktopConfigFilePath).Element("Configuration");

                ReadServerLinks(elConfig);               
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "read server links settings from TordaNix Desktop configuration");
            }
        }

        private void ReadServerLinks(XElement elConfig)
        {            
            // A ServerLinks element takes precedence. Only when it is absent is a lone ServerLink
            // element read, added to the collection and marked as the selected link.
            if (elConfig.Element("ServerLinks") != null)
            {
                ServerLinks.Read(elConfig.Element("ServerLinks"));
            }
            else if (elConfig.Element("ServerLink") != null)
            {
                var link = new ServerLink();
                link.Read(elConfig.Element("ServerLink"));
                link.IsSelected = true;
                ServerLinks.Add(link);
            }
        }
    }
}
