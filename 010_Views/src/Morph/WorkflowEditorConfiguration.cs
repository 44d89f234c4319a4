using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The workflow editor's part of the desktop configuration (Global.Configuration.WorkflowEditorConfiguration): the
    /// side bar and module bar as the work area left them, the table font size, which parameters the parameter
    /// values list shows, and how the action tiles show their help on hover. Saved under one WorkflowEditorConfiguration
    /// element.
    /// </summary>
    internal sealed class WorkflowEditorConfiguration
    {
        private const string ElementName = "WorkflowEditorConfiguration";

        public bool SideBarExpanded { get; set; } = true;

        /// <summary>
        /// The side bar's column width as ConfigurationUtil.GridLengthToString writes it; empty for the default.
        /// </summary>
        public string SideBarWidth { get; set; } = string.Empty;

        public bool ModelBarExpanded { get; set; } = true;

        public FontSizeSetting TableFontSize { get; set; } = FontSizeSetting.Medium;

        public ParameterDisplayMode PropertiesCategory { get; set; } = ParameterDisplayMode.All;

        /// <summary>
        /// The hover help of the action tiles and buttons (ActionTile and ActionButton read it, HoverHelpSettingsView sets
        /// it); by default the standard tooltips, the default value ActionButton opens its flyout on.
        /// </summary>
        public HoverMode ToolTipBehavior { get; set; } = HoverMode.StandardToolTips;

        public HoverMode GetToolTipBehavior() => ToolTipBehavior;

        public HoverMode GetHoverTooltipMode() => ToolTipBehavior;

        public HoverMode GetHoverBehaviourMode() => ToolTipBehavior;

        public void SetHoverBehaviourMode(HoverMode mode) => ToolTipBehavior = mode;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element == null)
            {
                return;
            }
            SideBarExpanded = XmlUtil.GetXElementBoolValue(element, "SideBarExpanded", true);
            SideBarWidth = XmlUtil.GetXElementValue(element, "SideBarWidth", string.Empty);
            ModelBarExpanded = XmlUtil.GetXElementBoolValue(element, "ModelBarExpanded", true);
            TableFontSize = XmlUtil.GetXElementEnumValue(element, "TableFontSize", FontSizeSetting.Medium);
            PropertiesCategory = XmlUtil.GetXElementEnumValue(element, "PropertiesCategory", ParameterDisplayMode.All);
            ToolTipBehavior = XmlUtil.GetXElementEnumValue(element, "ToolTipBehavior", HoverMode.StandardToolTips);
        }

        public void Save(XElement config)
        {
            config.Add(new XElement(ElementName,
                new XElement("SideBarExpanded", SideBarExpanded),
                new XElement("SideBarWidth", SideBarWidth ?? string.Empty),
                new XElement("ModelBarExpanded", ModelBarExpanded),
                new XElement("TableFontSize", TableFontSize),
                new XElement("PropertiesCategory", PropertiesCategory),
                new XElement("ToolTipBehavior", ToolTipBehavior)));
        }
    }
}
