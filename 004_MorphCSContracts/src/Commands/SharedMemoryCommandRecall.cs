/*
 * Configures a shared memory command that recalls the value under a key into a result column. Its
 * settings cover how that column is named, whether returned rows are appended, and what happens
 * when the key is missing. The custom ColumnName is collected, validated, read and saved only when
 * ColumnNameOption is Custom. Column collection also requires its type to be Text or FirstValue.
 * Clone copies it in every mode, and GenerateDocumentation writes one paragraph per naming option,
 * attaching the append note to that paragraph.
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
	[HelpTopic("sharedmemory-recall")]
	[ActionCapability(ActionCapability.RecallValue)]
	public class SharedMemoryCommandRecall : SharedMemoryCommandBase
	{
		private TypifiedText m_Key = new TypifiedText(TypifiedTextType.Text);
		/// <summary>
		/// Holds the zero value in code; Read falls back to LastSubkey when the column-option
		/// attribute is absent.
		/// </summary>
		private SharedMemoryColumnNameOption m_ColumnNameOption;
		/// <summary>
		/// Read defaults it to false; when true, the documentation adds the append sentence to the
		/// naming paragraph.
		/// </summary>
		private bool m_AppendColumn;
		/// <summary>
		/// Kept in every mode, but Read leaves it unchanged and Save omits it unless
		/// ColumnNameOption is Custom.
		/// </summary>
		private TypifiedText m_ColumnName = new TypifiedText(TypifiedTextType.Text);
		private SharedMemoryRecallKeyNotFoundOption m_KeyNotFoundOption;

		/// <summary>
		/// Initializes a new instance of the <see cref="SharedMemoryCommandRecall"/> class.
		/// </summary>
		public SharedMemoryCommandRecall(SharedMemoryAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets/sets the key of the pair.
		/// </summary>
		public TypifiedText Key
		{
			get => m_Key;
			set => m_Key = value;
		}

		public SharedMemoryColumnNameOption ColumnNameOption
		{
			get => m_ColumnNameOption;
			set => m_ColumnNameOption = value;
		}

		public bool AppendColumn
		{
			get => m_AppendColumn;
			set => m_AppendColumn = value;
		}

		public TypifiedText ColumnName
		{
			get => m_ColumnName;
			set => m_ColumnName = value;
		}

		public SharedMemoryRecallKeyNotFoundOption KeyNotFoundOption
		{
			get => m_KeyNotFoundOption;
			set => m_KeyNotFoundOption = value;
		}

		public override void CollectParameterNames(List<string> refParameterNames)
		{
			Key.CollectParameterNames(refParameterNames);
			if (ColumnNameOption == SharedMemoryColumnNameOption.Custom)
			{
				ColumnName.CollectParameterNames(refParameterNames);
			}
		}

		public override void CollectColumnNames(List<string> refColumnNames)
		{
			Key.CollectColumnNames(refColumnNames);
			// Only Text and FirstValue types contribute, and then their raw Value is added as a
			// column name; other types add nothing here.
			if (ColumnNameOption == SharedMemoryColumnNameOption.Custom && ColumnName.Type.IsOneOf(TypifiedTextType.Text, TypifiedTextType.FirstValue))
			{
				refColumnNames.Add(ColumnName.Value);
			}
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			Key.ValidateProperties(res, "key", true, parameters, FirstInput);
			if (ColumnNameOption == SharedMemoryColumnNameOption.Custom)
			{
				ColumnName.ValidateProperties(res, "Column name to store result in", true, parameters, FirstInput);
			}
		}

		public override string GetDescription()
		{
			return "Recall key " + Key.ToString("", "{FirstInput}");
		}

		/// <summary>Read the contents of this instance from the specified attributes.</summary>
		/// <param name="data">The XML data.</param>
		public override void Read(XElement data)
		{
			Key.Read(data.Element("key"));
			ColumnNameOption = XmlUtil.GetXAttributeEnumValue(data, "column-option", SharedMemoryColumnNameOption.LastSubkey);
			// The column element is read only in Custom mode, matching Save, which writes it only
			// then.
			if (ColumnNameOption == SharedMemoryColumnNameOption.Custom)
			{
				ColumnName.Read(data.Element("column"));
			}
			AppendColumn = XmlUtil.GetXAttributeBoolValue(data, "append-column", false);
			KeyNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "key-not-exists-option", SharedMemoryRecallKeyNotFoundOption.Fail);
		}

		/// <summary>Saves the specified instance settings.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XmlNode.</returns>
		public override XElement Save(string name)
		{
			// The three scalar settings are always written as attributes, and the column element
			// is appended after them only for Custom.
			XElement result = new XElement(name,
				Key.Save("key"),
				XmlUtil.CreateAttribute("column-option", ColumnNameOption),
				XmlUtil.CreateAttribute("append-column", AppendColumn),
				XmlUtil.CreateAttribute("key-not-exists-option", KeyNotFoundOption));
			if (ColumnNameOption == SharedMemoryColumnNameOption.Custom)
			{
				result.Add(ColumnName.Save("column"));
			}

			return result;
		}

		public override SharedMemoryCommandBase Clone(SharedMemoryAction action)
		{
			// Both TypifiedText members are cloned, so the copy shares no key or column text with
			// this instance.
			return new SharedMemoryCommandRecall(action)
				{
					Key = Key.Clone(),
					ColumnNameOption = ColumnNameOption,
					ColumnName = ColumnName.Clone(),
					AppendColumn = AppendColumn,
					KeyNotFoundOption = KeyNotFoundOption,
				};
		}

		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("Recall key " + Key.ToString("", "{FirstInput}") + ".");
			// Keeps the naming paragraph so the append note lands in the same paragraph instead of
			// starting a new one.
			Paragraph? colname = null;
			switch (ColumnNameOption)
			{
				case SharedMemoryColumnNameOption.LastSubkey:
					colname = step.AddParagraph("Column names wille be the last part of the original key name.");
					break;
				case SharedMemoryColumnNameOption.FullKeyName:
					colname = step.AddParagraph("Column names wille be the full original key names.");
					break;
				case SharedMemoryColumnNameOption.Custom:
					colname = step.AddParagraph("Column names will be " + ColumnName.ToString("", "{FirstInput}") + ".");
					break;
			}

			if (AppendColumn)
			{
				// The append note is added as an extra sentence inside the naming paragraph.
				colname.AddText(" The returned rows will be appended to the existing rows.");
			}
			// Same "If not found, ..." pattern as the other shared memory commands, using the
			// lowercased enum description.
			step.AddParagraph("If not found, " + EnumUtil.GetEnumDescription(KeyNotFoundOption).ToLower() + ".");
		}
	}
}
