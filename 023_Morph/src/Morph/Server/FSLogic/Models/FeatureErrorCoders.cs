namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Error codes of the space feature exceptions that are named by a constant; the value follows
    /// the WA_ codes the other web automation exceptions give.
    /// </summary>
    public static class FeatureErrorCoders
    {
        public const string WebAutomation_GatewayUnreachable = "WA_GatewayUnreachable";
    }
}
