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
	public class VerificationConditionNumber : VerificationCondition
	{
		#region properties

		private bool allowDecimal;
		/// <summary>
		/// Value defaults to the literal number 1.
		/// </summary>
		private TypifiedNumber value = new TypifiedNumber(1);
		private string displayText2 = string.Empty;

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public TypifiedNumber Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Gets or sets the display text that comes after the value.
		/// </summary>
		public string DisplayText2
		{
			get
			{
				return this.displayText2;
			}

			set
			{
				this.displayText2 = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the number can have decimals.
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
		/// Initializes a new instance of the VerificationConditionNumber class
		/// </summary>
		public VerificationConditionNumber()
			: base()
		{
			// nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionNumber class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		/// <param name="displayText">The displayText</param>
		/// <param name="displayText2">The displayText2</param>
		/// <param name="allowDecimal">To indicate whether the parameter can contain decimal</param>
		public VerificationConditionNumber(VerificationBase verification, string displayText, string displayText2 = "", bool allowDecimal = false)
			: base(verification, displayText)
		{
			this.DisplayText2 = displayText2;
			// This class neither reads nor writes AllowDecimal or DisplayText2 in XML, so they
			// come from the constructor, the setters or a clone.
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
				this.Value.ValidateProperties(res, S.Tag.Value, true, parameters, this.FirstInput, null, null, true);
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
			// The description needs a concrete integer; a value that resolves to null throws.
			int? value = this.Value.GetIntValue(parameters, metaDataset);

			if (!value.HasValue)
			{
				throw new Exception($"Cannot verify empty text.");
			}

			// Example: "Skip", 3 and "rows" give "Skip 3 rows"; an empty DisplayText2 leaves a
			// trailing space.
			return $"{this.DisplayText} {value.Value} {this.DisplayText2}";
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
				// Value is read from the child element named Value, the same one Save writes.
				this.Value.Read(data.Element(S.Tag.Value));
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
				result.Add(
					this.Value.Save(S.Tag.Value)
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
				string text = texts[0];
				// texts[1] is an optional quantity word; when it is given, the number is written
				// through ToQuantityString with that word.
				string quantityItem = texts.Length > 1 ? texts[1] : string.Empty;
				string value = string.Empty;

				// Without a quantity word the wording depends on the value's type, and any other
				// type leaves the text empty.
				if (string.IsNullOrEmpty(quantityItem))
				{
					if (this.Value.Type == TypifiedNumberType.Number)
					{
                        value = $"{text} {this.Value.ToString(XmlNames.Value)}";
					}
					else if (this.Value.Type == TypifiedNumberType.Parameter)
					{
						value = $"{text} parameter '{this.Value.ToString(XmlNames.Value)}'";
					}
					else if (this.Value.Type == TypifiedNumberType.FirstValue)
					{
						value = $"{text} first value {XmlNames.Of} '{this.Value.ToString(XmlNames.ColumnName)}'";
					}
				}
				else
				{
					value = text + " " + this.Value.ToQuantityString(quantityItem, XmlNames.Value);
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
			VerificationConditionNumber result = base.Clone<VerificationConditionNumber>(verification);

			// Value is cloned so that the copy and the original never share one TypifiedNumber.
			result.Value = this.Value.Clone();
			result.AllowDecimal = this.AllowDecimal;
			result.DisplayText2 = this.DisplayText2;

			return result as T;
		}
		#endregion
	}
}
