using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// An action that fetches metadata about an Excel file.
    /// </summary>
    [MiniHelp("Create a list with names of all sheets in a spreadsheet.")]
    [DisplayName("Spreadsheet metadata")]
    [ActionCategory("Import", "File")]
    [HelpTopic("spreadsheetmetadata")]
    public class ExcelMetadataTransformation: ActionBase
    {
        /// <summary>
        /// Creates new instance of the transformation
        /// </summary>
        public ExcelMetadataTransformation()
            : base(inputCount: 0, outputCount: 1)
        {
        }

        #region Properties

        /// <summary>
        /// Excel file path
        /// </summary>
        public TypifiedPath FileName { get; set; } = new TypifiedPath();

        /// <summary>
        /// Excel metadata mode
        /// </summary>
        public ExcelMetadataMode Mode { get; set; }

        #endregion
        
        /// <summary>
        /// Validates transformation properties
        /// </summary>
        /// <param name="proj">Project the transformation belongs to</param>
        /// <param name="res">Object the results of the validation should be added to.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            FileName.ValidateProperties(res, nameof(FileName), true, proj.Parameters);
        }

        /// <summary>
        /// Mode is used as a zero-based index into the titles, so enum order must match: Sheets,
        /// formulae, dimensions.
        /// </summary>
        private string ModeTitle()
        {
            return HelperUtil.Choose<string>((int)Mode, "List of sheets in ", "Names and cached values of formulae in ", "Dimensions of sheets in ");
        }

        /// <summary>
        /// Gets a description of the operation
        /// </summary>
        public override string Description
        {
            get
            {
                if( ArePropertiesValid )
                {
                    // ModeTitle ends with a space, so "file" follows it directly.
                    return "Metadata from " + ModeTitle() + "file " + FileName.ToString(true);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the documentation entry of the step.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if( ArePropertiesValid )
                {
                    return new InputOutputDescription("Metadata of", FileName.ToString(false));
                }
                return null;
            }
        }

        /// <summary>
        /// Tells the system that it needs to collect parameter names referenced by the operation
        /// </summary>
        public override void CollectParameterNames()
        {
            FileName.CollectParameterNames(RefParameterNames);
        }
        
        /// <summary>
        /// Deserializes the specific steps properties from the XML defining them.
        /// Not supposed to be called by external systems.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        public override void ReadOverride(XElement data)
        {
            FileName.Read(data.Element("FileName"));
            // Sheets is the fallback when no Mode attribute is present.
            Mode = data.GetXAttributeEnumValue<ExcelMetadataMode>("Mode", ExcelMetadataMode.Sheets);
        }

        /// <summary>
        /// Serializes the operation properties in XML.
        /// Not supposed (and almost certainly not able) to be called from external code.
        /// </summary>
        /// <param name="name">Name of the element to wrap the operation properties.</param>
        /// <returns>XML element with serialized operation properties.</returns>
        public override XElement Save(string name)
        {
            var x = base.Save(name);
            x.Add(
                FileName.Save("FileName"),
                new XAttribute("Mode", Mode)
            );
            return x;
        }

        /// <summary>
        /// Generates documentation about the step.
        /// </summary>
        /// <param name="step">Step documentation will be generated for.</param>
        /// <param name="appendices">(<c>optional</c>) Appendices of the project documentation. Contains extended description of data source, data transformations, charts, parameters, and actions other than step descriptions.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Extract metadata from " + ModeTitle() + "file ");
            step.Description.AddFileName(FileName.ToString(false));
        }
    }

}
