namespace Morph.CSContracts.Network
{
    /// <summary>
    /// What to do with a server certificate that fails validation: refuse it, accept it, or accept it only when its host and fingerprint are on the list.
    /// </summary>
    public enum InvalidSslCertificateHandling
    {
        Forbid,
        PermitAll,
        PermitWhitelisted
    }
}
