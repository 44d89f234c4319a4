namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Raised when only the status text of a computation changes. It has no DataContract
    /// attributes, so its wire names depend on serializer settings.
    /// </summary>
    public sealed class ComputationStatusTextChangedNotification
    {
        /// <summary>
        /// Space, on which the computation is allocated.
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
        /// New status text.
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Causality of the text change.
        /// </summary>
        public CausalityDto Causality { get; set; }
    }
}
