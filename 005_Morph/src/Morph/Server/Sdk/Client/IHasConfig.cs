namespace Morph.Server.Sdk.Client
{
    /// <summary>A client that tells the configuration it was built with.</summary>
    public interface IHasConfig
    {
        ClientConfiguration Config { get; }
    }
}
