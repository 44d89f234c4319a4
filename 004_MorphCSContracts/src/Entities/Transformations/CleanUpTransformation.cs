/*
 * Describes a step that blanks out values in one column by a set of rules instead of removing
 * rows. Seven independent flags select the rules. RemoveSelectedParticularValues and Values only
 * take part when RemoveParticularValues is set, and ReadOverride and Save read and write them only
 * in that case. AmountOfCriteria counts the active flags, and both Description and
 * GenerateDocumentation branch on that count: no rule, exactly one rule, or several. Only the
 * column name is validated, so a step with no rule selected is still valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Morph.CSContracts.Converters;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Transformation that removes values from a column using one or more rules.
	/// Unlike Filter it doesn't remove rows, it only removes some values.
	/// </summary>
	[MiniHelp("Remove values from a column using one or more rules. Unlike Filter it doesn't remove rows.")]
	[HelpTopic("cleanup")]
	[Tags("Basic")]
	[DisplayName("Clean up")]
	public class CleanUpTransformation : TransformationBase
	{
		/// <summary>
		/// All seven rule flags start false. RemoveSelectedParticularValues starts true, so turning
		/// on particular values removes the listed values by default.
		/// </summary>
		public CleanUpTransformation() : base(1, 1)
		{
			this.ColumnName = String.Empty;
			this.Values = new CellSet();
			this.RemoveSelectedParticularValues = true;
		}

		private string columnName;
		/// <summary>
		/// Name of the column to clean up.
		/// </summary>
		public string ColumnName
		{
			get { return this.columnName; }
			set { this.columnName = value; }
		}

		private bool removeNumbers;
		/// <summary>
		/// TRUE if any numeric values should be removed.
		/// </summary>
		public bool RemoveNumbers
		{
			get { return this.removeNumbers; }
			set { this.removeNumbers = value; }
		}

		private bool removeAllButNumbers;
		/// <summary>
		/// TRUE if all non numeric values should be removed.
		/// </summary>
		public bool RemoveAllButNumbers
		{
			get { return this.removeAllButNumbers; }
			set { this.removeAllButNumbers = value; }
		}

		private bool removeText;
		/// <summary>
		/// TRUE if any text values should be removed.
		/// </summary>
		public bool RemoveText
		{
			get { return this.removeText; }
			set { this.removeText = value; }
		}

		private bool removeAllButText;
		/// <summary>
		/// TRUE if all non text values should be removed.
		/// </summary>
		public bool RemoveAllButText
		{
			get { return this.removeAllButText; }
			set { this.removeAllButText = value; }
		}

		private bool removeWhitespaceOnly;
		/// <summary>
		/// TRUE if only-whitespace values should be removed.
		/// </summary>
		public bool RemoveWhitespaceOnly
		{
			get { return this.removeWhitespaceOnly; }
			set { this.removeWhitespaceOnly = value; }
		}

		private bool removeErrors;
		/// <summary>
		/// TRUE if error values should be removed.
		/// </summary>
		public bool RemoveErrors
		{
			get { return this.removeErrors; }
			set { this.removeErrors = value; }
		}

		private bool removeParticularValues;
		/// <summary>
		/// TRUE if specific values should be removed.
		/// </summary>
		public bool RemoveParticularValues
		{
			get { return this.removeParticularValues; }
			set { this.removeParticularValues = value; }
		}

		private bool removeSelectedParticularValues;
		/// <summary>
		/// TRUE if values selected via Values collection should be removed. FALSE if only values selected via Values collection should be kept.
		/// </summary>
		public bool RemoveSelectedParticularValues
		{
			get { return this.removeSelectedParticularValues; }
			set { this.removeSelectedParticularValues = value; }
		}

		private CellSet values;
		/// <summary>
		/// Collection of values to remove if RemoveParticularValues property is TRUE.
		/// </summary>
		public CellSet Values
		{
			get { return this.values; }
			set { this.values = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, TR.RemoveriticalValuresColumnRequired, false);
		}

		/// <summary>
		/// Counts only the seven rule flags. RemoveSelectedParticularValues is not counted because
		/// it only changes how the particular-values rule works. For example, RemoveNumbers plus
		/// RemoveErrors gives 2.
		/// </summary>
		private int AmountOfCriteria()
		{
			int rc = 0;
			if (this.RemoveNumbers) rc++;
			if (this.RemoveAllButNumbers) rc++;
			if (this.RemoveText) rc++;
			if (this.RemoveAllButText) rc++;
			if (this.RemoveWhitespaceOnly) rc++;
			if (this.RemoveErrors) rc++;
			if (this.RemoveParticularValues) rc++;
			return rc;
		}

		public override String Description
		{
			get
			{
				if (!this.ArePropertiesValid)
					return null;
				// Three shapes of text: a fixed sentence for zero rules, a generic one for two or
				// more, and a specific one that names the single rule.
				if (this.AmountOfCriteria() == 0)
					return TR.EmptyCleanUpDsc + ContractsUtil.ColumnName(this.ColumnName);
				else if (this.AmountOfCriteria() > 1)
					return TR.CleanUpDscLn1 + ContractsUtil.ColumnName(this.ColumnName) +
					TR.CleanUpDscLn2;
				else
				{
					// Exactly one flag is true here, so only one of these assignments takes effect
					// and their order does not matter.
					string criteriaName = String.Empty;
					if (this.RemoveNumbers) criteriaName = TR.CleanUpRemoveNumbers;
					if (this.RemoveAllButNumbers) criteriaName = TR.CleanUpRemoveNonNumeric;
					if (this.RemoveText) criteriaName = TR.CleanUpRemoveText;
					if (this.RemoveAllButText) criteriaName = TR.CleanUpRemoveNonText;
					if (this.RemoveWhitespaceOnly) criteriaName = TR.CleanUpRemoveWhitespaces;
					if (this.RemoveErrors) criteriaName = TR.CleanUpRemoveErrors;
					if (this.RemoveParticularValues)
					{
						criteriaName = RemoveSelectedParticularValues ? TR.RemovePartcular : TR.IgnorePartcular;
						if (this.Values.Count == 0)
							criteriaName += TR.NoParticularValues;
						else
						{
							// Shows at most two values and then a count of the rest. With five
							// values the text is the first value, the second value, then "3"
							// followed by the text for other values. With exactly two, no count is
							// added.
							criteriaName += ContractsUtil.CellValue(this.Values.First()) + TR.DoublePoint;
							if (this.Values.Count >= 2)
								criteriaName += TR.CleanUpAnd + ContractsUtil.CellValue(this.Values.ElementAt(1)) + TR.DoublePoint;
							if (this.Values.Count > 2)
								criteriaName += TR.CleanUpAnd + (this.Values.Count - 2).ToString() + TR.CleanUpOtherParticularValues;
						}
						// The closing words also follow the remove-or-keep choice, so they match
						// the opening chosen above.
						criteriaName += RemoveSelectedParticularValues ? TR.InColumn : TR.InParticularColumn;
					}
					return criteriaName + ContractsUtil.ColumnName(this.ColumnName);
				}
			}
		}

		public override void CollectColumnNames()
		{
			this.CollectColumnNames(ColumnName);
		}

		/// <summary>
		/// Mirrors Save. When RemoveParticularValues is false, RemoveSelectedParticularValues and
		/// Values are not read and keep their current values (true and an empty set for a new
		/// instance).
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			this.ColumnName = XmlUtil.GetXAttributeValue(data, SN.ColumnName, true);
			this.RemoveNumbers = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveNumbers);
			this.RemoveAllButNumbers = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveAllButNumbers);
			this.RemoveText = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveText);
			this.RemoveAllButText = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveAllButText);
			this.RemoveWhitespaceOnly = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveWhitespaceOnly);
			this.RemoveErrors = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveErrors);
			this.RemoveParticularValues = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveParticularValues);
			if (this.RemoveParticularValues)
			{
				this.RemoveSelectedParticularValues = XmlUtil.GetXAttributeBoolValue(data, SN.RemoveSelectedParticularValues);
				this.Values.Read(data.Element(SN.Values));
			}
		}

		public override XElement Save(String name)
		{
			var dataEl = base.Save(name);
			XmlUtil.AddStringAttributeIfNotEmpty(dataEl, SN.ColumnName, this.ColumnName);
			// Every rule flag is always written, even when false. Only the particular-values
			// details are conditional.
			dataEl.Add(
				new XAttribute(SN.RemoveNumbers, this.RemoveNumbers),
				new XAttribute(SN.RemoveAllButNumbers, this.RemoveAllButNumbers),
				new XAttribute(SN.RemoveText, this.RemoveText),
				new XAttribute(SN.RemoveAllButText, this.RemoveAllButText),
				new XAttribute(SN.RemoveWhitespaceOnly, this.RemoveWhitespaceOnly),
				new XAttribute(SN.RemoveErrors, this.RemoveErrors),
				new XAttribute(SN.RemoveParticularValues, this.RemoveParticularValues)
				);
			if (this.RemoveParticularValues)
			{
				dataEl.Add(new XAttribute(SN.RemoveSelectedParticularValues, RemoveSelectedParticularValues));
				dataEl.Add(this.Values.Save(SN.Values));
			}

			return dataEl;
		}

		/// <summary>
		/// Values goes through CellSet.Clone rather than plain reference assignment. The other
		/// members are bools and a string.
		/// </summary>
		public override TransformationBase Clone()
		{
			return new CleanUpTransformation()
			{
				ColumnName = this.ColumnName,
				RemoveNumbers = this.RemoveNumbers,
				RemoveAllButNumbers = this.RemoveAllButNumbers,
				RemoveText = this.RemoveText,
				RemoveAllButText = this.RemoveAllButText,
				RemoveWhitespaceOnly = this.RemoveWhitespaceOnly,
				RemoveErrors = this.RemoveErrors,
				RemoveParticularValues = this.RemoveParticularValues,
				RemoveSelectedParticularValues = this.RemoveSelectedParticularValues,
				Values = this.Values.Clone()
			};
		}

		public override void GenerateDocumentation(Step step)
		{
			// A step with no rules, or whose only rule is particular values with an empty Values
			// set, gets a single sentence and nothing else.
			if (AmountOfCriteria() == 0 || (AmountOfCriteria() == 1 && RemoveParticularValues && !(Values.Any())))
			{
				step.Description.AddText(TR.RemoveEmptyCriteria);
				return;
			}

			// Counts the rules other than particular values. For example, RemoveText plus
			// RemoveParticularValues gives 1, so the singular wording is chosen below.
			var otherCriteria = AmountOfCriteria() - (RemoveParticularValues ? 1 : 0);
			if (otherCriteria > 0)
			{
				step.Description.AddText(TR.Remove);
				step.Description.AddColumnName(this.ColumnName);

				if (otherCriteria == 1)
					step.Description.AddText(TR.IfItsValue);
				else
					step.Description.AddText(TR.IfTheyAre);

				var list = new List(ListType.Unordered);
				if (this.RemoveNumbers)
					list.AddText(TR.Numbers);
				if (this.RemoveAllButNumbers)
					list.AddText(TR.AllButNumbers);
				if (this.RemoveText)
					list.AddText(TR.Text);
				if (this.RemoveAllButText)
					list.AddText(TR.AllButText);
				if (this.RemoveWhitespaceOnly)
					list.AddText(TR.OnlyWhiteSpaceCharacters);
				if (this.RemoveErrors)
					list.AddText(TR.Errors);
				step.Items.Add(list);

				// When particular values are also set, a paragraph that includes the Except text
				// when RemoveSelectedParticularValues is true links the bullet list to the values
				// listed next.
				if (this.RemoveParticularValues)
					step.AddParagraph(TR.RemovingIterms + (this.RemoveSelectedParticularValues ? TR.Except : string.Empty) + TR.ParticularValue);
			}
			// With particular values as the only rule, the sentence is built here instead, with
			// the same remove-or-keep opening used in Description.
			if (otherCriteria == 0 && this.RemoveParticularValues)
			{
				step.Description.AddText(RemoveSelectedParticularValues ? TR.RemovePartcular : TR.IgnorePartcular);
				step.Description.AddText(TR.ValuesFromColumn);
				step.Description.AddColumnName(this.ColumnName);
				step.Description.AddText(TR.WhereValueIs);
			}
			// The list of values is added in both branches above, after any rule list. If Values
			// is empty while other rules exist, the list is empty.
			if (this.RemoveParticularValues)
			{
				var listOfParticularValues = new List(ListType.Unordered, Values.Select(c => c.ToString()));
				step.Items.Add(listOfParticularValues);
			}
		}
	}
}
