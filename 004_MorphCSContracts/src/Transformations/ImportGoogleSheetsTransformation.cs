/*
 * Describes a step that imports one sheet through a data connector. It holds the connector, the
 * spreadsheet and sheet names, lines to skip, header and range flags, a choice of columns, and the
 * handling of floating-point conversion errors. Validation writes errors into a collection, and
 * the text properties return null until ArePropertiesValid holds. ReadOverride and Save use
 * matching keys, and the list of column names is written and read only when LoadAllColumns is off.
 */
namespace Morph.CSContracts.Transformations
{
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.DataConnectors;
	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Util;
	using System.Linq;
	using System.Xml.Linq;

	[ActionCategory("Import", "Cloud")]
	[DisplayName("Import Google Sheets")]
	[MiniHelp("Import a sheet from a Google Sheets workbook.")]
	[HelpTopic("importgooglesheets")]
	public class ImportGoogleSheetsTransformation : ActionBase, IActionWithDataConnector
	{
		private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();

		/// <summary>
		/// Created with the Text type, while SheetName uses the TypifiedText default.
		/// </summary>
		private TypifiedText spreadsheetName = new TypifiedText(TypifiedTextType.Text);

		private TypifiedText sheetName = new TypifiedText();

		private TypifiedNumber skipLines = new TypifiedNumber(0);

		private bool columnsDontHaveHeaders;

		/// <summary>
		/// When false, ColumnNames lists the columns to import and must not be empty, or validation
		/// adds an error.
		/// </summary>
		private bool loadAllColumns = true;

		private StringCollection columnNames = new StringCollection();

		private FloatingPointConversionErrorOption floatingPointConversionErrorOption;

		/// <summary>
		/// Starts true for a new object, but ReadOverride sets it false when its attribute is
		/// absent.
		/// </summary>
		private bool offsetRange = true;

		public ImportGoogleSheetsTransformation() : base(1, 1)  {}

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return dataConnectorDefinition; }
			set { dataConnectorDefinition = value; }
		}

		public TypifiedText SpreadsheetName
		{
			get { return spreadsheetName; }
			set { spreadsheetName = value; }
		}

		public TypifiedText SheetName
		{
			get { return sheetName; }
			set { sheetName = value; }
		}

		public TypifiedNumber SkipLines
		{
			get { return skipLines; }
			set { skipLines = value; }
		}

		public bool ColumnsDontHaveHeaders
		{
			get { return columnsDontHaveHeaders; }
			set { columnsDontHaveHeaders = value; }
		}

		public bool LoadAllColumns
		{
			get { return loadAllColumns; }
			set { loadAllColumns = value; }
		}

		public StringCollection ColumnNames
		{
			get { return columnNames; }
			set { columnNames = value; }
		}

		public FloatingPointConversionErrorOption FloatingPointConversionErrorOption
		{
			get { return floatingPointConversionErrorOption; }
			set { floatingPointConversionErrorOption = value; }
		}

		public bool OffsetRange
		{
			get { return offsetRange; }
			set { offsetRange = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// Connection
			DataConnectorDefinition.ValidateProperties(res, proj.Parameters, TPqpPjN.SKekIQLZ);
			SpreadsheetName.ValidateProperties(res, TPqpPjN.ugwzxyZK, true, proj.Parameters);
			SheetName.ValidateProperties(res, TPqpPjN.uljctkyK, true, proj.Parameters);
			SkipLines.ValidateProperties(res, TPqpPjN.wOBWkjJ, true, proj.Parameters, 0, null, 
                false, TPqpPjN.PYPHKbW);

			// Choosing columns without naming any is an error. With LoadAllColumns on, the list is
			// not checked.
			if (!LoadAllColumns && !ColumnNames.Any())
			{
				res.Add(TPqpPjN.TMDzQsUJ);
			}
		}

		public override string Description
		{
			get
			{
				if (!ArePropertiesValid) return null;
				// Picks the detail text: the all-columns wording, a singular wording for exactly
				// one name, or the count followed by a plural wording. For example, three names
				// give "3" plus that text.
				string details = LoadAllColumns ? TPqpPjN.oCmepGHc
					: ColumnNames.Count == 1 ? TPqpPjN.YLrEYSwK : ColumnNames.Count + TPqpPjN.dXnzBNBH;
				return TPqpPjN.SvJdMoOD + details +
					 TPqpPjN.DqXgqFsE + DataConnectorDefinition.Description + TPqpPjN.KCvVDRGR;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (!ArePropertiesValid) return null;
				return new InputOutputDescription(TPqpPjN.YlVqbAkU, DataConnectorDefinition.Description);
			}
		}

		public override void CollectColumnNames()
		{
			// Only an explicit column list contributes names; loading all columns reports none
			// here.
			if (!LoadAllColumns) CollectColumnNames(ColumnNames);
		}

		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			SpreadsheetName.CollectParameterNames(RefParameterNames);
			SheetName.CollectParameterNames(RefParameterNames);
			SkipLines.CollectParameterNames(RefParameterNames);
		}

		public override void ReadOverride(XElement data)
		{
			// Connection
			DataConnectorDefinition.Read(data.Element(TPqpPjN.OsfOBTiU));
			SpreadsheetName.Read(data.Element(TPqpPjN.skVmpajv));
			SheetName.Read(data.Element(TPqpPjN.kEQzmwDL));

			SkipLines.Read(data.Element(TPqpPjN.wOBWkjJ));
			ColumnsDontHaveHeaders = data.GetXAttributeBoolValue(TPqpPjN.LeveQtZE, false);
			// Absent flags read as false, including LoadAllColumns, although a new object starts
			// with it true.
			LoadAllColumns = data.GetXAttributeBoolValue(TPqpPjN.dDujGTdu, false);
			// The list is read only when columns are chosen and its element exists; otherwise
			// ColumnNames keeps its previous contents.
			if ((!LoadAllColumns) && data.Element(TPqpPjN.bNupRAAJ) != null)
			{
				ColumnNames.Read(data.Element(TPqpPjN.bNupRAAJ));
			}
			// A missing option reads as ProduceError.
			FloatingPointConversionErrorOption =
				data.GetXAttributeEnumValue<FloatingPointConversionErrorOption>(TPqpPjN.JJvYfruO, 
                CSContracts.FloatingPointConversionErrorOption.ProduceError);
			OffsetRange = data.GetXAttributeBoolValue(TPqpPjN.ABsdHphM, false);
		}

		public override XElement Save(string name)
		{
			XElement result = base.Save(name);
			// Connection
			result.Add(DataConnectorDefinition.Save(TPqpPjN.OsfOBTiU),
				SpreadsheetName.Save(TPqpPjN.skVmpajv),
				SheetName.Save(TPqpPjN.kEQzmwDL),
				SkipLines.Save(TPqpPjN.wOBWkjJ),
				new XAttribute(TPqpPjN.LeveQtZE, ColumnsDontHaveHeaders),
				new XAttribute(TPqpPjN.JJvYfruO, FloatingPointConversionErrorOption),
				new XAttribute(TPqpPjN.ABsdHphM, OffsetRange),
				new XAttribute(TPqpPjN.dDujGTdu, LoadAllColumns));
			// The column list is saved only when it is used, mirroring the condition in
			// ReadOverride.
			if (!LoadAllColumns)
			{
				result.Add(ColumnNames.Save(TPqpPjN.bNupRAAJ));
			}
			return result;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
            // The format receives two arguments: the column wording (all columns, or the count of
            // names plus a suffix) and the connector description.
            step.Description.AddText(string.Format(TPqpPjN.QyoyMXPU, LoadAllColumns ? TPqpPjN.oCmepGHc
                 : ColumnNames.QuantityString(TPqpPjN.NHLpMQBK) + TPqpPjN.qbUYYZBz, DataConnectorDefinition.Description));

			string text = TPqpPjN.OZrucLnj;
			text += TPqpPjN.GCTYgcIh + SpreadsheetName.ToString(TPqpPjN.rmIgehea);
			text += TPqpPjN.pJnKpSwP + SheetName.ToString(TPqpPjN.rmIgehea);
			// SkipLines is documented whenever it has a value, even 0, unlike the fixed-width
			// import, which also requires a positive number.
			if (!string.IsNullOrEmpty(SkipLines.Value))
			{
				text += TPqpPjN.WoMhfkbw + SkipLines.ToQuantityString(TPqpPjN.KJwiOXrH);
			}
			if (ColumnsDontHaveHeaders) text += TPqpPjN.LxlXyEpS;
			// The range note appears only when OffsetRange is off.
			if (!OffsetRange) text += TPqpPjN.wgzyfqOO;
			text += TPqpPjN.YivqDNRm + FloatingPointConversionErrorOption.GetEnumDescription() + TPqpPjN.KCvVDRGR;
			step.Description.AddText(text);
			// Chosen columns follow the text as an unordered list.
			if (!LoadAllColumns)
			{
				step.Items.Add(new List(ListType.Unordered, ColumnNames));
			}
		}
	}
}
