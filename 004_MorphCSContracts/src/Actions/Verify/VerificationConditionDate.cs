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
	public class VerificationConditionDate : VerificationCondition
	{
		#region properties

		/// <summary>
		/// The date starts as a literal date rather than a parameter or first value.
		/// </summary>
		private TypifiedDate date = new TypifiedDate(TypifiedDateType.Date);

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public TypifiedDate Date
		{
			get
			{
				return this.date;
			}

			set
			{
				this.date = value;
			}
		}
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the VerificationConditionDate class
		/// </summary>
		public VerificationConditionDate()
			: base()
		{
			// nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionDate class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		/// <param name="displayText">The displayText</param>
		public VerificationConditionDate(VerificationBase verification, string displayText)
			: base(verification, displayText)
		{
			// nothing to do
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
				// The date may point at a column or a parameter and reports its own names.
				this.Date.CollectColumnNames(refColumnNames);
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
				this.Date.CollectParameterNames(refParameterNames);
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
				// The date is validated under the Date tag name against the first input.
				this.Date.ValidateProperties(res, S.Tag.Date, true, parameters, this.FirstInput);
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
			// A date that resolves to null throws instead of producing a description.
			DateTime? date = this.Date.GetDateValue(parameters, metaDataset);

			if (date == null)
			{
				throw new Exception($"Cannot verify empty date.");
			}

			// The interpolated DateTime is formatted with the current culture's default format.
			return $"{this.DisplayText} {date}";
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
				// The date is read from the child element named Date, the same one Save writes.
				this.Date.Read(data.Element(S.Tag.Date));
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
					this.Date.Save(S.Tag.Date)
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
				// texts[1] is optional and labels the date; without it the Date attribute name is
				// used.
				string columnName = texts.Length > 1 ? texts[1] : S.Attribute.Date;
				string value = string.Empty;

				// Each kind of TypifiedDate gets its own wording; any other kind leaves the text
				// empty.
				if (this.Date.Type == TypifiedDateType.Date)
				{
					value = $"{text} {columnName} {this.Date.ToString(XmlNames.Value)}";
				}
				else if (this.Date.Type == TypifiedDateType.Parameter)
				{
					value = $"{text} {columnName} parameter '{this.Date.ToString(XmlNames.Value)}'";
				}
				else if (this.Date.Type == TypifiedDateType.FirstValue)
				{
					value = $"{text} {columnName} {this.Date.ToString(XmlNames.Format)}";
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
			VerificationConditionDate result = base.Clone<VerificationConditionDate>(verification);

			// The date is cloned so that the copy and the original never share one TypifiedDate.
			result.Date = this.Date.Clone();

			return result as T;
		}
		#endregion
	}
}
