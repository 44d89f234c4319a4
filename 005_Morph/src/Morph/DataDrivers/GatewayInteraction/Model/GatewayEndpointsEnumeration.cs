namespace Morph.DataDrivers.GatewayInteraction.Model
{
	/// <summary>
	/// The webhook endpoints the gateway lists for a space.
	/// </summary>
	public sealed class GatewayEndpointsEnumeration
	{
		public GatewayEndpointEnumerationItem[] Values { get; set; }
	}

	/// <summary>
	/// One webhook endpoint: its id, name and the URL callers send to.
	/// </summary>
	public sealed class GatewayEndpointEnumerationItem
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string EndpointUrl { get; set; }
	}
}
