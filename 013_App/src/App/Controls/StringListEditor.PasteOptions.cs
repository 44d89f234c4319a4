using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Text;
using Morph.FSContracts;

namespace App.Controls;

internal sealed partial class StringListEditor
{
    /// <summary>
    /// The parser half of the paste options: the clipboard text read as a comma separated table with the chosen decimal
    /// and thousands marks, every row as data (the caller skips a header row itself), by the legacy or the new clipboard
    /// parser as the engine switch says (the same parse as the 010 paste list editor).
    /// </summary>
    private sealed partial class PasteOptions
    {
        public Dataset ParseClipboard() => Morph.Engine.FeatureFlags.UseLegacyCsvParser
            ? ClipboardTextImportDriver.ParseDataset(ClipboardText, true, new TextSeparator(TextSeparatorType.Comma), DecimalMark, ThousandsMark)
            : NewClipboardTextImportDriver.ParseDataset(ClipboardText, true, new TextSeparator(TextSeparatorType.Comma), DecimalMark, ThousandsMark);
    }
}
