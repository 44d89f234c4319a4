/*
 * Configures a start step with no inputs and one output that lists the sheet names of a
 * spreadsheet file. The file path is a TypifiedPath, which is validated against the project
 * parameters, written as a child element, cloned and scanned for parameter names.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations {
    [HelpTopic("spreadsheetmetadata")]
    [StartTransformation]
    [DisplayName("Spreadsheet metadata")]
    [MiniHelp("Create a list with names of all sheets in a spreadsheet.")]
    [Tags("File")]
    public class ExcelMetadataTransformation : TransformationBase {
        #region Construction

        /// <summary>
        /// Instantiates an empty transformation.
        /// </summary>
        public ExcelMetadataTransformation()
            : base(0, 1) {
            // FileName starts non-null, so validation, reading and Save can use it without checks.
            FileName = new TypifiedPath();
        }

        #endregion

        #region Properties

        public TypifiedPath FileName { get; set; }

        #endregion

        #region Base class overrides

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res) {
            // Errors are reported under the property name Constants.FileName, and parameter
            // references are checked against proj.Parameters.
            FileName.ValidateProperties(res, Constants.FileName, true, proj.Parameters);
        }

        public override string Description {
            get {
                // The description uses ToString(true), while the generated documentation uses
                // ToString(false).
                if (ArePropertiesValid) return "Get list of worksheets from spreadsheet " + FileName.ToString(true);
                return null;
            }
        }

        public override void CollectParameterNames() {
            FileName.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data) {
            FileName.Read(data.Element(Constants.FileName));
        }

        public override XElement Save(string name) {
            var el = base.Save(name);

            el.Add(FileName.Save(Constants.FileName));

            return el;
        }

        public override TransformationBase Clone() {
            // The clone gets the result of FileName.Clone, not a shared path reference.
            var res = new ExcelMetadataTransformation { FileName = FileName.Clone() };
            return res;
        }

        public override void GenerateDocumentation(Step step) {
            step.Description.AddText("Get list of worksheets from spreadsheet ");
            step.Description.AddFileName(FileName.ToString(false));
        }
        #endregion
    }
}
