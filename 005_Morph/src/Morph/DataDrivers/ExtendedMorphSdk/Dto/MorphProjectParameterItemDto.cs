/*
 * Describes one project parameter by name, type, default, note and display name, with
 * kind-specific settings nested in a ProjectTypedParameterDetailsDto. The type, the default value
 * and every other scalar field are plain strings, so dates or flags arrive as text and are not
 * parsed here.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public class MorphProjectParameterItemDto
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "parameterType")]
        public string ParameterType { get; set; }
        [DataMember(Name = "defaultValue")]
        public string DefaultValue { get; set; }
        [DataMember(Name = "note")]
        public string Note { get; set; }
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
        [DataMember(Name = "details")]
        public ProjectTypedParameterDetailsDto Details { get; set; }

        /// <summary>
        /// Ten string constants for parameter kinds, each equal to its own name; this type does not
        /// restrict ParameterType to them.
        /// </summary>
        public static class ProjectTypedParameterDetailTypes
        {
            public const string Text = "Text";
            public const string FilePath = "FilePath";
            public const string Date = "Date";
            public const string Calculated = "Calculated";
            public const string FolderPath = "FolderPath";
            public const string Checkbox = "Checkbox";
            public const string FixedList = "FixedList";
            public const string MultipleChoice = "MultipleChoice";
            public const string UploadsParameter = "UploadsParameter";
            public const string ColumnSelector = "ColumnSelector";
        }
    }
}
