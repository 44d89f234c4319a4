using System;
using System.Collections.Generic;

namespace Morph.Server.Sdk.Model.SharedMemory
{
    /// <summary>
    /// A page of a space's shared memory values; HasMore tells that the next offset gives more.
    /// </summary>
    public sealed class SharedMemoryListResponse
    {
        public List<SharedMemoryListItem> Items { get; set; } = new List<SharedMemoryListItem>();

        public bool HasMore { get; set; }
    }

    public sealed class SharedMemoryListItem
    {
        public string Key { get; set; }

        public SharedMemoryValue Value { get; set; }

        public string Author { get; set; }

        public DateTime? Modified { get; set; }
    }
}
