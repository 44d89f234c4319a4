/*
 * Defines a server command that searches a folder tree for files by name terms and by optional
 * extension terms. All three inputs are held as typed text values. Save and Read must use the same
 * three element names, or a saved command will not load back. Clone copies the three values onto a
 * command tied to a new action. Validation and column and parameter collection pass each step on
 * to each text in turn, while GetDescription and GenerateDocumentation turn the current values
 * into readable sentences.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("morphservercommand-findfilesrecursively")]
    [ActionCapability(ActionCapability.FindFiles)]
    public class MorphServerCommandFindFilesRecursively : MorphServerCommandBase
    {
        /// <summary>
        /// Each of the three inputs starts as a plain-text value, so a new command has non-null
        /// texts until a setter replaces one.
        /// </summary>
        private TypifiedText targetFolderPath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText searchFileNamesTerms = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText searchFileExtensionTerms = new TypifiedText(TypifiedTextType.Text);

        public MorphServerCommandFindFilesRecursively(MorphServerCommandAction action)
            : base(action)
        {
        }

        public TypifiedText TargetFolderPath
        {
            get { return targetFolderPath; }
            set { targetFolderPath = value; }
        }

        public TypifiedText SearchFileNamesTerms
        {
            get { return searchFileNamesTerms; }
            set { searchFileNamesTerms = value; }
        }

        public TypifiedText SearchFileExtensionTerms
        {
            get { return searchFileExtensionTerms; }
            set { searchFileExtensionTerms = value; }
        }

        /// <summary>
        /// Each text adds its column names to the caller's shared list, path first, then name
        /// terms, then extension terms. The list is not cleared here, so names add up across calls.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.TargetFolderPath.CollectColumnNames(refColumnNames);
            this.SearchFileNamesTerms.CollectColumnNames(refColumnNames);
            this.SearchFileExtensionTerms.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.TargetFolderPath.CollectParameterNames(refParameterNames);
            this.SearchFileNamesTerms.CollectParameterNames(refParameterNames);
            this.SearchFileExtensionTerms.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// All three texts report into the same error collection. The boolean argument is true for
        /// the name terms and false for the path and extension texts, so the three are not all
        /// checked the same way.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.TargetFolderPath.ValidateProperties(res, "target folder path", false, parameters, FirstInput);
            this.SearchFileNamesTerms.ValidateProperties(res, "search file names terms", true, parameters, FirstInput);
            this.SearchFileExtensionTerms.ValidateProperties(res, "search file extension terms", false, parameters, FirstInput);
        }

        /// <summary>
        /// Only the name terms appear in this short description; the folder and the extension terms
        /// are left out.
        /// </summary>
        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return "Find files whose names contain " + this.SearchFileNamesTerms.ToString("terms ", "", false, string.Empty);
        }

        /// <summary>
        /// Each child element is looked up by name, so element order in the XML does not matter.
        /// The names must match those written by Save.
        /// </summary>
        public override void Read(XElement data)
        {
            this.TargetFolderPath.Read(data.Element("target-folder-path"));
            this.SearchFileNamesTerms.Read(data.Element("search-file-names-terms"));
            this.SearchFileExtensionTerms.Read(data.Element("search-file-extension-terms"));
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                this.TargetFolderPath.Save("target-folder-path"),
                this.SearchFileNamesTerms.Save("search-file-names-terms"),
                this.SearchFileExtensionTerms.Save("search-file-extension-terms"));
        }

        /// <summary>
        /// The new command is bound to the given action and gets the result of Clone on each text
        /// rather than the same instances.
        /// </summary>
        public override MorphServerCommandBase Clone(MorphServerCommandAction action)
        {
            return new MorphServerCommandFindFilesRecursively(action)
            {
                TargetFolderPath = this.TargetFolderPath.Clone(),
                SearchFileNamesTerms = this.SearchFileNamesTerms.Clone(),
                SearchFileExtensionTerms = this.SearchFileExtensionTerms.Clone()
            };
        }

        /// <summary>
        /// Builds one paragraph in a fixed order: the name clause, then the optional extension
        /// clause, then the folder. Example: name terms "log report" give Find files whose name
        /// contains "log" or contains "report", followed by the extension clause if any and the
        /// folder.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph description = new Paragraph("Find files");
            int i;
            // Splitting on spaces with RemoveEmptyEntries drops the blanks between repeated
            // spaces, so "a  b" yields two terms, not three.
            string[] termsToSearchFor = this.SearchFileNamesTerms.Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (i = 0; i < termsToSearchFor.Length; i = i + 1)
            {
                // The first term opens the clause and every later term is joined with "or", so the
                // terms read as alternatives.
                if (i == 0)
                {
                    description.AddText(" whose name contains \"" + termsToSearchFor[i] + "\"", null);
                }
                else
                {
                    description.AddText(" or contains \"" + termsToSearchFor[i] + "\"", null);
                }
            }
            description.AddText(" ", null);
            // The extension clause is added only when the value has non-whitespace text. Otherwise
            // the sentence goes straight from the name clause to the folder.
            if (!string.IsNullOrWhiteSpace(this.SearchFileExtensionTerms.Value))
            {
                description.AddText("whote file name ends with ", null);
                string[] searchFileExtensionTerms = this.SearchFileExtensionTerms.Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (i = 0; i < searchFileExtensionTerms.Length; i = i + 1)
                {
                    if (i == 0)
                    {
                        // Example: extensions ".txt .csv" add ".txt" or ".csv", then the joining
                        // word below.
                        description.AddText("\"" + searchFileExtensionTerms[i] + "\"", null);
                    }
                    else
                    {
                        description.AddText(" or \"" + searchFileExtensionTerms[i] + "\"", null);
                    }
                }
                // The trailing "and" joins the extension clause to the folder clause that always
                // follows.
                description.AddText(" and ", null);
            }
            description.AddText("are in the folder tree rooted at ", null);
            // The folder path is rendered by the text itself and is not added as a quoted string.
            this.TargetFolderPath.AddAsFolderToDocumentation(description, string.Empty);
            description.AddText(" ", null);
            step.AddParagraph(description);
        }

    }
}
