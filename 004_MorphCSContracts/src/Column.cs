using Morph.FSContracts;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// Column setting that persists to XML: name, display width and format, plus a link back to its
    /// owning table.
    /// </summary>
    public class Column : IXmlPersistable
    {
        public const int DefaultWidth = 80;

        private ColumnFormat format;
        public ColumnFormat Format 
        {
            get { return format; }
            set { format = value; }
        }

        private Table table;
        public Table Table
        {
            get { return table; }
            set { table = value; }
        }

        private string name = string.Empty;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        private int width = DefaultWidth;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public Column()
            : base()
        {
        }

        public Column(string name, ColumnFormat format)
            : this()
        {
            Name = name;
            Format = format;
        }

        /// <summary>
        /// A column of the given width (the report table's grids keep their column widths so).
        /// </summary>
        public Column(string name, int width)
            : this()
        {
            Name = name;
            Width = width;
        }

        public void Read(System.Xml.Linq.XElement data)
        {
            Name = Util.XmlUtil.GetXAttributeValue(data, "Name", true, true);
            Width = Util.XmlUtil.GetXAttributeIntValue(data, "Width", Width);
            Format = Util.XmlUtil.GetXAttributeEnumValue<ColumnFormat>(data, "Format", ColumnFormat.NoFormat);
        }

        public void ReadReferences(System.Xml.Linq.XElement data, Project proj)
        {
        }

        public System.Xml.Linq.XElement Save(string name)
        {
            var r = new XElement(name);

            Util.XmlUtil.AddStringAttribute(r, "Name", this.Name, true);
            // Width and Format are written only when they differ from their defaults, so Read must
            // fall back to the same defaults (DefaultWidth, NoFormat) for a round trip to give back
            // equal values.
            if (Width != DefaultWidth)
            {
                r.Add(new XAttribute("Width", this.Width));
            }
            if (Format != ColumnFormat.NoFormat)
            {
                r.Add(new XAttribute("Format", this.Format));
            }

            return r;
        }

        public Column Clone()
        {
            // Shallow copy: the clone keeps the same Table reference until it is added to another
            // collection, which then overwrites it.
            return (Column)this.MemberwiseClone();
        }
    }
}
