namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// This notification is raised every time the computation state has
    /// changed.
    /// </summary>
    public sealed class ComputationStateChangedNotification
    {
        /// <summary>
        /// Space on which the computation is allocated.
        /// </summary>
        public string SpaceName { get; set; }
        
        /// <summary>
        /// Identifier of the computation.
        /// </summary>
        public string ComputationId { get; set; }

        /// <summary>
        /// The source of event of the state change, which caused computation
        /// update.
        /// </summary>
        public EventSourceDto EventSource { get; set; }

        /// <summary>
        /// The state of the computation.
        /// </summary>
        public ComputationStateDto State { get; set; }

        /// <summary>
        /// Causality of the state change. This class has no DataContract attributes, so its member
        /// names on the wire follow whatever serializer settings the caller uses, not fixed JSON
        /// names.
        /// </summary>
        public CausalityDto Causality { get; set; }
    }
}
