/*
 * Holds the settings of a command that uploads a local folder to a remote folder, along with the
 * choice of what happens when that folder already exists. The path objects feed column and
 * parameter collection and validation. Read and Save use matching names, and Clone copies both
 * paths. The local folder is stored under the same SourceFileOrFolderPath element as the local
 * file of the single-file command, and the remote folder is stored under RemoteFolderPath.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;


namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.UploadFolder)]
[HelpTopic("dropboxcommand-uploadfolder")]
public class DropboxCommandUploadFolder : DropboxCommandBase
{
    #region Constructors and Initialization

    public DropboxCommandUploadFolder(DropboxCommandAction action)
        : base(action)
    {
    }

    #endregion

    #region Public & Internal Properties

    private TypifiedPath _localFolderPath = new TypifiedPath();
    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// This field has no initializer, so a new command holds the enum's zero value until it is set;
    /// Read uses Fail when the attribute is missing.
    /// </summary>
    private UploadFolderExistsOption _uploadFolderExistsOption;

    public TypifiedPath LocalFolderPath
    {
        get { return _localFolderPath; }
        set { _localFolderPath = value; }
    }

    public TypifiedText RemoteFolderPath
    {
        get { return _remoteFolderPath; }
        set { _remoteFolderPath = value; }
    }

    public UploadFolderExistsOption UploadFolderExistsOption
    {
        get { return _uploadFolderExistsOption; }
        set { _uploadFolderExistsOption = value; }
    }

    #endregion

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        LocalFolderPath.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        // Parameter names from the base class are gathered first, then those of both paths; the
        // single-file command does not call the base class here.
        base.CollectParameterNames(refParameterNames);
        LocalFolderPath.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // The final argument here is false, where the single-file command passes true; apart from
        // that argument and the label token, the two local path checks take the same arguments.
        LocalFolderPath.ValidateProperties(res, "$DropboxCommandUploadFolder$", true, Project, parameters, FirstInput, false);
        RemoteFolderPath.ValidateProperties(res, "$DropboxCommandUploadFolder$", false, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        string res = "$DropboxCommandUploadFolder$";
        // The local folder text is appended straight after the label token, and the remote folder
        // is not part of the description.
        res += LocalFolderPath.ToString();
        return res;
    }


    public override void Read(XElement data)
    {
        if (data == null)
            return;
        LocalFolderPath.Read(data.Element("SourceFileOrFolderPath"));
        RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
        UploadFolderExistsOption = XmlUtil.GetXAttributeEnumValue<UploadFolderExistsOption>(data, "UploadFolderExistsOption", CSContracts.UploadFolderExistsOption.Fail);
    }

    public override XElement Save(string name)
    {
        // The element is created empty and the children and attribute are added afterwards, which
        // gives the same result as passing them to the constructor.
        XElement res = new XElement(name);
        res.Add(
            LocalFolderPath.Save("SourceFileOrFolderPath"),
            RemoteFolderPath.Save("RemoteFolderPath"),
            XmlUtil.CreateAttribute("UploadFolderExistsOption", UploadFolderExistsOption));
        return res;
    }

    public override DropboxCommandBase Clone(DropboxCommandAction action)
    {
        return new DropboxCommandUploadFolder(action)
        {
            LocalFolderPath = LocalFolderPath.Clone(),
            RemoteFolderPath = RemoteFolderPath.Clone(),
            UploadFolderExistsOption = UploadFolderExistsOption
        };
    }

    public override void GenerateDocumentation(Step step, Project proj)
    {
        Paragraph paragraph = new Paragraph("$DropboxCommandUploadFolder-Documentation$");

        LocalFolderPath.AddToDocumentation(paragraph);

        string remoteFolderPath = RemoteFolderPath.ToString().Trim();
        // Only an exact "/" after trimming gets the this-folder wording. A "." or empty text, like
        // any other value, is written out as a folder name.
        if (remoteFolderPath == "/")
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
