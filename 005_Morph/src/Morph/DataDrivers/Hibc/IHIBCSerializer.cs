using System.IO;
using Morph.CSContracts;
using System.Threading;
using Morph.DataDrivers.Hibc.Items;

namespace Morph.DataDrivers.Hibc;

/// <summary>
/// Writes the binary dataset format: write the header first, then each item.
/// </summary>
public interface IHIBCSerializer
{
    /// <summary>
    /// writes the file header
    /// </summary>
    /// <param name="binaryWriter"></param>
    /// <param name="token"></param>
    void WriteHeader(BinaryWriter binaryWriter, CancellationToken token);

    /// <summary>
    /// Serializes a specific item within it
    /// </summary>
    /// <param name="binaryWriter"></param>
    /// <param name="item"></param>
    /// <param name="token"></param>
    void WriteItem(BinaryWriter binaryWriter, ItemBase item, CancellationToken token);

    /// <summary>
    /// version
    /// </summary>
    string Version { get; }
}
