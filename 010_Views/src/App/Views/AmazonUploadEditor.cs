using System;
using System.Diagnostics.CodeAnalysis;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace App.Views
{
  /// <summary>
  /// AmazonCommandUploadFile Command.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Not needed for Morph.")]
  internal sealed partial class AmazonUploadEditor : AmazonCommandEditorBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AmazonUploadEditor"/> class.
    /// </summary>
    public AmazonUploadEditor()
    {
      InitializeComponent();
      RemoteFolderBox.InitializeTypifiedText();
      // Folder suggestions come from LocalSource, so PrepareContext must have set its command
      // before autocompletion gives useful results.
      RemoteFolderBox.WithAutocompletion(LabelProvider.GetLabel("FOLDERS"), "BUCKET", path => LocalSource.FindMatchingPaths(path, false));
      RemoteFolderBox.WithAutocompletionHint("FolderPathAutocompleteHint");
      // The combo is filled from FileExistsOption in declaration order, which lets
      // SetFileExistsOption and GetFileExistsOption convert by index.
      FileExistsCombo.PopulateAsync<FileExistsOption>();

    }

    /// <summary>
    /// Prepares the editor with the <see cref="AmazonCommandBase"/> instance, a <see cref="Project"/>, and an <see cref="EditorContext"/>.
    /// </summary>
    /// <param name="command">The <see cref="AmazonCommandBase"/>.</param>
    /// <param name="project">The <see cref="Project"/>.</param>
    /// <param name="context">The <see cref="EditorContext"/>.</param>
    public override void PrepareContext(AmazonCommandBase command, Project project, EditorContext context)
    {
      base.PrepareContext(command, project, context);
      // The cast requires the command to be an AmazonS3CommandBase; any other AmazonCommandBase
      // throws here.
      LocalSource.SetCommand((AmazonS3CommandBase)command, project, context);

    }

    /// <summary>
    /// Gets the AmazonCommandUploadFile this class was constructed with.
    /// </summary>
    /// <returns>Returns the <see cref="AmazonCommandUploadFile"/>.</returns>
    public AmazonCommandUploadFile GetCommand()
    {
      return (AmazonCommandUploadFile)Command();
    }

    /// <summary>
    /// Loads the editor from the command.
    /// </summary>
    public override void LoadFromCommand()
    {
      // Must run before the local path is set so the file path panel is ready for the value loaded
      // next.
      LocalSource.InitializeTypifiedFilePath();

      // Both paths are cloned so editing the boxes leaves the command unchanged until
      // ApplyToCommand.
      SetTypifiedLocalPath(GetCommand().LocalFilePath.Clone());
      SetAmazonS3Path(GetCommand().RemoteFolderPath.Clone());

      SetFileExistsOption(GetCommand().FileExistsOption);


      // Runs last because whether folder names are checked depends on LocalSource, which is set up
      // above.
      SetValidationRules();

    }

    /// <summary>
    /// Disposes the options panel.
    /// </summary>
    public override void Dispose()
    {
      LocalSource.Dispose();
    }

    private void SetValidationRules()
    {
      RemoteFolderBox.SetValidateFolderNamePattern(LocalSource.ShouldValidateFolderPattern());
    }

    /// <summary>
    /// Notes every difference between the editor and the command.
    /// </summary>
    /// <param name="ticket">The <see cref="ChangeLog"/> for reporting changes.</param>
    public override void CollectChanges(ChangeLog ticket)
    {
      // LocalSource reports its own problems before the field-by-field differences are noted.
      LocalSource.ElaborateProblemsForAmazonS3Command(ticket);

      if (!GetTypifiedLocalPath().Equals(GetCommand().LocalFilePath)) ticket.Note(GetCommand(), "Local path", GetCommand().LocalFilePath, GetTypifiedLocalPath());
      if (!GetAmazonS3Path().Equals(GetCommand().RemoteFolderPath)) ticket.Note(GetCommand(), "Amazon S3 path", GetCommand().RemoteFolderPath, GetAmazonS3Path());
      if (GetFileExistsOption() != GetCommand().FileExistsOption) ticket.Note(GetCommand(), "File exists option", GetCommand().FileExistsOption, GetFileExistsOption());

    }

    /// <summary>
    /// Commits the GUI state to the command.
    /// </summary>
    public override void ApplyToCommand()
    {
      // LocalSource is finalized before the local path is read back, so the value written to the
      // command reflects that step.
      LocalSource.FinalizeTypifiedFilePathCommand();
      GetCommand().LocalFilePath = GetTypifiedLocalPath();
      GetCommand().RemoteFolderPath = GetAmazonS3Path();
      GetCommand().FileExistsOption = GetFileExistsOption();
    }

    /// <summary>
    /// Validates the contents of the GUI.
    /// </summary>
    /// <returns>Returns if the GUI and input is valid. Boolean.</returns>
    public override bool IsValid()
    {
      // Checks run in order and stop at the first failure, so only one problem is shown at a time.
      if (!LocalSource.ValidateTypifiedFilePathWizardPanel())
        return false;
      if (!LocalFilePathBox.Validate("DestinationFileDescription", null))
        return false;
      if (!RemoteFolderBox.Validate("UploadToAmazonS3KeyName", null))
        return false;

      return true;
    }


    private TypifiedPath GetTypifiedLocalPath()
    {
      return LocalFilePathBox.TypifiedPath;
    }

    private void SetTypifiedLocalPath(TypifiedPath typifiedLocalPath)
    {
      LocalFilePathBox.SetTypfiedPathWithColumnNames(typifiedLocalPath, InputColumnHeadings());
    }

    private TypifiedText GetAmazonS3Path()
    {
      return RemoteFolderBox.TypifiedText;
    }

    private void SetAmazonS3Path(TypifiedText typifiedText)
    {
      RemoteFolderBox.SetPath(typifiedText, InputColumnHeadings());
    }

    private FileExistsOption GetFileExistsOption()
    {
      // Relies on the combo keeping the FileExistsOption order it was populated with.
      return (FileExistsOption)FileExistsCombo.SelectedIndex;
    }

    private void SetFileExistsOption(FileExistsOption fileExistsOption)
    {
      FileExistsCombo.SelectedIndex = (int)fileExistsOption;
    }
  }
}
