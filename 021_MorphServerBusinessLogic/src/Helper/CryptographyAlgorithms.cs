using System.Reflection;
using System.Security.Cryptography;

namespace Morph.Server.BusinessLogic.Helper
{
  /// <summary>
  /// The cryptography algorithms class file.
  /// </summary>
  public static class CryptographyAlgorithms
  {
    /// <summary>
    /// Creates sha 256 helper, because of incompatibility reasons in Windows environments.
    /// </summary>
    /// <returns>SHA256</returns>
    public static SHA256 CreateSHA256()
    {
      try {
        // The factory builds its default implementation through reflection, so a constructor
        // failure arrives wrapped in TargetInvocationException; other exception types propagate to
        // the caller.
        return SHA256.Create();
      }
      catch (TargetInvocationException) {
        // Falls back to the Windows native provider; if this constructor throws too, the exception
        // propagates.
        return new SHA256CryptoServiceProvider();
      }
    }

    /// <summary>
    /// Creates AES 256 helper, because of incompatibility reasons in Windows environments.
    /// </summary>
    /// <returns>Aes</returns>
    public static Aes CreateAes()
    {
      try {
        return Aes.Create();
      }
      catch (TargetInvocationException) {
        // Same fallback as for SHA-256, using the native AES provider.
        return new AesCryptoServiceProvider();
      }
    }
  }
}
