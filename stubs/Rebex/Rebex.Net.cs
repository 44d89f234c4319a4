// Stand-in for the SSH key and algorithm types of Rebex (a paid library, not to be used here). The host key
// is a real RSA key (System.Security.Cryptography): generated, saved as PKCS#8, read back, its public key in
// the SSH wire format and its SHA-256 fingerprint. The algorithm sets are plain flags. Only the members called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Rebex.Net
{
    public enum SshHostKeyAlgorithm
    {
        RSA = 1,
    }

    [Flags]
    public enum SshKeyExchangeAlgorithm
    {
        DiffieHellmanGroup1SHA1 = 1,
        DiffieHellmanGroup14SHA1 = 2,
        DiffieHellmanGroupExchangeSHA1 = 4,
        DiffieHellmanGroupExchangeSHA256 = 8,
        EcDhNistP256 = 16,
        EcDhNistP384 = 32,
        EcDhNistP521 = 64,
        DiffieHellmanGroup14SHA256 = 128,
        DiffieHellmanGroup15SHA512 = 256,
        DiffieHellmanGroup16SHA512 = 512,
    }

    [Flags]
    public enum SshEncryptionAlgorithm
    {
        RC4 = 1,
        TripleDES = 2,
        AES = 4,
        Blowfish = 8,
        Twofish = 16,
        ChaCha20Poly1305 = 32,
    }

    [Flags]
    public enum SshEncryptionMode
    {
        CBC = 1,
        CTR = 2,
        GCM = 4,
    }

    [Flags]
    public enum SshMacAlgorithm
    {
        MD5 = 1,
        SHA1 = 2,
        SHA256 = 4,
        SHA512 = 8,
    }

    /// <summary>The SSH algorithms a server offers.</summary>
    public class SshParameters
    {
        private string[] _hostKeyAlgorithms = Array.Empty<string>();

        public SshKeyExchangeAlgorithm KeyExchangeAlgorithms { get; set; }
        public SshEncryptionAlgorithm EncryptionAlgorithms { get; set; }
        public SshEncryptionMode EncryptionModes { get; set; }
        public SshMacAlgorithm MacAlgorithms { get; set; }

        public void SetHostKeyAlgorithms(string[] algorithms) => _hostKeyAlgorithms = algorithms.ToArray();

        public string[] GetHostKeyAlgorithms() => _hostKeyAlgorithms.ToArray();
    }

    /// <summary>The SHA-256 hash of a public key; its text is the hash in Base64.</summary>
    public class SshFingerprint
    {
        private readonly byte[] _hash;

        internal SshFingerprint(byte[] publicKey) => _hash = SHA256.HashData(publicKey);

        public override string ToString() => Convert.ToBase64String(_hash);
    }

    /// <summary>An SSH host key (RSA), kept as PKCS#8.</summary>
    public class SshPrivateKey
    {
        private readonly byte[] _privateKey;
        private readonly byte[] _publicKey;

        public SshPrivateKey(byte[] data, string password)
        {
            using var rsa = RSA.Create();
            if (string.IsNullOrEmpty(password))
            {
                rsa.ImportPkcs8PrivateKey(data, out _);
            }
            else
            {
                rsa.ImportEncryptedPkcs8PrivateKey(password, data, out _);
            }

            _privateKey = rsa.ExportPkcs8PrivateKey();
            _publicKey = SshPublicKeyBlob(rsa.ExportParameters(false));
        }

        public SshHostKeyAlgorithm KeyAlgorithm => SshHostKeyAlgorithm.RSA;

        public SshFingerprint Fingerprint => new SshFingerprint(_publicKey);

        public static SshPrivateKey Generate(SshHostKeyAlgorithm algorithm, int keySize)
        {
            if (algorithm != SshHostKeyAlgorithm.RSA)
            {
                throw new NotSupportedException($"Host key algorithm {algorithm} is not supported.");
            }

            using var rsa = RSA.Create(keySize);
            return new SshPrivateKey(rsa.ExportPkcs8PrivateKey(), null);
        }

        public byte[] GetPrivateKey() => (byte[])_privateKey.Clone();

        public byte[] GetPublicKey() => (byte[])_publicKey.Clone();

        /// <summary>The public key as SSH writes it: the string "ssh-rsa", then e and n as mpints.</summary>
        private static byte[] SshPublicKeyBlob(RSAParameters parameters)
        {
            using var stream = new MemoryStream();
            WriteBytes(stream, Encoding.ASCII.GetBytes("ssh-rsa"));
            WriteMpint(stream, parameters.Exponent);
            WriteMpint(stream, parameters.Modulus);
            return stream.ToArray();
        }

        private static void WriteMpint(Stream stream, byte[] unsignedBigEndian)
        {
            var value = unsignedBigEndian.SkipWhile(b => b == 0).ToArray();
            WriteBytes(stream, value.Length > 0 && value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value);
        }

        private static void WriteBytes(Stream stream, byte[] bytes)
        {
            var length = bytes.Length;
            stream.Write(new[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length });
            stream.Write(bytes);
        }
    }
}
