using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Format of an existing sheet
    /// </summary>
    public class ExistingGoogleSheetDefinition
    {
        /// <summary>
        /// The sheet name defaults to the List kind of typed text.
        /// </summary>
        public TypifiedText SheetName { get; set; } = new TypifiedText(TypifiedTextType.List);
        public ExistingGoogleSheetNotFoundOption SheetNotFoundOption { get; set; }

        /// <summary>
        /// Validates format definition
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            SheetName.ValidateProperties(res, nameof(SheetName), true, parameters);
        }

        /// <summary>
        /// Collects names of parameters used in values of the class properties
        /// </summary>
        /// <param name="names">List of names to add parameters to.</param>
        public void CollectParameterNames(System.Collections.Generic.List<string> names)
        {
            SheetName.CollectParameterNames(names);
        }

        /// <summary>
        /// Deserializes the specific steps properties from the XML defining them.
        /// Not supposed to be called by external systems.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        public void Read(XElement data)
        {
            SheetName.Read(data.Element("SheetName"));
            // A missing attribute means failing when the sheet is not found.
            SheetNotFoundOption = data.GetXAttributeEnumValue<ExistingGoogleSheetNotFoundOption>("SheetNotFoundOption", ExistingGoogleSheetNotFoundOption.Fail);
        }

        /// <summary>
        /// Serializes the operation properties in XML.
        /// Not supposed (and almost certainly not able) to be called from external code.
        /// </summary>
        /// <param name="name">Name of the element to wrap the operation properties.</param>
        /// <returns>XML element with serialized operation properties.</returns>
        public XElement Save(string name)
        {
            return new XElement(name, SheetName.Save("SheetName"), new XAttribute("SheetNotFoundOption", SheetNotFoundOption));
        }

        /// <summary>
        /// Generates documentation about the step.
        /// </summary>
        /// <param name="step">Step documentation will be generated for.</param>
        public void GenerateDocumentation(Step step)
        {
            step.AddParagraph("Use existing sheet " + SheetName.ToString("List of sheet names") + ".");
            // The enum description is lowercased to continue the sentence.
            step.AddParagraph("If the sheet does not exist " + EnumUtil.GetEnumDescription(SheetNotFoundOption).ToLower() + ".");
        }
    }
}
