/*
 * Defines the S3 delete-folder command, which holds the remote folder path and the option chosen
 * when the folder is missing. It matches the delete-file command for validation, XML persistence
 * and cloning. It differs in two ways: it turns off the requester-pays option, and it writes its
 * documentation straight into the step description without calling the base documentation, naming
 * the bucket and the data connector along the way.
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

[HelpTopic("amazoncommand-deletefolder")]
[ActionCapability(ActionCapability.DeleteFolder)]
public class AmazonCommandDeleteFolder : AmazonS3CommandBase
{
	private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

	/// <summary>
	/// New commands default to Fail. Read uses None when the attribute is missing, so new and
	/// loaded commands can hold different values.
	/// </summary>
	private FolderNotFoundOption folderNotFoundOption = FolderNotFoundOption.Fail;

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

	public FolderNotFoundOption FolderNotFoundOption
	{
		get
		{
			return folderNotFoundOption;
		}
		set
		{
			folderNotFoundOption = value;
		}
	}

	/// <summary>
	/// Overridden to false so this command does not offer the requester-pays setting.
	/// </summary>
	public override bool SupportsRequesterPaysOption => false;

	public AmazonCommandDeleteFolder(AmazonCommandAction action)
		: base(action)
	{
	}

	public override void CollectColumnNames(List<string> refColumnNames)
	{
		RemoteFolderPath.CollectColumnNames(refColumnNames);
	}

	public override void CollectParameterNames(List<string> refParameterNames)
	{
		base.CollectParameterNames(refParameterNames);
		RemoteFolderPath.CollectParameterNames(refParameterNames);
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
		base.ValidateProperties(res, parameters);
		// The folder path is required; an empty one adds an error to res.
		RemoteFolderPath.ValidateProperties(res, dw.alr(14689040), isRequired: true, parameters, FirstInput);
	}

	public override string GetDescription()
	{
		return dw.alr(14689129) + RemoteFolderPath.ToString(dw.alr(14762404), dw.alr(14764031), false, string.Empty);
	}

	public override void Read(XElement data)
	{
		base.Read(data);
		// The element and attribute names match those in Save, so the pair round-trips.
		RemoteFolderPath.Read(data.Element(dw.alr(14688933)));
		FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14689150), FolderNotFoundOption.None);
	}

	public override XElement Save(string name)
	{
		XElement xElement = base.Save(name);
		xElement.Add(RemoteFolderPath.Save(dw.alr(14688933)));
		xElement.Add(XmlUtil.CreateAttribute(dw.alr(14689150), FolderNotFoundOption));
		return xElement;
	}

	public override AmazonCommandBase Clone(AmazonCommandAction action)
	{
		AmazonCommandDeleteFolder val = new AmazonCommandDeleteFolder(action);
		// The base settings are copied first, then the path through its own Clone and the enum by
		// value.
		CloneTo(val);
		val.RemoteFolderPath = RemoteFolderPath.Clone();
		val.FolderNotFoundOption = FolderNotFoundOption;
		return val;
	}

	public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
	{
		// The sentence is assembled inside step.Description in this order: prefix, folder path,
		// text, bucket, text, connector name, closing text.
		step.Description.AddText(dw.alr(14689129));
		RemoteFolderPath.AddAsPathToDocumentation(step.Description, dw.alr(14764031), string.Empty, false);
		step.Description.AddText(dw.alr(14688738));
		Bucket.AddAsPathToDocumentation(step.Description, dw.alr(14764031), string.Empty, false);
		step.Description.AddText(dw.alr(14688767));
		// A connector definition with no name contributes an empty file name rather than null.
		step.Description.AddFileName(DataConnectorDefinition.Name ?? string.Empty);
		step.Description.AddText(dw.alr(14763319));
		// The not-found behaviour goes in a separate paragraph. It uses the enum's description,
		// lowercased so it reads inside the sentence.
		step.AddParagraph(dw.alr(14689113) + EnumUtil.GetEnumDescription(FolderNotFoundOption).ToLower() + dw.alr(14763319));
	}
}
