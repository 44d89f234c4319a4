/*
 * Holds an RSA key pair as CSP blobs and uses it to sign and verify data with SHA-256, to derive a
 * public-only copy, and to move keys in and out of base64 text. Each cryptographic method creates
 * a short-lived 2048-bit RSACryptoServiceProvider with key persistence turned off and imports the
 * stored blob before using it. The private key is exported and imported only inside a
 * password-encrypted container tagged with the WriteAccessRsa type id. The public key is plain
 * base64.
 */
using System.Security.Cryptography;

namespace Morph.CSContracts.Encryption;

public class WriteAccessRsaCertificate
{
    #region Constructor

    public WriteAccessRsaCertificate()
    {
    }

    #endregion Constructor

    #region Fields

    private byte[]? publicKey;
    private byte[]? privateKey;

    #endregion Fields

    #region Properties

    public byte[]? PublicKey
    {
        get => publicKey;
        set => publicKey = value;
    }

    public byte[]? PrivateKey
    {
        get => privateKey;
        set => privateKey = value;
    }

    /// <summary>
    /// False both when no private blob is set and when the blob is empty.
    /// </summary>
    public bool HasPrivateKey =>
        PrivateKey != null && PrivateKey.Length != 0;

    #endregion Properties

    #region Methods

    /// <summary>
    /// RSACryptoServiceProvider.SignData hashes its input with SHA-256 itself, so the bytes passed
    /// here are treated as data, and VerifyData must receive the same bytes.
    /// </summary>
    public byte[] SignData(byte[] hash)
    {
        if (PrivateKey == null)
        {
            throw new Exception(Util.ContractsUtil.PrivateKeyRequired());
        }

        using RSACryptoServiceProvider rsaProvider = new(2048);

        // Turning off persistence keeps the imported key from remaining in a CSP key container
        // after the provider is disposed.
        rsaProvider.PersistKeyInCsp = false;
        rsaProvider.ImportCspBlob(PrivateKey);

        return rsaProvider.SignData(hash, "SHA256");
    }

    public bool VerifyData(byte[] data, byte[] signature)
    {
        // Verification needs only the public parameters, so the private blob serves when no usable
        // public blob is set.
        byte[]? blob = PublicKey?.Length > 0 ? PublicKey : PrivateKey;

        if (blob == null)
        {
            throw new Exception(Util.ContractsUtil.KeyMaterialRequired());
        }

        using RSACryptoServiceProvider rsaProvider = new(2048);

        rsaProvider.PersistKeyInCsp = false;
        rsaProvider.ImportCspBlob(blob);

        return rsaProvider.VerifyData(data, "SHA256", signature);
    }

    /// <summary>
    /// Copies the public blob when there is one; otherwise it derives a public-only blob from the
    /// private key. Either way the clone has no private key.
    /// </summary>
    public WriteAccessRsaCertificate CloneAsPublic()
    {
        if (PublicKey?.Length > 0)
        {
            return new WriteAccessRsaCertificate
                   {
                       PublicKey = (byte[])PublicKey.Clone()
                   };
        }

        byte[]? keyBlob = PrivateKey;

        if (keyBlob == null)
        {
            throw new Exception(
                Util.ContractsUtil.KeyMaterialRequired());
        }

        using RSACryptoServiceProvider rsaProvider = new(2048);

        rsaProvider.PersistKeyInCsp = false;
        rsaProvider.ImportCspBlob(keyBlob);

        return new WriteAccessRsaCertificate
               {
                   PublicKey = rsaProvider.ExportCspBlob(includePrivateParameters: false)
               };
    }

    #endregion Methods

    #region Static Methods

    /// <summary>
    /// Creates a new 2048-bit key and stores both the full blob and the public-only blob, so the
    /// result can both sign and verify.
    /// </summary>
    public static WriteAccessRsaCertificate GenerateNew()
    {
        WriteAccessRsaCertificate result = new();

        using RSACryptoServiceProvider rsaProvider = new(2048);

        rsaProvider.PersistKeyInCsp = false;
        result.PrivateKey = rsaProvider.ExportCspBlob(includePrivateParameters: true);
        result.PublicKey = rsaProvider.ExportCspBlob(includePrivateParameters: false);

        return result;
    }

    public static WriteAccessRsaCertificate ImportPrivate(string base64Source, string passwordHash)
    {
        EncryptedContainer container = EncryptedContainer.FromBase64String(base64Source);

        // Only containers whose type id equals the WriteAccessRsa constant are accepted; any other
        // id throws a CryptographicException naming that id.
        if (!string.Equals(
                container.TypeID,
                Constants.WriteAccessRsa,
                StringComparison.InvariantCulture))
        {
            throw new CryptographicException(
                Properties.Resources.EncryptedType
                + container.TypeID
                + Properties.Resources.CannotBeUsedAsRsaKeyStore);
        }

        return new WriteAccessRsaCertificate
               {
                   PrivateKey = container.DecryptWithPassword(passwordHash)
               };
    }

    /// <summary>
    /// The input is a bare base64 public blob as written by ExportPublic, with no container or
    /// password.
    /// </summary>
    public static WriteAccessRsaCertificate ImportPublic(string base64Source)
    {
        return new WriteAccessRsaCertificate
               {
                   PrivateKey = null,
                   PublicKey = Convert.FromBase64String(base64Source)
               };
    }

    /// <summary>
    /// Requires a private key: the blob is encrypted with the password hash and tagged as
    /// WriteAccessRsa, so ImportPrivate can read it back.
    /// </summary>
    public string ExportPrivate(string passwordHash) =>
        EncryptedContainer
            .EncryptWithPassword(
                Constants.WriteAccessRsa,
                passwordHash,
                PrivateKey!)
            .ToBase64String();

    /// <summary>
    /// Requires a public key; the output is the raw blob in base64.
    /// </summary>
    public string ExportPublic() => Convert.ToBase64String(PublicKey!);

    #endregion Static Methods
}
