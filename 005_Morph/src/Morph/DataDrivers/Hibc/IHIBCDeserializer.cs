using System.Collections.Generic;
using System.IO;
using System.Threading;
using Morph.CSContracts;
using Morph.DataDrivers.Hibc.Items;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// Reads the binary dataset format. Version and UnrecognizedItemTypes describe the last read.
    /// </summary>
    public interface IHIBCDeserializer
    {
        /// <summary>
        /// Deserialize contents from a binary stream
        /// </summary>
        List<ItemBase> Deserialize(BinaryReader br, CancellationToken token);

        /// <summary>
        /// get column infos
        /// </summary>
        /// <param name="br"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        ColumnInfo[] GetColumnInfos(BinaryReader br, CancellationToken token);

        /// <summary>
        /// iterates without materializing the entire file in memory. For big files such as 2Gb ones this will significantly reduce memory footprint.
        /// </summary>
        /// <param name="br">binary reader</param>
        /// <param name="token">cancellation token</param>
        /// <param name="enumerator">enumerator delegate to call on each item</param>
        void Iterate(BinaryReader br, CancellationToken token, System.Action<ItemBase> enumerator);

        /// <summary>
        /// version of hibc deserialized
        /// </summary>
        string Version { get; }

        /// <summary>
        /// got items for which there are no readers
        /// </summary>
        string[] UnrecognizedItemTypes { get; }
    }
}
