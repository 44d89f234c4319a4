/*
 * Implicitly numbered 0 to 2; Unspecified is the default, then Read, Write.
 */
namespace Morph.AgentContracts.RPCModels {

	public enum ServerSpaceFileAccessModeDto {
		Unspecified,
		Read,
		Write
	}
}
