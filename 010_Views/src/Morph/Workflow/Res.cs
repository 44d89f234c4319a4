using System.Collections.Generic;

namespace Morph.Workflow
{
    /// <summary>
    /// The workflow editor's language texts by key (a resource set the tree does not hold; each text is read off its
    /// key). An unknown key gives the key.
    /// </summary>
    internal static class Res
    {
        private static readonly Dictionary<string, string> Texts = new()
        {
            ["Text_RenameTable"] = "Rename table",
            ["FileCommandOpenFieldHelper"] = "Open field helper",
            ["AddDatasetVirtualTable"] = " (virtual table)",
            ["AddDatasetTableSelectionPageTitle"] = "Add dataset: table selection",
            ["CastedTransformationMustSpecifyAtLeastOneColumn"] = "at least one calendar column",
            // The report PDF export fills these in (Res.Build): the file it would overwrite, the error's message.
            ["QuestionOverwritePdf"] = "The file {0} already exists. Do you want to overwrite it?",
            ["ErrorGeneratingPdf"] = "Generating the PDF failed: {0}",
        };

        public static string GetLanguageResource(string key) => Texts.TryGetValue(key, out string text) ? text : key;
    }
}
