/*
 * Defines the S3 delete-file command: it holds the remote path of the file to remove and the
 * choice made when that file is missing, and fits both into the lifecycle shared with its base
 * class. Most overrides let the base handle its own state first and then add the remote path, and
 * where relevant the not-found option. As a result, validation, XML persistence, cloning and the
 * generated documentation all cover the same two settings.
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

[HelpTopic("amazoncommand-deletefile")]
[ActionCapability(ActionCapability.DeleteFile)]
public class AmazonCommandDeleteFile : AmazonS3CommandBase
{
	/// <summary>
	/// Remote path inside the bucket, kept as typified text. The Collect methods below ask it for
	/// the parameter and column names it references.
	/// </summary>
	private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);

	/// <summary>
	/// A new command halts the project when the file is missing. Read, however, falls back to None
	/// when the saved XML lacks the attribute, so a new command and a loaded one can start from
	/// different values.
	/// </summary>
	private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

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

	public FileNotFoundOption FileNotFoundOption
	{
		get
		{
			return fileNotFoundOption;
		}
		set
		{
			fileNotFoundOption = value;
		}
	}

	public AmazonCommandDeleteFile(AmazonCommandAction action)
		: base(action)
	{
	}

	/// <summary>
	/// Only the remote path is asked for column names here; the not-found option contributes none.
	/// </summary>
	public override void CollectColumnNames(List<string> refColumnNames)
	{
		RemoteFilePath.CollectColumnNames(refColumnNames);
	}

	public override void CollectParameterNames(List<string> refParameterNames)
	{
		base.CollectParameterNames(refParameterNames);
		RemoteFilePath.CollectParameterNames(refParameterNames);
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
		base.ValidateProperties(res, parameters);
		// The path is required, so an empty value adds an error to res. The parameters and
		// FirstInput are passed through for the path's own checks.
		RemoteFilePath.ValidateProperties(res, dw.alr(14688917), isRequired: true, parameters, FirstInput);
	}

	public override string GetDescription()
	{
		// Summary line: a fixed prefix followed by the rendered remote path.
		return dw.alr(14689004) + RemoteFilePath.ToString(dw.alr(14762404), dw.alr(14764031), false, string.Empty);
	}

	public override void Read(XElement data)
	{
		base.Read(data);
		// Uses the same element name as Save, so a saved path reads back. The enum attribute falls
		// back to None when it is absent.
		RemoteFilePath.Read(data.Element(dw.alr(14689023)));
		FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, dw.alr(14688980), FileNotFoundOption.None);
	}

	public override XElement Save(string name)
	{
		// The base builds the element first; the path element and the option attribute are then
		// appended to it, mirroring Read.
		XElement xElement = base.Save(name);
		xElement.Add(RemoteFilePath.Save(dw.alr(14689023)));
		xElement.Add(XmlUtil.CreateAttribute(dw.alr(14688980), FileNotFoundOption));
		return xElement;
	}

	public override AmazonCommandBase Clone(AmazonCommandAction action)
	{
		AmazonCommandDeleteFile val = new AmazonCommandDeleteFile(action);
		// CloneTo copies the base settings onto the new command before the subclass fields are
		// set. The path goes through its own Clone instead of sharing the reference, while the
		// enum is copied by value.
		CloneTo(val);
		val.RemoteFilePath = RemoteFilePath.Clone();
		val.FileNotFoundOption = FileNotFoundOption;
		return val;
	}

	public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
	{
		base.GenerateDocumentation(step, proj, sharedDataConnectors);
		// The paragraph is built as: prefix, the path shown as a path, closing text, then the
		// not-found behaviour. Only then is it added to the step.
		Paragraph paragraph = new Paragraph(dw.alr(14689004));
		RemoteFilePath.AddAsPathToDocumentation(paragraph, dw.alr(14764031), string.Empty, false);
		paragraph.AddText(dw.alr(14763319));
		DocumentationUtil.AddFileNotFoundAction(paragraph, FileNotFoundOption, dw.alr(14689069), true);
		step.AddParagraph(paragraph);
	}
}
