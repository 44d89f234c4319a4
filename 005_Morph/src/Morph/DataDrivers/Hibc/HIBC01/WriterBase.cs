/*
 * Base for block writers: a subclass picks the items it accepts in CanWrite and supplies the
 * payload in WriteContent, while Write frames that payload with the type, the name and the length.
 */
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataDrivers.Util;
using System.IO;
using System.Threading;

namespace Morph.DataDrivers.Hibc.HIBC01;

public abstract class WriterBase
{
    protected WriterBase()
    {
    }

    public abstract bool CanWrite(ItemBase item);

    /// <summary>
    /// Block layout: type, name, an 8-byte content length, then the content (the order BlockParser reads).
    /// </summary>
    public void Write(BinaryWriter binaryWriter, ItemBase item, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        binaryWriter.Write(item.Type);
        binaryWriter.Write(item.Name);

        // A non-seekable stream cannot be rewritten, so -1 stands in place of the length.
        if (!binaryWriter.BaseStream.CanSeek)
        {
            binaryWriter.Write(-1L);
            WriteContent(binaryWriter, item, token);
            return;
        }

        // A zero placeholder is backfilled. Example: 100 content bytes give a seek of -108 past
        // the content and the 8 placeholder bytes, a write of 100, then a seek of +100 back to the
        // block end.
        binaryWriter.Write(0L);
        var firstPosition = binaryWriter.BaseStream.Position;
        WriteContent(binaryWriter, item, token);
        var result = binaryWriter.BaseStream.Position - firstPosition;
        binaryWriter.Seek(-result - 8L, SeekOrigin.Current);
        binaryWriter.Write(result);
        binaryWriter.Seek(result, SeekOrigin.Current);
    }

    protected abstract void WriteContent(BinaryWriter writer, ItemBase item, CancellationToken token);
}
