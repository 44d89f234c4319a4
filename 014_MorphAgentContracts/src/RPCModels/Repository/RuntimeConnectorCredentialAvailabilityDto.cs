/*
 * Connector credential availability states; Available, being 0, is the enum default.
 */
namespace Morph.AgentContracts.RPCModels.Repository {

	public enum RuntimeConnectorCredentialAvailabilityDto {
		Available = 0,
		AuthorizationRequired = 1,
		Stale = 2,
		UnavailableInSharedOnlyScope = 3,
		InvalidPerUserConfiguration = 4
	}
}
