using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// An element placed on a report page: its position and size on the page, and the page it
    /// stands on. Saved as an element with the attributes left, top, width and height (whole
    /// numbers); the derived elements add their own.
    /// </summary>
    public abstract class ReportObject
    {
        private double _left;
        private double _top;
        private double _width;
        private double _height;

        public double Left
        {
            get => this._left;
            set => this._left = value;
        }

        public double Top
        {
            get => this._top;
            set => this._top = value;
        }

        public double Width
        {
            get => this._width;
            set => this._width = value;
        }

        public double Height
        {
            get => this._height;
            set => this._height = value;
        }

        /// <summary>
        /// The page the element stands on; set when it is added to the page's objects.
        /// </summary>
        public ReportPage Page { get; set; }

        /// <summary>
        /// The setup the object's page is laid out with (null while the object is on no page).
        /// </summary>
        public PageSetupBase PageSetup
        {
            get => this.Page?.ActualPageSetup;
        }

        /// <summary>
        /// The module whose report holds the page; null while the element is on no page.
        /// </summary>
        public Module Module
        {
            get => this.Page?.Report?.Module;
        }

        /// <summary>
        /// The project of that module (the report title evaluates its text against it); null while the element is on no page.
        /// </summary>
        public Project Project
        {
            get => this.Module?.Project;
        }

        public abstract string DisplayName { get; }

        /// <summary>
        /// A new element of the kind its saved element is named after (ReportTable, ReportText, ReportTitle, ReportImage); null
        /// for a kind this model does not know.
        /// </summary>
        public static ReportObject Create(string kind)
        {
            switch (kind)
            {
                case nameof(ReportTable):
                    return new ReportTable();
                case nameof(ReportText):
                    return new ReportText();
                case nameof(ReportTitle):
                    return new ReportTitle();
                case nameof(Reporting.ReportImage):
                    return new Reporting.ReportImage();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves what the element refers to by name, once the module is read. The base
        /// refers to nothing.
        /// </summary>
        public virtual void ReadReferences(bool instantiateBinaryResources = true)
        {
        }

        public virtual void Read(XElement data)
        {
            this.Left = XmlUtil.GetXAttributeIntValue(data, "left", 0);
            this.Top = XmlUtil.GetXAttributeIntValue(data, "top", 0);
            this.Width = XmlUtil.GetXAttributeIntValue(data, "width", 0);
            this.Height = XmlUtil.GetXAttributeIntValue(data, "height", 0);
        }

        /// <summary>
        /// Position and size are written as int, as ReportTable writes them.
        /// </summary>
        public virtual XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("left", (int)this.Left),
                XmlUtil.CreateAttribute("top", (int)this.Top),
                XmlUtil.CreateAttribute("width", (int)this.Width),
                XmlUtil.CreateAttribute("height", (int)this.Height));
        }
    }
}
