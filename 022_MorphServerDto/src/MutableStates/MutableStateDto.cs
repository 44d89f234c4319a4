using System;
using System.Collections.Generic;

namespace Morph.Server.Dto.MutableStates
{
    /// <summary>One mutable state of a connector: its key, its value as XML and when it was last updated.</summary>
    public sealed class MutableStateDto
    {
        public MutableStateKeyDto Key { get; set; }
        public string XmlValue { get; set; }
        public DateTime? LastUpdated { get; set; }
    }

    public sealed class MutableStateKeyDto
    {
        public Guid ConnectorId { get; set; }
        public string TypeId { get; set; }
        public string DynamicId { get; set; }
    }

    /// <summary>A page of mutable states; HasMore tells that more exist than the page holds.</summary>
    public sealed class MutableStateKeyListDto
    {
        public List<MutableStateDto> Items { get; set; } = new List<MutableStateDto>();
        public bool HasMore { get; set; }
    }

    /// <summary>Every mutable state of one connector.</summary>
    public sealed class MutableStateSnapshotDto
    {
        public Guid ConnectorId { get; set; }
        public MutableStateDto[] Values { get; set; }
    }
}
