using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Computation. Contains representation of a single remote state of
    /// the computation.
    /// </summary>
    [DataContract]
    public class ComputationItemDto
    {
        /// <summary>
        /// Identifier of the computation.
        /// </summary>
        [DataMember(Name = "computationId")]
        public string ComputationId { get; set; }

        /// <summary>
        /// A unique replaced computation identifier. It is use, when the
        /// device has a cloned computation from the main device, and the
        /// identifier of the cloned computation is needed to pair
        /// the computations.
        /// </summary>
        [DataMember(Name = "replacedComputationId")]
        public string ReplacedComputationId { get; set; }

        /// <summary>
        /// The displayName of the computation.
        /// </summary>
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The icon of the computation.
        /// </summary>
        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Timestamp (unix epoch in milliseconds) of the computation start.
        /// </summary>
        [DataMember(Name = "startTimestamp")]
        public string StartTimestamp { get; set; }

        /// <summary>
        /// Name of the space on the device on which these computation is allocated.
        /// </summary>
        [DataMember(Name = "spaceName")]
        public string SpaceName { get; set; }

        /// <summary>
        /// A current state of the computation.
        /// </summary>
        [DataMember(Name = "state")]
        public ComputationStateDto State { get; set; }

        /// <summary>
        /// The source of event of the state change, which caused computation
        /// update.
        /// </summary>
        [DataMember(Name = "eventSource")]
        public EventSourceDto EventSource { get; set; }

        /// <summary>
        /// Text of the current status.
        /// </summary>
        [DataMember(Name = "statusText")]
        public string StatusText { get; set; }

        /// <summary>
        /// Total warnings counter.
        /// </summary>
        [DataMember(Name = "totalWarnings")]
        public int TotalWarnings { get; set; }

        /// <summary>
        /// Statuses of particular computation nodes.
        /// </summary>
        [DataMember(Name = "statuses")]
        public StatusCollectionItemDto[] Statuses { get; set; }

        /// <summary>
        /// Warnings of particular computation nodes.
        /// </summary>
        [DataMember(Name = "warnings")]
        public WarningsCollectionItemDto[] Warnings { get; set; }

        /// <summary>
        /// Array containing standard and extended \ user-defined parameters provided
        /// when the computation was scheduled.
        /// </summary>
        [DataMember(Name = "parameters")]
        public TaskSerializedParameterDto[] Parameters { get; set; }
    }
}
