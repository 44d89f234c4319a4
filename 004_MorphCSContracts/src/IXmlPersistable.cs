using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// An object of the project model that is read from and saved to the project file: Read fills the object from
    /// the element, Save returns a new element of the given name holding the object.
    /// </summary>
    public interface IXmlPersistable
    {
        void Read(XElement data);

        XElement Save(string name);
    }
}
