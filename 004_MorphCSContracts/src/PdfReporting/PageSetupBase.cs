using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// What the report and each of its pages set for the page layout: orientation and margin (portrait and the
    /// normal margin by default). Saved as an element with the attributes Orientation and Margin.
    /// </summary>
    public abstract class PageSetupBase : IXmlPersistable
    {
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public PageMarin Margin { get; set; } = PageMarin.NORMAL;

        public virtual void Read(XElement data)
        {
            this.Orientation = XmlUtil.GetXAttributeEnumValue(data, "Orientation", PageOrientation.Portrait);
            this.Margin = XmlUtil.GetXAttributeEnumValue(data, "Margin", PageMarin.NORMAL);
        }

        public virtual XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("Orientation", this.Orientation),
                XmlUtil.CreateAttribute("Margin", this.Margin));
        }
    }
}
