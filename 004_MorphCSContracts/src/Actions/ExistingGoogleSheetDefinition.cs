/*
 * Describes how an existing sheet in a Google spreadsheet is picked: a sheet name plus what to do
 * when that sheet is not found. Validation and name collection only cover the sheet name. Read and
 * Save map the name to a child element and the option to an attribute. GenerateDocumentation turns
 * both into user-facing paragraphs of a step.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class ExistingGoogleSheetDefinition
    {
        private ExistingGoogleSheetNotFoundOption fSheetNotFoundOption;
        /// <summary>
        /// Created with the List text type, unlike the spreadsheet path in the enclosing
        /// definition, which uses Text.
        /// </summary>
        private TypifiedText fSheetName = new TypifiedText(TypifiedTextType.List);

        public TypifiedText SheetName
        {
            get { return fSheetName; }
            set { fSheetName = value; }
        }

        public ExistingGoogleSheetNotFoundOption SheetNotFoundOption
        {
            get { return fSheetNotFoundOption; }
            set { fSheetNotFoundOption = value; }
        }

        /// <summary>
        /// Only the sheet name is checked; every value of the not-found option is accepted as is.
        /// </summary>
        public void ValidateProperties(
            ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            SheetName.ValidateProperties(res, dw.alr(14747263),
                true, parameters, metaDataset);
        }

        public void CollectColumnNames(List<string> names)
        {
            SheetName.CollectColumnNames(names);
        }

        public void CollectParameterNames(List<string> names)
        {
            SheetName.CollectParameterNames(names);
        }

        public void Read(XElement data)
        {
            SheetName.Read(data.Element(dw.alr(14747216)));
            // When the attribute is absent, the option falls back to Fail.
            SheetNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14747296),
                ExistingGoogleSheetNotFoundOption.Fail);
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                                SheetName.Save(dw.alr(14747216)),
                                XmlUtil.CreateAttribute(dw.alr(14747296), SheetNotFoundOption)
                   );
        }

        /// <summary>
        /// The sheet name is cloned through its own Clone so the copy can be edited on its own; the
        /// enum is copied by value.
        /// </summary>
        public ExistingGoogleSheetDefinition Clone()
        {
            return new ExistingGoogleSheetDefinition
                       {
                           SheetName = SheetName.Clone(),
                           SheetNotFoundOption = SheetNotFoundOption
                       };
        }

        public void GenerateDocumentation(Step step)
        {
            step.AddParagraph(
                dw.alr(14747322) + SheetName.ToString(dw.alr(14762404), dw.alr(14764031), false,
                                             string.Empty) + dw.alr(14763319));
            // The enum's description is lower-cased so it reads as part of the sentence, followed
            // by the closing text.
            step.AddParagraph(
                dw.alr(14747287) + SheetNotFoundOption.GetEnumDescription().ToLower() + 
                dw.alr(14763319));
        }
    }
}
