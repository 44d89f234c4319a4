namespace Morph.Server.BusinessLogic.Helper;

/// <summary>
/// The access <see cref="PrivateKeyAccessGranter"/> grants on a certificate's private key: read
/// (GENERIC_READ) or full control (GENERIC_ALL).
/// </summary>
public enum PrivateKeyAccessPermission
{
    Read,
    FullControl,
}
