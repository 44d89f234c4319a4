/*
 * Reads an encrypted field block in the layout EncryptedWriter produces: a 16-byte salt, a 16-byte
 * IV and an Int64 ciphertext length, followed by AES ciphertext. The key comes from the decryption
 * setting for that salt. The plaintext is read as one complete block, header and body, by the
 * HIBC00 compressed field parser. A missing key and unreadable or undecryptable data are both
 * raised as plain exceptions.
 */
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using System.Security.Cryptography;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    public class EncryptedFieldParser : ParserBase
    {
        private readonly ParserBase _fieldParser;

        private readonly DatasetDecryptionSetting _decryptionSetting;

        public EncryptedFieldParser(DatasetDecryptionSetting decryptionSetting)
        {
            _fieldParser = new HIBC00.CompressedFieldParser();
            _decryptionSetting = decryptionSetting;
        }

        public override bool CanParse(string type)
        {
            return type == EncryptedFieldItem.ItemType;
        }

        public override ItemBase Parse(BlockMetadata bm, BinaryReader reader, CancellationToken token)
        {
            byte[] Salt = reader.ReadBytes(16);
            byte[] IV = reader.ReadBytes(16);
            long DataLength = reader.ReadInt64();

            // A null key is reported as a wrong password before any ciphertext is read.
            var encryptionKey = _decryptionSetting.GetEncryptionKey(Salt);
            if (encryptionKey == null)
            {
                throw new Exception("Enter the correct password to access the dataset");
            }

            const string exceptionDataProblem = $"Unable to read data from file. Possibly it has been damaged";

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = encryptionKey;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                // SubStream is given the end offset of the ciphertext, so decryption reads no
                // further than this block. CryptoStream is told to leave it open.
                try
                {
                    // Create the streams used for decryption.
                    using (var sr = new SubStream(reader.BaseStream, reader.BaseStream.Position + DataLength))
                    using (var csDecrypt = new CryptoStream(sr, decryptor, CryptoStreamMode.Read, true))
                    using (var bs = new BufferedStream(csDecrypt, 10240))
                    using (var br = new BinaryReader(bs))
                    {
                        // The empty query lets the block be parsed, and the only parser accepts
                        // the compressed field type. Any other decrypted type therefore gives a
                        // null item and the data error.
                        var parsed = BlockParser.Parse(ParseQuery.Empty, new ParserBase[] { _fieldParser }, br, token);
                        if (parsed.Item == null)
                        {
                            throw new Exception(exceptionDataProblem);
                        }
                        return parsed.Item;
                    }
                }
                catch (CryptographicException)
                {
                    // Decryption failures, such as bad padding from a wrong key, surface with the
                    // same message as damaged data.
                    throw new Exception(exceptionDataProblem);
                }
            }
        }
    }
}
