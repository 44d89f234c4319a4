/*
 * Reads metadata from a spreadsheet file: its properties, the list of its sheets or the number of
 * its sheets, as chosen by Mode. The file path is a TypifiedPath. It is validated against the
 * module's parameters, reported as an inbound path dependency and searched for parameter names.
 * The path and Mode are written to XML, read back from it and copied on Clone. Description and
 * InputOutputDescription return text only while ArePropertiesValid holds, and return null
 * otherwise.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.OAuth2;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// this an action-class for returning metadata from Excel file.
    /// </summary>
    [ActionCategory(@"Import", new string[] { "File" })]
    [MiniHelp(@"Create a list with names of all sheets in a spreadsheet.")]
    [DisplayName(@"Spreadsheet metadata")]
    [HelpTopic(@"spreadsheetmetadata")]
    public class ExcelMetadataAction : ActionBase, IActionWithPathDependencies
    {
        private ExcelMetadataMode _mode;
        private TypifiedPath _fileName = new TypifiedPath();
        // Passes the integer value of Mode to HelperUtil.Choose with three phrases in the order
        // properties, list of sheets, number of sheets. The text used in Description and in the
        // generated documentation therefore depends on that order matching the enum's numbering.
        private string generateModeDescription()
        {
            return HelperUtil.Choose((int)Mode, new string[] { "properties", "list of sheets", "number of sheets" });
        }

        public ExcelMetadataAction()
            : base(0, 1)
        {
        }
        /// <summary>
        /// Gets or sets path to a Excel file
        /// </summary>
        public TypifiedPath FileName
        {
            get { return this._fileName; }
            set { this._fileName = value; }
        }

        /// <summary>
        /// gets or sets a value controls what kind of data action should return
        /// </summary>
        public ExcelMetadataMode Mode
        {
            get { return this._mode; }
            set { this._mode = value; }
        }

        /// <summary>
        /// validate action properties and return a list of errors.
        /// </summary>
        /// <param name="res"></param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            this.FileName.ValidateProperties(res, "Excel file", isRequired: true, parameters: this.Module.Parameters);
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                    return $"Get {generateModeDescription()} from Excel file {this.FileName.ToString()}";
                else
                    return null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                if (ArePropertiesValid)
                    return new InputOutputDescription("Text file in OEM 866 encoding", this.FileName.ToString(false));
                else
                    return null;
            }
        }

        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Reports the one spreadsheet as an inbound dependency, resolved through the project
            // and the given parameters and tied to FirstInput.
            return new PathInfo[] { PathInfo.FromTypifiedPath(this.FileName, this.Project, parameters, FirstInput, false, DependencyKind.Inbound) };
        }
		
        public override void CollectParameterNames()
        {
            this.FileName.CollectParameterNames(this.RefParameterNames);
        }

		public override void ReadOverride(XElement data)
		{
            this.FileName.Read(data.Element("FileName"));
            // When the Mode attribute is absent, the action reads as Sheets.
            this.Mode = XmlUtil.GetXAttributeEnumValue<ExcelMetadataMode>(data, "Mode", ExcelMetadataMode.Sheets);
        }

        public override XElement Save(string name)
		{
			XElement res = base.Save(name);
            res.Add(
                this.FileName.Save("FileName"),
                new XAttribute("Mode", this.Mode));
			return res;
		}

		public override ActionBase Clone()
		{
			ExcelMetadataAction clone = this.Clone<ExcelMetadataAction>();
            // FileName is replaced with the result of its own Clone rather than kept as whatever
            // Clone<T> copied.
            clone.FileName = this.FileName.Clone();
            clone.Mode = this.Mode;
			return clone;
		}
		
		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
            step.Description.AddText($"Get {generateModeDescription()} from Excel file ");
            step.Description.AddFileName(this.FileName.ToString(false));
		}
    }
}
