/*
 * Declares string fault-code constants, each valued as its own name.
 */
namespace Morph.AgentContracts.RPCModels
{
    public static class TopFaultCodes
    {
        /// <summary>
        /// nameof yields "Generic", so renaming this constant also changes its value.
        /// </summary>
        public const string Generic = nameof(Generic);
    }
}
