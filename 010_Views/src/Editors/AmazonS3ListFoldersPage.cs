/*
 * Edits an S3 list-folders command. LoadCommandContext hands the command to the S3Options
 * sub-editor. LoadFromCommand copies the remote folder path and the column assignments into the
 * page's controls. CollectChanges records every field that differs from the command, and
 * ApplyChanges writes the fields back. Validate checks the options, then the path, then column
 * uniqueness. The folder path's related BrowseFolder action is updated from
 * S3Options.HasValidSelection() on load and on every bucket change.
 */
namespace Editors
{
using System;
using System.Linq;

internal sealed partial class AmazonS3ListFoldersPage : AmazonCommandEditorBase {
    
    public AmazonS3ListFoldersPage() {
      InitializeComponent();
      FolderPath.DropDownLDisplayValues();
      FolderPath.RelatedPath(AppHost.GetImage(StringTable.Get(1647308473)), StringTable.Get(1647253236), BrowseFolder);
      FolderPath.AddFileExtensions(StringTable.Get(1647253265));
    }

    public Morph.CSContracts.Commands.AmazonCommandListFolders GetCommand()
    {
      return ((Morph.CSContracts.Commands.AmazonCommandListFolders)(GetBaseCommand()));
    }

    public override void LoadCommandContext(Morph.CSContracts.Commands.AmazonCommandBase command, Morph.CSContracts.Project project, ContainerHost host)
    {
      base.LoadCommandContext(command, project, host);
      // S3Options gets the same command cast to AmazonS3CommandBase; the cast throws
      // InvalidCastException for any other command type.
      S3Options.Initialize(((Morph.CSContracts.Commands.AmazonS3CommandBase)(command)), project, host);
    }
    
    public override void LoadFromCommand() {
      // Options are reloaded before the path, so UpdateFolderPathState below reads the reloaded
      // selection.
      S3Options.Reload();
      SetFolderPath(GetCommand().RemoteFolderPath.Clone());
      FolderColumns.LoadAssignments<Morph.CSContracts.FolderColumn, Morph.CSContracts.Actions.FolderColumnCollection>(GetCommand().Columns, new Morph.CSContracts.FolderColumn[0]);
      UpdateFolderPathState();
    }
    
    public override void CollectChanges(ChangeRecorder recorder) {
      S3Options.RecordChanges(recorder);
      // Uses TypifiedText.Equals, so the change is recorded only when the path differs by that
      // comparison.
      if ((!GetFolderPath().Equals(GetCommand().RemoteFolderPath))) {
        recorder.RecordSaveChange(GetCommand(), StringTable.Get(1647253287), GetCommand().RemoteFolderPath, GetFolderPath());
      }
      // Passing null to SequenceEqual uses the default equality comparer for the column type, and
      // compares element by element in order.
      if ((!GetCommand().Columns.SequenceEqual(GetFolderColumns(), null))) {
        recorder.RecordSaveChange(GetCommand(), StringTable.Get(1647297181), GetCommand().Columns, GetFolderColumns());
      }
    }
    
    public override void ApplyChanges() {
      // The options are committed before the page writes its own two fields onto the command.
      S3Options.Commit();
      GetCommand().RemoteFolderPath = GetFolderPath();
      GetCommand().Columns = GetFolderColumns();
    }
    
    public override bool Validate() {
      // The checks stop at the first failure, so later checks do not run or report once an earlier
      // one fails.
      if (!S3Options.Validate()) {
        return false;
      }
      if (!FolderPath.ValidateRegex(StringTable.Get(1647253396), null)) {
        return false;
      }
      if (!FolderColumns.ValidateUniqueness(StringTable.Get(1647302802))) {
        return false;
      }
      return true;
    }
    
    public override void Dispose() {
      S3Options.Dispose();
    }
    
    private void OnBucketChanged(object s, System.EventArgs e) {
      UpdateFolderPathState();
    }
    
    private void UpdateFolderPathState() {
      FolderPath.UpdateRelatedValue(S3Options.HasValidSelection());
    }
    
    private string BrowseFolder(string s) {
      // Browsing passes false as the second argument to S3Options.BrowseFile.
      return S3Options.BrowseFile(s, false);
    }
    
    private Morph.CSContracts.TypifiedText GetFolderPath() {
      return FolderPath.TypifiedText;
    }
    
    private void SetFolderPath(Morph.CSContracts.TypifiedText value) {
      FolderPath.SetTypifiedText(value, GetParameters());
    }
  }
}
