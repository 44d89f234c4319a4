/*
 * Defines an export step that sends the dataset through a data connector into either a new or an
 * existing Google Sheets spreadsheet, with the choice made by Mode. Both spreadsheet definitions
 * are kept as fields, but only the one that matches Mode is validated, has its parameters
 * collected, is read from XML, is written back and is documented. ReadOverride and Save use the
 * same element and attribute names, so a saved step reloads into the same active state. BatchSize
 * is limited to 100, 1000 or 10000 in two places: validation records an error for any other value,
 * while ReadOverride throws.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
	[DisplayName("Export Google Sheets")]
	[ActionCategory("Export", "Cloud")]
	[HelpTopic("exportgooglesheets")]
	[MiniHelp("Export dataset into a new or existing Google Sheets workbook.")]
	public class ExportGoogleSheetsTransformation : ActionBase
	{
		/// <summary>
		/// Holds the enum's default value until it is set. When the Mode attribute is missing,
		/// ReadOverride uses SelectExistingSpreadsheet instead.
		/// </summary>
		ExportGoogleSheetsMode mode;
		DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
		/// <summary>
		/// 10000 is one of the three accepted sizes, so a new step passes the batch-size check.
		/// ReadOverride also keeps this value when the XML has no BatchSize attribute.
		/// </summary>
		int batchSize = 10000;
		/// <summary>
		/// Both definitions are created up front, so whichever branch Mode selects has an object to
		/// read into or validate.
		/// </summary>
		NewGoogleSpreadsheetDefinition newSpreadsheetDefinition = new NewGoogleSpreadsheetDefinition();
		ExistingGoogleSpreadsheetDefinition existingSpreadsheetDefinition = new ExistingGoogleSpreadsheetDefinition();

		public ExportGoogleSheetsTransformation()
			: base(1, 1)
		{
		}

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return dataConnectorDefinition; }
			set { dataConnectorDefinition = value; }
		}

		public int BatchSize
		{
			get { return batchSize; }
			set { batchSize = value; }
		}

		public ExportGoogleSheetsMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public NewGoogleSpreadsheetDefinition NewSpreadsheetDefinition
		{
			get { return newSpreadsheetDefinition; }
			set { newSpreadsheetDefinition = value; }
		}

		public ExistingGoogleSpreadsheetDefinition ExistingSpreadsheetDefinition
		{
			get { return existingSpreadsheetDefinition; }
			set { existingSpreadsheetDefinition = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// The connector is validated in every mode. Its errors are reported under the
			// DataConnectorDefinition property name.
			DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "DataConnectorDefinition");

			// A size such as 5000 fails this membership test and adds an error on BatchSize, but
			// validation still goes on to check the spreadsheet definition.
			if (!HelperUtil.IsOneOf(BatchSize, 100, 1000, 10000))
			{
				res.AddError(new InvalidPropertyValueError("BatchSize", "Batch size is not valid", null));
			}

			// If Mode is neither of the two values tested here, no spreadsheet definition is
			// validated at all.
			if (Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
			{
				NewSpreadsheetDefinition.ValidateProperties(res, proj.Parameters);
			}
			else if (Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
			{
				ExistingSpreadsheetDefinition.ValidateProperties(res, proj.Parameters);
			}
		}

		public override string Description
		{
			get
			{
				// Returns null instead of a partial text while any property is invalid.
				return ArePropertiesValid ? ("Export into a Google Spreadsheet: " + DataConnectorDefinition.Description) : null;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				return ArePropertiesValid ? new InputOutputDescription("Google Sheets", DataConnectorDefinition.Description) : null;
			}
		}

		public override bool CausesSideEffects
		{
			get { return !IsSkipped; }
		}

		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);

			if (Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
			{
				NewSpreadsheetDefinition.CollectParameterNames(RefParameterNames);
			}
			else if (Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
			{
				ExistingSpreadsheetDefinition.CollectParameterNames(RefParameterNames);
			}
		}

		public override void ReadOverride(XElement data)
		{
			DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));

			// The current BatchSize is passed as the fallback, so a missing attribute leaves the
			// value that was already set.
			BatchSize = XmlUtil.GetXAttributeIntValue(data, "BatchSize", BatchSize);
			// A stored value such as 500 aborts the whole read with an exception, whereas the same
			// value set through the property only produces a validation error.
			if (!HelperUtil.IsOneOf(BatchSize, 100, 1000, 10000))
			{
				throw new Exception("Batch size not valid in ExportGoogleSheetsTransformation.");
			}
			// Mode has to be read before the branch below, because it decides which child element
			// is loaded.
			Mode = XmlUtil.GetXAttributeEnumValue(data, "Mode", ExportGoogleSheetsMode.SelectExistingSpreadsheet);

			if (Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
			{
				NewSpreadsheetDefinition.Read(data.Element("NewSpreadsheetDefinition"));
			}
			else if (Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
			{
				ExistingSpreadsheetDefinition.Read(data.Element("ExistingSpreadsheetDefinition"));
			}
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);
			elem.Add(DataConnectorDefinition.Save("DataConnectorDefinition"));
			elem.Add(new XAttribute("BatchSize", BatchSize));
			elem.Add(new XAttribute("Mode", Mode));
			// Only the active definition is saved, so the settings of the inactive one are lost
			// once the step is saved and reloaded.
			if (Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
			{
				elem.Add(NewSpreadsheetDefinition.Save("NewSpreadsheetDefinition"));
			}
			else if (Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
			{
				elem.Add(ExistingSpreadsheetDefinition.Save("ExistingSpreadsheetDefinition"));
			}
			return elem;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			step.Description.AddText("Export to Google Spreadsheet: " + DataConnectorDefinition.Description + ".");

			// With BatchSize 1000 this adds the paragraph "Upload packet size: 1000 rows."
			step.AddParagraph("Upload packet size: " + BatchSize.ToString() + " rows.");

			if (Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
			{
				NewSpreadsheetDefinition.GenerateDocumentation(step);
			}
			else if (Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
			{
				ExistingSpreadsheetDefinition.GenerateDocumentation(step);
			}
		}
	}
}
