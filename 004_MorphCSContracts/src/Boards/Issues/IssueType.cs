/*
 * Describes an issue type by code, label and icon, with an optional list of allowed state ids.
 * DisplayName joins Id and Label with " - ".
 */
namespace Morph.CSContracts.Boards.Issues;

public class IssueType {
    public string? Id { get; set; }
    public string? Label { get; set; }
    public string? Icon { get; set; }
    /// <summary>
    /// This can be null as well as empty.
    /// </summary>
    public List<string>? PossibleStateIds { get; set; }

    // Convenience: combined display
    public string DisplayName => Id + " - " + Label;

    // Built-in type IDs
    public static class BuiltInIds {
        /// <summary>
        /// Fixed short codes for the built-in types, used as Id values.
        /// </summary>
        public const string ActionRequired = "AR";
        public const string FYI = "FYI";
        public const string Event = "EVT";
        public const string Risk = "RSK";
        public const string Opportunity = "OPP";
    }
}
