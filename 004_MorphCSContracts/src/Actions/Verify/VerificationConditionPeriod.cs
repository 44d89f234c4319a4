/*
 * Holds a verification condition built from a number, a period and an optional trailing text. When
 * IsUsed is true, the number contributes its column and parameter names, is validated, and is read
 * and saved as a child element, while the period is read and saved as an attribute. When IsUsed is
 * false, these steps do nothing beyond what the base class does. Descriptions and documentation
 * join a leading text, the number, the period's enum description and an optional second text,
 * using one shared separator string.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions.Verify
{
	public class VerificationConditionPeriod : VerificationCondition
	{
		private VerificationPeriod period;

		private TypifiedNumber value = new TypifiedNumber(1);

		/// <summary>
		/// Empty by default, so GetDefaultDescription appends nothing after the period unless a
		/// second text is set.
		/// </summary>
		private string displayText2 = string.Empty;

		public VerificationConditionPeriod()
		{
		}

		public VerificationConditionPeriod(VerificationBase verification)
			: base(verification)
		{
		}

		public VerificationConditionPeriod(VerificationBase verification, string displayText, string displayText2 = "")
			: base(verification, displayText)
		{
			DisplayText2 = displayText2;
		}

		public TypifiedNumber Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public VerificationPeriod Period
		{
			get
			{
				return period;
			}
			set
			{
				period = value;
			}
		}

		public string DisplayText2
		{
			get
			{
				return displayText2;
			}
			set
			{
				displayText2 = value;
			}
		}

		public override void CollectColumnNames(List<string> refColumnNames)
		{
			if (IsUsed)
			{
				Value.CollectColumnNames(refColumnNames);
			}
		}

		public override void CollectParameterNames(List<string> refParameterNames)
		{
			if (IsUsed)
			{
				Value.CollectParameterNames(refParameterNames);
			}
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			if (IsUsed)
			{
				Value.ValidateProperties(res, dw.alr(14681185), true, parameters, FirstInput);
			}
		}

		public override string GetDefaultDescription(ParameterCollection parameters, MetaDataset metaDataset)
		{
			// The number is resolved against the current parameters and dataset. A null result
			// throws instead of producing a description without a number.
			int? intValue = Value.GetIntValue(parameters, metaDataset);
			if (!intValue.HasValue)
			{
				throw new Exception(dw.alr(14681209));
			}
			string text = EnumUtil.GetEnumDescription(Period);
			// Example with separator S, DisplayText "A", a resolved value of 3, period description
			// "P" and DisplayText2 "B": the result is "A" S "3" S "P" S "B". With an empty
			// DisplayText2, the result ends at "P".
			string str = (!string.IsNullOrEmpty(DisplayText2)) ? (dw.alr(14774246) + DisplayText2) : string.Empty;
			return DisplayText + dw.alr(14774246) + intValue + dw.alr(14774246) + text + str;
		}

		public override void Read(XElement data)
		{
			// The base state is read first, and only then is IsUsed tested, so the test sees
			// whatever base.Read leaves.
			base.Read(data);
			if (IsUsed)
			{
				Value.Read(data.Element((XName)dw.alr(14769767)));
				// A missing period attribute falls back to VerificationPeriod.Day. The element and
				// attribute names must match those written by Save.
				Period = data.GetXAttributeEnumValue<VerificationPeriod>(dw.alr(14681254), VerificationPeriod.Day);
			}
		}

		public override XElement Save(string name)
		{
			XElement xElement = base.Save(name);
			if (IsUsed)
			{
				xElement.Add(Value.Save(dw.alr(14769767)), XmlUtil.CreateAttribute(dw.alr(14681254), Period));
			}
			return xElement;
		}

		public override void GenerateDocumentation(List list, params string[] texts)
		{
			if (IsUsed && !texts.IsListNullOrEmpty())
			{
				string text = texts[0];
				string text2 = EnumUtil.GetEnumDescription(Period);
				// Documentation takes its leading and trailing texts from the caller's arguments
				// rather than DisplayText and DisplayText2. A second text is added only when at
				// least two texts are passed.
				string str = (texts.Length > 1) ? (dw.alr(14774246) + texts[1]) : string.Empty;
				string text3 = text + dw.alr(14774246) + Value.ToString(dw.alr(14767654)) + dw.alr(14774246) + text2 + str;
				list.AddText(text3);
			}
		}

		public override T Clone<T>(VerificationBase verification)
		{
			VerificationConditionPeriod obj = base.Clone<VerificationConditionPeriod>(verification);
			obj.Value = Value.Clone();
			obj.Period = Period;
			obj.DisplayText2 = DisplayText2;
			// The copy is returned through the as operator, so a T the object cannot be cast to
			// yields null rather than an exception.
			return (object)obj as T;
		}
	}
}
