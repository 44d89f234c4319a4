/*
 * Holds a description and a name, plus a flag for whether the described properties are valid.
 * IsEmpty is true only when both strings are null or empty, and Empty() builds such an instance
 * with the flag set to true.
 */
using System;

namespace Morph.CSContracts.Documentation
{
    public class InputOutputDescription
    {
        public const string StrInvalidProperties = " (Invalid properties)";

        public InputOutputDescription(
            string description,
            string name = "",
            bool arePropertiesValid = true)
        {
            Description = description;
            Name = name;
            ArePropertiesValid = arePropertiesValid;
        }

        public string Description { get; set; } = String.Empty;
        public string Name { get; set; } = String.Empty;
        public bool ArePropertiesValid { get; set; }
        public bool IsEmpty { get { return String.IsNullOrEmpty(Description) && String.IsNullOrEmpty(Name); } }

        public static InputOutputDescription Empty()
        {
            return new InputOutputDescription(String.Empty, String.Empty, true);
        }
    }
}
