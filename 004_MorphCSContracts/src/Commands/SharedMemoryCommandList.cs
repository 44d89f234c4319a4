/*
 * Configures a shared memory command that lists keys starting with a given prefix, optionally with
 * the time each was last changed. The prefix is a TypifiedText that is collected for parameters
 * and columns and validated. Read and Save keep it in a key child element and the flag in a
 * show-last-changed-time attribute, and Clone copies both to a new instance bound to another
 * action.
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
	[HelpTopic("sharedmemory-list")]
	[ActionCapability(ActionCapability.ListKeysAndValues)]
	public class SharedMemoryCommandList : SharedMemoryCommandBase
	{
		/// <summary>
		/// Stored under the element name key rather than a prefix-specific name, in both Read and
		/// Save.
		/// </summary>
		private TypifiedText m_KeyPrefix = new TypifiedText(TypifiedTextType.Text);
		/// <summary>
		/// False until set; Read also falls back to false when the show-last-changed-time attribute
		/// is absent.
		/// </summary>
		private bool m_ShowLastChangedTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="SharedMemoryCommandList"/> class.
		/// </summary>
		public SharedMemoryCommandList(SharedMemoryAction action)
			: base(action)
		{
		}

		/// <summary>
		/// The string to start the key with
		/// </summary>
		public TypifiedText KeyPrefix
		{
			get => m_KeyPrefix;
			set => m_KeyPrefix = value;
		}

		public bool ShowLastChangedTime
		{
			get => m_ShowLastChangedTime;
			set => m_ShowLastChangedTime = value;
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			// Passes false where the other shared memory commands pass true for their key, so the
			// prefix is not checked the same way as a full key.
			KeyPrefix.ValidateProperties(res, "key", false, parameters, FirstInput);
		}

		public override void CollectColumnNames(List<string> refColumnNames)
		{
			KeyPrefix.CollectColumnNames(refColumnNames);
		}

		public override void CollectParameterNames(List<string> refParameterNames)
		{
			KeyPrefix.CollectParameterNames(refParameterNames);
		}

		public override string GetDescription()
		{
			// GetDescription and GenerateDocumentation pass different argument pairs to
			// KeyPrefix.ToString, so the same prefix can be worded differently in the two places.
			return "List keys beginning with " + KeyPrefix.ToString("", "the value of {FirstInput}");
		}

		/// <summary>Read the contents of this instance from the specified attributes.</summary>
		/// <param name="data">The XML data.</param>
		public override void Read(XElement data)
		{
			KeyPrefix.Read(data.Element("key"));
			ShowLastChangedTime = XmlUtil.GetXAttributeBoolValue(data, "show-last-changed-time", false);
		}

		/// <summary>Saves the specified instance settings.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XmlNode.</returns>
		public override XElement Save(string name)
		{
			XElement result = new XElement(name,
				KeyPrefix.Save("key"),
				XmlUtil.CreateAttribute("show-last-changed-time", ShowLastChangedTime));

			return result;
		}

		public override SharedMemoryCommandBase Clone(SharedMemoryAction action)
		{
			return new SharedMemoryCommandList(action)
			{
				KeyPrefix = KeyPrefix.Clone(),
				ShowLastChangedTime = ShowLastChangedTime,
			};
		}

		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("Retrieve list of keys beginning with " + KeyPrefix.ToString("the value of {FirstInput}", "{FirstInput}") + ".");
			// The flag only appends a second sentence to the description; the prefix text is
			// unaffected.
			if (ShowLastChangedTime)
			{
				step.Description.AddText(" Include their timestamps when they are modified.");
			}
		}
	}
}
