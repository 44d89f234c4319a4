/*
 * Gathers settings for several parameter kinds in one class: value lists and selections, file
 * count, size and extension limits, a multiline flag, a mode and separators. The file limits are
 * nullable ints, so an absent limit stays distinct from zero.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public class ProjectTypedParameterDetailsDto
    {
        [DataMember(Name = "availableValues")]
        public MorphParameterValueListItemDto[] AvailableValues { get; set; }
        /// <summary>
        /// This property reads the key "sepatatorString" while SeparatorString below reads
        /// "separatorString"; each is filled only from its own key.
        /// </summary>
        [DataMember(Name = "sepatatorString")]
        public string SepatatorString { get; set; }
        [DataMember(Name = "selectedValues")]
        public string[] SelectedValues { get; set; }

        [DataMember(Name = "minFileCount")]
        public int? MinFileCount { get; set; }
        [DataMember(Name = "maxFileCount")]
        public int? MaxFileCount { get; set; }
        [DataMember(Name = "maxFileSizeKB")]
        public int? MaxFileSizeKB { get; set; }
        [DataMember(Name = "allowedExtensions")]
        public string[] AllowedExtensions { get; set; }

        [DataMember(Name = "isMultiline")]
        public bool MultiLine { get; set; }
        [DataMember(Name = "restrictFileTypes")]
        public bool RestrictFileTypes { get; set; }

        [DataMember(Name = "mode")]
        public string Mode { get; set; }
        [DataMember(Name = "separatorString")]
        public string SeparatorString { get; set; }
    }
}
