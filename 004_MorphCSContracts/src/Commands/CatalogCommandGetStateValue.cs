/*
 * Defines a catalog command that reads a state value from one asset definition, with a flag for
 * appending a column. Column and parameter collection, validation and documentation are all handed
 * to that definition. Read and Save use the same "itemPath" child element and "appendColumn"
 * attribute, so a saved command reads back with the same settings. Clone builds a new command for
 * the given action and copies the definition through its own Clone.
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

	/// <summary>
	/// The CatalogCommandGetStateValue class.
	/// </summary>
	[HelpTopic("catalogcommand-getstate")]
	[ActionCapability(ActionCapability.GetState)]
	public class CatalogCommandGetStateValue : CatalogCommandBase
	{
		#region Fields

		/// <summary>
		/// Created up front so Read and the collect, validate and documentation methods have an
		/// instance before any setter runs.
		/// </summary>
		private CatalogAssetDefinition itemPath = new CatalogAssetDefinition();
		private bool appendColumn = false;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// CatalogCommandGetStateValue.
		/// </summary>
		public CatalogCommandGetStateValue(CatalogCommandAction action)
			: base(action)
		{

		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// The item path.
		/// </summary>
		public CatalogAssetDefinition ItemPath
		{
			get
			{
				return itemPath;
			}
			set
			{
				itemPath = value;
			}
		}

		public bool AppendColumn
		{
			get
			{
				return appendColumn;
			}
			set
			{
				appendColumn = value;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// GetDescription
		/// </summary>
		public override string GetDescription()
		{
			return "GetStateValue From: " + ItemPath.ToString("Unset");
		}

		/// <summary>
		/// CollectColumnNames
		/// </summary>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			itemPath.CollectColumnNames(refColumnNames);
		}

		/// <summary>
		/// CollectParameterNames
		/// </summary>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
			itemPath.CollectParameterNames(refParameterNames);
		}

		/// <summary>
		/// ValidateProperties.
		/// </summary>
		public override void ValidateProperties(ErrorCollection res,
			ParameterCollection parameters)
		{
			// Base validation runs first, so its errors come before the item path's in res.
			base.ValidateProperties(res, parameters);

			// The definition is checked under the name "itemPath", against the parameters and the
			// action's first input.
			itemPath.ValidateProperties(res, "itemPath", parameters, this.Action.FirstInput);
		}

		/// <summary>
		/// GenerateDocumentation
		/// </summary>
		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("GetStateValue From: ");

			this.ItemPath.AddAsFileToDocumentation(step.Description);

			step.Description.AddText(".");
		}

		/// <summary>
		/// Read.
		/// </summary>
		public override void Read(XElement data)
		{
			ItemPath.Read(data.Element("itemPath"));
			// A missing attribute leaves the flag false, which matches the field's default.
			AppendColumn = XmlUtil.GetXAttributeBoolValue(data, "appendColumn", false);
		}

		/// <summary>
		/// Save.
		/// </summary>
		public override XElement Save(string name)
		{
			// The element names here match those in Read, which lets the output of Save be read
			// back.
			var element = new XElement(name,
				ItemPath.Save("itemPath"),
				XmlUtil.CreateAttribute("appendColumn", AppendColumn));

			return element;
		}

		/// <summary>
		/// Clone
		/// </summary>
		public override CatalogCommandBase Clone(CatalogCommandAction action)
		{
			var item = new CatalogCommandGetStateValue(action);

			// The definition is copied through its Clone rather than assigned, so the two commands
			// do not share it.
			item.ItemPath = this.ItemPath.Clone();
			item.AppendColumn = this.AppendColumn;

			return item;
		}

		#endregion Methods
	}
}
