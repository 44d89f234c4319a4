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
	/// Deletes a file from a Azure Blob Storage container
	/// </summary>
	[HelpTopic("azureblobstoragecommand-deletefile")]
	[ActionCapability(ActionCapability.DeleteFile)]
	public class AzureBlobStorageCommandDeleteFile : AzureBlobStorageCommandBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AzureBlobStorageCommandDeleteFile" /> class.  
		/// </summary>
		/// <param name="action">The action.</param>
		public AzureBlobStorageCommandDeleteFile(AzureBlobStorageCommandAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets or sets the name of the file path to the file to be deleted
		/// </summary>
		/// <value>The name of the file path to the file to be deleted.</value>
		[ParameterAttribute]
		public TypifiedText RemoteFilePath { get; set; } = new TypifiedText(TypifiedTextType.Text);

		/// <summary>
		/// Gets or sets the file not found option.
		/// </summary>
		/// <value>The file not found option.</value>
		[ParameterAttribute]
		public FileNotFoundOption FileNotFoundOption { get; set; } = FileNotFoundOption.HaltProjectExecution;

		/// <summary>
		/// Collects the set of column names referenced by any of the properties of this step.  This method is used 
		/// to support column pruning, a (possible) future optimization in which we would remove columns 
		/// that are not actually used in the project when it is run.
		/// </summary>
		/// <param name="refColumnNames">List of column names to which to add columns</param>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			base.CollectColumnNames(refColumnNames);
			// Besides the container, RemoteFilePath is the only property of this step that can refer
			// to columns.
			this.RemoteFilePath.CollectColumnNames(refColumnNames);
		}

		/// <summary>
		/// Collects the names of parameters that are referenced by this step.
		/// </summary>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
			base.CollectParameterNames(refParameterNames);
			this.RemoteFilePath.CollectParameterNames(refParameterNames);
		}

		/// <summary>
		/// Validate properties
		/// </summary>
		/// <param name="res">The res.</param>
		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			base.ValidateProperties(res, parameters);
			// Base validation runs first. The path is then checked against base.FirstInput, and
			// its errors are labelled "Remote file path".
			this.RemoteFilePath.ValidateProperties(res, $"Remote file path", true, parameters, base.FirstInput);
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetDescription()
		{
			// This is a short one-line summary. GenerateDocumentation produces the full text.
			return "DELETE FILE " + this.RemoteFilePath.ToString(string.Empty, string.Empty, false, string.Empty);
		}

		/// <summary>
		/// Reads the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public override void Read(XElement data)
		{
			// Base properties are read first; the element and attribute names read below must stay
			// the same as the ones Save writes, or saved projects will not load these values.
			base.Read(data);

			this.RemoteFilePath.Read(data.Element("RemoteFilePath"));
			// If the attribute is missing, the value loads as None. A newly created step starts as
			// HaltProjectExecution instead.
			this.FileNotFoundOption = XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>(data, "FileNotFoundOption", FileNotFoundOption.None);
		}

		/// <summary>
		/// Saves the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>XElement.</returns>
		public override XElement Save(string name)
		{
			XElement data = base.Save(name);

			// The path is saved as a child element and the option as an attribute. Read looks up
			// each one by the same name.
			data.Add(
				this.RemoteFilePath.Save("RemoteFilePath"),
				XmlUtil.CreateAttribute("FileNotFoundOption", this.FileNotFoundOption)
			);

			return data;
		}

		/// <summary>
		/// Clones this instance.  Clone only copies the properties of the class, not the object's relationships.
		/// </summary>
		public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
		{
			// RemoteFilePath is cloned, not assigned. FileNotFoundOption is an enum, so it is
			// copied by value.
			AzureBlobStorageCommandDeleteFile result = new AzureBlobStorageCommandDeleteFile(action)
			{
				RemoteFilePath = this.RemoteFilePath.Clone(),
				FileNotFoundOption = this.FileNotFoundOption
			};

			// Base-level properties come from this instance, but the copy is bound to the action
			// passed in, not to this.Action.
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
			step.Description.AddText("Delete the remote file ", null);
			this.RemoteFilePath.AddAsPathToDocumentation(step.Description, "", string.Empty, false);

			step.Description.AddText(" from ", null);
			// A hard cast: if the resolved connector is not an AzureBlobStorageDataConnector, this
			// throws InvalidCastException. The connector is fetched even when only Container is
			// used below.
			AzureBlobStorageDataConnector azb = (AzureBlobStorageDataConnector)this.Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);

			// With UseDefaultContainer set, the container named is the connector's
			// DefaultPartition; otherwise it is the step's own Container text, rendered with empty
			// arguments.
			string container = this.UseDefaultContainer ? azb.DefaultPartition : Container.ToString(string.Empty, "", false, string.Empty);
			step.Description.AddFileName(container);

			step.Description.AddText(" in ", null);
			Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, this.Action.Project, sharedDataConnectors, Action.Module.Parameters,string.Empty, string.Empty);
			step.Description.AddText(".", null);

			// The enum's description is lowercased so that it reads as the end of this sentence.
			step.AddParagraph("If the file does not exist, " + EnumUtil.GetEnumDescription(this.FileNotFoundOption).ToLower() + ".");
		}
	}
}
