using System;

namespace Morph.Server.Dto.MutableStates
{
    /// <summary>
    /// A mutable state to store: its key and XML value, the client time of its update, and the update
    /// strategy and overwrite behaviour by name.
    /// </summary>
    public sealed class SetMutableStateDto
    {
        public MutableStateKeyDto Key { get; set; }
        public string XmlValue { get; set; }
        public DateTime LastUpdated { get; set; }
        public string UpdateStrategy { get; set; }
        public string OverwriteBehavior { get; set; }
    }
}
