/*
 * Configures a SharePoint list command that updates existing list items, finding each item through
 * a row-ids input column. It also holds how input columns map to list columns and how lookup
 * values are handled. Read and Save round-trip the three settings as XML attributes, plus a
 * column-mappings child element, and Clone copies them to a new instance bound to another action.
 * Read, Save, validation, column collection and documentation use ColumnMappings only when
 * ColumnMappingMode is Explicit; in Automatic mode the collection is ignored by all of them.
 */
using System;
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
    using Table = Morph.CSContracts.Documentation.Table;
	[HelpTopic("sharepointlistcommand-updaterows")]
	[ActionCapability(ActionCapability.UpdateRows)]
	public class SharePointListCommandUpdateRows : SharePointListCommandBase
	{
		/// <summary>
		/// Name of the input column that identifies the items to update; ValidateProperties reports
		/// it when it is missing, and it is always the first name CollectColumnNames adds.
		/// </summary>
		private string m_rowIdsColumnName = string.Empty;
		private ExportDbColumnMappingMode m_columnMappingMode;
		/// <summary>
		/// This initializer only holds for instances built in code, because Read replaces it with
		/// Transparent when the lookup-resolution attribute is absent.
		/// </summary>
		private SharePointLookupResolutionMode m_lookupResolutionMode = SharePointLookupResolutionMode.Resolve;
		/// <summary>
		/// Replaced, not merged, by the setter and by Clone; Read fills it only in Explicit mode,
		/// so in Automatic mode it keeps whatever it held before.
		/// </summary>
		private SharePointColumnMappingCollection m_columnMappings = new SharePointColumnMappingCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="SharePointListCommandUpdateRows"/> class.
		/// </summary>
		public SharePointListCommandUpdateRows(SharePointListCommandAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets or sets the name of the row ids column.
		/// </summary>
		/// <value>The name of the row ids column.</value>
		public string RowIdsColumnName
		{
			get => m_rowIdsColumnName;
			set => m_rowIdsColumnName = value;
		}

		/// <summary>
		/// Gets or sets the column mapping mode.
		/// </summary>
		/// <value>The column mapping mode.</value>
		public ExportDbColumnMappingMode ColumnMappingMode
		{
			get => m_columnMappingMode;
			set => m_columnMappingMode = value;
		}

		public SharePointLookupResolutionMode LookupResolutionMode
		{
			get { return m_lookupResolutionMode; }
			set { m_lookupResolutionMode = value; }
		}

		/// <summary>
		/// Gets the column mappings.
		/// </summary>
		/// <value>The column mappings.</value>
		public SharePointColumnMappingCollection ColumnMappings
		{
			get => m_columnMappings;
			set => m_columnMappings = value;
		}

		/// <summary>
		/// In Explicit mode the input-side names (Names1) of every mapping follow the row-ids
		/// column; in Automatic mode the row-ids column is the only name reported.
		/// </summary>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			refColumnNames.Add(RowIdsColumnName);
			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				refColumnNames.AddRange(ColumnMappings.Names1);
			}
		}

		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, RowIdsColumnName, "Row ids column name", false);

			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				// Mappings are checked against the action's first input; when Action is null the
				// conditional access passes null instead.
				ColumnMappings.ValidateProperties(res, Action?.FirstInput);
			}
		}

		/// <summary>
		/// Read the contents of this instance from the specified attributes.
		/// </summary>
		/// <param name="data">The XML data.</param>
		public override void Read(XElement data)
		{
			RowIdsColumnName = XmlUtil.GetXAttributeValue(data, "row-ids-column-name", true, false);
			// An absent column-mapping-mode attribute gives Automatic, so the column-mappings
			// element below is then never looked at.
			ColumnMappingMode = XmlUtil.GetXAttributeEnumValue(data, "column-mapping-mode", ExportDbColumnMappingMode.Automatic);
			LookupResolutionMode = XmlUtil.GetXAttributeEnumValue(data, "lookup-resolution", SharePointLookupResolutionMode.Transparent);

			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				ColumnMappings.Read(data.Element("column-mappings"));
			}
		}

		/// <summary>
		/// Saves the specified instance settings.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>XmlNode.</returns>
		public override XElement Save(string name)
		{
			// All three attributes are always written, so Read restores the saved values rather
			// than its own defaults; the mappings element follows only in Explicit mode.
			XElement result = new XElement(name, XmlUtil.CreateAttribute("row-ids-column-name", RowIdsColumnName), XmlUtil.CreateAttribute("column-mapping-mode", ColumnMappingMode), XmlUtil.CreateAttribute("lookup-resolution", LookupResolutionMode));
			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				result.Add(ColumnMappings.Save("column-mappings"));
			}

			return result;
		}

		public override SharePointListCommandBase Clone(SharePointListCommandAction action)
		{
			// Mappings are cloned so edits to the copy stay out of this instance's collection,
			// while the string and enum members are simply assigned.
			return new SharePointListCommandUpdateRows(action)
				{
					LookupResolutionMode = LookupResolutionMode,
					RowIdsColumnName = RowIdsColumnName,
					ColumnMappingMode = ColumnMappingMode,
					ColumnMappings = ColumnMappings.Clone()
				};
		}

		public override void GenerateDocumentation(Step step, Project proj)
		{
			step.AddParagraph("The existing SharePoint List items will be updated with values from the key-defining column " + ContractsUtil.ColumnName(RowIdsColumnName) + ".");

			// Only Resolve adds a sentence; any other lookup mode leaves the documentation silent
			// on lookups.
			if (LookupResolutionMode == SharePointLookupResolutionMode.Resolve)
			{
				step.AddParagraph("Lookup column definitions will be parsed. Named values will be resolved to actual SharePoint LookupIds.");
			}

			// A mode that is neither Automatic nor Explicit produces no mapping text at all.
			if (ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
			{
				step.AddParagraph("Column names will be mapped automatically.");
			}
			else if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				step.AddParagraph("Column names will be mapped as defined below.");

				// mappings
				Table tblMappings = new(2);
				tblMappings.AddRow("Input column name", "Export column name");
				foreach (NamePair item in ColumnMappings)
				{
					tblMappings.AddRow(ContractsUtil.ColumnName(item.Name1), ContractsUtil.ColumnName(item.Name2));
				}

				step.Items.Add(tblMappings);
			}
		}
	}
}
