using System;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Exceptions;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Sentences that several steps add to their documentation: the thousand separator, what happens when the
    /// file to write exists or the file to read is missing, and texts that go into an appendix when long.
    /// </summary>
    public static class DocumentationUtil
    {
        /// <summary>
        /// "thousand separator is comma"; Default names the separator it stands for with the given decimal
        /// separator ("thousand separator is default (comma)"). capitalize starts the text with a capital.
        /// </summary>
        public static string GetThousandSeparatorDescription(ThousandSeparator thousandSeparator, DecimalSeparator decimalSeparator, bool capitalize)
        {
            string name = SeparatorName(TextUtil.ThousandSeparatorToChar(thousandSeparator, decimalSeparator));
            string value = thousandSeparator == ThousandSeparator.Default ? "default (" + name + ")" : name;
            return (capitalize ? "Thousand" : "thousand") + " separator is " + value;
        }

        private static string SeparatorName(char separator)
        {
            switch (separator)
            {
                case ',':
                    return "comma";
                case '.':
                    return "point";
                case ' ':
                    return "space";
                case '\0':
                    return "none";
                default:
                    return StringUtil.InQuotes(separator.ToString());
            }
        }

        /// <summary>
        /// The column name as the documentation shows column names.
        /// </summary>
        public static string FormatColumnName(string name)
        {
            return ContractsUtil.ColumnName(name);
        }

        /// <summary>
        /// Adds the sentence telling what is done when the file to write already exists.
        /// </summary>
        public static void AddFileExistsOption(this Paragraph paragraph, FileExistsOptionWithRename option)
        {
            switch (option)
            {
                case FileExistsOptionWithRename.Overwrite:
                    paragraph.AddText(FileExistsOverwrite);
                    break;
                case FileExistsOptionWithRename.Rename:
                    paragraph.AddText(FileExistsRename);
                    break;
                case FileExistsOptionWithRename.HaltProjectExecution:
                    paragraph.AddText(FileExistsHalt);
                    break;
                default:
                    throw new UnsupportedEnumValueException(option);
            }
        }

        /// <summary>
        /// AddFileExistsOption under the name ExportTableauAction calls.
        /// </summary>
        public static void AddDestinationFileExistsOptionDocumentation(this Paragraph paragraph, FileExistsOptionWithRename option)
        {
            AddFileExistsOption(paragraph, option);
        }

        /// <summary>
        /// AddFileExistsOption under the name ExportQlikViewAction calls.
        /// </summary>
        public static void AddRun(this Paragraph paragraph, FileExistsOptionWithRename option)
        {
            AddFileExistsOption(paragraph, option);
        }

        /// <summary>
        /// Adds the sentence telling what is done when the file to write already exists.
        /// </summary>
        public static void AddFileExistsAction(Paragraph paragraph, FileExistsOption option)
        {
            switch (option)
            {
                case FileExistsOption.Overwrite:
                    paragraph.AddText(FileExistsOverwrite);
                    break;
                case FileExistsOption.DoNothing:
                    paragraph.AddText(FileExistsDoNothing);
                    break;
                case FileExistsOption.HaltProjectExecution:
                    paragraph.AddText(FileExistsHalt);
                    break;
                default:
                    throw new UnsupportedEnumValueException(option);
            }
        }

        /// <summary>
        /// AddFileExistsAction on the given paragraph, or on a new one when it is null; returns the paragraph.
        /// </summary>
        public static Paragraph GetDocumentation(Paragraph? paragraph, FileExistsOption option)
        {
            paragraph ??= new Paragraph();
            AddFileExistsAction(paragraph, option);
            return paragraph;
        }

        /// <summary>
        /// GetDocumentation under the name ExportDatasetAction calls (a null paragraph gives a new one).
        /// </summary>
        public static Paragraph ToParagraph(this Paragraph? paragraph, FileExistsOption option) => GetDocumentation(paragraph, option);

        /// <summary>
        /// The sentence of AddFileExistsOption on the given paragraph, or on a new one when it is null.
        /// </summary>
        public static Paragraph ToParagraph(this Paragraph? paragraph, FileExistsOptionWithRename option)
        {
            paragraph ??= new Paragraph();
            AddFileExistsOption(paragraph, option);
            return paragraph;
        }

        /// <summary>
        /// Warns that an existing file is overwritten; the other options are told as AddFileExistsAction does.
        /// </summary>
        public static void AddFileExistsCaution(Paragraph paragraph, FileExistsOption option)
        {
            if (option == FileExistsOption.Overwrite)
            {
                paragraph.AddText(FileExistsCaution);
            }
            else
            {
                AddFileExistsAction(paragraph, option);
            }
        }

        /// <summary>
        /// Adds prefix and the option's description, then a period; lowercase puts the description in lower
        /// case (after a prefix ending in a comma).
        /// </summary>
        public static void AddFileNotFoundAction(Paragraph paragraph, FileNotFoundOption option, string prefix, bool lowercase)
        {
            string description = EnumUtil.GetEnumDescription(option);
            paragraph.AddText(prefix + (lowercase ? description.ToLower() : description) + ".");
        }

        /// <summary>
        /// Adds " If ", the condition, a comma, the option's description and a period (the server commands'
        /// option sentences); lowercase as in AddFileNotFoundAction.
        /// </summary>
        public static void Document(this Paragraph paragraph, Enum option, string condition, bool lowercase)
        {
            string description = EnumUtil.GetEnumDescription(option);
            paragraph.AddText(" If " + condition + ", " + (lowercase ? description.ToLower() : description) + ".");
        }

        /// <summary>
        /// Adds a space and the sentence of AddFileExistsAction.
        /// </summary>
        public static void Document(this Paragraph paragraph, FileExistsOption option)
        {
            paragraph.AddText(" ");
            AddFileExistsAction(paragraph, option);
        }

        /// <summary>
        /// AddFileNotFoundAction on the given paragraph, or on a new one when it is null; returns the paragraph.
        /// </summary>
        public static Paragraph GetDocumentation(Paragraph? paragraph, FileNotFoundOption option, string prefix, bool lowercase)
        {
            paragraph ??= new Paragraph();
            AddFileNotFoundAction(paragraph, option, prefix, lowercase);
            return paragraph;
        }

        /// <summary>
        /// Adds a (possibly parameterized) text as it is written: in the step while it has at most threshold
        /// lines, else as an appendix that the step refers to.
        /// </summary>
        public static void AddParameterizedText(string text, Step step, Appendices appendices, int threshold)
        {
            text.AddDocumentationTextBlockPreformatted(step, appendices, threshold);
        }

        /// <summary>
        /// The same as AddParameterizedText.
        /// </summary>
        public static void GenerateDocumentationSubSection(string text, Step step, Appendices appendices, int threshold)
        {
            AddParameterizedText(text, step, appendices, threshold);
        }

        private const string FileExistsOverwrite = " If the file already exists, it is overwritten.";
        private const string FileExistsRename = " If the file already exists, the new file is saved under a new name.";
        private const string FileExistsDoNothing = " If the file already exists, nothing is done.";
        private const string FileExistsHalt = " If the file already exists, the project execution is halted.";
        private const string FileExistsCaution = " Caution: an existing file of the same name is overwritten.";
    }
}
