using System;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// How report pages are laid out: paper size, orientation and margin. Letter, portrait and the normal margin
    /// by default. Two setups are equal when all three agree, so an edited setup can be compared with a clone
    /// kept before. Saved as an element with the attributes Size, Orientation and Margin.
    /// </summary>
    public class PageSetup : IXmlPersistable, IEquatable<PageSetup>
    {
        public PageSize Size { get; set; } = PageSize.Letter;

        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public PageMarin Margin { get; set; } = PageMarin.NORMAL;

        public PageSetup Clone()
        {
            return new PageSetup { Size = Size, Orientation = Orientation, Margin = Margin };
        }

        public bool Equals(PageSetup other)
        {
            return other != null && Size == other.Size && Orientation == other.Orientation && Margin == other.Margin;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PageSetup);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Size, Orientation, Margin);
        }

        public void Read(XElement data)
        {
            Size = XmlUtil.GetXAttributeEnumValue(data, "Size", PageSize.Letter);
            Orientation = XmlUtil.GetXAttributeEnumValue(data, "Orientation", PageOrientation.Portrait);
            Margin = XmlUtil.GetXAttributeEnumValue(data, "Margin", PageMarin.NORMAL);
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("Size", Size),
                XmlUtil.CreateAttribute("Orientation", Orientation),
                XmlUtil.CreateAttribute("Margin", Margin));
        }
    }
}
