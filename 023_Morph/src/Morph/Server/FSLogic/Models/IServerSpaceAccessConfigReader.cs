using System.Xml.Linq;

using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Defines logic for deserializing <see cref="ServerSpaceAccessConfig"/>
    /// </summary>
    public interface IServerSpaceAccessConfigReader
    {
        /// <summary>
        /// The space name is passed separately from the XML element being read.
        /// </summary>
        ServerSpaceAccessConfig NewFromXml(string spaceName, XElement data);
    }
}
