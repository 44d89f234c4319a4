/*
 * Implicit values from 0 make Forbid the default certificate-handling member.
 */
namespace Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings {
	public enum WrongCertificatesBehaviourDto {
		Forbid,
		PermitAll,
		PermitAllowlistOnly
	}
}
