/*
 * Holds the settings of a OneDrive command that uploads a local folder to a remote path, and
 * carries them through the command's lifecycle. Column and parameter names are gathered for
 * lookups, and properties are checked into an ErrorCollection. Settings are written to and read
 * from XML, and copies are bound to a new action. GenerateDocumentation turns the two paths into a
 * readable sentence and treats a remote path of "/" as the OneDrive root.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using static Morph.CSContracts.Constants;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.UploadFolder)]
[HelpTopic("onedrivecommand-uploadfolder")]
public class OneDriveCommandUploadFolder : OneDriveCommandBase
{
    private TypifiedPath _LocalFolderPath = new TypifiedPath();
    private TypifiedText _RemoteFolderPath = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// Has no initializer, so a new instance holds the enum's default value until Read or a caller
    /// assigns one.
    /// </summary>
    private UploadFolderExistsOption _UploadFolderExistsOption;

    public OneDriveCommandUploadFolder(OneDriveCommandAction action)
        : base(action)
    {

    }

    public TypifiedPath LocalFolderPath { get => _LocalFolderPath; set => _LocalFolderPath = value; }
    public TypifiedText RemoteFolderPath { get => _RemoteFolderPath; set => _RemoteFolderPath = value; }
    public UploadFolderExistsOption UploadFolderExistsOption { get => _UploadFolderExistsOption; set => _UploadFolderExistsOption = value; }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        LocalFolderPath.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    /// <summary>
    /// Base names are added first, then those referenced by the local and remote paths, all
    /// appended into the caller's list.
    /// </summary>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
        base.CollectParameterNames(refParameterNames);
        LocalFolderPath.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        base.ValidateProperties(res, parameters);
        // The local path check also receives the Project, which the remote text check does not.
        // The boolean argument is true here and false for the remote path.
        LocalFolderPath.ValidateProperties(res, "Local Folder Path", true, Project, parameters, FirstInput);
        RemoteFolderPath.ValidateProperties(res, "Remote Folder Path", false, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        return $@"Upload folder [ { LocalFolderPath.ToString(true, TransformTextConstants.RawParameter) }";
    }

    /// <summary>
    /// Element and attribute names here must match those written by Save, or a saved command reads
    /// back with different values.
    /// </summary>
    public override void Read(XElement data)
    {
        LocalFolderPath.Read(data.Element("LocalFolderPath"));
        RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
        // Fail is passed to the helper as the fallback value for FolderExistsOption.
        UploadFolderExistsOption = data.GetXAttributeEnumValue<UploadFolderExistsOption>("FolderExistsOption", UploadFolderExistsOption.Fail);
    }

    public override XElement Save(string name)
    {
        var res = new XElement(name);
        res.Add(
            LocalFolderPath.Save("LocalFolderPath"),
            RemoteFolderPath.Save("RemoteFolderPath"),
            XmlUtil.CreateAttribute("FolderExistsOption", UploadFolderExistsOption)
        );
        return res;
    }

    /// <summary>
    /// Each typified value is cloned instead of being shared by reference, so the copy bound to the
    /// new action holds its own objects. The enum is copied by assignment.
    /// </summary>
    public override OneDriveCommandBase Clone(OneDriveCommandAction action)
    {
        return new OneDriveCommandUploadFolder(action)
        {
            LocalFolderPath = this.LocalFolderPath.Clone(),
            RemoteFolderPath = this.RemoteFolderPath.Clone(),
            UploadFolderExistsOption = this.UploadFolderExistsOption,
        };
    }

    public override void GenerateDocumentation(Step step, Project proj)
    {
        var par = new Paragraph("Upload a folder at ");
        LocalFolderPath.AddToDocumentation(par, TransformTextConstants.RawParameter, string.Empty);

        // The remote path is rendered with empty quoting and then trimmed, so a value such as " /
        // " still matches the root check below.
        var remoteFolderPath = RemoteFolderPath.ToString(string.Empty, TransformTextConstants.RawParameter, false, string.Empty).Trim();
        // Only an exact "/" counts as the root. A path of "/Reports" instead produces "into the
        // path /Reports".
        if (remoteFolderPath == "/")
        {
            par.AddText(" into the root of OneDrive");
        }
        else
        {
            par.AddText(" into the path ");
            par.AddFileName(remoteFolderPath);
        }
        par.AddText(".");

        step.AddParagraph(par);
    }
}
