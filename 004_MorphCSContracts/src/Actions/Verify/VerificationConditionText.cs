/*
 * Holds a verification condition that compares values against a TypifiedText, which starts as a
 * plain text. The text's column and parameter names, validation, reading and saving all happen
 * only when IsUsed is true. The same element name labels validation errors and the saved XML
 * child. The default description quotes the resolved text, and the documentation wording changes
 * with the text's type.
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
	public class VerificationConditionText : VerificationCondition
	{
		private TypifiedText text = new TypifiedText(TypifiedTextType.Text);

		public VerificationConditionText()
		{
		}

		public VerificationConditionText(VerificationBase verification, string displayText)
			: base(verification, displayText)
		{
		}

		public TypifiedText Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public override void CollectColumnNames(List<string> refColumnNames)
		{
			if (IsUsed)
			{
				Text.CollectColumnNames(refColumnNames);
			}
		}

		public override void CollectParameterNames(List<string> refParameterNames)
		{
			if (IsUsed)
			{
				Text.CollectParameterNames(refParameterNames);
			}
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			if (IsUsed)
			{
				Text.ValidateProperties(res, dw.alr(14710821), true, parameters, FirstInput);
			}
		}

		public override string GetDefaultDescription(ParameterCollection parameters, MetaDataset metaDataset)
		{
			// A null resolved text throws. An empty string is still accepted and ends up as a pair
			// of double quotes.
			string textValue = Text.GetTextValue(parameters, metaDataset, false);
			if (textValue == null)
			{
				throw new Exception(dw.alr(14681267));
			}
			return DisplayText + dw.alr(14774246) + textValue.InDoubleQuotes();
		}

		public override void Read(XElement data)
		{
			// IsUsed is checked only after base.Read, so the test sees the state it leaves.
			base.Read(data);
			if (IsUsed)
			{
				Text.Read(data.Element((XName)dw.alr(14710821)));
			}
		}

		public override XElement Save(string name)
		{
			XElement xElement = base.Save(name);
			if (IsUsed)
			{
				xElement.Add(Text.Save(dw.alr(14710821)));
			}
			return xElement;
		}

		public override void GenerateDocumentation(List list, params string[] texts)
		{
			if (IsUsed && !texts.IsListNullOrEmpty())
			{
				string text = texts[0];
				// When only one text is passed, a fixed fallback string takes the place of the
				// second text.
				string text2 = (texts.Length > 1) ? texts[1] : dw.alr(14758762);
				string item = string.Empty;
				// Text, Parameter and FirstValue each get their own wording: Parameter uses a
				// different separator, and the last two pass an empty first argument to ToString.
				// Any other type leaves item empty, and that empty string is still added to the
				// list.
				if (Text.Type == TypifiedTextType.Text)
				{
					item = text + dw.alr(14774246) + text2 + dw.alr(14774246) + Text.ToString(dw.alr(14762404), dw.alr(14764031));
				}
				else if (Text.Type == TypifiedTextType.Parameter)
				{
					item = text + dw.alr(14774246) + text2 + dw.alr(14681127) + Text.ToString(string.Empty, dw.alr(14764031));
				}
				else if (Text.Type == TypifiedTextType.FirstValue)
				{
					item = text + dw.alr(14774246) + text2 + dw.alr(14774246) + Text.ToString(string.Empty, dw.alr(14764031));
				}
				list.AddText(item);
			}
		}

		public override T Clone<T>(VerificationBase verification)
		{
			VerificationConditionText obj = base.Clone<VerificationConditionText>(verification);
			// The text is cloned, so the copy does not share its TypifiedText with this condition.
			obj.Text = Text.Clone();
			return (object)obj as T;
		}
	}
}
