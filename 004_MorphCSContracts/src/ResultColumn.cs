using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A column of a module's result table, as last saved: the columns a caller of the module can expect before
    /// the module is calculated. Saved as an element with the attribute Name.
    /// </summary>
    public class ResultColumn : IXmlPersistable
    {
        private string name = string.Empty;

        public ResultColumn()
        {
        }

        public ResultColumn(string name)
        {
            Name = name;
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        public void Read(XElement data)
        {
            Name = (string)data.Attribute("Name") ?? string.Empty;
        }

        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute("Name", Name));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The columns of a module's result table, in order; each is saved as a ResultColumn element.
    /// </summary>
    public class ResultColumnCollection : XmlPersistableCollection<ResultColumn>
    {
        public ResultColumnCollection()
        {
        }

        public ResultColumnCollection(IEnumerable<ResultColumn> items) : base(items)
        {
        }

        protected override string ElementName => "ResultColumn";
    }
}
