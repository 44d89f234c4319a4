using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
    public partial class TypifiedText
    {
        /// <summary>
        /// The path as a file: the kind of file system object named first (a space appended unless
        /// it ends with one; an empty name leaves it out), then the path as AddAsPathToDocumentation
        /// writes it.
        /// </summary>
        public void AddAsFileToDocumentation(Paragraph p, string fileSystemObjectTypeName = "")
        {
            AddAsFileSystemObjectToDocumentation(p, fileSystemObjectTypeName);
        }

        /// <summary>The path as a folder, in the same form as AddAsFileToDocumentation.</summary>
        public void AddAsFolderToDocumentation(Paragraph p, string fileSystemObjectTypeName = "")
        {
            AddAsFileSystemObjectToDocumentation(p, fileSystemObjectTypeName);
        }

        /// <summary>
        /// The text as the documentation shows it, as ToString(emptyText, firstValueText, false, "") gives it (the
        /// callers pass the same pairs to both): emptyText in place of a value not set ("<Unknown>"), the literal
        /// text, the parameter name in curly braces, or firstValueText and the column name in brackets.
        /// </summary>
        public string ToString(string emptyText, string firstValueText)
        {
            return ToString(emptyText, firstValueText, false, string.Empty);
        }

        private void AddAsFileSystemObjectToDocumentation(Paragraph p, string fileSystemObjectTypeName)
        {
            if (!string.IsNullOrEmpty(fileSystemObjectTypeName))
            {
                p.AddText(StringUtil.AppendIfNotEndsWith(fileSystemObjectTypeName, " "));
            }
            AddAsPathToDocumentation(p);
        }
    }
}
