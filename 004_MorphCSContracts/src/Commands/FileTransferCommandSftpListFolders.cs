/*
 * Describes an SFTP step that lists folders: it holds a remote folder path and the set of columns
 * the listing returns, and moves both through the shared command steps. Read and Save keep the two
 * values as the child elements "Path" and "Columns", and Clone copies them onto a new command
 * bound to another action. ValidateProperties, the Collect methods and GenerateDocumentation all
 * read these same two fields.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands;

[HelpTopic("filetransfer-sftplistfolders")]
[ActionCapability(ActionCapability.SftpListFolders)]
public class FileTransferCommandSftpListFolders : FileTransferCommandBase
{
    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// Starts with one column, FolderNameWithPath, so a new command passes the Columns check in
    /// ValidateProperties until the collection is emptied.
    /// </summary>
    private FolderColumnCollection _columns = new FolderColumnCollection { FolderColumn.FolderNameWithPath };

    public FileTransferCommandSftpListFolders(FileTransferAction action)
      : base(action)
    {
    }

    public TypifiedText RemoteFolderPath
    {
        get => this._remoteFolderPath;
        set => this._remoteFolderPath = value;
    }

    public FolderColumnCollection Columns
    {
        get => this._columns;
        set => this._columns = value;
    }

    /// <summary>
    /// First reports the column names the path refers to, then appends the description of each
    /// returned column. With the default collection that adds one extra entry, the description of
    /// FolderNameWithPath.
    /// </summary>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.RemoteFolderPath.CollectColumnNames(refColumnNames);
        refColumnNames.AddRange(this.Columns.Descriptions);
    }

    public override void CollectParameterNames(List<string> refParameterNames) => this.RemoteFolderPath.CollectParameterNames(refParameterNames);

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // The third argument is false here, while the rename and upload commands pass true.
        this.RemoteFolderPath.ValidateProperties(res, "The 'Remote Folder Path' is missing.", false, parameters, this.FirstInput);
        // IsListNullOrEmpty is true when no column is chosen, so the method falls through and adds
        // the error; a non-empty collection returns before that.
        if (!CollectionUtil.IsListNullOrEmpty(this.Columns))
            return;
        res.Add("The 'Folders to return' is missing.");
    }

    public override string GetDescription() => $"{"Retrieve a listing of folders from the Data Connector "}{this.Action.DataConnectorDefinition.Name}{"."}";

    public override void Read(XElement data)
    {
        // Element finds each child by its name, so the order in which Save writes them does not
        // matter when loading.
        this._remoteFolderPath.Read(data.Element((XName)"Path"));
        this._columns.Read(data.Element((XName)"Columns"));
    }

    public override XElement Save(string name) => new XElement((XName)name, new object[2]
    {
        this._remoteFolderPath.Save("Path"),
        this._columns.Save("Columns")
    });

    public override FileTransferCommandBase Clone(FileTransferAction action) => new FileTransferCommandSftpListFolders(action)
    {
        RemoteFolderPath = this._remoteFolderPath.Clone(),
        Columns = this._columns.Clone()
    };

    public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
    {
      // The connector text goes into step.Description, while the path and the column list become
      // separate items on the step.
      Paragraph paragraph = step.AddParagraph("List all the content at the given folder path. Always uses a recursive scan.");
      this.RemoteFolderPath.AddAsPathToDocumentation(paragraph, "Remote Folder Path", string.Empty, false);
      this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, " from ", "IfFilesystem");
      step.Items.Add(new Paragraph("Columns to Return:"));
      step.Items.Add(new Documentation.List(ListType.Unordered, this.Columns.Descriptions));
    }
}
