/*
 * Describes one workflow state by short code, label and icon. DisplayName joins Id and Label with
 * " - ", so Id "OPN" and Label "Open" give "OPN - Open".
 */
namespace Morph.CSContracts.Boards.Issues;

public class IssueState {
    public string? Id { get; set; }
    public string? Label { get; set; }
    public string? Icon { get; set; }

    // Convenience: combined display
    public string DisplayName => Id + " - " + Label;

    // Built-in state IDs
    public static class BuiltInIds {
        /// <summary>
        /// Fixed short codes for the built-in states, used as Id values.
        /// </summary>
        public const string Open = "OPN";
        public const string Started = "STR";
        public const string InProgress = "PRG";
        public const string NearingCompletion = "NCP";
        public const string Delayed = "DLY";
        public const string Done = "DN";
        public const string Abandoned = "ABN";
    }
}
