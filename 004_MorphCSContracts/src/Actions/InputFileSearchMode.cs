using System.ComponentModel;

namespace Morph.CSContracts.Actions
{
    // How InputFileDefinition matches file names in a folder; PlainText is read when the attribute is missing.
    public enum InputFileSearchMode
    {
        [Description("Plain text")] PlainText,
        [Description("Wild card")] WildCard,
        [Description("Regular expression")] RegularExpression
    }
}
