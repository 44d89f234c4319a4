/*
 * Resolution scope kinds; SharedOnly is 0 and therefore the default value.
 */
namespace Morph.AgentContracts.RPCModels {
	public enum ResolutionScopeKindDto {
		SharedOnly = 0,
		ForUser = 1
	}
}
