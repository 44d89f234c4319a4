using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The catalog's part of the desktop configuration (Global.Configuration.CatalogConfiguration): the placements of
    /// its dialogs and what the computation dialog does when a computation succeeds. Saved under one
    /// CatalogConfiguration element.
    /// </summary>
    internal sealed class CatalogConfiguration
    {
        private const string ElementName = "CatalogConfiguration";

        private readonly LocationAndSize metricThresholdDialogSettings = new LocationAndSize("MetricThresholdDialog", 600, 450);
        // The placement of the dialog that opens a project from the catalog (OpenProjectFromCatalogDialog).
        private readonly LocationAndSize windowSettings = new LocationAndSize("OpenProjectFromCatalogDialog", 600, 450);
        // The placement of the catalog's search dialog (SearchAndReplaceDialog, which the catalog page opens).
        private readonly LocationAndSize searchDialogSettings = new LocationAndSize("SearchAndReplaceDialog", 600, 450);
        // The placement of the dialog that adds or edits a catalog item command (Views.CatalogCommandDialog).
        private readonly LocationAndSize commandDialogSettings = new LocationAndSize("CatalogCommandDialog", 640, 560);
        // The placement of the window that publishes a project to the catalog (Views.PublishWindow).
        private readonly LocationAndSize publishWindowLayout = new LocationAndSize("PublishWindow", 600, 450);
        private readonly ComputationDialogSettings computationDialogSettings = new ComputationDialogSettings();
        // The placement of the window that adds a result to the catalog (AddCatalogItemWindow) and its column widths.
        private readonly MainWindowSettings2 settings = new MainWindowSettings2("AddCatalogItemWindow");
        // The placement of the catalog item dialog (Views.CatalogItemDialog) and the fields text of its details view.
        private readonly MainWindowSettings2 catalogUiStateConfiguration = new MainWindowSettings2("CatalogItemDialog");
        private bool closeOnSuccess;
        private bool openResultOnSuccess;
        private bool openUrlOnSuccess;

        public LocationAndSize FormatSpecifierWindow { get; } = new LocationAndSize("FormatSpecifierWindow", 600, 450);

        public LocationAndSize GetMetricThresholdDialogSettings() => metricThresholdDialogSettings;

        public LocationAndSize GetWindowSettings() => windowSettings;

        public LocationAndSize GetSearchDialogSettings() => searchDialogSettings;

        public LocationAndSize GetCommandDialogSettings() => commandDialogSettings;

        public LocationAndSize GetPublishWindowLayout() => publishWindowLayout;

        public ComputationDialogSettings GetComputationDialogSettings() => computationDialogSettings;

        public MainWindowSettings2 GetSettings() => settings;

        public MainWindowSettings2 GetCatalogUiStateConfiguration() => catalogUiStateConfiguration;

        public bool GetCloseOnSuccess() => closeOnSuccess;

        public void SetCloseOnSuccess(bool value) => closeOnSuccess = value;

        public bool GetOpenResultOnSuccess() => openResultOnSuccess;

        public void SetOpenResultOnSuccess(bool value) => openResultOnSuccess = value;

        public bool GetOpenUrlOnSuccess() => openUrlOnSuccess;

        public void SetOpenUrlOnSuccess(bool value) => openUrlOnSuccess = value;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element == null)
            {
                return;
            }
            FormatSpecifierWindow.Read(element);
            metricThresholdDialogSettings.Read(element);
            windowSettings.Read(element);
            searchDialogSettings.Read(element);
            commandDialogSettings.Read(element);
            publishWindowLayout.Read(element);
            computationDialogSettings.Read(element);
            settings.Load(element);
            catalogUiStateConfiguration.Load(element);
            closeOnSuccess = XmlUtil.GetXElementBoolValue(element, "CloseOnSuccess", false);
            openResultOnSuccess = XmlUtil.GetXElementBoolValue(element, "OpenResultOnSuccess", false);
            openUrlOnSuccess = XmlUtil.GetXElementBoolValue(element, "OpenUrlOnSuccess", false);
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName,
                new XElement("CloseOnSuccess", closeOnSuccess),
                new XElement("OpenResultOnSuccess", openResultOnSuccess),
                new XElement("OpenUrlOnSuccess", openUrlOnSuccess));
            FormatSpecifierWindow.Save(element);
            metricThresholdDialogSettings.Save(element);
            windowSettings.Save(element);
            searchDialogSettings.Save(element);
            commandDialogSettings.Save(element);
            publishWindowLayout.Save(element);
            computationDialogSettings.Save(element);
            settings.Save(element);
            catalogUiStateConfiguration.Save(element);
            config.Add(element);
        }
    }
}
