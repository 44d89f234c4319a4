/*
 * Edits a list-files command. ApplyCommand must run first, since it passes the command to the base
 * class and binds the presenter to it. ValidateChanges compares the remote folder path editor and
 * the column selector with the command, and records a clear-output change for each one that
 * differs. ApplyChanges writes the presenter's fields and both values back to the command. IsValid
 * checks the presenter, the path and the columns in that order, and stops at the first failure.
 */
namespace Views
{
    using System.Linq;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts;
    using Morph.CSContracts.Transformations;
    using System;

    /// <summary>
    /// Interaction logic for AmazonCommandListFilesViewCol.xaml
    /// </summary>
    internal sealed partial class AmazonCommandListFilesViewCol : CommandEditorBase2
    {
        public AmazonCommandListFilesViewCol()
        {
            this.InitializeComponent();
            this.PathEditor.SelectParameterLabel();
            // The lambda reads this.Presenter only when the adornment invokes it, so it uses the
            // presenter state at that time, such as after ApplyCommand has bound it.
            this.PathEditor.SetAdornment(
                AppServices.GetImage(ResourceStrings.Lookup(1419665111)),
                ResourceStrings.Lookup(1419665319),
                new Func<string, string>(x => this.Presenter.Evaluate(x, false)));
        }

        public AmazonCommandListFiles GetCommand()
        {
            // Throws InvalidCastException if the current command is not an AmazonCommandListFiles.
            return (AmazonCommandListFiles)this.GetCurrentCommand();
        }

        public override void ApplyCommand(AmazonCommandBase cmd, Project p, ColumnMappingHost host)
        {
            base.ApplyCommand(cmd, p, host);
            // The cast throws unless cmd is an AmazonS3CommandBase.
            this.Presenter.Bind((AmazonS3CommandBase)cmd, p, host);
        }

        public override void ValidateChanges(ChangeRecorder changes)
        {
            this.Presenter.ReportChanges(changes);

            if (!this.GetRemoteFolder().Equals(this.GetCommand().RemoteFolderPath))
            {
                changes.AddClearOutput(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath,
                    this.GetRemoteFolder());
            }

            // SequenceEqual is order-sensitive, so a command holding [A, B] against a selection of
            // [B, A] is recorded as a change.
            if (!this.GetCommand().Columns.SequenceEqual(this.GetDefinedInputColumnSelections()))
            {
                changes.AddClearOutput(this.GetCommand(), "Columns", this.GetCommand().Columns,
                    this.GetDefinedInputColumnSelections());
            }
        }

        public override void ApplyChanges()
        {
            // Presenter fields are applied before the path and the columns, and Columns receives a
            // collection newly built from the current check state.
            this.Presenter.ApplyChanges();
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolder();
            this.GetCommand().Columns = this.GetDefinedInputColumnSelections();
        }

        public override bool IsValid()
        {
            if (!this.Presenter.IsValid())
            {
                return false;
            }

            if (!this.PathEditor.Validate("Grid 4 Columns", null))
            {
                return false;
            }

            if (!this.ColumnSelector.Validate("List of Columns"))
            {
                return false;
            }

            return true;
        }

        public override void Dispose()
        {
            this.Presenter.Dispose();
        }

        private void StackPanel_CustomTextChanged(object sender, EventArgs e)
        {
            this.SetRemoteFolderPathSample();
        }

        private void SetRemoteFolderPathSample()
        {
            // Runs on every text change, so the text box state follows whether the presenter
            // reports itself complete.
            this.PathEditor.SetTextBoxState(this.Presenter.IsComplete());
        }
        
        private TypifiedText GetRemoteFolder()
        {
            return this.PathEditor.TypifiedText;
        }

        private void SetRemoteFolder(TypifiedText tt)
        {
            this.PathEditor.TypifiedText = tt;
        }

        private FileColumnCollection GetDefinedInputColumnSelections()
        {
            return this.ColumnSelector.FromDescriptions<FileColumn, FileColumnCollection>();
        }
    }
}
