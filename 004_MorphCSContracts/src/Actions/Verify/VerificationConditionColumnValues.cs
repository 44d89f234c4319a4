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
	public class VerificationConditionColumnValues : VerificationCondition
	{
		#region properties

		/// <summary>
		/// Contains defaults to the first-declared value of VerificationContains until Read or a
		/// setter changes it.
		/// </summary>
		private VerificationContains contains;
		private string columnName = string.Empty;

		/// <summary>
		/// Gets or sets the contains.
		/// </summary>
		public VerificationContains Contains
		{
			get
			{
				return this.contains;
			}

			set
			{
				this.contains = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the column.
		/// </summary>
		public string ColumnName
		{
			get
			{
				return this.columnName;
			}

			set
			{
				this.columnName = value;
			}
		}

		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the VerificationConditionColumnValues class
		/// </summary>
		public VerificationConditionColumnValues()
			: base()
		{
			// No processing required at this time
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionColumnValues class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		public VerificationConditionColumnValues(VerificationBase verification)
			: base(verification)
		{
			// No processing required at this time
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionColumnValues class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		/// <param name="displayText">The displayText</param>
		public VerificationConditionColumnValues(VerificationBase verification, string displayText)
			: base(verification, displayText)
		{
			// No processing required at this time
		}

		#endregion

		#region underlying data methods

		/// <summary>
		/// Adds the name of the column
		/// </summary>
		/// <param name="refColumnNames">The ref ColumnNames object</param>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			// An unused condition adds no column, so a disabled condition never makes its column
			// count as referenced.
			if (this.IsUsed)
			{
				refColumnNames.Add(this.ColumnName);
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
				// A used condition must name a column.
				ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, "ColumnName", false);

				// The column is checked against the dataset only once the first input has been
				// calculated; before that only its presence is checked.
				if (this.IsFirstInputCalculated)
				{
					ValidationUtil.ValidateColumnExistence(res, this.FirstInput.Dataset, this.ColumnName, null);
				}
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
			// The wording is the Contains text with its first letter uppercased, then DisplayText,
			// then the formatted column name.
			return $"{StringUtil.UppercaseFirst(ContainsToString(this.Contains))} {this.DisplayText} {ContractsUtil.ColumnName(this.ColumnName)}";
		}
		#endregion

		#region load- and save methods
		/// <summary>
		/// Read the config data from XML
		/// </summary>
		/// <param name="data">An XElement of the parent</param>
		public override void Read(XElement data)
		{
			// The base read runs first, and the IsUsed check after it decides whether this
			// condition's own attributes are read; when unused they keep their current values.
			base.Read(data);

			if (this.IsUsed)
			{
				// A missing Contains attribute falls back to VerificationContains.Contains.
				this.Contains = XmlUtil.GetXAttributeEnumValue<VerificationContains>(data, S.Attribute.Contains, VerificationContains.Contains);
				this.ColumnName = XmlUtil.GetXAttributeValue(data, S.Attribute.ColumnName, true, false);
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

			// The attributes are written only for a used condition, matching Read, which only
			// reads them then.
			if (this.IsUsed)
			{
				result.Add(
					XmlUtil.CreateAttribute(S.Attribute.Contains, this.Contains),
					XmlUtil.CreateAttribute(S.Attribute.ColumnName, this.ColumnName)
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
			// texts[0] supplies the wording in place of DisplayText; with no texts nothing is
			// added.
			if (this.IsUsed && !CollectionUtil.IsListNullOrEmpty(texts))
			{
				string text = texts[0];

				list.AddText($"{StringUtil.UppercaseFirst(ContainsToString(this.Contains))} {text} {ContractsUtil.ColumnName(this.ColumnName)}");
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
			// The base clone creates the instance; only this class's own fields are copied here.
			// Contains is an enum value and ColumnName an immutable string, so plain assignment
			// leaves the copy independent.
			VerificationConditionColumnValues result = base.Clone<VerificationConditionColumnValues>(verification);

			result.Contains = this.Contains;
			result.ColumnName = this.ColumnName;

			// The "as" cast yields null when T is not assignable from this type.
			return result as T;
		}
		#endregion
	}
}
