namespace Morph.DataDrivers.GatewayInteraction
{
    /// <summary>
    /// Base of the webhook message retrievers that read from the gateway endpoint; the retrievers
    /// take nothing from it beyond the common type.
    /// </summary>
    public abstract class GatewayEndpointMessagesRetrieverBase
    {
    }
}
