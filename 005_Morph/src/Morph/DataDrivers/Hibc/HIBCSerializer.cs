/*
 * Writes a HIBC file to a server streaming connection, a file on disk or a caller-supplied stream.
 * Each path writes the header first and then each entry of file.Items in order. The binary
 * encoding is handed to the HIBC01Serializer held in requiredInterface. CreateNewest returns a
 * separate new HIBC01Serializer that is not tied to any instance. ImportModeSettings bundles an
 * import mode with two flags that choose whether file and custom metadata fields are added.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.DataDrivers.Hibc.HIBC01;
using Morph.DataDrivers.Hibc.Items;
using Morph.Server.Sdk;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.Hibc
{

    public class HIBCSerializer
    {
        /// <summary>
        /// Encoder shared by all three write methods. It is created once per HIBCSerializer, so
        /// they all produce the HIBC01 layout.
        /// </summary>
        private IHIBCSerializer requiredInterface = new Morph.DataDrivers.Hibc.HIBC01.HIBC01Serializer();

        public HIBCSerializer()
        {
        }



        public static IHIBCSerializer CreateNewest()
        {
            return new Morph.DataDrivers.Hibc.HIBC01.HIBC01Serializer();
        }

        /// <summary>
        /// The header, and then each item, is encoded into its own MemoryStream and then copied
        /// asynchronously into the connection. The BinaryWriter therefore never writes to the
        /// network stream directly, and only one item's bytes are buffered per step.
        /// </summary>
        public async Task WriteToMorphServerStreamAsync(Stream streamingConnection, Morph.DataDrivers.Hibc.File file, CancellationToken cancellationToken)
        {
            using var streamHeader = new MemoryStream();
            using (var writer = new BinaryWriter(streamHeader))
            {
                requiredInterface.WriteHeader(writer, cancellationToken);
                streamHeader.Flush();
                // Writing leaves the position at the end of the buffer. Without rewinding,
                // CopyToAsync would send nothing.
                streamHeader.Seek(0, System.IO.SeekOrigin.Begin);
                await streamHeader.CopyToAsync(streamingConnection, cancellationToken);
            }

            foreach (var item in file.Items)
            {
                using var memoryStream = new MemoryStream();
                using (var writer = new BinaryWriter(memoryStream))
                {
                    requiredInterface.WriteItem(writer, item, cancellationToken);
                    memoryStream.Flush();
                    memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                    await memoryStream.CopyToAsync(streamingConnection, cancellationToken);
                }

            }
        }

        public void WriteToFile(Morph.DataDrivers.Hibc.File file, CancellationToken token)
        {
            // Cancellation is checked before the file is created, so a cancelled call leaves any
            // existing file untouched.
            token.ThrowIfCancellationRequested();

            // FileMode.Create truncates an existing file at file.FilePath. Disposing the writer
            // when the method returns flushes and closes it.
            using var fs = new System.IO.FileStream(file.FilePath, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write);
            using var writer = new System.IO.BinaryWriter(fs);
            requiredInterface.WriteHeader(writer, token);

            foreach (var item in file.Items)
            {
                requiredInterface.WriteItem(writer, item, token);
            }

        }

        public void WriteToStream(Stream stream, Morph.DataDrivers.Hibc.File file, bool seekToStart, 
            CancellationToken cancellationToken)
        {
            if (stream == null)
                throw new ArgumentNullException("No stream to write to was specified");

            // leaveOpen keeps the caller's stream open after the writer is disposed, so the caller
            // still owns it.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                requiredInterface.WriteHeader(writer, cancellationToken);

                foreach (var item in file.Items)
                    requiredInterface.WriteItem(writer, item, cancellationToken);

                writer.Flush();
            }

            // The stream is rewound only when the caller asks for it and the stream can seek. A
            // non-seekable stream is left positioned after the last item.
            if (seekToStart && stream.CanSeek)
                stream.Seek(0, System.IO.SeekOrigin.Begin);
        }



    }

    public struct ImportModeSettings
    {
        public ImportDatasetMode Mode;
        public bool AddFileMetadataFields;
        public bool AddCustomMetadataFields;

        public ImportModeSettings(ImportDatasetMode m, bool appendFileMetadata, bool appendCustomMetadata)
        {
            Mode = m;
            AddFileMetadataFields = appendFileMetadata;
            AddCustomMetadataFields = appendCustomMetadata;
        }
    }

}
