using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
	/// <summary>
	/// Downloads a folder and its contents from Azure Blob Store to a folder on the local machine.
	/// </summary>
	[HelpTopic("azureblobstoragecommand-downloadfolder")]
	[ActionCapability(ActionCapability.DownloadFolder)]
	public class AzureBlobStorageCommandDownloadFolder : AzureBlobStorageCommandBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AzureBlobStorageCommandDownloadFolder" /> class.  
		/// </summary>
		/// <param name="action">The action.</param>
		public AzureBlobStorageCommandDownloadFolder(AzureBlobStorageCommandAction action)
			: base(action)
		{
		}

		/// <summary>
		/// Gets or sets the remote folder path.
		/// </summary>
		/// <value>The remote folder path.</value>
		[ParameterAttribute]
		public TypifiedText RemoteFolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);

		/// <summary>
		/// Gets or sets the local folder path.
		/// </summary>
		/// <value>The local folder path.</value>
		[ParameterAttribute]
		public TypifiedPath LocalFolderPath { get; set; } = new TypifiedPath(true);

		/// <summary>
		/// Gets or sets the download folder exists option.
		/// </summary>
		/// <value>The download folder exists option.</value>
		[ParameterAttribute]
		public DownloadFolderExistsOption DownloadFolderExistsOption { get; set; }

		/// <summary>
		/// Collects the set of column names referenced by any of the properties of this step.  This method is used 
		/// to support column pruning, a (possible) future optimization in which we would remove columns 
		/// that are not actually used in the project when it is run.
		/// </summary>
		/// <param name="refColumnNames">List of column names to which to add columns</param>
		public override void CollectColumnNames(List<string> refColumnNames)
		{
			base.CollectColumnNames(refColumnNames);
			// Both folder paths can refer to columns.
			this.RemoteFolderPath.CollectColumnNames(refColumnNames);
			this.LocalFolderPath.CollectColumnNames(refColumnNames);
		}

		/// <summary>
		/// Collects the names of parameters that are referenced by this step.
		/// </summary>
		public override void CollectParameterNames(List<string> refParameterNames)
		{
			// Parameter names from the base class are collected first, followed by those of both
			// paths.
			base.CollectParameterNames(refParameterNames);
			this.RemoteFolderPath.CollectParameterNames(refParameterNames);
			this.LocalFolderPath.CollectParameterNames(refParameterNames);
		}

		/// <summary>
		/// Validate properties
		/// </summary>
		/// <param name="res">The res.</param>
		public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
		{
			base.ValidateProperties(res, parameters);
			// The remote and local paths are validated separately, each with its own error label.
			this.RemoteFolderPath.ValidateProperties(res, $"Remote folder path", true, parameters, base.FirstInput);
			this.LocalFolderPath.ValidateProperties(res, $"Local folder path", true, this.Project, parameters, base.FirstInput, false);
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>System.String.</returns>
		public override string GetDescription()
		{
			return "DOWNLOAD FOLDER " + this.RemoteFolderPath.ToString(string.Empty, string.Empty, false, string.Empty);
		}

		/// <summary>
		/// Reads the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public override void Read(XElement data)
		{
			base.Read(data);

			// A missing element is passed to Read as null. The names must match those written in
			// Save.
			this.RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
			this.LocalFolderPath.Read(data.Element("LocalFolderPath"));

			// If the attribute is missing, the value loads as Fail. The property has no
			// initializer, so a new step holds the enum's zero value until this runs.
			this.DownloadFolderExistsOption = XmlUtil.GetXAttributeEnumValue<DownloadFolderExistsOption>(data, "DownloadFolderExistsOption", DownloadFolderExistsOption.Fail);
		}

		/// <summary>
		/// Saves the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>XElement.</returns>
		public override XElement Save(string name)
		{
			XElement data = base.Save(name);

			// Calling Add three times builds the same XML as a single multi-argument Add.
			data.Add(this.RemoteFolderPath.Save("RemoteFolderPath"));
			data.Add(this.LocalFolderPath.Save("LocalFolderPath"));
			data.Add(XmlUtil.CreateAttribute("DownloadFolderExistsOption", this.DownloadFolderExistsOption));

			return data;
		}

		/// <summary>
		/// Clones this instance.  Clone only copies the properties of the class, not the object's relationships.
		/// </summary>
		public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
		{
			// Both paths are cloned, and the enum is copied by value.
			AzureBlobStorageCommandDownloadFolder result = new AzureBlobStorageCommandDownloadFolder(action)
			{
				RemoteFolderPath = this.RemoteFolderPath.Clone(),
				LocalFolderPath = this.LocalFolderPath.Clone(),
				DownloadFolderExistsOption = this.DownloadFolderExistsOption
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
		public override void GenerateDocumentation(Step step, Project proj, DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			// The root folder is recognised only by an exact, case-sensitive match on the trimmed
			// text. For example, " <Root Folder> " matches, but "<root folder>" does not.
			bool useRootFolder = (this.RemoteFolderPath.ToString(string.Empty, "", false, string.Empty).Trim() == "<Root Folder>");
			// The text is built in its own Paragraph and added to the step in one piece at the
			// end. When the root folder is used, the paragraph already names the service, so no
			// path is added after it.
			Paragraph para = new(useRootFolder ? "Download contents of the root folder from Azure Blob Storage" : "Download folder ");

			// When the root folder is selected, the remote path is left out of the description.
			if (!useRootFolder)
				this.RemoteFolderPath.AddAsPathToDocumentation(para, "", string.Empty, false);

			para.AddText(" and save it to local folder ", null);

			this.LocalFolderPath.AddToDocumentation(para, "", string.Empty);
			para.AddText(".", null);

			// The paragraph is added only once all of its text has been appended.
			step.AddParagraph(para);
		}
	}
}
