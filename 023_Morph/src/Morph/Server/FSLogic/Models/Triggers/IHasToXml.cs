/*
 * Lets a type write itself as an XML element under a caller-chosen name.
 */
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.Triggers
{
    public interface IHasToXml
    {
        XElement ToXml(string name);
    }
}
