/*
 * Describes a step that imports QVD data from one or more files, with all its settings held in an
 * InputFileDefinition. The class hands validation, column and parameter collection, reading,
 * saving and detailed documentation to that definition. It adds only its own description text and
 * its file filter values. Description and InputOutputDescription return null until
 * ArePropertiesValid holds.
 */
namespace Morph.CSContracts.Transformations
{
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.Documentation;
	using System.Collections.Generic;
	using System.Xml.Linq;

    /// <summary>
    /// Импортиране на данни от файл във формат QlikView DB формат (QVD).
    /// </summary>
	[MiniHelp("Import a Qlik data file (.qvd).")]
	[ActionCategory("Import", "File")]
	[DisplayName("Import Qlik QVD file")]
	[HelpTopic("importqlikview")]
	public class ImportQlikViewTransformation : ActionBase, IActionWithInputFile
	{
		/// <summary>
		/// Reference to the FileDefinition object.
		/// </summary>
		private InputFileDefinition inputFileDefinition;

		/// <summary>
		/// The parameterless constructor passes (1, 1) to the base, while the other two pass (0,
		/// 1).
		/// </summary>
		public ImportQlikViewTransformation() : base(1, 1)
		{
			inputFileDefinition = new InputFileDefinition(this);
		}
		
		public ImportQlikViewTransformation(string fileName) : base(0, 1)
		{
			// Builds the definition from a single file name; the next constructor uses a folder
			// and a set of file names.
			InputFileDefinition = new InputFileDefinition(this, fileName);
		}

		public ImportQlikViewTransformation(string folderPath, IEnumerable<string> fileNames) 
            : base(0, 1)
		{
			InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
		}				

        /// <summary>
        /// Дефиниция за входен файл.
        /// </summary>
		public InputFileDefinition InputFileDefinition
		{
			get { return inputFileDefinition; }
			set { inputFileDefinition = value; }
		}		

		/// <summary>
		/// Validates the transformation.
		/// </summary>
		/// <param name="res">The error list.</param>
		/// <param name="proj">The project.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			inputFileDefinition.ValidateProperties(res, proj.Parameters);
		}

		public override string Description
		{
			get
			{
				if (!ArePropertiesValid) return null;
				// Wraps the long form of the file definition (ToString(true)) in fixed text;
				// InputOutputDescription uses the short form.
				return TPqpPjN.bPVrTHyH + inputFileDefinition.ToString(true) + TPqpPjN.KCvVDRGR;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (!ArePropertiesValid) return null;
                return new InputOutputDescription(TPqpPjN.RLtMBfmN, inputFileDefinition.ToString(false));
			}
		}

		public override void CollectColumnNames()
		{
			inputFileDefinition.CollectColumnNames(RefColumnNames);
		}
				
		public override void CollectParameterNames()
		{
			inputFileDefinition.CollectParameterNames(RefParameterNames);
		}

		public override void ReadOverride(XElement data)
		{
			// Reads and writes the definition under the same key that the fixed-width import uses.
			InputFileDefinition.Read(data.Element(TPqpPjN.vktzUwyl));
		}

		public override XElement Save(string name)
		{
			XElement result = base.Save(name);
			result.Add(inputFileDefinition.Save(TPqpPjN.vktzUwyl));
			return result;
		}
		
		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
            // Chooses between two fragments for single-file mode and any other mode, then lets the
            // definition add its own details.
            step.Description.AddText(
				string.Format(TPqpPjN.mzBqjVwH, InputFileDefinition.Mode == InputFileMode.SingleFile
                    ? TPqpPjN.TjQbLgeo : TPqpPjN.cNtpxDhh));            
			InputFileDefinition.GenerateDocumentation(step);			
		}

        /// <summary>
        /// Filter and extensions for the input-file interface. DefaultExtension and
        /// SearchExtensions return the same value.
        /// </summary>
        public string Filter
        {
            get
            {
                return TPqpPjN.TApPJKWP;
            }
        }

        public string DefaultExtension
        {
            get
            {
                return TPqpPjN.nBVJZgXk;
            }
        }

        public string SearchExtensions
        {
            get
            {
                return TPqpPjN.nBVJZgXk;
            }
        }
    }
}
