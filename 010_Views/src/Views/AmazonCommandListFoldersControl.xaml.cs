/*
 * Edits an Amazon S3 list-folders command: the embedded S3CommandControl handles the connection
 * settings, and this editor handles the remote folder path and the display columns. Initialize,
 * ShowProperties, GetPropertyChanges, Apply and Dispose each call the S3 control first and then
 * handle the editor's own fields, so both parts load, report and save together. Edited values stay
 * in the UI between ShowProperties and Apply. GetPropertyChanges logs only the values that differ
 * from the command, and Apply writes them all back.
 */
using System;
using System.Linq;
using Morph;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Resources = Morph.Workflow.Properties.Resources;

namespace Views;

internal sealed partial class AmazonListFoldersEditor : AmazonCommandControlBase
{
    public AmazonListFoldersEditor()
    {
        InitializeComponent();
        PathTextBox.HideListOption();
        // The picker button hands browsing to the S3 control's file dialog, starting from the path
        // currently typed in the box.
        PathTextBox.ShowInputPicker(
            Global.GetImageSource(ResourceStrings.ResolveString(548614978)),
            ResourceStrings.ResolveString(548614936),
            path => S3CommandControl.ShowFileBrowserDialog(path, false));
        PathTextBox.SetInputPlaceholder(ResourceStrings.ResolveString(548544428));
    }

    public new AmazonCommandListFolders GetCommand()
    {
        // Narrows the base command to the list-folders type; the cast throws InvalidCastException
        // if the stored command is of another type.
        return (AmazonCommandListFolders) base.GetCommand();
    }

    public override void Initialize(AmazonCommandBase commandBase, Project project, ActionContainer owner)
    {
        base.Initialize(commandBase, project, owner);
        // The same command object goes to the S3 control as its S3 base type, so both editors work
        // on one command.
        S3CommandControl.Initialize((AmazonS3CommandBase) commandBase, project, owner);
    }

    public override void ShowProperties()
    {
        // The S3 control shows its connection settings first; the path is a clone, so edits stay
        // off the command until Apply.
        S3CommandControl.ShowProperties();
        Path = GetCommand().RemoteFolderPath.Clone();
        SetColumns(GetCommand().Columns);
    }

    public override void GetPropertyChanges(NamedItemCollection builder)
    {
        S3CommandControl.GetPropertyChanges(builder);
        // Only a path that really differs is logged, with the old value first and the new value
        // second.
        if (!Path.Equals(GetCommand().RemoteFolderPath))
        {
            builder.AddItem(GetCommand(), nameof(AmazonCommandListFolders.RemoteFolderPath), GetCommand().RemoteFolderPath, Path);
        }

        // SequenceEqual compares position by position, so reordering the columns alone counts as a
        // change.
        if (!GetCommand().Columns.SequenceEqual(GetColumns()))
        {
            builder.AddItem(GetCommand(), Morph.Workflow.Properties.Resources.DisplayColumnsProperty, GetCommand().Columns, GetColumns());
        }
    }

    public override void Apply()
    {
        S3CommandControl.Apply();
        // Path reads the box each time, so the edited value is stored here, not the clone made in
        // ShowProperties.
        GetCommand().RemoteFolderPath = Path;
        GetCommand().Columns = GetColumns();
    }

    public override void Dispose()
    {
        S3CommandControl.Dispose();
    }

    private void S3CommandControl_Connected(object sender, EventArgs e)
    {
        // A connection event from the S3 control refreshes the path box's mode from CanConnect.
        SetState();
    }

    private void SetState()
    {
        PathTextBox.SetInputDateMode(S3CommandControl.CanConnect);
    }

    private TypifiedText Path
    {
        get { return PathTextBox.TypifiedText; }
        // The dataset input is passed along with the value when the box is set.
        set { PathTextBox.SetValueWithColumns(value, GetDatasetInput()); }
    }

    private FolderColumnCollection GetColumns()
    {
        // Builds the column collection from the panel as it currently stands, so it reflects
        // unapplied edits.
        return StatusPanelView.LoadEnumCollection<FolderColumn, FolderColumnCollection>();
    }

    private void SetColumns(FolderColumnCollection columns)
    {
        StatusPanelView.AddUnselectedEnumValues<FolderColumn, FolderColumnCollection>(columns, null);
    }
}
