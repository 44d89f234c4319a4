/*
 * Configures a shared memory command that recalls the values of recent keys and stores the last
 * part of each key in a named column. It also holds an option for keys that are not found. It has
 * no TypifiedText, so it contributes no parameter names. The column name is a plain string checked
 * by ValidationUtil as a required property. Read and Save keep both settings as attributes on the
 * command element, and Clone assigns them directly.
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
	[HelpTopic("sharedmemory-recalllist")]
	[ActionCapability(ActionCapability.RecallValues)]
	public class SharedMemoryCommandRecallList : SharedMemoryCommandBase
	{
		/// <summary>
		/// A plain string, so Clone can assign it without any deep copy.
		/// </summary>
		private string m_ColumnName = string.Empty;
		private SharedMemoryRecallKeyNotFoundOption m_KeyNotFoundOption;

		/// <summary>Initializes a new instance of the <see cref="SharedMemoryCommandRecallList"/> class.</summary>
		public SharedMemoryCommandRecallList(SharedMemoryAction action)
			: base(action)
		{
		}

		public string ColumnName
		{
			get => m_ColumnName;
			set => m_ColumnName = value;
		}

		public SharedMemoryRecallKeyNotFoundOption KeyNotFoundOption
		{
			get => m_KeyNotFoundOption;
			set => m_KeyNotFoundOption = value;
		}

		/// <summary>
		/// Overrides the base with an empty body, so this command adds no parameter names.
		/// </summary>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
		}

		public override void CollectColumnNames(List<string> refColumnNames)
		{
			// A null name is skipped, while an empty or whitespace name is still added.
			if (ColumnName != null)
			{
				refColumnNames.Add(ColumnName);
			}
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name to store result in", false);
		}

		public override string GetDescription()
		{
			// A null, empty or whitespace name, as on a freshly constructed instance, yields null
			// rather than a "Recall key " text with nothing after it.
			if (string.IsNullOrWhiteSpace(ColumnName))
			{
				return null;
			}
			return "Recall key " + ColumnName;
		}

		/// <summary>Read the contents of this instance from the specified attributes.</summary>
		/// <param name="data">The XML data.</param>
		public override void Read(XElement data)
		{
			ColumnName = XmlUtil.GetXAttributeValue(data, "column", true, false);
			// Falls back to Fail when the key-not-exists-option attribute is absent, as in Recall.
			KeyNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "key-not-exists-option", SharedMemoryRecallKeyNotFoundOption.Fail);
		}

		/// <summary>Saves the specified instance settings.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XmlNode.</returns>
		public override XElement Save(string name)
		{
			// No child elements here; both settings are attributes, and Read finds them by name,
			// so their order does not matter.
			return new XElement(name,
				XmlUtil.CreateAttribute("key-not-exists-option", KeyNotFoundOption),
				XmlUtil.CreateAttribute("column", ColumnName));
		}

		public override SharedMemoryCommandBase Clone(SharedMemoryAction action)
		{
			return new SharedMemoryCommandRecallList(action)
					{
						ColumnName = ColumnName,
						KeyNotFoundOption = KeyNotFoundOption,
					};
		}

		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("Recall values of recent keys in shared memory with last part of each key stored in column " + 
				ContractsUtil.ColumnName(ColumnName) + ".");
			// The option's enum description is lowercased to complete the "If not found, ..."
			// sentence.
			step.AddParagraph("If not found, " + EnumUtil.GetEnumDescription(KeyNotFoundOption).ToLower() + ".");
		}
	}
}
