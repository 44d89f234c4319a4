namespace Morph.Server.Sdk.Model
{
    /// <summary>Which scheme the client uses when the server address gives none.</summary>
    public enum HttpSecurityState
    {
        /// <summary>Https first; plain http when the server does not answer on https.</summary>
        Default = 0,
        ForceHttp = 1,
        ForceHttps = 2
    }
}
