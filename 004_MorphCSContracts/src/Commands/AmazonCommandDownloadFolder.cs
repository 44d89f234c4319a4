/*
 * Defines the S3 download-folder command: a remote folder inside the bucket and a local
 * destination folder, with no option for files that already exist. Both paths are collected,
 * validated as required, persisted and cloned together. The documentation treats one particular
 * remote folder value specially: for it, the opening sentence changes and the path is left out.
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

namespace Morph.CSContracts.Commands;

[HelpTopic("amazoncommand-downloadfolder")]
[ActionCapability(ActionCapability.DownloadFolder)]
public class AmazonCommandDownloadFolder : AmazonS3CommandBase
{
	private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

	/// <summary>
	/// Local destination folder; it is validated with base.Project in ValidateProperties.
	/// </summary>
	private TypifiedPath localFolderPath = new TypifiedPath(true);

	public TypifiedText RemoteFolderPath
	{
		get
		{
			return remoteFolderPath;
		}
		set
		{
			remoteFolderPath = value;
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

	public AmazonCommandDownloadFolder(AmazonCommandAction action)
		: base(action)
	{
	}

	/// <summary>
	/// Column names come from both paths, the remote folder first.
	/// </summary>
	public override void CollectColumnNames(List<string> refColumnNames)
	{
		RemoteFolderPath.CollectColumnNames(refColumnNames);
		LocalFolderPath.CollectColumnNames(refColumnNames);
	}

	public override void CollectParameterNames(List<string> refParameterNames)
	{
		base.CollectParameterNames(refParameterNames);
		RemoteFolderPath.CollectParameterNames(refParameterNames);
		LocalFolderPath.CollectParameterNames(refParameterNames);
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
		base.ValidateProperties(res, parameters);
		// Both folders are required here. In the list commands, by contrast, the remote folder may
		// be empty.
		RemoteFolderPath.ValidateProperties(res, dw.alr(14689040), isRequired: true, parameters, FirstInput);
		LocalFolderPath.ValidateProperties(res, dw.alr(14689154), isRequired: true, base.Project, parameters, FirstInput);
	}

	public override string GetDescription()
	{
		// Summary line: a fixed prefix plus the rendered remote folder.
		return dw.alr(14689245) + RemoteFolderPath.ToString(dw.alr(14762404), dw.alr(14764031), false, string.Empty);
	}

	public override void Read(XElement data)
	{
		base.Read(data);
		// No option attribute is read or written, so only the two path elements round-trip.
		RemoteFolderPath.Read(data.Element(dw.alr(14688933)));
		LocalFolderPath.Read(data.Element(dw.alr(14689263)));
	}

	public override XElement Save(string name)
	{
		XElement xElement = base.Save(name);
		xElement.Add(RemoteFolderPath.Save(dw.alr(14688933)));
		xElement.Add(LocalFolderPath.Save(dw.alr(14689263)));
		return xElement;
	}

	public override AmazonCommandBase Clone(AmazonCommandAction action)
	{
		AmazonCommandDownloadFolder val = new AmazonCommandDownloadFolder(action);
		// Base settings first, then each path through its own Clone.
		CloneTo(val);
		val.RemoteFolderPath = RemoteFolderPath.Clone();
		val.LocalFolderPath = LocalFolderPath.Clone();
		return val;
	}

	public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
	{
		base.GenerateDocumentation(step, proj, sharedDataConnectors);
		// The remote folder is rendered with an empty prefix, trimmed, and compared with the
		// dw.alr(14689332) value. Because of the Trim, a rendering padded with spaces still
		// matches. The list commands apply the same test.
		bool flag = RemoteFolderPath.ToString(string.Empty, dw.alr(14764031), false, string.Empty).Trim() == dw.alr(14689332);
		// On a match, a different opening text is chosen and the path itself is skipped below.
		Paragraph paragraph = new Paragraph(flag ? dw.alr(14689340) : dw.alr(14689245));
		if (!flag)
		{
			RemoteFolderPath.AddAsPathToDocumentation(paragraph, dw.alr(14764031), string.Empty, false);
		}
		// Both branches continue with the joining text, the local folder and the closing text, so
		// only the opening differs.
		paragraph.AddText(dw.alr(14689221));
		LocalFolderPath.AddToDocumentation(paragraph, dw.alr(14764031), string.Empty);
		paragraph.AddText(dw.alr(14763319));
		step.AddParagraph(paragraph);
	}
}
