using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using S = Morph.Server.Sdk.Constants.XmlNames;

namespace Morph.CSContracts.Actions.Verify
{
	/// <summary>
	/// An condition used in an ActionVerify
	/// </summary>
	public class VerificationConditionCompareNumbers : VerificationCondition
	{
		#region properties

		private VerificationComparison comparison;
		/// <summary>
		/// Value defaults to the literal number 1, and Comparison to the first-declared value of
		/// VerificationComparison.
		/// </summary>
		private TypifiedNumber value = new TypifiedNumber(1);
		private bool allowEqual;
		private bool allowDecimal;

		/// <summary>
		/// Gets or sets the comparison.
		/// </summary>
		public VerificationComparison Comparison
		{
			get
			{
				return this.comparison;
			}

			set
			{
				this.comparison = value;
			}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public TypifiedNumber Value
		{
			get
			{
				return this.value;
			}

			set
			{
				this.value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to allow equals.
		/// </summary>
		public bool AllowEqual
		{
			get
			{
				return this.allowEqual;
			}

			set
			{
				this.allowEqual = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to allow decimals.
		/// </summary>
		public bool AllowDecimal
		{
			get
			{
				return this.allowDecimal;
			}

			set
			{
				this.allowDecimal = value;
			}
		}

		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the VerificationConditionCompareNumbers class
		/// </summary>
		public VerificationConditionCompareNumbers()
		{
			// This constructor takes no display text, so the row-count wording is set here and
			// becomes the start of the default description.
			this.DisplayText = "Number of rows";
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionCompareNumbers class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		public VerificationConditionCompareNumbers(VerificationBase verification)
			: base(verification)
		{
			this.DisplayText = "Number of rows";
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionCompareNumbers class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		/// <param name="comparison">The comparison value</param>
		/// <param name="displayText">The displayText</param>
		/// <param name="allowDecimal">To indicate whether the parameter can contain decimal</param>
		public VerificationConditionCompareNumbers(VerificationBase verification, VerificationComparison comparison, string displayText, bool allowDecimal = false)
			: base(verification, displayText)
		{
			// This class neither reads nor writes Comparison or AllowDecimal in XML, so they come
			// from the constructor, the setters or a clone.
			this.Comparison = comparison;
			this.AllowDecimal = allowDecimal;
		}

		#endregion

		#region underlying data methods

		/// <summary>
		/// Adds the name of the column
		/// </summary>
		/// <param name="refColumnNames">The ref ColumnNames object</param>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			if (this.IsUsed)
			{
				// Value may point at a column or a parameter; it reports its own names, and a
				// plain number adds none.
				this.Value.CollectColumnNames(refColumnNames);
			}
		}

		/// <summary>
		/// Updates the ParameterNames
		/// </summary>
		/// <param name="refParameterNames">The ref ParameterNames object</param>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
			if (this.IsUsed)
			{
				this.Value.CollectParameterNames(refParameterNames);
			}
		}
		#endregion

		#region validation
		/// <summary>
		/// Validate the Properties.
		/// </summary>
		/// <param name="res">The ErrorCollection</param>
		/// <param name="parameters">The ParameterList</param>
		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			if (this.IsUsed)
			{
				// Value is validated under the Value tag name against the first input.
				this.Value.ValidateProperties(res, S.Tag.Value, true, parameters, this.FirstInput, null, null, this.AllowDecimal);
			}
		}
		#endregion

		#region description methods
		/// <summary>
		/// Return a default description for this element.
		/// </summary>
		/// <param name="parameters">The ParameterList</param>
		/// <param name="metaDataset">The dataset from which we can read the columns</param>
		/// <returns>The default description</returns>
		public override string GetDefaultDescription(ParameterCollection parameters, MetaDataset metaDataset)
		{
			// The description needs a concrete integer, for example DisplayText, then the
			// comparison text for Comparison and AllowEqual, then 10.
			int? intValue = this.Value.GetIntValue(parameters, metaDataset);

			if (intValue == null)
			{
				// A value that resolves to null throws instead of producing a description, so
				// callers must expect this exception.
				throw new Exception($"Cannot verify empty text.");
			}

			return $"{this.DisplayText} {ComparisonToString(this.Comparison, this.AllowEqual)} {intValue}";
		}
		#endregion

		#region load- and save methods
		/// <summary>
		/// Read the config data from XML
		/// </summary>
		/// <param name="data">An XElement of the parent</param>
		public override void Read(XElement data)
		{
			base.Read(data);

			if (this.IsUsed)
			{
				// Value is read from the child element named Value; a missing AllowEqual attribute
				// gives false.
				this.Value.Read(data.Element(S.Tag.Value));
				this.AllowEqual = XmlUtil.GetXAttributeBoolValue(data, S.Attribute.AllowEqual, false);
			}
		}

		/// <summary>
		/// Save the data to XML.
		/// </summary>
		/// <param name="name">The name of the XElement</param>
		/// <returns>The XElement</returns>
		public override XElement Save(string name)
		{
			XElement result = base.Save(name);

			if (this.IsUsed)
			{
				// Value is saved as a child element and AllowEqual as an attribute, the same
				// places Read looks for them.
				result.Add(
					this.Value.Save(S.Tag.Value),
					XmlUtil.CreateAttribute(S.Attribute.AllowEqual, this.AllowEqual)
				);
			}

			return result;
		}
		#endregion

		#region documentation methods
		/// <summary>
		/// Generate a documentation element
		/// </summary>
		/// <param name="list">The ListSection to add items to</param>
		/// <param name="texts">The texts from the overriden element</param>
		public override void GenerateDocumentation(List list, params string[] texts)
		{
			if (this.IsUsed && !CollectionUtil.IsListNullOrEmpty(texts))
			{
				string comparison = ComparisonToString(this.Comparison, this.AllowEqual);
				string text = texts[0];
				string value = string.Empty;

				// Each kind of TypifiedNumber gets its own wording; any other kind leaves the text
				// empty and an empty line is added.
				if (this.Value.Type == TypifiedNumberType.Number)
				{
					value = $"{text} {comparison} {this.Value.ToString(XmlNames.Value)}";
				}
				else if (this.Value.Type == TypifiedNumberType.Parameter)
				{
					value = $"{text} {comparison} parameter '{this.Value.ToString(XmlNames.Value)}'";
				}
				else if (this.Value.Type == TypifiedNumberType.FirstValue)
				{
					value = $"{text} {comparison} first value {XmlNames.Of} '{this.Value.ToString(XmlNames.ColumnName)}'";
				}

				list.AddText(value);
			}
		}
		#endregion

		#region cloning methods
		/// <summary>
		/// Clone an element
		/// </summary>
		/// <typeparam name="T">The item</typeparam>
		/// <param name="verification">The verification</param>
		/// <returns>A new element</returns>
		public override T Clone<T>(VerificationBase verification)
		{
			VerificationConditionCompareNumbers result = base.Clone<VerificationConditionCompareNumbers>(verification);

			result.Comparison = this.Comparison;
			// Value is cloned so that the copy and the original never share one TypifiedNumber;
			// the other fields are plain values.
			result.Value = this.Value.Clone();
			result.AllowEqual = this.AllowEqual;
			result.AllowDecimal = this.AllowDecimal;

			return result as T;
		}
		#endregion

		#region strongly typed instances

		/// <summary>
		/// Returns a 'Greater' verification
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		/// <param name="displayText">The displayText</param>
		/// <param name="allowDecimal">To indicate whether the parameter can contain decimal. default value is false.</param>
		/// <returns>A VerificationConditionCompareNumbers instance</returns>
		public static VerificationConditionCompareNumbers Greater(VerificationBase verification, string displayText, bool allowDecimal = false)
		{
			// Shortcut for a Greater comparison with AllowEqual left false.
			return new VerificationConditionCompareNumbers(verification, VerificationComparison.Greater, displayText, allowDecimal);
		}

		/// <summary>
		/// Returns a 'Less' verification
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		/// <param name="displayText">The displayText</param>
		/// <param name="allowDecimal">To indicate whether the parameter can contain decimal. default value is false</param>
		/// <returns>A VerificationConditionCompareNumbers instance</returns>
		public static VerificationConditionCompareNumbers Less(VerificationBase verification, string displayText, bool allowDecimal = false)
		{
			// Shortcut for a Less comparison with AllowEqual left false.
			return new VerificationConditionCompareNumbers(verification, VerificationComparison.Less, displayText, allowDecimal);
		}

		#endregion
	}
}
