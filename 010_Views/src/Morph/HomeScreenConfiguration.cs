using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The home screen's part of the desktop configuration (Global.Configuration.HomeScreenConfiguration): the view
    /// it last showed and the state of its discover panel. Saved under one HomeScreenConfiguration element.
    /// </summary>
    internal sealed class HomeScreenConfiguration
    {
        private const string ElementName = "HomeScreenConfiguration";

        private HomeViewMode lastViewMode;
        private DiscoverPanelMode lastDiscoverMode;
        private bool isDiscoverPanelExpanded = true;

        public HomeViewMode GetLastViewMode() => lastViewMode;

        public void SetLastViewMode(HomeViewMode value) => lastViewMode = value;

        public DiscoverPanelMode GetLastDiscoverMode() => lastDiscoverMode;

        public void SetLastDiscoverMode(DiscoverPanelMode value) => lastDiscoverMode = value;

        public bool GetIsDiscoverPanelExpanded() => isDiscoverPanelExpanded;

        public void SetIsDiscoverPanelExpanded(bool value) => isDiscoverPanelExpanded = value;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element == null)
            {
                return;
            }
            lastViewMode = XmlUtil.GetXElementEnumValue(element, "LastViewMode", default(HomeViewMode));
            lastDiscoverMode = XmlUtil.GetXElementEnumValue(element, "LastDiscoverMode", default(DiscoverPanelMode));
            isDiscoverPanelExpanded = XmlUtil.GetXElementBoolValue(element, "IsDiscoverPanelExpanded", true);
        }

        public void Save(XElement config)
        {
            config.Add(new XElement(ElementName,
                new XElement("LastViewMode", lastViewMode),
                new XElement("LastDiscoverMode", lastDiscoverMode),
                new XElement("IsDiscoverPanelExpanded", isDiscoverPanelExpanded)));
        }
    }
}
