/*
 * Defines the S3 download-file command: a remote file path inside the bucket, a local destination
 * folder, and the action taken when the file already exists locally. The remote path is plain
 * typified text, while the local folder is a TypifiedPath that is validated against the project.
 * The two paths are collected, validated, persisted and cloned side by side. The file-exists
 * option travels with them through XML, cloning and documentation, but adds no column or parameter
 * names.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands;

[HelpTopic("amazoncommand-downloadfile")]
[ActionCapability(ActionCapability.DownloadFile)]
public class AmazonCommandDownloadFile : AmazonS3CommandBase
{
	private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);

	/// <summary>
	/// Local destination folder. Unlike the remote path, it is validated with base.Project (see
	/// ValidateProperties).
	/// </summary>
	private TypifiedPath localFolderPath = new TypifiedPath(true);

	/// <summary>
	/// New commands halt the project when the file already exists. A saved command that lacks the
	/// attribute, however, loads as Overwrite, because that is Read's fallback.
	/// </summary>
	private FileExistsOption fileExistsOption = FileExistsOption.HaltProjectExecution;

	public TypifiedText RemoteFilePath
	{
		get
		{
			return remoteFilePath;
		}
		set
		{
			remoteFilePath = value;
		}
	}

	public TypifiedPath LocalFolderPath
	{
		get
		{
			return localFolderPath;
		}
		set
		{
			localFolderPath = value;
		}
	}

	public FileExistsOption FileExistsOption
	{
		get
		{
			return fileExistsOption;
		}
		set
		{
			fileExistsOption = value;
		}
	}

	public AmazonCommandDownloadFile(AmazonCommandAction action)
		: base(action)
	{
	}

	/// <summary>
	/// Both paths can reference columns, so both report them, the remote path first.
	/// </summary>
	public override void CollectColumnNames(List<string> refColumnNames)
	{
		RemoteFilePath.CollectColumnNames(refColumnNames);
		LocalFolderPath.CollectColumnNames(refColumnNames);
	}

	public override void CollectParameterNames(List<string> refParameterNames)
	{
		base.CollectParameterNames(refParameterNames);
		RemoteFilePath.CollectParameterNames(refParameterNames);
		LocalFolderPath.CollectParameterNames(refParameterNames);
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
		base.ValidateProperties(res, parameters);
		RemoteFilePath.ValidateProperties(res, dw.alr(14688917), isRequired: true, parameters, FirstInput);
		// Both paths are required. Only the local folder also receives base.Project for its
		// validation.
		LocalFolderPath.ValidateProperties(res, dw.alr(14689154), isRequired: true, base.Project, parameters, FirstInput);
	}

	public override string GetDescription()
	{
		// Summary line: a fixed prefix plus the rendered remote file path.
		return dw.alr(14689178) + RemoteFilePath.ToString(dw.alr(14762404), dw.alr(14764031), false, string.Empty);
	}

	public override void Read(XElement data)
	{
		base.Read(data);
		// The remote-file element name is the same dw.alr(14689023) argument used by the
		// delete-file command's Read and Save.
		RemoteFilePath.Read(data.Element(dw.alr(14689023)));
		LocalFolderPath.Read(data.Element(dw.alr(14689263)));
		FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14749178), FileExistsOption.Overwrite);
	}

	public override XElement Save(string name)
	{
		XElement xElement = base.Save(name);
		xElement.Add(RemoteFilePath.Save(dw.alr(14689023)));
		xElement.Add(LocalFolderPath.Save(dw.alr(14689263)));
		// The element order in the saved XML follows these Add calls, while Read looks elements up
		// by name.
		xElement.Add(XmlUtil.CreateAttribute(dw.alr(14749178), FileExistsOption));
		return xElement;
	}

	public override AmazonCommandBase Clone(AmazonCommandAction action)
	{
		AmazonCommandDownloadFile val = new AmazonCommandDownloadFile(action);
		// Base settings first, then both paths through their own Clone, then the enum by value.
		CloneTo(val);
		val.RemoteFilePath = RemoteFilePath.Clone();
		val.LocalFolderPath = LocalFolderPath.Clone();
		val.FileExistsOption = FileExistsOption;
		return val;
	}

	public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
	{
		base.GenerateDocumentation(step, proj, sharedDataConnectors);
		// The documentation reads: prefix, remote file path, joining text, local folder, closing
		// text. The file-exists behaviour, added by Paragraph.Document, ends the paragraph.
		Paragraph paragraph = new Paragraph(dw.alr(14689178));
		RemoteFilePath.AddAsPathToDocumentation(paragraph, dw.alr(14764031), string.Empty, false);
		paragraph.AddText(dw.alr(14689221));
		LocalFolderPath.AddToDocumentation(paragraph, dw.alr(14764031), string.Empty);
		paragraph.AddText(dw.alr(14763319));
		paragraph.Document(FileExistsOption);
		step.AddParagraph(paragraph);
	}
}
