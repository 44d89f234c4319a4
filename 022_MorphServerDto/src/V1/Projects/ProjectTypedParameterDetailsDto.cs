using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Projects
{
    /// <summary>
    /// Base class for all parameter details that are project typed.
    /// </summary>
    public abstract class ProjectTypedParameterDetailsDto
    {
        /// <summary>
        /// Protected, so only the nested types can create instances.
        /// </summary>
        protected ProjectTypedParameterDetailsDto()
        {
        }


        /// <summary>
        /// Gets type of the <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        [JsonIgnore]
        public abstract string Type { get; }

        /// <summary>
        /// Gets the required parameter value string of the <see cref="MorphProjectParameterItemDto"/> class.
        /// </summary>
        [JsonIgnore]
        public string? ValueString { get; protected set; }

        /// <summary>
        /// Type Text for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class Text : ProjectTypedParameterDetailsDto
        {
            /// <summary>
            /// Constructs a new instance of <see cref="ProjectTypedParameterDetailsDto"/>. 
            /// </summary>
            public Text(string value, bool multiLine = false)
            {
                // MultiLine is false unless asked for.
                MultiLine = multiLine;
                ValueString = value;
            }

            /// <summary>
            /// The type string is sent to clients; changing it changes the contract.
            /// </summary>
            public sealed override string Type => "Text";

            /// <summary>
            /// Gets a state of multiline of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("isMultiline")]
            public bool MultiLine { get; }
        }
        
        /// <summary>
        /// Type FilePath for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class FilePath : ProjectTypedParameterDetailsDto
        {
            public FilePath(string value)
            {
                ValueString = value;
            }

            public sealed override string Type => "FilePath";
        }
        
        /// <summary>
        /// Type Date for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class Date : ProjectTypedParameterDetailsDto
        {
            public Date(string value)
            {
                ValueString = value;
            }

            public sealed override string Type => "Date";
        }
        
        /// <summary>
        /// Holds a computed value as its string.
        /// </summary>
        public sealed class Calculated : ProjectTypedParameterDetailsDto
        {
            public Calculated(string value)
            {
                ValueString = value;
            }

            public sealed override string Type => "Calculated";
        }

        /// <summary>
        /// Type FolderPath for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class FolderPath : ProjectTypedParameterDetailsDto
        {
            public FolderPath(string value)
            {
                ValueString = value;
            }

            public override string Type => "FolderPath";
        }
        
        /// <summary>
        /// Type Checkbox for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class Checkbox : ProjectTypedParameterDetailsDto
        {
            public Checkbox(string value)
            {
                ValueString = value;
            }

            public override string Type => "Checkbox";
        }

        /// <summary>
        /// Type FixedList for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class FixedList : ProjectTypedParameterDetailsDto
        {
            /// <summary>
            /// Null list of choices is rejected; an empty array is accepted.
            /// </summary>
            public FixedList(string value, MorphParameterValueListItemDto[] availableValues)
            {
                ValueString = value;
                AvailableValues = availableValues ?? throw new ArgumentNullException(nameof(availableValues));
            }

            /// <summary>
            /// Gets available values of the <see cref="ProjectTypedParameterDetailsDto"/> class of the FixedList type.
            /// </summary>
            [JsonProperty("availableValues")]
            public MorphParameterValueListItemDto[] AvailableValues { get; }
            
            public override string Type => "FixedList";
        }

        /// <summary>
        /// Type MultipleChoice for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class MultipleChoice : ProjectTypedParameterDetailsDto
        {
            /// <summary>
            /// Selected values and choices must not be null; a null separator becomes empty.
            /// </summary>
            public MultipleChoice(string value, string[] selectedValues, MorphParameterValueListItemDto[] availableValues, string sepatatorString)
            {
                ValueString = value;
                SelectedValues = selectedValues ?? throw new ArgumentNullException(nameof(selectedValues));
                AvailableValues = availableValues ?? throw new ArgumentNullException(nameof(availableValues));
                // The JSON name keeps the same spelling as the property, so clients expect it.
                SepatatorString = sepatatorString ?? string.Empty;
            }

            /// <summary>
            /// Gets available values of the <see cref="ProjectTypedParameterDetailsDto"/> class of the MultipleChoice type.
            /// </summary>
            [JsonProperty("availableValues")]
            public MorphParameterValueListItemDto[] AvailableValues { get; }

            /// <summary>
            /// Gets a string that separates value items in the value string of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("sepatatorString")]
            public string SepatatorString { get; }
            
            /// <summary>
            /// Gets selected values of the of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("selectedValues")]
            public string[] SelectedValues { get; }
            
            /// <summary>
            /// Selected values are sent apart from ValueString and are not checked against it here.
            /// </summary>
            public override string Type => "MultipleChoice";
        }

        /// <summary>
        /// Type Uploads for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class Uploads : ProjectTypedParameterDetailsDto
        {
            /// <summary>
            /// Limits are nullable; null means no limit is set. MaxFileSizeKB of 1024 means 1 MB.
            /// </summary>
            public Uploads(string value, int? minFileCount, int? maxFileCount, int? maxFileSizeKb, string[]? allowedExtensions, bool restrictFileTypes)
            {
                MinFileCount = minFileCount;
                MaxFileCount = maxFileCount;
                MaxFileSizeKB = maxFileSizeKb;
                // Extensions may be null, and RestrictFileTypes is a separate switch.
                AllowedExtensions = allowedExtensions;
                RestrictFileTypes = restrictFileTypes;
                ValueString = value;
            }

            /// <summary>
            /// The wire type is UploadsParameter, not the class name.
            /// </summary>
            public sealed override string Type => "UploadsParameter";

            /// <summary>
            /// Gets min file count of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("minFileCount")]
            public int? MinFileCount { get; }
            
            /// <summary>
            /// Gets max file count of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("maxFileCount")]
            public int? MaxFileCount { get; }
            
            /// <summary>
            /// Gets max file size in kb of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("maxFileSizeKB")]
            public int? MaxFileSizeKB { get; }
            
            /// <summary>
            /// Gets allowed file extensions of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("allowedExtensions")]
            public string[]? AllowedExtensions { get; }
            
            /// <summary>
            /// Gets restriction flag of the <see cref="ProjectTypedParameterDetailsDto"/> class.
            /// </summary>
            [JsonProperty("restrictFileTypes")]
            public bool RestrictFileTypes { get; }
        }

        /// <summary>
        /// Type ColumnSelector for the parameter <see cref="ProjectTypedParameterDetailsDto"/>.
        /// </summary>
        public sealed class ColumnSelector : ProjectTypedParameterDetailsDto
        {
            /// <summary>
            /// Null separator becomes empty and null selection becomes an empty array, unlike
            /// MultipleChoice, which rejects null.
            /// </summary>
            public ColumnSelector(string value, ColumnSelectorModeDto mode, string separatorString, string[] selectedValues)
            {
                ValueString = value;
                Mode = mode;
                SeparatorString = separatorString ?? string.Empty;
                SelectedValues = selectedValues ?? Array.Empty<string>();
            }

            /// <summary>
            /// Gets mode of the <see cref="ProjectTypedParameterDetailsDto"/> class of the <see cref="ProjectTypedParameterDetailsDto.ColumnSelector"/> type.
            /// </summary>
            [JsonProperty("mode")]
            public ColumnSelectorModeDto Mode { get; }

            /// <summary>
            /// Gets separator string of the <see cref="ProjectTypedParameterDetailsDto"/> class of the <see cref="ProjectTypedParameterDetailsDto.ColumnSelector"/> type.
            /// </summary>
            [JsonProperty("separatorString")]
            public string SeparatorString { get; }

            /// <summary>
            /// Gets selected values of the <see cref="ProjectTypedParameterDetailsDto"/> class of the <see cref="ProjectTypedParameterDetailsDto.ColumnSelector"/> type.
            /// </summary>
            [JsonProperty("selectedValues")]
            public string[] SelectedValues { get; }

            public override string Type => "ColumnSelector";
        }
    }
}
