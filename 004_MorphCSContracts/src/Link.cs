using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A web link shown in documentation: its address and the text shown for it (Label, or DefaultLabel when
    /// Label is empty). Saved as an element with the attributes Url and Label.
    /// </summary>
    public class Link : IXmlPersistable
    {
        public Link()
        {
        }

        public Link(string url)
        {
            Url = url;
        }

        public Link(string url, string label) : this(url)
        {
            Label = label;
        }

        public string Url { get; set; } = string.Empty;

        public string Label { get; set; } = string.Empty;

        public string DefaultLabel { get; set; } = string.Empty;

        public bool HasValue => !string.IsNullOrEmpty(Url);

        public Link Clone()
        {
            return (Link)MemberwiseClone();
        }

        /// <summary>
        /// A missing element leaves the link as it is.
        /// </summary>
        public void Read(XElement data)
        {
            if (data == null)
            {
                return;
            }

            Url = (string)data.Attribute("Url") ?? string.Empty;
            Label = (string)data.Attribute("Label") ?? string.Empty;
        }

        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute("Url", Url ?? string.Empty), new XAttribute("Label", Label ?? string.Empty));
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Label) ? (string.IsNullOrEmpty(DefaultLabel) ? Url : DefaultLabel) : Label;
        }
    }
}
