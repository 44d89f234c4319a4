using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
	/// <summary>
	/// Deletes a folder and its contents from a Azure Blob Storage container.
	/// </summary>
	[HelpTopic("azureblobstoragecommand-deletefolder")]
	[ActionCapability(ActionCapability.DeleteFolder)]
	public class AzureBlobStorageCommandDeleteFolder : AzureBlobStorageCommandBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AzureBlobStorageCommandDeleteFolder" /> class.  
		/// </summary>
		/// <param name="action">The action.</param>
		public AzureBlobStorageCommandDeleteFolder(AzureBlobStorageCommandAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets or sets the name of the folder path to the folder to be deleted
		/// </summary>
		/// <value>The name of the folder path to the folder to be deleted.</value>
		[ParameterAttribute]
		public TypifiedText FolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);

		/// <summary>
		/// Gets or sets the folder not found option.
		/// </summary>
		/// <value>The folder not found option.</value>
		[ParameterAttribute]
		public FolderNotFoundOption FolderNotFoundOption { get; set; }

		/// <summary>
		/// Collects the set of column names referenced by any of the properties of this step.  This method is used 
		/// to support column pruning, a (possible) future optimization in which we would remove columns 
		/// that are not actually used in the project when it is run.
		/// </summary>
		/// <param name="refColumnNames">List of column names to which to add columns</param>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			base.CollectColumnNames(refColumnNames);
			// Besides the container, FolderPath is the only property here that can refer to columns
			// or parameters.
			FolderPath.CollectColumnNames(refColumnNames);
		}

		/// <summary>
		/// Collects the names of parameters that are referenced by this step.
		/// </summary>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
			base.CollectParameterNames(refParameterNames);
			FolderPath.CollectParameterNames(refParameterNames);
		}

		/// <summary>
		/// Validate properties
		/// </summary>
		/// <param name="res">The res.</param>
		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			base.ValidateProperties(res, parameters);
			// Base validation runs first. The folder path is then checked against base.FirstInput,
			// with errors labelled "Folder path".
			this.FolderPath.ValidateProperties(res, $"Folder path", true, parameters, base.FirstInput);
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetDescription()
		{
			// Short summary used in listings. The full text comes from GenerateDocumentation.
			return "DELETE FOLDER " + this.FolderPath.ToString(string.Empty, "", false, string.Empty);
		}

		/// <summary>
		/// Reads the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public override void Read(XElement data)
		{
			base.Read(data);

			// The element is named "Path", not "FolderPath". Save writes the same name, and
			// renaming either side stops existing projects from loading the folder path.
			this.FolderPath.Read(data.Element("Path"));
			// If the attribute is missing, the value loads as None. The property itself has no
			// initializer, so a new step holds the enum's zero value.
			this.FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue<FolderNotFoundOption>(data, "FolderNotFoundOption", FolderNotFoundOption.None);
		}

		/// <summary>
		/// Saves the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>XElement.</returns>
		public override XElement Save(string name)
		{
			XElement data = base.Save(name);
			// The element name "Path" and the attribute name here must match what Read looks up.
			data.Add(
				this.FolderPath.Save("Path"),
				XmlUtil.CreateAttribute("FolderNotFoundOption", this.FolderNotFoundOption)
			);
			return data;
		}

		/// <summary>
		/// Clones this instance.  Clone only copies the properties of the class, not the object's relationships.
		/// </summary>
		public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
		{
			// FolderPath is cloned, and the enum is copied by value.
			AzureBlobStorageCommandDeleteFolder result = new AzureBlobStorageCommandDeleteFolder(action)
			{
				FolderPath = this.FolderPath.Clone(),
				FolderNotFoundOption = this.FolderNotFoundOption,
			};

			// Common base properties are copied onto the new instance, which is bound to the
			// action passed in.
			result.AddCommonPropertiesFrom(this);
			return result;
		}

		/// <summary>
		/// Generates the post-specific documentation for this step, and adds the content to the Step object.
		/// This method is called by the default implementation of Step.GenerateDocumentation to generate the free-form 
		/// description of this step.
		/// </summary>
		public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("Delete the folder ", null);
			this.FolderPath.AddAsPathToDocumentation(step.Description, "", string.Empty, false);

			step.Description.AddText(" and its contents from ", null);
			// A hard cast: any connector that is not an AzureBlobStorageDataConnector throws
			// InvalidCastException.
			AzureBlobStorageDataConnector azb = (AzureBlobStorageDataConnector)this.Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);

			// Uses the connector's DefaultPartition when UseDefaultContainer is set, and the
			// step's Container text otherwise.
			string container = this.UseDefaultContainer ? azb.DefaultPartition : Container.ToString(string.Empty, "", false, string.Empty);
			step.Description.AddFileName(container);

			step.Description.AddText(" in ", null);
			Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, this.Action.Project, sharedDataConnectors, Action.Module.Parameters, string.Empty, string.Empty);

			step.Description.AddText(".", null);

			// The lowercased enum description completes this sentence.
			step.AddParagraph("If the folder doesn't exist, " + EnumUtil.GetEnumDescription(this.FolderNotFoundOption).ToLower() + ".");
		}
	}
}
