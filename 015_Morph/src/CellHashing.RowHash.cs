using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Collections;
using Morph.DataServices;
using Morph.FSContracts;

internal static partial class CellHashing
{
    internal static Field BuildRowHashedField(CancellationToken ctk, string name, Field[] fields, byte[] salt, bool hashEmpty)
    {
        var rowHash = new RowHashFunc(ctk, fields, salt, hashEmpty, new ThreadLocal<List<byte>>(() => new List<byte>()));
        return new Field(name, new UncompressedColumn(ArrayModule.Parallel.Initialize(DatasetModule.length(fields), rowHash)));
    }
}
