namespace Morph.Server.BusinessLogic.Helper;
/// <summary>
/// The result of checking if a Windows certificate is accessible for a given identity.
/// </summary>
public abstract class CertAccessCheckResult
{
    /// <summary>
    /// The private constructor means only the nested types can derive, so the set of outcomes is
    /// closed for exhaustive matching.
    /// </summary>
    private CertAccessCheckResult() { }

    public sealed class Ok : CertAccessCheckResult;
    public sealed class CertificateNotFound : CertAccessCheckResult;
    public sealed class NoPrivateKey : CertAccessCheckResult;
    public sealed class CannotAcquireKey : CertAccessCheckResult;
    public sealed class CannotReadSecurityDescriptor : CertAccessCheckResult;
    public sealed class AccessNotGranted : CertAccessCheckResult;
    public sealed class ServiceAccountUnknown : CertAccessCheckResult;
    /// <summary>
    /// This is the only outcome that carries data, namely the exception that was caught.
    /// </summary>
    public sealed class UnexpectedError(Exception exception) : CertAccessCheckResult
    {
        public Exception Exception { get; } = exception;
    }
}
