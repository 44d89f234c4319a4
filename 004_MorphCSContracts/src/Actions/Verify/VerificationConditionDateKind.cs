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
	public class VerificationConditionDateKind : VerificationCondition
	{
		#region properties

		/// <summary>
		/// DateKind starts at the first-declared enum value here, but Read falls back to Number
		/// when the attribute is missing.
		/// </summary>
		private VerificationDateKind dateKind;
		/// <summary>
		/// The format starts as literal text rather than a parameter or first value.
		/// </summary>
		private TypifiedText format = new TypifiedText(TypifiedTextType.Text);

		/// <summary>
		/// Gets or sets the date kind.
		/// </summary>
		public VerificationDateKind DateKind
		{
			get
			{
				return this.dateKind;
			}

			set
			{
				this.dateKind = value;
			}
		}

		/// <summary>
		/// Gets or sets the format.
		/// </summary>
		public TypifiedText Format
		{
			get
			{
				return this.format;
			}

			set
			{
				this.format = value;
			}
		}
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the VerificationConditionDateKind class
		/// </summary>
		public VerificationConditionDateKind()
			: base()
		{
			// nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionDateKind class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		public VerificationConditionDateKind(VerificationBase verification)
			: base(verification)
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
				this.Format.CollectColumnNames(refColumnNames);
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
				this.Format.CollectParameterNames(refParameterNames);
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
			// Format is validated only for FormattedText; for Number it is ignored.
			if (this.IsUsed && this.DateKind == VerificationDateKind.FormattedText)
			{
				this.Format.ValidateProperties(res, S.Tag.Format, true, parameters, this.FirstInput);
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
			// Every kind except Number is described by its format text.
			if (this.DateKind != VerificationDateKind.Number)
			{
				return "formatted with " + this.Format.GetTextValue(parameters, metaDataset, false);
			}
			else
			{
				return "formatted as a number";
			}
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
				// A missing DateKind attribute gives Number.
				this.DateKind = XmlUtil.GetXAttributeEnumValue<VerificationDateKind>(data, S.Attribute.DateKind, VerificationDateKind.Number);

				// The Format element is read only for FormattedText, so for Number the Format
				// keeps its current value.
				if (this.DateKind == VerificationDateKind.FormattedText)
				{
					this.Format.Read(data.Element(S.Tag.Format));
				}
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
					XmlUtil.CreateAttribute(S.Attribute.DateKind, this.DateKind)
				);

				// The Format element is written only for FormattedText, matching Read.
				if (this.DateKind == VerificationDateKind.FormattedText)
				{
					result.Add(
						this.Format.Save(S.Tag.Format)
					);
				}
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
			if (this.IsUsed)
			{
				// The documentation follows the description: fixed wording for Number, otherwise
				// wording chosen by the format's type.
				if (this.DateKind == VerificationDateKind.Number)
				{
					list.AddText("formatted as a number");
				}
				else
				{
					string value = string.Empty;

					// Any other format type leaves the value empty, giving just "formatted with ".
					if (this.Format.Type == TypifiedTextType.Text)
					{
						value = this.Format.ToString(XmlNames.Text, XmlNames.Format, false, string.Empty);
					}
					else if (this.Format.Type == TypifiedTextType.Parameter)
					{
						value =  $"parameter {this.Format.ToString(string.Empty, XmlNames.Format, false, string.Empty)}";
					}
					else if (this.Format.Type == TypifiedTextType.FirstValue)
					{
						value = this.Format.ToString(string.Empty, XmlNames.Format, false, string.Empty);
					}

					list.AddText("formatted with " + value);
				}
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
			VerificationConditionDateKind result = base.Clone<VerificationConditionDateKind>(verification);

			result.DateKind = this.DateKind;
			// Format is cloned so that the copy and the original never share one TypifiedText.
			result.Format = this.Format.Clone();

			return result as T;
		}
		#endregion
	}
}
