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
	/// Downloads a file from a Azure Blob Storage container and saves it as a local file
	/// </summary>
	[HelpTopic("azureblobstoragecommand-downloadfile")]
	[ActionCapability(ActionCapability.DownloadFile)]
	public class AzureBlobStorageCommandDownloadFile : AzureBlobStorageCommandBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AzureBlobStorageCommandDownloadFile" /> class.  
		/// </summary>
		/// <param name="action">The action.</param>
		public AzureBlobStorageCommandDownloadFile(AzureBlobStorageCommandAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets or sets the remote file path chosen in the step
		/// </summary>
		/// <value>The name of the file path to the file in the container to be downloaded.</value>
		[ParameterAttribute]
		public TypifiedText RemoteFilePath { get; set; } = new TypifiedText(TypifiedTextType.Text);

		/// <summary>
		/// Gets or sets the local folder path to where the file will be downloaded to.
		/// </summary>
		/// <value>The path of the local folder to which to download the file</value>
		[ParameterAttribute]
		public TypifiedPath LocalFolderPath { get; set; } = new TypifiedPath(true);

		/// <summary>
		/// Gets or sets a value indicating whether to overwrite the file if it already exists locally, or halt execution
		/// </summary>
		/// <value>The file exists option.</value>
		[ParameterAttribute]
		public FileExistsOption FileExistsOption { get; set; } = FileExistsOption.HaltProjectExecution;

		/// <summary>
		/// Collects the set of column names referenced by any of the properties of this step.  This method is used 
		/// to support column pruning, a (possible) future optimization in which we would remove columns 
		/// that are not actually used in the project when it is run.
		/// </summary>
		/// <param name="refColumnNames">List of column names to which to add columns</param>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			base.CollectColumnNames(refColumnNames);
			// The remote path and the local folder can both refer to columns, so both contribute
			// names.
			this.RemoteFilePath.CollectColumnNames(refColumnNames);
			this.LocalFolderPath.CollectColumnNames(refColumnNames);
		}

		/// <summary>
		/// Collects the names of parameters that are referenced by this step.
		/// </summary>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
			base.CollectParameterNames(refParameterNames);
			// Both paths may refer to parameters, so both contribute names.
			this.RemoteFilePath.CollectParameterNames(refParameterNames);
			this.LocalFolderPath.CollectParameterNames(refParameterNames);
		}

		/// <summary>
		/// Validate properties
		/// </summary>
		/// <param name="res">The res.</param>
		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			base.ValidateProperties(res, parameters);
			this.RemoteFilePath.ValidateProperties(res, $"Remote file path", true, parameters, base.FirstInput);
			// Unlike the remote path, the local folder check also receives this.Project along with
			// base.FirstInput.
			this.LocalFolderPath.ValidateProperties(res, $"Local folder path", true, this.Project, parameters, base.FirstInput, false);

		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetDescription()
		{
			// Only the remote path appears in this summary; the local folder is left out.
			return "DOWNLOAD FILE " + this.RemoteFilePath.ToString(string.Empty, string.Empty, false, string.Empty);
		}

		/// <summary>
		/// Reads the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public override void Read(XElement data)
		{
			base.Read(data);
			// Each element name must match what Save writes. A missing element is passed to Read
			// as null.
			this.RemoteFilePath.Read(data.Element("RemoteFilePath"));
			this.LocalFolderPath.Read(data.Element("LocalFolderPath"));

			// If the attribute is missing, the value loads as Overwrite. A new step instead starts
			// as HaltProjectExecution, so an older project without the attribute overwrites local
			// files.
			this.FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, "FileExistsOption", FileExistsOption.Overwrite);
		}

		/// <summary>
		/// Saves the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>XElement.</returns>
		public override XElement Save(string name)
		{
			XElement data = base.Save(name);
			// Two child elements plus one attribute. Their names must match those used in Read.
			data.Add(
				this.RemoteFilePath.Save("RemoteFilePath"),
				this.LocalFolderPath.Save("LocalFolderPath"),
				XmlUtil.CreateAttribute("FileExistsOption", this.FileExistsOption)
			);

			return data;
		}

		/// <summary>
		/// Clones this instance.  Clone only copies the properties of the class, not the object's relationships.
		/// </summary>
		public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
		{
			// Both paths are cloned, and the enum is copied by value.
			AzureBlobStorageCommandDownloadFile result = new AzureBlobStorageCommandDownloadFile(action)
			{
				RemoteFilePath = this.RemoteFilePath.Clone(),
				LocalFolderPath = this.LocalFolderPath.Clone(),
				FileExistsOption = this.FileExistsOption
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

			step.Description.AddText("Download remote file ", null);
			this.RemoteFilePath.AddAsPathToDocumentation(step.Description, "", string.Empty, false);

			step.Description.AddText(" from ", null);
			// A hard cast: a connector of another type throws InvalidCastException.
			AzureBlobStorageDataConnector azb = (AzureBlobStorageDataConnector)this.Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);

			// Uses DefaultPartition when UseDefaultContainer is set, and the Container text
			// otherwise.
			string container = this.UseDefaultContainer ? azb.DefaultPartition : Container.ToString(string.Empty, "", false, string.Empty);
			step.Description.AddFileName(container);

			step.Description.AddText(" in ", null);
			Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, this.Action.Project, sharedDataConnectors, Action.Module.Parameters, string.Empty, string.Empty);

			step.Description.AddText(" and save it to local folder ", null);

			// The local folder is added with AddToDocumentation, not AddAsPathToDocumentation as
			// used for the remote path.
			this.LocalFolderPath.AddToDocumentation(step.Description, "", string.Empty);

			step.Description.AddText(".", null);
			// The option applies to the downloaded file's target in the local folder.
			step.AddParagraph("If the local file already exists on disk, " + EnumUtil.GetEnumDescription(this.FileExistsOption).ToLower() + ".");
		}
	}
}
