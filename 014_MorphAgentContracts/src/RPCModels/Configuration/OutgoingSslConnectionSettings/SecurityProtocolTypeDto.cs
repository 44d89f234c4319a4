/*
 * Implicit values run from 0, so Ssl30 is this enum's default.
 */
namespace Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings {
	public enum SecurityProtocolTypeDto {
		Ssl30,
		Tls10,
		Tls11
	}
}
