/*
 * Defines the S3 list-folders command: a remote folder to list and the folder columns to output.
 * It follows the list-files command closely, but has no subfolder or extension flags and no column
 * exclusions. In the shown code, the only check on columns is that at least one is chosen.
 * Persistence, cloning and documentation use the same element names and the same special-folder
 * test as list files.
 */
using System.Collections.Generic;
using System.Linq;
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

[HelpTopic("amazoncommand-listfolders")]
[ActionCapability(ActionCapability.ListFolders)]
public class AmazonCommandListFolders : AmazonS3CommandBase
{
	private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

	/// <summary>
	/// Starts with the folder-name-with-path column, so a fresh command satisfies the non-empty
	/// check.
	/// </summary>
	private FolderColumnCollection columns = new FolderColumnCollection { FolderColumn.FolderNameWithPath };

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

	public FolderColumnCollection Columns
	{
		get
		{
			return columns;
		}
		set
		{
			columns = value;
		}
	}

	public AmazonCommandListFolders(AmazonCommandAction action)
		: base(action)
	{
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
		base.ValidateProperties(res, parameters);
		// Optional: an empty remote folder passes validation.
		RemoteFolderPath.ValidateProperties(res, dw.alr(14689040), isRequired: false, parameters, FirstInput);
		// An empty column set is reported as an error rather than thrown.
		if (!Columns.Any())
		{
			res.Add(dw.alr(14768336));
		}
	}

	public override string GetDescription()
	{
		return dw.alr(14759522) + RemoteFolderPath.ToString(dw.alr(14762404), dw.alr(14764031), false, string.Empty);
	}

	public override void CollectParameterNames(List<string> refParameterNames)
	{
		base.CollectParameterNames(refParameterNames);
		RemoteFolderPath.CollectParameterNames(refParameterNames);
	}

	public override void CollectColumnNames(List<string> refColumnNames)
	{
		// The selected column descriptions come first, then the names referenced in the remote
		// path. Null or empty descriptions are skipped.
		if (!CollectionUtil.IsEnumerableNullOrEmpty(Columns.Descriptions))
		{
			refColumnNames.AddRange(Columns.Descriptions);
		}
		RemoteFolderPath.CollectColumnNames(refColumnNames);
	}

	public override void Read(XElement data)
	{
		base.Read(data);
		RemoteFolderPath.Read(data.Element(dw.alr(14688933)));
		// Unlike list files, Read applies no column check after loading the columns.
		Columns.Read(data.Element(dw.alr(14763074)));
	}

	public override XElement Save(string name)
	{
		XElement xElement = base.Save(name);
		xElement.Add(RemoteFolderPath.Save(dw.alr(14688933)));
		// The element names match those in Read, so the command round-trips.
		xElement.Add(Columns.Save(dw.alr(14763074)));
		return xElement;
	}

	public override AmazonCommandBase Clone(AmazonCommandAction action)
	{
		AmazonCommandListFolders val = new AmazonCommandListFolders(action);
		CloneTo(val);
		val.RemoteFolderPath = RemoteFolderPath.Clone();
		// Base settings first, then the path and the columns through their own Clone methods.
		val.Columns = Columns.Clone();
		return val;
	}

	public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
	{
		base.GenerateDocumentation(step, proj, sharedDataConnectors);
		// If the trimmed rendering differs from the dw.alr(14689332) value, the folder is named in
		// the sentence; otherwise a fixed sentence is used.
		if (!(RemoteFolderPath.ToString(string.Empty, dw.alr(14764031), false, string.Empty).Trim() == dw.alr(14689332)))
		{
			Paragraph paragraph = step.AddParagraph(dw.alr(14689521));
			RemoteFolderPath.AddAsPathToDocumentation(paragraph, dw.alr(14764031), string.Empty, false);
			paragraph.AddText(dw.alr(14763319));
		}
		else
		{
			step.AddParagraph(dw.alr(14689499));
		}
		// Both cases end with the heading and an unordered list of the chosen column descriptions.
		step.Items.Add(new Paragraph(dw.alr(14761655)));
		step.Items.Add(new Documentation.List(ListType.Unordered, Columns.Descriptions));
	}
}
