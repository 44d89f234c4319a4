/*
 * Two behaviors: Throw is 0 and the default, UseDefault is 1.
 */
namespace Morph.AgentContracts.RPCModels.SharedMemory {
	public enum MissingKeyBehaviorDto {
		Throw = 0,
		UseDefault = 1
	}
}
