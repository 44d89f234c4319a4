using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
	/// <summary>
	/// Deletes a set of files from a Azure Blob Storage container. The set of files to be deleted are read from a column in the previous step of the project.
	/// </summary>
	[HelpTopic("azureblobstoragecommand-deletefiles")]
	[ActionCapability(ActionCapability.DeleteFiles)]
	public class AzureBlobStorageCommandDeleteFiles : AzureBlobStorageCommandBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AzureBlobStorageCommandDeleteFiles" /> class.  
		/// </summary>
		/// <param name="action">The action.</param>
		public AzureBlobStorageCommandDeleteFiles(AzureBlobStorageCommandAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets or sets the name of the column which contains paths to the files which should be deleted.
		/// </summary>
		/// <value>The name of the column which contains the paths to the files to be deleted.</value>
		[ParameterAttribute]
		public string FileListColumnName { get; set; } = string.Empty;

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
			// The column name is added exactly as stored, even when it is empty. The column's
			// paths are read at run time, so besides the container's only this one column is
			// referenced.
			refColumnNames.Add(this.FileListColumnName);
		}

		/// <summary>
		/// Validate properties
		/// </summary>
		/// <param name="res">The res.</param>
		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			base.ValidateProperties(res, parameters);
			// A blank column name is reported as an error under the property name
			// FileListColumnName.
			ValidationUtil.ValidateRequiredStringProperty(res, this.FileListColumnName, nameof(this.FileListColumnName), false);
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetDescription()
		{
			// The column name is formatted with ContractsUtil.ColumnName, the same way as in
			// GenerateDocumentation.
			return "DELETE FILES " + ContractsUtil.ColumnName(this.FileListColumnName);
		}

		/// <summary>
		/// Reads the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public override void Read(XElement data)
		{
			base.Read(data);
			// Reads the column name as a plain attribute. Save omits the attribute when the name
			// is empty, so this read must accept a missing attribute.
			this.FileListColumnName = XmlUtil.GetXAttributeValue(data, "FileListColumnName", true, false);
			// If the attribute is missing, the value loads as None, not the HaltProjectExecution a
			// new step starts with.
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
			// The option attribute is always written.
			data.Add(XmlUtil.CreateAttribute("FileNotFoundOption", this.FileNotFoundOption));
			// The column name is written only when it is non-empty. An empty name is therefore
			// saved as no attribute at all.
			XmlUtil.AddStringAttributeIfNotEmpty(data, "FileListColumnName", this.FileListColumnName, false);
			return data;
		}

		/// <summary>
		/// Clones this instance.  Clone only copies the properties of the class, not the object's relationships.
		/// </summary>
		public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
		{
			// Both properties are a string and an enum, so assigning them directly is enough to
			// copy them.
			AzureBlobStorageCommandDeleteFiles result = new AzureBlobStorageCommandDeleteFiles(action)
			{
				FileListColumnName = this.FileListColumnName,
				FileNotFoundOption = this.FileNotFoundOption
			};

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
			step.Description.AddText("Delete the files listed in column ", null);
			step.Description.AddFileName(ContractsUtil.ColumnName(this.FileListColumnName));

			step.Description.AddText(" from ", null);
			// A hard cast: any other connector type throws InvalidCastException here.
			AzureBlobStorageDataConnector azb = (AzureBlobStorageDataConnector)this.Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);

			// Uses the connector's DefaultPartition when UseDefaultContainer is set; otherwise
			// uses the step's Container text.
			string container = this.UseDefaultContainer ? azb.DefaultPartition : Container.ToString(string.Empty, "", false, string.Empty);
			step.Description.AddFileName(container);

			step.Description.AddText(" in ", null);
			Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, this.Action.Project, sharedDataConnectors, Action.Module.Parameters,string.Empty, string.Empty);

			step.Description.AddText(".", null);

			// Says "a file" because the option applies separately to each path listed in the
			// column.
			step.AddParagraph("If a file does not exist, " + EnumUtil.GetEnumDescription(this.FileNotFoundOption).ToLower() + ".");

		}
	}
}
