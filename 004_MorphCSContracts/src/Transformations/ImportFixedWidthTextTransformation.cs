/*
 * Describes a fixed-width text import step: it holds the input file definition, encoding, decimal
 * separator, lines to skip, a line limit and the list of column widths, and can check, describe,
 * load, store and document those settings. ValidatePropertiesOverride collects errors into a
 * collection. Description and InputOutputDescription return null until ArePropertiesValid holds,
 * so both depend on validation having passed. ReadOverride and Save pair each setting with the
 * same key. Save tells the column collection, before saving it, whether to include names, based on
 * the header flag.
 */
namespace Morph.CSContracts.Transformations
{
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Documentation;
	using System;
	using System.Linq;
	using System.Text;
	using System.Xml.Linq;
	using Morph.CSContracts.Util;

	[ActionCategory("Import", "File")]
	[MiniHelp("Import tabular data with fixed width columns from a text file.")]
	[DisplayName("Import fixed width text")]
	[HelpTopic("importfixedwidthtext")]
	public class ImportFixedWidthTextTransformation : ActionBase, IActionWithInputFile
	{		
		/// <summary>
		/// Created in the constructor with a reference to this action, because a field initializer
		/// cannot use this.
		/// </summary>
		private InputFileDefinition inputFileDefinition;

		private TextEncoding encoding = new TextEncoding();

		private DecimalSeparator decimalSeparator;

		/// <summary>
		/// Number of leading lines to skip. It starts at 0 and may refer to project parameters,
		/// which CollectParameterNames reports.
		/// </summary>
		private TypifiedNumber skipLines = new TypifiedNumber(0);

		/// <summary>
		/// Line limit, starting at 0. The documentation mentions it only when it has a value
		/// greater than zero.
		/// </summary>
		private TypifiedNumber maxLines = new TypifiedNumber(0);

		/// <summary>
		/// Decides two things: whether Save asks the columns to store their names, and which table
		/// GenerateDocumentation prints (numbered widths when true, named widths when false).
		/// </summary>
		private bool firstLineContainsHeaders = true;

		private FixedWidthColumnCollection columns = new FixedWidthColumnCollection();

		/// <summary>
		/// When set, RemainingSymbolsColumnName must be non-empty and is collected, read and saved.
		/// When clear, ReadOverride and Save ignore that name.
		/// </summary>
		private bool putRemainingSymbolsIntoColumn;

		private string remainingSymbolsColumnName = string.Empty;

		public ImportFixedWidthTextTransformation() : base(1, 1)
		{
			// The file definition receives this action, which is only available once the
			// constructor runs.
			inputFileDefinition = new InputFileDefinition(this);
		}

		public InputFileDefinition InputFileDefinition
		{
			get { return inputFileDefinition; }
			set { inputFileDefinition = value; }
		}

		public TextEncoding Encoding
		{
			get { return encoding; }
			set { encoding = value; }
		}

		public DecimalSeparator DecimalSeparator
		{
			get { return decimalSeparator; }
			set { decimalSeparator = value; }
		}

		public TypifiedNumber SkipLines
		{
			get { return skipLines; }
			set { skipLines = value; }
		}

		public TypifiedNumber MaxLines
		{
			get { return maxLines; }
			set { maxLines = value; }
		}

		public bool FirstLineContainsHeaders
		{
			get { return firstLineContainsHeaders; }
			set { firstLineContainsHeaders = value; }
		}

		public FixedWidthColumnCollection Columns
		{
			get { return columns; }
			set { columns = value; }
		}

		public bool PutRemainingSymbolsIntoColumn
		{
			get { return putRemainingSymbolsIntoColumn; }
			set { putRemainingSymbolsIntoColumn = value; }
		}

		public string RemainingSymbolsColumnName
		{
			get { return remainingSymbolsColumnName; }
			set { remainingSymbolsColumnName = value; }
		}

		/// <summary>
		/// Errors accumulate in res, and nothing here stops at the first one, so several problems
		/// can be reported together.
		/// </summary>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			inputFileDefinition.ValidateProperties(res, proj.Parameters);

			// data to be read
			SkipLines.ValidateProperties(res, TPqpPjN.wOBWkjJ, true, proj.Parameters, 0, null, false, TPqpPjN.PYPHKbW);
			MaxLines.ValidateProperties(res, TPqpPjN.ontCROJFM, false, proj.Parameters, 0, null, false, TPqpPjN.PYPHKbW);
			// At least one output column is needed, either a fixed-width column or the remainder
			// column. For example, no columns with the remainder option off adds exactly one error
			// here.
			if (!Columns.Any() && !PutRemainingSymbolsIntoColumn)
			{
				res.Add(TPqpPjN.GEJMqIXb);
			}
			if (PutRemainingSymbolsIntoColumn)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, RemainingSymbolsColumnName, TPqpPjN.OzYEgzlJ, false);
			}
			if (Columns.Any())
			{
				foreach (var column in Columns)
				{
					// Each width is checked against 1 and 32767 through NumberUtil.IsBetween. Each
					// failing column adds a separate error built from the same keys, so two bad
					// widths give two errors.
					if (!NumberUtil.IsBetween(column.Width, 1, 32767))
					{
						res.AddError(new InvalidPropertyValueError(TPqpPjN.DyWaVAAu, TPqpPjN.RGOFYoGi, null));
					}
				}
			}
		}

		public override string Description
		{
			get
			{
				// Returns null while properties are invalid, so callers must cope with a missing
				// description.
				if (!ArePropertiesValid) return null;
				// Joins fixed text with the column count passed through QuantityString and the
				// long form of the file definition (ToString(true)). InputOutputDescription uses
				// the short form instead.
				return TPqpPjN.SvJdMoOD + (Columns.Count).QuantityString(TPqpPjN.NHLpMQBK)
					+ TPqpPjN.jxLiDoae + inputFileDefinition.ToString(true) + TPqpPjN.KCvVDRGR;
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				if (!ArePropertiesValid) return null;
				return new InputOutputDescription(TPqpPjN.qksZvgYz, inputFileDefinition.ToString(false));
			}
		}

		public override void CollectColumnNames()
		{
			// Names come from the file definition, then the fixed-width columns, then the
			// remainder column if enabled, in that order.
			inputFileDefinition.CollectColumnNames(RefColumnNames);
			CollectColumnNames(Columns.Names);
			if (PutRemainingSymbolsIntoColumn) RefColumnNames.Add(RemainingSymbolsColumnName);
		}

		public override void CollectParameterNames()
		{
			inputFileDefinition.CollectParameterNames(RefParameterNames);
			SkipLines.CollectParameterNames(RefParameterNames);
			MaxLines.CollectParameterNames(RefParameterNames);
		}

		public override void ReadOverride(XElement data)
		{
			// Missing attributes fall back to defaults: Point for the decimal separator and true
			// for the header flag.
			InputFileDefinition.Read(data.Element(TPqpPjN.vktzUwyl));

			SkipLines.Read(data.Element(TPqpPjN.wOBWkjJ));
			// MaxLines is read only when its element exists; otherwise it keeps its current value,
			// which is 0 for a new object.
			if (data.Element(TPqpPjN.ontCROJFM) != null)
			{
				MaxLines.Read(data.Element(TPqpPjN.ontCROJFM));
			}

			Encoding.Read(data.Element(TPqpPjN.QPFvDtlX));
			DecimalSeparator = data.GetXAttributeEnumValue<DecimalSeparator>(TPqpPjN.XzpZasOW, CSContracts.DecimalSeparator.Point);
			FirstLineContainsHeaders = data.GetXAttributeBoolValue(TPqpPjN.QVwDsaaE, true);

			// Columns
			Columns.Read(data.Element(TPqpPjN.PoaCHavN));
			// The remainder column name is read only when the flag is on; otherwise the property
			// keeps whatever it held before.
			PutRemainingSymbolsIntoColumn = data.GetXAttributeBoolValue(TPqpPjN.hSqrUQmf, false);
			if (PutRemainingSymbolsIntoColumn)
			{
				RemainingSymbolsColumnName = data.GetXAttributeValue(TPqpPjN.KhsKBWgJ, true, false);
			}
		}

		public override XElement Save(string name)
		{
			XElement result = base.Save(name);

			// This must come before Columns.Save, so that the collection already knows whether to
			// include names: only when the first line holds no headers.
			Columns.ShouldSaveNames(!FirstLineContainsHeaders);
			// MaxLines is always written here, while ReadOverride accepts data without it.
			result.Add(inputFileDefinition.Save(TPqpPjN.vktzUwyl),
				SkipLines.Save(TPqpPjN.wOBWkjJ),
				MaxLines.Save(TPqpPjN.ontCROJFM),
				Encoding.Save(TPqpPjN.QPFvDtlX),
				new XAttribute(TPqpPjN.XzpZasOW, DecimalSeparator),
				new XAttribute(TPqpPjN.QVwDsaaE, FirstLineContainsHeaders),
				Columns.Save(TPqpPjN.PoaCHavN),
				new XAttribute(TPqpPjN.hSqrUQmf, PutRemainingSymbolsIntoColumn));
			// The remainder column name is stored only with the flag on, matching ReadOverride.
			if (PutRemainingSymbolsIntoColumn)
			{
				result.Add(new XAttribute(TPqpPjN.KhsKBWgJ, RemainingSymbolsColumnName));
			}
			return result;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
            // The format string receives one of two fragments, depending on whether the file
            // definition is in single-file mode.
            step.Description.AddText(string.Format(TPqpPjN.SGfLJygl, InputFileDefinition.Mode == InputFileMode.SingleFile
                    ? TPqpPjN.MuqvYfzG : TPqpPjN.JYItsGjE));
            InputFileDefinition.GenerateDocumentation(step);

            step.AddParagraph(TPqpPjN.SBPXBfIS + (FirstLineContainsHeaders ? TPqpPjN.wtcbKQBu : TPqpPjN.obcPLzaj) + TPqpPjN.KCvVDRGR);
			// Builds a two-column table. With headers, the first column is a 1-based index (three
			// columns give rows 1, 2 and 3 beside their widths). Without headers, it shows each
			// column's name.
			Table tbl = new Table(2);
			if (FirstLineContainsHeaders)
			{
				tbl.AddRow(TPqpPjN.fxwgLVzW, TPqpPjN.wQlNCime);
				for (int i = 0; i < Columns.Count; i++)
				{
					tbl.AddRow((i + 1).ToString(), Columns[i].Width.ToString());
				}
			}
			else
			{
				tbl.AddRow(TPqpPjN.VqnCUQOU, TPqpPjN.wQlNCime);
				foreach (var col in Columns)
				{
					tbl.AddRow(col.Name, col.Width.ToString());
				}
			}
			step.Items.Add(tbl);

			// The paragraph is kept so that the remainder column name and the settings sentence
			// can be appended to it.
			var paragraph = step.AddParagraph(TPqpPjN.VTogLjFr + (PutRemainingSymbolsIntoColumn
                ? TPqpPjN.RBqtxKKf : TPqpPjN.gSBKnkOB));
			if (PutRemainingSymbolsIntoColumn)
			{
				paragraph.AddColumnName(RemainingSymbolsColumnName);
				paragraph.AddText(TPqpPjN.KCvVDRGR);
			}

            // Builds one sentence: encoding, then the decimal separator in lower case, then the
            // skip and max counts only when set and positive. SkipLines 0 adds nothing; SkipLines
            // 2 adds its quantity text.
            string text = TPqpPjN.fnexNlAV;
            text += Encoding.GenerateDocumentation();			
			text += TPqpPjN.bkvqlKIj + DecimalSeparator.GetEnumDescription().ToLower();

			if (!string.IsNullOrEmpty(SkipLines.Value) && SkipLines.IntNumberValue > 0)
			{
				text += TPqpPjN.WoMhfkbw + SkipLines.ToQuantityString(TPqpPjN.KJwiOXrH);
			}
			if (!string.IsNullOrEmpty(MaxLines.Value) && MaxLines.IntNumberValue > 0)
			{
				text += TPqpPjN.Agdwvcgq + MaxLines.ToQuantityString(TPqpPjN.ODVPgnyX);
			}
			text += TPqpPjN.KCvVDRGR;
			paragraph.AddText(text);
			
		}

        /// <summary>
        /// Filter and extensions for the input-file interface. DefaultExtension and
        /// SearchExtensions return the same value.
        /// </summary>
        public string Filter
        {
            get
            {
                return TPqpPjN.ZrHZanwY;
            }
        }

        public string DefaultExtension
        {
            get
            {
                return TPqpPjN.dxESFysz;
            }
        }

        public string SearchExtensions
        {
            get
            {
                return TPqpPjN.dxESFysz;
            }
        }
    }
}
