/*
 * Configures a shared memory command that increments the value under a key by an amount. Both key
 * and amount are TypifiedText, plus an option for a key that does not yet exist. The two texts are
 * collected for parameters and columns, validated, described and documented in the same order, key
 * first. Read and Save round-trip them as key and value child elements plus a
 * key-not-exists-option attribute, and Clone deep-copies both texts onto a new instance for
 * another action.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
	[HelpTopic("sharedmemory-increment")]
	[ActionCapability(ActionCapability.IncrementValue)]
	public class SharedMemoryCommandIncrement : SharedMemoryCommandBase
	{
		private TypifiedText m_Key = new TypifiedText(TypifiedTextType.Text);
		/// <summary>
		/// Holds the zero value in code; Read substitutes Create when the attribute is absent,
		/// whereas Forget and Recall fall back to Fail.
		/// </summary>
		private SharedMemoryIncrementKeyNotExistsOption m_KeyNotExistsOption;
		/// <summary>
		/// Built as a Text TypifiedText like the key; GetDescription and the documentation show it
		/// after "by".
		/// </summary>
		private TypifiedText m_Value = new TypifiedText(TypifiedTextType.Text);

		/// <summary>Initializes a new instance of the <see cref="SharedMemoryCommandIncrement"/> class.</summary>
		public SharedMemoryCommandIncrement(SharedMemoryAction action)
			: base(action)
		{
		}

		/// <summary>Gets/sets the key of the pair.</summary>
		public TypifiedText Key
		{
			get => m_Key;
			set => m_Key = value;
		}

		public SharedMemoryIncrementKeyNotExistsOption KeyNotExistsOption
		{
			get { return m_KeyNotExistsOption; }
			set { m_KeyNotExistsOption = value; }
		}

		/// <summary>
		/// Gets/sets the value of the pair.
		/// </summary>
		public TypifiedText Value
		{
			get => m_Value;
			set => m_Value = value;
		}

		public override void CollectParameterNames(List<string> refParameterNames)
		{
			Key.CollectParameterNames(refParameterNames);
			Value.CollectParameterNames(refParameterNames);
		}

		public override void CollectColumnNames(List<string> refColumnNames)
		{
			Key.CollectColumnNames(refColumnNames);
			Value.CollectColumnNames(refColumnNames);
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			Key.ValidateProperties(res, "key", true, parameters, FirstInput);
			// Key and value both get true, so each is checked the same way against the parameters
			// and first input.
			Value.ValidateProperties(res, "value", true, parameters, FirstInput);
		}

		public override string GetDescription()
		{
			return
				"Increment value of key " + Key.ToString("", "{FirstInput}") +
				" by " + Value.ToString("", "{FirstInput}") + ".";
		}

		/// <summary>Read the contents of this instance from the specified attributes.</summary>
		/// <param name="data">The XML data.</param>
		public override void Read(XElement data)
		{
			// XElement.Element returns null when a child is missing, so the result for absent key
			// or value elements depends on TypifiedText.Read.
			Key.Read(data.Element("key"));
			Value.Read(data.Element("value"));
			KeyNotExistsOption = XmlUtil.GetXAttributeEnumValue(data, "key-not-exists-option", SharedMemoryIncrementKeyNotExistsOption.Create);
		}

		/// <summary>Saves the specified instance settings.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XmlNode.</returns>
		public override XElement Save(string name)
		{
			XElement result = new XElement(name,
				Key.Save("key"),
				Value.Save("value"),
				XmlUtil.CreateAttribute("key-not-exists-option", KeyNotExistsOption));

			return result;
		}

		public override SharedMemoryCommandBase Clone(SharedMemoryAction action)
		{
			// Key and value are cloned separately, so the new command shares no TypifiedText with
			// this one.
			return new SharedMemoryCommandIncrement(action)
				{
					Key = Key.Clone(),
					Value = Value.Clone(),
					KeyNotExistsOption = KeyNotExistsOption
				};
		}

		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("Increment value of key " + Key.ToString("", "{FirstInput}") + " by " + Value.ToString("", "{FirstInput}") + ".");
			// The description sentence mirrors GetDescription; the second paragraph uses the
			// lowercased enum description of the not-exists option.
			step.AddParagraph("If not found, " + EnumUtil.GetEnumDescription(KeyNotExistsOption).ToLower() + ".");
		}
	}
}
