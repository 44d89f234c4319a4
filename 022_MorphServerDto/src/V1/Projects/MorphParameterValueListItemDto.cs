using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Projects
{
    /// <summary>
    /// Information about an item of parameter list that contains available values and corresponding labels to show in UI.
    /// </summary>
    public sealed class MorphParameterValueListItemDto
    {
        /// <summary>
        /// Constructs a new instance of <see cref="MorphParameterValueListItemDto"/>. 
        /// </summary>
        /// <param name="value">Value of the available item.</param>
        /// <param name="label">Corresponding to the item label to display in UI.</param>
        public MorphParameterValueListItemDto(string value, string label)
        {
            // Null is rejected, so every list item has both a value and a label.
            Value = value ?? throw new ArgumentNullException(nameof(value));
            Label = label ?? throw new ArgumentNullException(nameof(label));
        }

        /// <summary>
        /// Gets a value of the required parameter of the <see cref="MorphParameterValueListItemDto"/> class.
        /// </summary>
        [JsonProperty("v")]
        public string Value { get; }
        
        /// <summary>
        /// Gets a label for UI of the parameter <see cref="MorphParameterValueListItemDto"/>.
        /// </summary>
        
        [JsonProperty("l")]
        public string Label { get; }
    }
}
