/*
 * Log levels numbered 0 to 5, Verbose lowest and Fatal highest.
 */
namespace Morph.AgentContracts.RPCModels.LogEvents {
	public enum LogEventLevelDto {
		Verbose = 0,
		Debug = 1,
		Information = 2,
		Warning = 3,
		Error = 4,
		Fatal = 5
	}
}
