using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
    /// <summary>
    /// A chart placed on a worksheet tab beside its tables. It runs no actions of its own, so its action list
    /// stays empty. Saved as an element with the attribute Name.
    /// </summary>
    public class Chart : ModelObject, IXmlPersistable
    {
        private string name = string.Empty;

        public Chart()
            : this(string.Empty)
        {
        }

        public Chart(string name)
        {
            Name = name;
            Actions = new ActionCollection(null);
        }

        public override string Name
        {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        public override ActionCollection Actions { get; set; }

        public void Read(XElement data)
        {
            Name = XmlUtil.GetXAttributeValue(data, "Name");
        }

        public XElement Save(string name)
        {
            return new XElement(name, XmlUtil.CreateAttribute("Name", Name));
        }

        public Chart Clone()
        {
            return new Chart(Name);
        }
    }
}
