using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Defines conversion to and from XML
    /// </summary>
    public interface IXmlSerializable
    {
        /// <summary>
        /// Fills this existing instance in place rather than returning a new one.
        /// </summary>
        void FillFromXml(XElement data);

        XElement ToXml(string name);
    }
}
