/*
 * Describes an export target that is an existing Google spreadsheet, given by a URL-style path,
 * plus how a sheet inside it is chosen. SheetMode is the switch for everything else: CreateNew
 * routes validation, name collection, reading, saving and documentation to NewSheetDefinition, and
 * SelectExisting routes them to ExistingSheetDefinition. For any other SheetMode value, neither
 * nested definition is used. FilePath and the spreadsheet-not-found option are handled in every
 * mode. Both nested definitions are always present and cloned, but only the active one is
 * validated, written to XML or documented.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class ExistingGoogleSpreadsheetDefinition
    {
        private ExistingGoogleSpreadsheetNotFoundOption fSpreadsheetNotFoundOption;
        /// <summary>
        /// Picks which of the two nested sheet definitions is in use; this must be set before any
        /// method that branches on it is called.
        /// </summary>
        private ExportGoogleSheetsSheetMode fSheetMode;
        private TypifiedText fFilePath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Both nested definitions are created up front, so the branches below never meet a null
        /// definition unless a setter assigns one.
        /// </summary>
        private NewGoogleSheetDefinition fNewSheetDefinition = new NewGoogleSheetDefinition();
        private ExistingGoogleSheetDefinition fExistingSheetDefinition = new ExistingGoogleSheetDefinition();

        /// <summary>
        /// A URL to a Google spreadsheet used as a path.
        /// </summary>
        public TypifiedText FilePath
        {
            get { return fFilePath; }
            set { fFilePath = value; }
        }
        
        public ExistingGoogleSpreadsheetNotFoundOption SpreadsheetNotFoundOption
        {
            get { return fSpreadsheetNotFoundOption; }
            set { fSpreadsheetNotFoundOption = value; }
        }

        public ExportGoogleSheetsSheetMode SheetMode
        {
            get { return fSheetMode; }
            set { fSheetMode = value; }
        }

        public NewGoogleSheetDefinition NewSheetDefinition
        {
            get { return fNewSheetDefinition; }
            set { fNewSheetDefinition = value; }
        }

        public ExistingGoogleSheetDefinition ExistingSheetDefinition
        {
            get { return fExistingSheetDefinition; }
            set { fExistingSheetDefinition = value; }
        }

        public void ValidateProperties(
            ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            FilePath.ValidateProperties(res, dw.alr(14747382),
                true, parameters, metaDataset);

            // Errors from the inactive definition are not reported, so a half-filled definition of
            // the other mode does not block validation.
            if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.ValidateProperties(res, parameters, metaDataset);
            } 
            else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.ValidateProperties(res, parameters, metaDataset);
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            FilePath.CollectColumnNames(names);
            if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.CollectColumnNames(names);
            }
            else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.CollectColumnNames(names);
            }
        }

        public void CollectParameterNames(List<string> names)
        {
            FilePath.CollectParameterNames(names);
            if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.CollectParameterNames(names);
            }
            else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.CollectParameterNames(names);
            }
        }

        public void Read(XElement data)
        {
            FilePath.Read(data.Element(dw.alr(14747346)));
            // SheetMode must be read before the nested elements, because it decides which child
            // element is read. A missing attribute means SelectExisting, and a missing not-found
            // attribute means Fail.
            SheetMode = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14747425),
                ExportGoogleSheetsSheetMode.SelectExisting);
            SpreadsheetNotFoundOption = XmlUtil.GetXAttributeEnumValue(data,
                dw.alr(14747441),
                ExistingGoogleSpreadsheetNotFoundOption.Fail);
            // Only the active definition is read; the inactive one keeps whatever values this
            // instance already held.
            if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.Read(data.Element(dw.alr(14747409)));
            }
            else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.Read(data.Element(dw.alr(14747498)));
            }
        }

        public XElement Save(string name)
        {
            var xml = new XElement(name,
                                   FilePath.Save(dw.alr(14747346)),
                                   XmlUtil.CreateAttribute(dw.alr(14747441),
                                       SpreadsheetNotFoundOption),
                                   XmlUtil.CreateAttribute(dw.alr(14747425),
                                       SheetMode)
                      );
            // Only the active definition is written, so an inactive definition's settings are lost
            // after a save and read round trip.
            if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                xml.Add(NewSheetDefinition.Save(dw.alr(14747409)));
            }
            else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                xml.Add(ExistingSheetDefinition.Save(dw.alr(14747498)));
            }
            return xml;
        }

        public ExistingGoogleSpreadsheetDefinition Clone()
        {
            // Both nested definitions are deep-cloned whatever the mode, so switching SheetMode on
            // the clone still finds the inactive settings.
            return new ExistingGoogleSpreadsheetDefinition
                       {
                           FilePath = FilePath.Clone(),
                           SpreadsheetNotFoundOption = SpreadsheetNotFoundOption,
                           SheetMode = SheetMode,
                           NewSheetDefinition = NewSheetDefinition.Clone(),
                           ExistingSheetDefinition = ExistingSheetDefinition.Clone()
                       };
        }

        public void GenerateDocumentation(Step step)
        {
            var p = step.AddParagraph(dw.alr(14747464));
            FilePath.AddAsPathToDocumentation(p, dw.alr(14764031), string.Empty, false);
            p.AddText(dw.alr(14763319));
            step.AddParagraph(dw.alr(14747563) +
                              SpreadsheetNotFoundOption.GetEnumDescription().ToLower() +
                              dw.alr(14763319));
            // The active definition appends its own paragraphs to the same step, after the path
            // and not-found paragraphs.
            if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
            {
                NewSheetDefinition.GenerateDocumentation(step);
            }
            else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
            {
                ExistingSheetDefinition.GenerateDocumentation(step);
            }
        }
    }
}
