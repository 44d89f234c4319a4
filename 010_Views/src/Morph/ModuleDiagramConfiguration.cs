using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The module diagram's part of the desktop configuration (Global.Configuration.ModuleDiagramConfiguration): the
    /// detail level it was zoomed to and when it shows the dependencies between groups, as the diagram saves them
    /// and reads them back. Saved under one ModuleDiagramConfiguration element.
    /// </summary>
    internal sealed class ModuleDiagramConfiguration
    {
        private const string ElementName = "ModuleDiagramConfiguration";

        public DiagramDetail ModuleDiagramZoomLevel { get; set; } = DiagramDetail.Normal;

        public ModuleDiagramDependencyMode ModuleDiagramDependencyMode { get; set; } = ModuleDiagramDependencyMode.All;

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element == null)
            {
                return;
            }
            ModuleDiagramZoomLevel = XmlUtil.GetXElementEnumValue(element, "ModuleDiagramZoomLevel", DiagramDetail.Normal);
            ModuleDiagramDependencyMode = XmlUtil.GetXElementEnumValue(element, "ModuleDiagramDependencyMode", ModuleDiagramDependencyMode.All);
        }

        public void Save(XElement config)
        {
            config.Add(new XElement(ElementName,
                new XElement("ModuleDiagramZoomLevel", ModuleDiagramZoomLevel),
                new XElement("ModuleDiagramDependencyMode", ModuleDiagramDependencyMode)));
        }
    }
}
