/*
 * Defines an action that produces a table of metadata about the current dataset, where each of
 * twenty-two boolean switches turns one metadata item on or off. The switches travel through
 * ReadOverride, Save and Clone as one XML attribute each. ActiveMetadata turns the switches that
 * are on into a list of labels for the generated documentation. Description returns one fixed
 * sentence whenever properties are valid, whatever switches are set.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using System.Collections.Generic;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;


namespace Morph.CSContracts.Actions
{
	[ActionCapability(ActionCapability.ObtainMetadata)]
	[ActionCapability(ActionCapability.Statistics)]
	[DisplayName("Table metadata")]
	[HelpTopic("metadata")]
	[MiniHelp("Produce a table with the current dataset's metadata: column names, total row and column counts.")]
	[ActionCategory("Transform", "Advanced")]
	public class MetadataAction : ActionBase
	{
		/// <summary>
		/// Each field below is one switch and starts false. ReadOverride also defaults every switch
		/// to false when its attribute is absent, so XML that lacks an attribute reads with that
		/// item off.
		/// </summary>
		private bool tableName;
		private bool totalRows;
		private bool totalColumns;
		private bool columnNames;
		private bool distinctCount;
		private bool allUnique;
		private bool emptyCount;
		private bool errorCount;
		private bool textCount;
		private bool numberCount;
		private bool integerCount;
		private bool nonIntegerCount;
		private bool minNumber;
		private bool maxNumber;
		private bool minTextLength;
		private bool maxTextLength;
		private bool originalName;
		/// <summary>
		/// Saved and read under the FORMAT_NUMBER key rather than a key named after the property;
		/// changing that key in only one of Save or ReadOverride would lose the value on a round
		/// trip.
		/// </summary>
		private bool numberFormat;
		private bool annotation;
		private bool vocabularySymbolCount;
		private bool isVocabularyExact;
		private bool hasNothing;

		public MetadataAction()
			: base(1, 1)
		{
		}

		/// <summary>
		/// Plain pass-through properties with no side effects. The same switches drive
		/// ActiveMetadata, ReadOverride, Save and Clone, so a new switch has to be added to all
		/// four.
		/// </summary>
		public bool TableName
		{
			get { return this.tableName; }
			set { this.tableName = value; }
		}

		public bool TotalRows
		{
			get { return this.totalRows; }
			set { this.totalRows = value; }
		}

		public bool TotalColumns
		{
			get { return this.totalColumns; }
			set { this.totalColumns = value; }
		}

		public bool ColumnNames
		{
			get { return this.columnNames; }
			set { this.columnNames = value; }
		}

		public bool DistinctCount
		{
			get { return this.distinctCount; }
			set { this.distinctCount = value; }
		}

		public bool AllUnique
		{
			get { return this.allUnique; }
			set { this.allUnique = value; }
		}

		public bool EmptyCount
		{
			get { return this.emptyCount; }
			set { this.emptyCount = value; }
		}

		public bool ErrorCount
		{
			get { return this.errorCount; }
			set { this.errorCount = value; }
		}

		public bool TextCount
		{
			get { return this.textCount; }
			set { this.textCount = value; }
		}

		public bool NumberCount
		{
			get { return this.numberCount; }
			set { this.numberCount = value; }
		}

		public bool IntegerCount
		{
			get { return this.integerCount; }
			set { this.integerCount = value; }
		}

		public bool NonIntegerCount
		{
			get { return this.nonIntegerCount; }
			set { this.nonIntegerCount = value; }
		}

		public bool MinNumber
		{
			get { return this.minNumber; }
			set { this.minNumber = value; }
		}

		public bool MaxNumber
		{
			get { return this.maxNumber; }
			set { this.maxNumber = value; }
		}

		public bool MinTextLength
		{
			get { return this.minTextLength; }
			set { this.minTextLength = value; }
		}

		public bool MaxTextLength
		{
			get { return this.maxTextLength; }
			set { this.maxTextLength = value; }
		}

		public bool OriginalName
		{
			get { return this.originalName; }
			set { this.originalName = value; }
		}

		public bool NumberFormat
		{
			get { return this.numberFormat; }
			set { this.numberFormat = value; }
		}

		public bool Annotation
		{
			get { return this.annotation; }
			set { this.annotation = value; }
		}

		public bool VocabularySymbolCount
		{
			get { return this.vocabularySymbolCount; }
			set { this.vocabularySymbolCount = value; }
		}

		public bool IsVocabularyExact
		{
			get { return this.isVocabularyExact; }
			set { this.isVocabularyExact = value; }
		}

		public bool HasNothing
		{
			get { return this.hasNothing; }
			set { this.hasNothing = value; }
		}

		public override string Description
		{

			get
			{
				// The text does not depend on which switches are set; invalid properties give
				// null.
				if (this.ArePropertiesValid) {
					return Strings.MetadataAction_Description_this_action_produces_some_table_metadata_outputs;
				} else {
					return null;
				}

			}

		}

		/// <summary>
		/// Builds the labels in a fixed order that follows the field order, one per switch that is
		/// on. With every switch off it returns an empty collection, which yields an empty list in
		/// the documentation. Example: with only TotalRows and ColumnNames on, the result is two
		/// labels, TOTAL_ROWS before COLUMN_NAMES.
		/// </summary>
		private StringCollection ActiveMetadata()
		{
			StringCollection active = new StringCollection();
			if (TableName) active.Add(Strings.MetadataAction_ActiveMetadata_TABLE_NAME);
			if (TotalRows) active.Add(Strings.MetadataAction_ActiveMetadata_TOTAL_ROWS);
			if (TotalColumns) active.Add(Strings.MetadataAction_ActiveMetadata_TOTAL_COLUMNS);
			if (ColumnNames) active.Add(Strings.MetadataAction_ActiveMetadata_COLUMN_NAMES);
			if (DistinctCount) active.Add(Strings.MetadataAction_ActiveMetadata_DISTINCT_COUNT);
			if (AllUnique) active.Add(Strings.MetadataAction_ActiveMetadata_ALL_UNIQUE);
			if (EmptyCount) active.Add(Strings.MetadataAction_ActiveMetadata_EMPTY_COUNT);
			if (ErrorCount) active.Add(Strings.MetadataAction_ActiveMetadata_ERROR_COUNT);
			if (TextCount) active.Add(Strings.MetadataAction_ActiveMetadata_TEXT_COUNT);
			// NumberCount maps to the NUMBERS_COUNT label, while its XML key is NUMBER_COUNT;
			// labels and keys are separate sets of strings.
			if (NumberCount) active.Add(Strings.MetadataAction_ActiveMetadata_NUMBERS_COUNT);
			if (IntegerCount) active.Add(Strings.MetadataAction_ActiveMetadata_INTEGER_COUNT);
			if (NonIntegerCount) active.Add(Strings.MetadataAction_ActiveMetadata_NON_INTEGER_COUNT);
			if (MinNumber) active.Add(Strings.MetadataAction_ActiveMetadata_MIN_NUMBER);
			if (MaxNumber) active.Add(Strings.MetadataAction_ActiveMetadata_MAX_NUMBER);
			if (MinTextLength) active.Add(Strings.MetadataAction_ActiveMetadata_MIN_TEXT_LENGTH);
			if (MaxTextLength) active.Add(Strings.MetadataAction_ActiveMetadata_MAX_TEXT_LENGTH);
			if (OriginalName) active.Add(Strings.MetadataAction_ActiveMetadata_ORIGINAL_NAME);
			if (NumberFormat) active.Add(Strings.MetadataAction_ActiveMetadata_NUMBER_FORMAT);
			if (Annotation) active.Add(Strings.MetadataAction_ActiveMetadata_ANNOTATION);
			if (VocabularySymbolCount) active.Add(Strings.MetadataAction_ActiveMetadata_VOCABULARY_SYMBOL_COUNT);
			if (IsVocabularyExact) active.Add(Strings.MetadataAction_ActiveMetadata_IS_VOCABULARY_EXACT);
			if (HasNothing) active.Add(Strings.MetadataAction_ActiveMetadata_HAS_NOTHING);
			return active;
		}


		/// <summary>
		/// Each switch is read on its own with a false default. The attribute keys must stay
		/// identical to those used in Save, or values would be lost on a round trip.
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			this.TableName = XmlUtil.GetXAttributeBoolValue(data, Strings.TABLE_NAME, false);
			this.TotalRows = XmlUtil.GetXAttributeBoolValue(data, Strings.TOTAL_ROWS, false);
			this.TotalColumns = XmlUtil.GetXAttributeBoolValue(data, Strings.TOTAL_COLUMNS, false);
			this.ColumnNames = XmlUtil.GetXAttributeBoolValue(data, Strings.COLUMN_NAMES, false);
			this.DistinctCount = XmlUtil.GetXAttributeBoolValue(data, Strings.DISTINCT_COUNT, false);
			this.AllUnique = XmlUtil.GetXAttributeBoolValue(data, Strings.ALL_UNIQUE, false);
			this.EmptyCount = XmlUtil.GetXAttributeBoolValue(data, Strings.EMPTY_COUNT, false);
			this.ErrorCount = XmlUtil.GetXAttributeBoolValue(data, Strings.ERROR_COUNT, false);
			this.TextCount = XmlUtil.GetXAttributeBoolValue(data, Strings.TEXT_COUNT, false);
			this.NumberCount = XmlUtil.GetXAttributeBoolValue(data, Strings.NUMBER_COUNT, false);
			this.IntegerCount = XmlUtil.GetXAttributeBoolValue(data, Strings.INTEGER_COUNT, false);
			this.NonIntegerCount = XmlUtil.GetXAttributeBoolValue(data, Strings.NON_INTEGER_COUNT, false);
			this.MinNumber = XmlUtil.GetXAttributeBoolValue(data, Strings.MIN_NUMBER, false);
			this.MaxNumber = XmlUtil.GetXAttributeBoolValue(data, Strings.MAX_NUMBER, false);
			this.MinTextLength = XmlUtil.GetXAttributeBoolValue(data, Strings.MIN_TEXT_LENGTH, false);
			this.MaxTextLength = XmlUtil.GetXAttributeBoolValue(data, Strings.MAX_TEXT_LENGTH, false);
			this.OriginalName = XmlUtil.GetXAttributeBoolValue(data, Strings.ORIGINAL_NAME, false);
            this.NumberFormat = XmlUtil.GetXAttributeBoolValue(data, Strings.FORMAT_NUMBER, false);
            this.Annotation = XmlUtil.GetXAttributeBoolValue(data, Strings.ANNOTATION, false);
			this.VocabularySymbolCount = XmlUtil.GetXAttributeBoolValue(data, Strings.VOCABULARY_SYMBOL_COUNT, false);
			this.IsVocabularyExact = XmlUtil.GetXAttributeBoolValue(data, Strings.IS_VOCABULARY_EXACT, false);
			this.HasNothing = XmlUtil.GetXAttributeBoolValue(data, Strings.HAS_NOTHING, false);
		}

		/// <summary>
		/// Adds one attribute per switch to the element built by the base class, in the same order
		/// as ActiveMetadata, using the keys that ReadOverride expects.
		/// </summary>
		public override XElement Save(string name)
		{
			XElement e = base.Save(name);
			e.Add(
				XmlUtil.CreateAttribute(Strings.TABLE_NAME, this.TableName),
				XmlUtil.CreateAttribute(Strings.TOTAL_ROWS, this.TotalRows),
				XmlUtil.CreateAttribute(Strings.TOTAL_COLUMNS, this.TotalColumns),
				XmlUtil.CreateAttribute(Strings.COLUMN_NAMES, this.ColumnNames),
				XmlUtil.CreateAttribute(Strings.DISTINCT_COUNT, this.DistinctCount),
				XmlUtil.CreateAttribute(Strings.ALL_UNIQUE, this.AllUnique),
				XmlUtil.CreateAttribute(Strings.EMPTY_COUNT, this.EmptyCount),
				XmlUtil.CreateAttribute(Strings.ERROR_COUNT, this.ErrorCount),
				XmlUtil.CreateAttribute(Strings.TEXT_COUNT, this.TextCount),
				XmlUtil.CreateAttribute(Strings.NUMBER_COUNT, this.NumberCount),
				XmlUtil.CreateAttribute(Strings.INTEGER_COUNT, this.IntegerCount),
				XmlUtil.CreateAttribute(Strings.NON_INTEGER_COUNT, this.NonIntegerCount),
				XmlUtil.CreateAttribute(Strings.MIN_NUMBER, this.MinNumber),
				XmlUtil.CreateAttribute(Strings.MAX_NUMBER, this.MaxNumber),
				XmlUtil.CreateAttribute(Strings.MIN_TEXT_LENGTH, this.MinTextLength),
				XmlUtil.CreateAttribute(Strings.MAX_TEXT_LENGTH, this.MaxTextLength),
				XmlUtil.CreateAttribute(Strings.ORIGINAL_NAME, this.OriginalName),
				XmlUtil.CreateAttribute(Strings.FORMAT_NUMBER, this.NumberFormat),
				XmlUtil.CreateAttribute(Strings.ANNOTATION, this.Annotation),
				XmlUtil.CreateAttribute(Strings.VOCABULARY_SYMBOL_COUNT, this.VocabularySymbolCount),
				XmlUtil.CreateAttribute(Strings.IS_VOCABULARY_EXACT, this.IsVocabularyExact),
				XmlUtil.CreateAttribute(Strings.HAS_NOTHING, this.HasNothing));
			return e;
		}

		public override ActionBase Clone()
		{
			// Each switch is copied explicitly onto the result of the base Clone helper, keeping
			// this list aligned with Save and ReadOverride.
			var res = this.Clone<MetadataAction>();
			res.TableName = this.TableName;
			res.TotalRows = this.TotalRows;
			res.TotalColumns = this.TotalColumns;
			res.ColumnNames = this.ColumnNames;
			res.DistinctCount = this.DistinctCount;
			res.AllUnique = this.AllUnique;
			res.EmptyCount = this.EmptyCount;
			res.ErrorCount = this.ErrorCount;
			res.TextCount = this.TextCount;
			res.NumberCount = this.NumberCount;
			res.IntegerCount = this.IntegerCount;
			res.NonIntegerCount = this.NonIntegerCount;
			res.MinNumber = this.MinNumber;
			res.MaxNumber = this.MaxNumber;
			res.MinTextLength = this.MinTextLength;
			res.MaxTextLength = this.MaxTextLength;
			res.OriginalName = this.OriginalName;
			res.NumberFormat = this.NumberFormat;
			res.Annotation = this.Annotation;
			res.VocabularySymbolCount = this.VocabularySymbolCount;
			res.IsVocabularyExact = this.IsVocabularyExact;
			res.HasNothing = this.HasNothing;
			return res;
		}

		/// <summary>
		/// The description sentence is followed by an unordered list of the labels from
		/// ActiveMetadata.
		/// </summary>
		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText(Strings.MetadataAction_GenerateDocumentation_The_following_metadata_was_obtained_from_the_current_table_, null);
			step.Items.Add(new List(ListType.Unordered, ActiveMetadata()));
		}
	}
}
