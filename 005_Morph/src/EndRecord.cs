/*
 * Handles the record of type RecordType.End. Its written form is the 32-bit type code followed by
 * a 32-bit zero. Registering it updates the shared metadata.
 */
using SpssLib.FileParser;
using SpssLib.FileParser.Records;
using System.IO;

internal sealed class EndRecord : ParsedRecord
{
    public RecordType RecordType => RecordType.End;

    public EndRecord()
    {

    }

    public void WriteRecord(BinaryWriter outputStream)
    {
        outputStream.Write((int)RecordType);
        outputStream.Write(0);
    }

    public void FillRecord(DualBinaryReader dualReader)
    {
        // Consumes the single 32-bit value that WriteRecord writes after the type code.
        dualReader.ReadInt32();
    }

    public void RegisterMetadata(MetaData metadata)
    {
        // angj runs first, and the anfs value fills anfv only when anfu still returns null after
        // that call.
        metadata.angj();

        if (metadata.anfu() == null)
        {
            metadata.anfv(metadata.anfs());
        }
    }
}
