/*
 * Defines the S3 list-files command. It holds a remote folder to list, the set of file columns to
 * produce, whether to include subfolders, and a flag that this code only reads, saves and clones.
 * The chosen columns become output column names in CollectColumnNames and a bullet list in the
 * documentation. Validation and Read both check for certain columns: validation records an error,
 * while Read throws partway through loading, after the path and columns have already been read.
 */
using System;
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

[HelpTopic("amazoncommand-listfiles")]
[ActionCapability(ActionCapability.ListFiles)]
public class AmazonCommandListFiles : AmazonS3CommandBase
{
	/// <summary>
	/// False on a new command, but Read treats a missing attribute as true.
	/// </summary>
	private bool legacyExtensionWithDot;

	private bool includeSubfolders;

	private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

	/// <summary>
	/// Starts with the file-name-with-path column, so a new command passes the non-empty columns
	/// check.
	/// </summary>
	private FileColumnCollection columns = new FileColumnCollection { FileColumn.FileNameWithPath };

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

	public FileColumnCollection Columns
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

	public bool LegacyExtensionWithDot
	{
		get
		{
			return legacyExtensionWithDot;
		}
		set
		{
			legacyExtensionWithDot = value;
		}
	}

	public bool IncludeSubfolders
	{
		get
		{
			return includeSubfolders;
		}
		set
		{
			includeSubfolders = value;
		}
	}

	public AmazonCommandListFiles(AmazonCommandAction action)
		: base(action)
	{
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
		base.ValidateProperties(res, parameters);
		// isRequired is false, so an empty remote folder is accepted.
		RemoteFolderPath.ValidateProperties(res, dw.alr(14689040), isRequired: false, parameters, FirstInput);
		// At least one column must be chosen. An empty collection records an error rather than
		// throwing.
		if (!Columns.Any())
		{
			res.Add(dw.alr(14768336));
		}
		// Any of these six columns adds one error message, no matter how many of them appear.
		if (Columns.Contains(FileColumn.DateCreated) || Columns.Contains(FileColumn.ReadOnly) || Columns.Contains(FileColumn.MimeType) || Columns.Contains(FileColumn.URL) || Columns.Contains(FileColumn.CreatedBy) || Columns.Contains(FileColumn.ModifiedBy))
		{
			res.Add(dw.alr(14761382));
		}
	}

	public override string GetDescription()
	{
		return dw.alr(14761433) + RemoteFolderPath.ToString(dw.alr(14762404), dw.alr(14764031), false, string.Empty);
	}

	public override void CollectParameterNames(List<string> refParameterNames)
	{
		base.CollectParameterNames(refParameterNames);
		RemoteFolderPath.CollectParameterNames(refParameterNames);
	}

	public override void CollectColumnNames(List<string> refColumnNames)
	{
		// The descriptions of the selected columns are added first, then any column names the
		// remote path references. A null or empty description list is skipped.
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
		Columns.Read(data.Element(dw.alr(14763074)));
		// A missing attribute defaults to true, unlike the false a new instance starts with.
		LegacyExtensionWithDot = data.GetXAttributeBoolValue(dw.alr(14689303), true);
		// Five columns are checked here; ModifiedBy is not among them. A match throws with the
		// same message text that validation uses.
		if (Columns.Contains(FileColumn.DateCreated) || Columns.Contains(FileColumn.ReadOnly) || Columns.Contains(FileColumn.MimeType) || Columns.Contains(FileColumn.URL) || Columns.Contains(FileColumn.CreatedBy))
		{
			throw new Exception(dw.alr(14761382));
		}
		// This is read after the column check, so if that check throws, this flag keeps its
		// previous value.
		IncludeSubfolders = data.GetXAttributeBoolValue(dw.alr(14689396));
	}

	public override XElement Save(string name)
	{
		XElement xElement = base.Save(name);
		xElement.Add(RemoteFolderPath.Save(dw.alr(14688933)));
		// The columns are saved as an element and the two flags as attributes on the command
		// element. Read finds each one by the same name.
		xElement.Add(Columns.Save(dw.alr(14763074)));
		xElement.Add(XmlUtil.CreateAttribute(dw.alr(14689303), LegacyExtensionWithDot));
		xElement.Add(XmlUtil.CreateAttribute(dw.alr(14689396), IncludeSubfolders));
		return xElement;
	}

	public override AmazonCommandBase Clone(AmazonCommandAction action)
	{
		AmazonCommandListFiles val = new AmazonCommandListFiles(action);
		CloneTo(val);
		val.RemoteFolderPath = RemoteFolderPath.Clone();
		// The columns go through their own Clone, and the two bools are copied by value.
		val.Columns = Columns.Clone();
		val.LegacyExtensionWithDot = LegacyExtensionWithDot;
		val.IncludeSubfolders = IncludeSubfolders;
		return val;
	}

	public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
	{
		base.GenerateDocumentation(step, proj, sharedDataConnectors);
		// Same special-folder test as in the download-folder documentation: unless the trimmed
		// rendering equals that value, the folder is named in the sentence.
		if (!(RemoteFolderPath.ToString(string.Empty, dw.alr(14764031), false, string.Empty).Trim() == dw.alr(14689332)))
		{
			Paragraph paragraph = step.AddParagraph(dw.alr(14689356));
			RemoteFolderPath.AddAsPathToDocumentation(paragraph, dw.alr(14764031), string.Empty, false);
			paragraph.AddText(dw.alr(14763319));
		}
		else
		{
			// On a match, a fixed sentence with no path is used.
			step.AddParagraph(dw.alr(14689470));
		}
		// Both branches end with a heading paragraph and an unordered list of the selected column
		// descriptions.
		step.Items.Add(new Paragraph(dw.alr(14761655)));
		step.Items.Add(new Documentation.List(ListType.Unordered, Columns.Descriptions));
	}
}
