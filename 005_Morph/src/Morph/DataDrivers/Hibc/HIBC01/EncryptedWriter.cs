/*
 * Writes an encrypted field block as the salt, a fresh random IV and an Int64 length, then the
 * AES-encrypted output of the HIBC01 compressed field writer. The length is unknown until
 * encryption finishes, so eight zero bytes are written first and overwritten afterwards.
 */
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataDrivers.Util;
using System.Security.Cryptography;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    public class EncryptedWriter : WriterBase
    {
        private readonly WriterBase _fieldWriter;

        public EncryptedWriter()
        {
            _fieldWriter = new CompressedFieldWriter();
        }

        public override bool CanWrite(ItemBase item) => item is EncryptedFieldItem;

        protected override void WriteContent(BinaryWriter bw, ItemBase item, CancellationToken token)
        {
            var encryptedItem = item as EncryptedFieldItem;

            // EncryptedFieldParser reads exactly 16 salt bytes and 16 IV bytes, so the header
            // lines up only when the salt has that length.
            var Salt = encryptedItem.EncryptionSetting.Salt;
            var encryptionKey = encryptedItem.EncryptionSetting.EncryptionKey;

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = encryptionKey;
                // A new IV is generated on each write and stored in clear for the parser.
                aesAlg.GenerateIV();

                // save metadata
                bw.Write(Salt);
                bw.Write(aesAlg.IV);
                bw.Write(0L);
                // Flushing makes BaseStream.Position include the header, so posStart marks where
                // the ciphertext begins.
                bw.Flush();

                // Create an encryptor to perform the stream transform.
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                var posStart = bw.BaseStream.Position;
                // Create the streams used for encryption.
                using (var csEncrypt = new CryptoStream(bw.BaseStream, encryptor, CryptoStreamMode.Write, true))
                using (var bs = new BufferedStream(csEncrypt, 10240 * 4))
                using (var bw_csEncrypt = new BinaryWriter(bs))
                {
                    // Disposing this stream chain flushes the buffer and the final padded AES
                    // block into BaseStream, while leaving BaseStream open.
                    _fieldWriter.Write(bw_csEncrypt, encryptedItem.FieldItem, token);
                }

                // The length is taken only after the using block has closed, once the last cipher
                // block is written.
                var dataLength = bw.BaseStream.Position - posStart;

                // Seeks back over the ciphertext and the 8-byte placeholder, writes the length,
                // then returns to the end. This needs a seekable stream.
                bw.Seek(-dataLength - sizeof(long), SeekOrigin.Current);
                bw.Write(dataLength);
                bw.Seek(dataLength, SeekOrigin.Current);

            }
        }
    }
}
