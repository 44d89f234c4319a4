/*
 * Holds the settings of a command that uploads many files, whose paths come from a column of the
 * input, to one remote folder. The source is a plain column name rather than a path object. So it
 * is added straight to column lists, checked as a required string, and written as an attribute
 * only when it is not empty. The remote folder text is read, saved, cloned and documented the same
 * way as in the single-file command.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.UploadFiles)]
[HelpTopic("dropboxcommand-uploadfiles")]
public class DropboxCommandUploadFiles : DropboxCommandBase
{
    #region Constructors and Initialization

    public DropboxCommandUploadFiles(DropboxCommandAction action)
        : base(action)
    {
    }
    #endregion

    #region Properties

    private string _fileListColumnName = string.Empty;
    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

    public string FileListColumnName
    {
        get { return _fileListColumnName; }
        set { _fileListColumnName = value; }
    }

    public TypifiedText RemoteFolderPath
    {
        get { return _remoteFolderPath; }
        set { _remoteFolderPath = value; }
    }

    #endregion

    /// <summary>
    /// Only the remote folder can refer to parameters, because the column name is a bare string.
    /// </summary>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        RemoteFolderPath.CollectColumnNames(refColumnNames);
        // The column name is added as it is, even when it is empty.
        refColumnNames.Add(FileListColumnName);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // Only the column name is checked here; the remote folder text gets no check in this
        // command.
        ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "$DropboxCommandUploadFiles-FileListColumnName$", false);
    }

    public override string GetDescription()
    {
        // The description is the label token followed by the column name as formatted by
        // ContractsUtil.ColumnName.
        return "$DropboxCommandUploadFiles$" + ContractsUtil.ColumnName(FileListColumnName);
    }


    public override void Read(XElement data)
    {
        if (data == null)
            return;
        FileListColumnName = XmlUtil.GetXAttributeValue(data, "FileListColumnName", true, false);
        RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
    }

    public override XElement Save(string name)
    {
        XElement res = new XElement(name, RemoteFolderPath.Save("RemoteFolderPath"));
        // An empty column name writes no attribute at all.
        XmlUtil.AddStringAttributeIfNotEmpty(res, "FileListColumnName", FileListColumnName, false);
        return res;
    }

    public override DropboxCommandBase Clone(DropboxCommandAction action)
    {
        return new DropboxCommandUploadFiles(action)
        {
            FileListColumnName = FileListColumnName,
            RemoteFolderPath = RemoteFolderPath.Clone()
        };
    }

    public override void GenerateDocumentation(Step step, Project proj)
    {
        // The paragraph opens with the same text that GetDescription returns, not a separate
        // documentation token.
        Paragraph paragraph = new Paragraph("$DropboxCommandUploadFiles$" + ContractsUtil.ColumnName(FileListColumnName));

        string remoteFolderPath = RemoteFolderPath.ToString().Trim();
        // This uses the same root test as the single-file command: after trimming, "/", "." or
        // empty text get the this-folder wording.
        if (remoteFolderPath.IsOneOf("/", ".", ""))
        {
            paragraph.AddText("$-thisfolder$");
        }
        else
        {
            paragraph.AddText("$-folder$");
            paragraph.AddFileName(remoteFolderPath);
        }

        paragraph.AddText("$-dot$");

        step.AddParagraph(paragraph);
    }
}
