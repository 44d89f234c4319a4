using System.Xml.Linq;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// The saved width of one result column of a custom SQL query, under the name of the field the
    /// query returns: the query window's panel sets the column back to it when the query is run again.
    /// </summary>
    public class QueryColumn : IXmlPersistable
    {
        public QueryColumn()
        {
        }

        public QueryColumn(string name, int width)
        {
            Name = name;
            Width = width;
        }

        /// <summary>
        /// The name of the result field; the key of the column within the collection.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public int Width { get; set; }

        public QueryColumn Clone()
        {
            return new QueryColumn(Name, Width);
        }

        public void Read(XElement data)
        {
            Name = (string)data.Attribute(nameof(Name)) ?? string.Empty;
            Width = (int?)data.Attribute(nameof(Width)) ?? 0;
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute(nameof(Name), Name ?? string.Empty),
                new XAttribute(nameof(Width), Width));
        }
    }
}
