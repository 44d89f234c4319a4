/*
 * Encrypts strings to bytes, decrypts bytes back to strings, computes HMACs and exposes a salt.
 */
namespace Morph.Server.FSLogic
{
    public interface ICryptor
    {
        public byte[] Salt { get; }

        byte[] Encrypt(string data);

        string Decrypt(byte[] cypherBytes);

        byte[] CalculateHmac(string data);
    }
}
