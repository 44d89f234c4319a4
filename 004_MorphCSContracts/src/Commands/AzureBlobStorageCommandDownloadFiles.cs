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
	/// Downloads the list of files from a Azure Blob Storage container and saves it to a local folder. 
	/// </summary>
	[HelpTopic("azureblobstoragecommand-downloadfiles")]
	[ActionCapability(ActionCapability.DownloadFiles)]
	public class AzureBlobStorageCommandDownloadFiles : AzureBlobStorageCommandBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AzureBlobStorageCommandDownloadFiles" /> class.  
		/// </summary>
		/// <param name="action">The action.</param>
		public AzureBlobStorageCommandDownloadFiles(AzureBlobStorageCommandAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets or sets the name of the file list column chosen in the step
		/// </summary>
		/// <value>The name of the column which contains the paths to the files to be downloaded.</value>
		[ParameterAttribute]
		public string FileListColumnName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the local folder path to where the files will be downloaded to.
		/// </summary>
		/// <value>The path of the local folder to which to download the file</value>
		[ParameterAttribute]
		public TypifiedPath LocalFolderPath { get; set; } = new TypifiedPath(true);

		/// <summary>
		/// Collects the names of parameters that are referenced by this step.
		/// </summary>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
			base.CollectParameterNames(refParameterNames);
			// Besides the container, only the local folder can refer to parameters. The file list is
			// a column name, not a parameter.
			this.LocalFolderPath.CollectParameterNames(refParameterNames);
		}

		/// <summary>
		/// Collects the set of column names referenced by any of the properties of this step.  This method is used 
		/// to support column pruning, a (possible) future optimization in which we would remove columns 
		/// that are not actually used in the project when it is run.
		/// </summary>
		/// <param name="refColumnNames">List of column names to which to add columns</param>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			base.CollectColumnNames(refColumnNames);
			// The name is added as stored, including when it is empty. The local folder path may
			// also refer to a column.
			refColumnNames.Add(this.FileListColumnName);
			this.LocalFolderPath.CollectColumnNames(refColumnNames);
		}

		/// <summary>
		/// Validate properties
		/// </summary>
		/// <param name="res">The res.</param>
		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			base.ValidateProperties(res, parameters);
			// A blank column name is reported under the property name FileListColumnName.
			ValidationUtil.ValidateRequiredStringProperty(res, this.FileListColumnName, nameof(this.FileListColumnName), false);

			// The local folder is validated with this.Project and base.FirstInput, the same as in
			// the single-file download.
			this.LocalFolderPath.ValidateProperties(res, $"Local folder path", true, this.Project, parameters, base.FirstInput, false);
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetDescription()
		{
			return "DOWNLOAD FILES " + ContractsUtil.ColumnName(this.FileListColumnName);
		}

		/// <summary>
		/// Reads the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public override void Read(XElement data)
		{
			base.Read(data);

			// Save writes this attribute only when it is non-empty, so this read must accept a
			// missing attribute.
			this.FileListColumnName = XmlUtil.GetXAttributeValue(data, "FileListColumnName", true, false);
			this.LocalFolderPath.Read(data.Element("LocalFolderPath"));
		}

		/// <summary>
		/// Saves the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>XElement.</returns>
		public override XElement Save(string name)
		{
			XElement data = base.Save(name);

			// Saved as a child element named "LocalFolderPath", the name Read looks up.
			data.Add(this.LocalFolderPath.Save("LocalFolderPath"));
			// An empty column name writes no attribute.
			XmlUtil.AddStringAttributeIfNotEmpty(data, "FileListColumnName", this.FileListColumnName, false);
			return data;
		}

		/// <summary>
		/// Clones this instance.  Clone only copies the properties of the class, not the object's relationships.
		/// </summary>
		public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
		{
			// The column name is a string and is assigned directly; the local folder path is
			// cloned.
			AzureBlobStorageCommandDownloadFiles result = new AzureBlobStorageCommandDownloadFiles(action)
			{
				FileListColumnName = this.FileListColumnName,
				LocalFolderPath = this.LocalFolderPath.Clone()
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
			step.Description.AddText("Download the files listed in column ", null);
			step.Description.AddFileName(ContractsUtil.ColumnName(this.FileListColumnName));

			step.Description.AddText(" from ", null);
			// A hard cast: any other connector type throws InvalidCastException.
			AzureBlobStorageDataConnector azb = (AzureBlobStorageDataConnector)this.Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);

			// Uses DefaultPartition when UseDefaultContainer is set, and the Container text
			// otherwise.
			string container = this.UseDefaultContainer ? azb.DefaultPartition : Container.ToString(string.Empty, "", false, string.Empty);
			step.Description.AddFileName(container);

			step.Description.AddText(" in ", null);
			Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters, string.Empty, string.Empty);

			step.Description.AddText(".", null);
		}
	}
}
