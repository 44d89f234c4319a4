using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The send-and-save dialog's part of the desktop configuration: its placement and where it last saved to.
    /// </summary>
    internal sealed class SendSaveDialogConfiguration
    {
        private const string ElementName = "SendSaveDialogConfiguration";

        private readonly LocationAndSize instance = new LocationAndSize("SendSaveDialog", 600, 450);
        private ExecutionLevel location = ExecutionLevel.Sandbox;

        public LocationAndSize GetInstance() => instance;

        public ExecutionLevel GetLocation() => location;

        public void SetLocation(ExecutionLevel value) => location = value;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element != null)
            {
                instance.Read(element);
                location = XmlUtil.GetXElementEnumValue(element, "Location", ExecutionLevel.Sandbox);
            }
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName, new XElement("Location", location));
            instance.Save(element);
            config.Add(element);
        }
    }

    /// <summary>
    /// The add-data dialog's part of the desktop configuration: its placement and the way of adding data chosen last.
    /// </summary>
    internal sealed class AddDataDialogConfiguration
    {
        private const string ElementName = "AddDataDialogConfiguration";

        private readonly LocationAndSize sizeAndPosition = new LocationAndSize("AddDataDialog", 700, 500);
        private DataSourceKind creationMethod = DataSourceKind.ImportFile;

        public LocationAndSize GetSizeAndPosition() => sizeAndPosition;

        public DataSourceKind GetCreationMethod() => creationMethod;

        public void SetCreationMethod(DataSourceKind value) => creationMethod = value;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element != null)
            {
                sizeAndPosition.Read(element);
                creationMethod = XmlUtil.GetXElementEnumValue(element, "CreationMethod", DataSourceKind.ImportFile);
            }
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName, new XElement("CreationMethod", creationMethod));
            sizeAndPosition.Save(element);
            config.Add(element);
        }
    }

    /// <summary>
    /// The parameters dialog's part of the desktop configuration: its placement (GetId), whether it opens in the
    /// advanced mode, the width of its parameter list (a grid length as text) and the widths of the list's columns.
    /// </summary>
    internal sealed class ParametersDialogConfiguration
    {
        private const string ElementName = "ParametersDialogConfiguration";

        private readonly LocationAndSize id = new LocationAndSize("ParametersDialog", 800, 550);
        private readonly IntListConfiguration listViewColumns = new IntListConfiguration("ListViewColumns");
        private bool advancedMode;
        private string parameterListWidth = string.Empty;

        public LocationAndSize GetId() => id;

        public bool GetAdvancedMode() => advancedMode;

        public void SetAdvancedMode(bool value) => advancedMode = value;

        public string GetParameterListWidth() => parameterListWidth;

        public void SetParameterListWidth(string value) => parameterListWidth = value;

        public IntListConfiguration GetListViewColumns() => listViewColumns;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element != null)
            {
                id.Read(element);
                advancedMode = XmlUtil.GetXElementBoolValue(element, "AdvancedMode", false);
                parameterListWidth = XmlUtil.GetXElementValue(element, "ParameterListWidth", string.Empty);
                listViewColumns.Read(element);
            }
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName,
                new XElement("AdvancedMode", advancedMode),
                new XElement("ParameterListWidth", parameterListWidth ?? string.Empty));
            id.Save(element);
            listViewColumns.Save(element);
            config.Add(element);
        }
    }

    /// <summary>
    /// The shared data connectors dialog's part of the desktop configuration: its placement (GetValues) and the
    /// column widths of its connector list.
    /// </summary>
    internal sealed class DataConnectorsDialogConfiguration
    {
        private const string ElementName = "DataConnectorsDialogConfiguration";

        private readonly LocationAndSize values = new LocationAndSize("DataConnectorsDialog", 800, 550);

        public IntListConfiguration DataControlSettings { get; } = new IntListConfiguration("DataControlSettings");

        public LocationAndSize GetValues() => values;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element != null)
            {
                values.Read(element);
                DataControlSettings.Read(element);
            }
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName);
            values.Save(element);
            DataControlSettings.Save(element);
            config.Add(element);
        }
    }

    /// <summary>
    /// The embedded (project) data connectors dialog's part of the desktop configuration: the object is the
    /// dialog's placement itself (EmbeddedDataConnectorsDialog reads and saves its window through it) and holds the
    /// column widths of its connector list (GetDialogConfiguration), as DataConnectorsDialogConfiguration does for
    /// the shared connectors dialog.
    /// </summary>
    internal sealed class EmbeddedDataConnectorsDialogConfiguration : LocationAndSize
    {
        private const string ElementName = "EmbeddedDataConnectorsDialogConfiguration";

        private readonly IntListConfiguration dialogConfiguration = new IntListConfiguration("DataControlSettings");

        public EmbeddedDataConnectorsDialogConfiguration() : base("EmbeddedDataConnectorsDialog", 800, 550)
        {
        }

        public IntListConfiguration GetDialogConfiguration() => dialogConfiguration;

        public void ReadConfiguration(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element != null)
            {
                Read(element);
                dialogConfiguration.Read(element);
            }
        }

        public void SaveConfiguration(XElement config)
        {
            var element = new XElement(ElementName);
            Save(element);
            dialogConfiguration.Save(element);
            config.Add(element);
        }
    }

    /// <summary>
    /// The file manager's part of the desktop configuration: the placement of its file task windows.
    /// </summary>
    /// <summary>
    /// The dataset editor window's part of the desktop configuration (Views.DatasetEditorWindow and the catalog's
    /// DatasetEditorDialog read and save it): its placement, whether its cell edit bar is expanded and that bar's
    /// height as ConfigurationUtil.GridLengthToString writes it (empty for the window's default).
    /// </summary>
    internal sealed class DatasetEditorWindowConfiguration
    {
        private const string ElementName = "DatasetEditorWindowConfiguration";

        private readonly LocationAndSize windowSettings = new LocationAndSize("DatasetEditorWindow", 800, 600);
        private bool cellEditBarExpanded = true;
        private string cellEditBarHeight = string.Empty;

        public LocationAndSize GetWindowSettings() => windowSettings;

        public bool IsCellEditBarExpanded() => cellEditBarExpanded;

        public void SetCellEditBarExpanded(bool value) => cellEditBarExpanded = value;

        public string GetCellEditBarHeight() => cellEditBarHeight;

        public void SetCellEditBarHeight(string value) => cellEditBarHeight = value ?? string.Empty;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element != null)
            {
                windowSettings.Read(element);
                cellEditBarExpanded = XmlUtil.GetXElementBoolValue(element, "CellEditBarExpanded", true);
                cellEditBarHeight = XmlUtil.GetXElementValue(element, "CellEditBarHeight", string.Empty);
            }
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName,
                new XElement("CellEditBarExpanded", cellEditBarExpanded),
                new XElement("CellEditBarHeight", cellEditBarHeight));
            windowSettings.Save(element);
            config.Add(element);
        }
    }

    internal sealed class FileManagerConfiguration
    {
        private const string ElementName = "FileManagerConfiguration";

        private readonly LocationAndSize taskWindowSettings = new LocationAndSize("FileTaskWindow", 600, 450);

        // The place of the dialog that picks a file manager location (Views.LocationDialog).
        private readonly Location dialogWindowLocation = new Location("LocationDialog");

        public LocationAndSize GetTaskWindowSettings() => taskWindowSettings;

        public Location GetDialogWindowLocation() => dialogWindowLocation;

        // The file manager's open locations, each as the XML its ILocation.Save gave (ConfigurationRepository, the
        // engine's location repository, sets and reads them); null until some are read or set.
        private XElement[] fileManager;

        public XElement[] GetFileManager() => fileManager;

        public void SetFileManager(XElement[] locations) => fileManager = locations;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element != null)
            {
                taskWindowSettings.Read(element);
                dialogWindowLocation.Read(element);
                fileManager = element.Element("Locations")?.Elements().ToArray();
            }
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName);
            taskWindowSettings.Save(element);
            dialogWindowLocation.Save(element);
            if (fileManager != null)
            {
                element.Add(new XElement("Locations", fileManager));
            }
            config.Add(element);
        }
    }
}
