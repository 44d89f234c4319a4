using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    /// <summary>
    /// Writes version 01 dataset files: the six-character version, then one block per item.
    /// </summary>
    public class HIBC01Serializer : IHIBCSerializer
    {
        private readonly WriterBase[] writers =
        {
            new FileMetadataWriter(),
            new TableMetadataWriter(),
            new ColumnsMetadataWriter(),
            new CustomMetadataWriter(),
            new CompressedFieldWriter(),
            new EncryptedWriter(),
            new ProtoWriterSet(new WriterBase[] { new CompressedFieldWriter(), new EncryptedWriter() }),
        };

        public string Version => HIBC01Deserializer.VersionName;

        public void WriteHeader(BinaryWriter binaryWriter, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            binaryWriter.Write(Version.ToCharArray());
        }

        public void WriteItem(BinaryWriter binaryWriter, ItemBase item, CancellationToken token)
        {
            var writer = writers.FirstOrDefault(w => w.CanWrite(item))
                ?? throw new NotSupportedException($"Items of type '{item.Type}' can't be written to a dataset file.");
            writer.Write(binaryWriter, item, token);
        }
    }
}
