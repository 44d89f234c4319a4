namespace Morph.Server.Dto.SignalR
{
    /// <summary>
    /// The computation notification features of an upgraded connection.
    /// </summary>
    public sealed class ComputationFeaturesDto
    {
        public bool UseCausalityId { get; set; }
    }
}
