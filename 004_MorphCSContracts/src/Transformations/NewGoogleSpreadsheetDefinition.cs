using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Defines a new Google spreadsheet destination.
    /// </summary>
    public class NewGoogleSpreadsheetDefinition
    {
        /// <summary>
        /// Initializes a new instance of <see cref="NewGoogleSpreadsheetDefinition"/>.
        /// </summary>
        public NewGoogleSpreadsheetDefinition()
        {
        }

        /// <summary>
        /// Starts as a text-typed value, so a definition that never reads XML still has non-null
        /// path, name and sheet objects to validate and save.
        /// </summary>
        TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Gets or sets the folder path of the new spreadsheet.
        /// </summary>
        public TypifiedText FolderPath
        {
            get
            {
                return folderPath;
            }

            set
            {
                folderPath = value;
            }
        }

        TypifiedText fileName = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Gets or sets the name of the new spreadsheet.
        /// </summary>
        public TypifiedText FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                fileName = value;
            }
        }

        NewGoogleSpreadsheetExistsOption spreadsheetExistsOption;

        /// <summary>
        /// Gets or sets a value specifying what to do if the spreadsheet already exists.
        /// </summary>
        public NewGoogleSpreadsheetExistsOption SpreadsheetExistsOption
        {
            get
            {
                return spreadsheetExistsOption;
            }

            set
            {
                spreadsheetExistsOption = value;
            }
        }

        TypifiedText sheetName = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Gets or sets the name of the new sheet.
        /// </summary>
        public TypifiedText SheetName
        {
            get
            {
                return sheetName;
            }

            set
            {
                sheetName = value;
            }
        }

        /// <summary>
        /// Validates the properties of the <see cref="NewGoogleSpreadsheetDefinition"/>.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Folder path is not validated here, since an empty folder is allowed and only changes
            // the documentation wording below.
            FileName.ValidateProperties(res, "Output file name", true, parameters);
            SheetName.ValidateProperties(res, "Sheet name", true, parameters);
        }

        /// <summary>
        /// Collects the defined parameter names.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            // The exists option is a plain enum and holds no parameter references, so only the
            // three text values are scanned.
            FolderPath.CollectParameterNames(names);
            FileName.CollectParameterNames(names);
            SheetName.CollectParameterNames(names);
        }

        /// <summary>
        /// Reads the definition from XML.
        /// </summary>
        public void Read(XElement data)
        {
            FolderPath.Read(data.Element("FolderPath"));
            FileName.Read(data.Element("FileName"));
            // A missing or unreadable attribute falls back to Fail, so older files without this
            // attribute keep the failing behaviour.
            SpreadsheetExistsOption = XmlUtil.GetXAttributeEnumValue<NewGoogleSpreadsheetExistsOption>(data, "SpreadsheetExistsOption", NewGoogleSpreadsheetExistsOption.Fail);
            SheetName.Read(data.Element("SheetName"));
        }

        /// <summary>
        /// Saves this <see cref="NewGoogleSpreadsheetDefinition"/>.
        /// </summary>
        /// <param name="name">The XML tag name.</param>
        public XElement Save(string name)
        {
            // Element and attribute names here must match those read back in Read; renaming either
            // side breaks loading of saved projects.
            return new XElement(
                name,
                FolderPath.Save("FolderPath"),
                FileName.Save("FileName"),
                new XAttribute("SpreadsheetExistsOption", SpreadsheetExistsOption),
                SheetName.Save("SheetName"));
        }

        /// <summary>
        /// Generate documentation for this new file definition.
        /// </summary>
        /// <param name="step">The step.</param>
        public void GenerateDocumentation(Step step)
        {
            // A blank or whitespace-only folder is treated as no folder, and the paragraph then
            // names only the file.
            if (string.IsNullOrWhiteSpace(FolderPath.ToString(string.Empty)))
            {
                // Invalid file name characters are replaced only for display; the stored value is
                // unchanged.
                step.AddParagraph("The output spreadsheet '" + FileName.ToString(FileUtil.ReplaceInvalidFileNameChars) + "' is created.");
            }
            else
            {
                var para = step.AddParagraph("The output spreadsheet '" + FileName.ToString(FileUtil.ReplaceInvalidFileNameChars) + "' is saved in the folder ");
                para.AddFileName(FolderPath.ToString(string.Empty));
                para.AddText(".", null);
            }

            // Exists option
            step.AddParagraph("If the spreadsheet already exists: " + spreadsheetExistsOption.GetEnumDescription().ToLower() + ".");

            // Sheet name
            step.AddParagraph("Sheet name: '" + SheetName.ToString(FileUtil.ReplaceInvalidFileNameChars) + "'.");
        }
    }
}
