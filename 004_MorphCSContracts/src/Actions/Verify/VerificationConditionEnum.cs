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
	public class VerificationConditionEnum<TEnum> : VerificationCondition
	{
		#region properties

		private TEnum value;
		/// <summary>
		/// With no custom options, GetOption falls back to the enum's description text.
		/// </summary>
		private string[] options = 
		[
		];
		private string displayText2 = string.Empty;

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public TEnum Value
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
		/// Gets or sets the options.
		/// </summary>
		public string[] CustomOptions
		{
			get
			{
				return this.options;
			}

			set
			{
				this.options = value;
			}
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
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the VerificationConditionEnum class
		/// </summary>
		public VerificationConditionEnum()
			: base()
		{
			// nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionEnum class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		public VerificationConditionEnum(VerificationBase verification)
			: base(verification)
		{
			// nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the VerificationConditionEnum class
		/// </summary>
		/// <param name="verification">A VerificationBase that contains the condition</param>
		/// <param name="displayText">The displayText</param>
		/// <param name="displayText2">The displayText2</param>
		public VerificationConditionEnum(VerificationBase verification, string displayText, string displayText2 = "")
			: base(verification, displayText)
		{
			this.DisplayText2 = displayText2;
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
			// Example: DisplayText "Sort", option "Ascending" and DisplayText2 "order" give "Sort
			// ascending order", with the spaces added only where missing.
			string text = GetOption(this.Value, this.CustomOptions); // trying to get value from enum.
			string displayText = !string.IsNullOrEmpty(this.DisplayText) ? StringUtil.AppendIfNotEndsWith(this.DisplayText, S.Char.Space) : string.Empty;
			string displayText2 = !string.IsNullOrEmpty(this.DisplayText2) ? StringUtil.PrependIfNotStartsWith(this.DisplayText2, S.Char.Space) : string.Empty;

			// The option is lowercased only when it follows display text, so an option at the
			// start keeps its capital.
			if (!string.IsNullOrEmpty(displayText))
			{
				text = text.ToLower();
			}

			return displayText + text + displayText2;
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
				// A missing Value attribute gives default(TEnum).
				this.Value = XmlUtil.GetXAttributeEnumValue<TEnum>(data, S.Attribute.Value, default);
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
					XmlUtil.CreateAttribute(S.Attribute.Value, this.Value)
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
				string text = GetOption(this.Value, this.CustomOptions); // trying to get value from enum.
				// texts[0] and the optional texts[1] take the places of DisplayText and
				// DisplayText2.
				string displayText = !string.IsNullOrEmpty(texts[0]) ? StringUtil.AppendIfNotEndsWith(texts[0], S.Char.Space) : string.Empty;
				string displayText2 = texts.Length > 1 && !string.IsNullOrEmpty(texts[1]) ? StringUtil.PrependIfNotStartsWith(texts[1], S.Char.Space) : string.Empty;

				if (!string.IsNullOrEmpty(displayText))
				{
					text = text.ToLower();
				}

				list.AddText($"{displayText}{text}{displayText2}");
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
			VerificationConditionEnum<TEnum> result = base.Clone<VerificationConditionEnum<TEnum>>(verification);

			result.Value = this.Value;
			// The CustomOptions array reference is assigned, so the copy and the original share
			// one array.
			result.CustomOptions = this.CustomOptions;
			result.DisplayText2 = this.DisplayText2;

			return result as T;
		}
		#endregion

		#region static methods

		/// <summary>
		/// Gets the option text from the enum.
		/// </summary>
		/// <param name="value">The enum value.</param>
		/// <param name="customOptions">The customOptions</param>
		/// <returns>The string value of enum.</returns>
		public static string GetOption(TEnum value, string[] customOptions)
		{
			// A null or empty option list falls back to the enum's description.
			if (CollectionUtil.IsListNullOrEmpty(customOptions))
			{
				return EnumUtil.GetEnumDescription(value);
			}
			else
			{
				// Custom options are indexed by the enum's integer value, so value 2 picks
				// customOptions[2]; a value outside 0 to Length - 1 throws
				// IndexOutOfRangeException.
				return customOptions[Convert.ToInt32(value)];
			}
		}
		#endregion
	}
}
