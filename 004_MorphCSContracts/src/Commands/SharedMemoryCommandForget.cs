/*
 * Configures a shared memory command that removes a key, held as a TypifiedText, together with a
 * choice of what happens when the key is missing. The key alone drives parameter and column
 * collection, validation, the description and the documentation. Read and Save round-trip it as a
 * key child element plus a key-not-exists-option attribute, and Clone copies both onto a new
 * instance for another action.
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
	[HelpTopic("sharedmemory-forget")]
	[ActionCapability(ActionCapability.ForgetValue)]
	public class SharedMemoryCommandForget : SharedMemoryCommandBase
	{
		private TypifiedText m_Key = new TypifiedText(TypifiedTextType.Text);
		/// <summary>
		/// Holds the enum's zero value in code, while Read substitutes Fail when the attribute is
		/// absent.
		/// </summary>
		private SharedMemoryForgetKeyNotFoundOption m_KeyNotFoundOption;

		/// <summary>Initializes a new instance of the <see cref="SharedMemoryCommandForget"/> class.</summary>
		public SharedMemoryCommandForget(SharedMemoryAction action)
			: base(action)
		{
		}

		/// <summary>Gets/sets the key of the pair.</summary>
		public TypifiedText Key
		{
			get => m_Key;
			set => m_Key = value;
		}

		public SharedMemoryForgetKeyNotFoundOption KeyNotFoundOption
		{
			get { return m_KeyNotFoundOption; }
			set { m_KeyNotFoundOption = value; }
		}

		public override void CollectColumnNames(List<string> refColumnNames)
		{
			Key.CollectColumnNames(refColumnNames);
		}

		public override void CollectParameterNames(List<string> refParameterNames)
		{
			Key.CollectParameterNames(refParameterNames);
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			// Passes true here, where the list command passes false for its prefix; FirstInput
			// lets the check see the action's first input.
			Key.ValidateProperties(res, "key", true, parameters, FirstInput);
		}

		public override string GetDescription()
		{
			return "Forget key " + Key.ToString("", "{FirstInput}");
		}

		/// <summary>Read the contents of this instance from the specified attributes.</summary>
		/// <param name="data">The XML data.</param>
		public override void Read(XElement data)
		{
			Key.Read(data.Element("key"));
			// The attribute is named key-not-exists-option even though the property says
			// KeyNotFound; Save writes the same name, so both must change together.
			KeyNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "key-not-exists-option", SharedMemoryForgetKeyNotFoundOption.Fail);
		}

		/// <summary>Saves the specified instance settings.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XmlNode.</returns>
		public override XElement Save(string name)
		{
			XElement result = new XElement(name,
				Key.Save("key"),
				XmlUtil.CreateAttribute("key-not-exists-option", KeyNotFoundOption));

			return result;
		}

		public override SharedMemoryCommandBase Clone(SharedMemoryAction action)
		{
			return new SharedMemoryCommandForget(action)
			{
				Key = Key.Clone(),
				KeyNotFoundOption = KeyNotFoundOption,
			};
		}

		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("Forget key " + Key.ToString("", "{FirstInput}") + ".");
			// The option's enum description is lowercased so it reads as the tail of the "If not
			// found, ..." sentence.
			step.AddParagraph("If not found, " + EnumUtil.GetEnumDescription(KeyNotFoundOption).ToLower() + ".");
		}
	}
}
