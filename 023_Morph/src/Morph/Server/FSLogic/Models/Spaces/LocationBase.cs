using System;
using System.Xml.Linq;


namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// Represents a location.
    /// </summary>
    [Serializable]
    public abstract class LocationBase
    {
        /// <summary>
        /// Gets an Id.
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// Returns an XML element that contains the description of this object.
        /// </summary>
        /// <param name="name">Name of an XML element.</param>
        /// <returns>An XML element that contains the description of this object.</returns>
        public abstract XElement ToXml(string name);
    }
}
