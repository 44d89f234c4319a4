using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Format of an existing Google Sheets file
    /// </summary>
    public class ExistingGoogleSpreadsheetDefinition
    {
        public TypifiedText FilePath { get; set; } = new TypifiedText(TypifiedTextType.Text);
        public ExistingGoogleSpreadsheetNotFoundOption SpreadsheetNotFoundOption { get; set; }
        public ExportGoogleSheetsSheetMode SheetMode { get; set; }
        public NewGoogleSheetDefinition NewSheetDefinition { get; set; } = new NewGoogleSheetDefinition();
        public ExistingGoogleSheetDefinition ExistingSheetDefinition { get; set; } = new ExistingGoogleSheetDefinition();

        /// <summary>
        /// Validates the format
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            FilePath.ValidateProperties(res, nameof(FilePath), true, parameters);
            // Only the sheet definition matching SheetMode is validated; the other one is ignored.
            if(SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.ValidateProperties(res, parameters);
            }
            else if(SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.ValidateProperties(res, parameters);
            }
        }

        /// <summary>
        /// Collects names of parameters used in values of the class properties
        /// </summary>
        /// <param name="names">List of names to add parameters to.</param>
        public void CollectParameterNames(System.Collections.Generic.List<string> names)
        {
            FilePath.CollectParameterNames(names);
            if(SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.CollectParameterNames(names);
            }
            else if(SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.CollectParameterNames(names);
            }
        }

        /// <summary>
        /// Deserializes the specific steps properties from the XML defining them.
        /// Not supposed to be called by external systems.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        public void Read(XElement data)
        {
            FilePath.Read(data.Element("FilePath"));
            // A missing SheetMode defaults to selecting an existing sheet, so old files read the
            // ExistingSheet element.
            SheetMode = data.GetXAttributeEnumValue<ExportGoogleSheetsSheetMode>("SheetMode", ExportGoogleSheetsSheetMode.SelectExisting);
            SpreadsheetNotFoundOption = data.GetXAttributeEnumValue<ExistingGoogleSpreadsheetNotFoundOption>("SpreadsheetNotFoundOption", ExistingGoogleSpreadsheetNotFoundOption.Fail);
            // Only the element for the current mode is read; the other definition keeps its
            // defaults.
            if(SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.Read(data.Element("NewSheet"));
            }
            else if(SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.Read(data.Element("ExistingSheet"));
            }
        }

        /// <summary>
        /// Serializes the operation properties in XML.
        /// Not supposed (and almost certainly not able) to be called from external code.
        /// </summary>
        /// <param name="name">Name of the element to wrap the operation properties.</param>
        /// <returns>XML element with serialized operation properties.</returns>
        public XElement Save(string name)
        {
            var x = new XElement(name, FilePath.Save("FilePath"), new XAttribute("SpreadsheetNotFoundOption", SpreadsheetNotFoundOption),
                    new XAttribute("SheetMode", SheetMode));
            // Only the active sheet definition is saved, so switching modes and saving discards
            // the other one.
            if(SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                x.Add(NewSheetDefinition.Save("NewSheet"));
            }
            else if(SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                x.Add(ExistingSheetDefinition.Save("ExistingSheet"));
            }
            return x;
        }

        /// <summary>
        /// Generates documentation about the step.
        /// </summary>
        /// <param name="step">Step documentation will be generated for.</param>
        public void GenerateDocumentation(Step step)
        {
            step.AddParagraph("Use file " + FilePath.ToString("File location") + ".");
            step.AddParagraph("If the file does not exist " + EnumUtil.GetEnumDescription(SpreadsheetNotFoundOption).ToLower() + ".");
            if(SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.GenerateDocumentation(step);
            }
            else if(SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.GenerateDocumentation(step);
            }
        }
    }
}
