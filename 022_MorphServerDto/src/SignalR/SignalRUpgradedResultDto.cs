namespace Morph.Server.Dto.SignalR
{
    /// <summary>
    /// The reply of the hub's Upgrade call: the features the connection now uses, or the error that
    /// refused the upgrade string.
    /// </summary>
    public sealed class SignalRUpgradedResultDto
    {
        public ComputationFeaturesDto Computations { get; set; }
        public Error.Error Error { get; set; }
    }
}
