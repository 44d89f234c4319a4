/*
 * Holds the settings of a command that uploads one local file to a remote folder, along with the
 * choice of what to do when the file already exists. The owning action uses it to gather column
 * and parameter names, validate, describe, save to XML, clone and document the upload. Read and
 * Save use the same element and attribute names, so a saved command reads back with the same
 * values. Clone copies both path objects, so the copy can be edited without changing the original.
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

[ActionCapability(ActionCapability.UploadFile)]
[HelpTopic("dropboxcommand-uploadfile")]
public class DropboxCommandUploadFile : DropboxCommandBase
{
    #region Constructors and Initialization

    public DropboxCommandUploadFile(DropboxCommandAction action)
        : base(action)
    {
    }
    #endregion

    #region Properties

    private TypifiedPath _localFilePath = new TypifiedPath();
    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// A new command starts with HaltProjectExecution, but Read uses Overwrite when the attribute
    /// is missing, so the two defaults differ.
    /// </summary>
    private FileExistsOption _fileExistsOption = FileExistsOption.HaltProjectExecution;

    public TypifiedPath LocalFilePath
    {
        get { return _localFilePath; }
        set { _localFilePath = value; }
    }

    public TypifiedText RemoteFolderPath
    {
        get { return _remoteFolderPath; }
        set { _remoteFolderPath = value; }
    }

    public FileExistsOption FileExistsOption
    {
        get { return _fileExistsOption; }
        set { _fileExistsOption = value; }
    }

    #endregion

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        LocalFilePath.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        LocalFilePath.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // Both fields report into the same error collection under the same label token, so an
        // error from either one points back at this command.
        LocalFilePath.ValidateProperties(res, "$DropboxCommandUploadFile$", true, Project, parameters, FirstInput, true);
        RemoteFolderPath.ValidateProperties(res, "$DropboxCommandUploadFile$", false, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        string res = "$DropboxCommandUploadFile$";
        // The local path text is appended straight after the label token with no separator, and
        // the remote folder is left out of the description.
        res += LocalFilePath.ToString();
        return res;
    }


    public override void Read(XElement data)
    {
        if (data == null)
            return;
        // The local path is stored under the SourceFileOrFolderPath element, the same name the
        // folder upload command uses, and Save must write that name too.
        LocalFilePath.Read(data.Element("SourceFileOrFolderPath"));
        RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
        FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, "FileExistsOption", CSContracts.FileExistsOption.Overwrite);
    }

    public override XElement Save(string name)
    {
        // The result holds two child elements and the FileExistsOption attribute, and their names
        // must match those in Read for a round trip to work.
        return new XElement(
            name,
            LocalFilePath.Save("SourceFileOrFolderPath"),
            RemoteFolderPath.Save("RemoteFolderPath"),
            XmlUtil.CreateAttribute("FileExistsOption", FileExistsOption));
    }

    public override DropboxCommandBase Clone(DropboxCommandAction action)
    {
        return new DropboxCommandUploadFile(action)
        {
            LocalFilePath = LocalFilePath.Clone(),
            RemoteFolderPath = RemoteFolderPath.Clone(),
            FileExistsOption = FileExistsOption
        };
    }

    public override void GenerateDocumentation(Step step, Project proj)
    {
        Paragraph paragraph = new Paragraph("$DropboxCommandUploadFile-Documentation$");

        LocalFilePath.AddToDocumentation(paragraph);

        // After trimming, "/", "." or empty text all count as the remote root and get the
        // this-folder wording. Any other value is named as a folder, so " Reports/ " is written as
        // Reports/.
        string remoteFolderPath = RemoteFolderPath.ToString().Trim();
        if (remoteFolderPath.IsOneOf("/", ".", ""))
        {
            paragraph.AddText("$-thisfolder$");
        }
        else
        {
            paragraph.AddText("$-folder$");
            paragraph.AddFileName(remoteFolderPath);
        }

        // The closing dot is added before the file-exists wording, and DocumentationUtil appends
        // that wording as a separate piece.
        paragraph.AddText("$-dot$");
        DocumentationUtil.AddFileExistsAction(paragraph, FileExistsOption);

        step.AddParagraph(paragraph);
    }
}
