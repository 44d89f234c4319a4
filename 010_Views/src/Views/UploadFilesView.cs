/*
 * Edits an upload-files command: a column box picks the input column that lists the files, and a
 * typified-text editor holds the remote folder path. RefreshFromModel loads both from the command.
 * CollectChanges reports each property that differs from the command to the recorder. ApplyToModel
 * writes both back. Only the column selection is validated.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

/// <summary>
/// Interaction logic for UploadFilesView.xaml
/// </summary>

namespace Views
{
  /// <inheritdoc />
  internal sealed partial class UploadFilesView : CommandEditorBase
  {
    /// <inheritdoc />
    public UploadFilesView(SharePointCommandUploadFiles command)
      : base(command)
    {
      InitializeComponent();

      RemoteFolderEditor.SelectParameterLabel();
      RemoteFolderEditor.SetAdornment(AppServices.GetImage(StringTable.Lookup(1419665111)), StringTable.Lookup(1419665319), s => GetDateTimeText(s, false, false));
    }

    /// <inheritdoc />
    public SharePointCommandUploadFiles GetCommand()
    {
      return (SharePointCommandUploadFiles)base.GetCommand();
    }

    /// <inheritdoc />
    public override void RefreshFromModel()
    {
      // The file list picker is hidden when the action's first input is calculated.
      WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, FileListPicker);
      FileListColumnBox.Initialize(ActionStyles.Format(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName);
      SetTypifiedText(GetCommand().RemoteFolderPath.Clone());

      RefreshEditor();
    }

    /// <inheritdoc />
    public override void CollectChanges(ChangeRecorder aProgressObject)
    {
      // Column names are compared as plain strings, so a case difference counts as a change.
      if (GetFileListColumn() != GetCommand().FileListColumnName)
      {
        aProgressObject.ReportPropertyChange(GetCommand(), StringTable.Lookup(1419661029), GetCommand().FileListColumnName, GetFileListColumn());
      }
      // The path is compared with Equals and reported only when it differs from the command's
      // stored path.
      if (!GetTypifiedText().Equals(GetCommand().RemoteFolderPath))
      {
        aProgressObject.ReportPropertyChange(GetCommand(), StringTable.Lookup(1419665340), GetCommand().RemoteFolderPath, GetTypifiedText());
      }
    }

    /// <inheritdoc />
    public override void ApplyToModel()
    {
      GetCommand().FileListColumnName = GetFileListColumn();
      GetCommand().RemoteFolderPath = GetTypifiedText();
    }

    /// <inheritdoc />
    public override bool Validate()
    {
      if (!FileListColumnBox.ValidateSelection("Project file column name", null))
      {
        return false;
      }

      return true;
    }

    /// <inheritdoc />
    public override void RefreshEditor()
    {
      // Whether the folder text box can be edited follows IsEditable on each refresh.
      RemoteFolderEditor.SetTextBoxState(IsEditable());
    }

    public string GetFileListColumn()
    {
      return FileListColumnBox.SelectedValue;
    }

    private TypifiedText GetTypifiedText()
    {
      return RemoteFolderEditor.TypifiedText;
    }

    private void SetTypifiedText(TypifiedText text)
    {
      RemoteFolderEditor.TypifiedText = text;
    }
  }
}
