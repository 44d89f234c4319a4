using System;

namespace Morph.Server.FSLogic.Models.ServerSettings
{
    /// <summary>
    /// A memory amount as the settings hold it (gigabytes). Equality follows the case and the
    /// amount, as the F# union gives it.
    /// </summary>
    [Serializable]
    public abstract class MemorySize : IEquatable<MemorySize>
    {
        private const ulong BytesPerGigaByte = 1024UL * 1024UL * 1024UL;

        private MemorySize()
        {
        }

        public static MemorySize NewGigaBytes(ulong item) => new GigaBytes(item);

        public bool IsGigaBytes => this is GigaBytes;

        /// <summary>The amount in bytes.</summary>
        public ulong ToBytes() => this switch
        {
            GigaBytes g => checked(g.Item * BytesPerGigaByte),
            _ => throw new InvalidOperationException("Unknown memory size")
        };

        /// <summary>The amount in gigabytes.</summary>
        public ulong ToGigaBytes() => this switch
        {
            GigaBytes g => g.Item,
            _ => throw new InvalidOperationException("Unknown memory size")
        };

        public bool Equals(MemorySize other) => other != null && other.GetType() == GetType() && other.ToBytes() == ToBytes();

        public override bool Equals(object obj) => obj is MemorySize other && Equals(other);

        public override int GetHashCode() => ToBytes().GetHashCode();

        /// <summary>The amount with its unit, as messages show it ("4 GB").</summary>
        public override string ToString() => this switch
        {
            GigaBytes g => $"{g.Item} GB",
            _ => base.ToString()
        };

        [Serializable]
        public sealed class GigaBytes : MemorySize
        {
            internal GigaBytes(ulong item)
            {
                Item = item;
            }

            public ulong Item { get; }
        }
    }
}
