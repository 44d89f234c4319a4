using System;
using System.Xml.Linq;


namespace Morph.Server.FSLogic.Models.ServerSettings
{
    /// <summary>
    /// The unsupported configuration rule.
    /// </summary>
    [Serializable]
    public sealed partial class UnsupportedMemoryRule : WorkerMemoryLimitRule
    {
        /// <summary>
        /// The unrecognised rule's XML is kept so that it can be written back unchanged.
        /// </summary>
        internal XElement xElem;
    }
}
