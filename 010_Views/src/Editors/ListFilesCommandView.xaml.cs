using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;
using System.Linq;

namespace Editors {
    /// <summary>
    /// View for the list files command.
    /// </summary>
    internal sealed partial class ListFilesCommandView : EditorPageBase {
        private TypifiedTextSettings expressionSettings;

        public ListFilesCommandView() {
            InitializeComponent();

            PathEditor.ApplyStyle_Default();
            // The callback builds the token text for a column name; it returns empty text until
            // LoadState provides settings.
            PathEditor.SetExpressionCtx(AppContext.GetIcon("Text"), "File Column", this.GetExpressionStringForTextBox);
        }

        /// <summary>
        /// The command being edited.
        /// </summary>
        public MorphServerCommandListFiles GetCommand() {
            return (MorphServerCommandListFiles)this.GetCommandObject();
        }

        /// <summary>
        /// Logs the differences between the UI and the command's properties.
        /// </summary>
        public override void CollectChanges(ChangeLog logger) {
            // GetFolderPath must not be null here, because Equals is called on it.
            if (this.GetFolderPath().Equals(this.GetCommand().FolderPath) == false) {
                logger.LogPropertyChange(this.GetCommand(), "FolderPath",
                    this.GetCommand().FolderPath, this.GetFolderPath());
            }
            // Columns are compared element by element in order, so reordering them alone counts as
            // a change.
            if (this.GetCommand().Columns.SequenceEqual(this.GetColumns()) == false) {
                logger.LogPropertyChange(this.GetCommand(), "Columns",
                    this.GetCommand().Columns, this.GetColumns());
            }
        }

        /// <summary>
        /// Updates properties from the UI into the command's properties.
        /// </summary>
        public override void ApplyChanges() {
            this.GetCommand().FolderPath = this.GetFolderPath();
            this.GetCommand().Columns = this.GetColumns();
        }

        /// <summary>
        /// Validates that all required values have been entered by the user.
        /// </summary>
        public override bool ValidateInput() {
            // Only the column selection is checked; an empty folder path still passes validation.
            if (!this.ColumnSelector.ValidateSelection(Constants.ArrowText)) {
                return false;
            }

            return true;
        }

        public override bool SupportsEditing {
            get {
                return true;
            }
        }

        /// <summary>
        /// Sets up the expression settings used to create the column token.
        /// </summary>
        public override void LoadState(EditStateInfo state) {
            // Expressions are enabled only with an application context, and otherwise the settings
            // are cleared so no column tokens are produced.
            if (state.HasApplication()) {
                this.expressionSettings = new TypifiedTextSettings(state.GetSourceFileNameGroup(), state.GetTokens(), state.GetConnectionStrings(), false, null);
                this.PathEditor.SetExpressionEnabled(true);
            } else {
                this.expressionSettings = null;
                this.PathEditor.SetExpressionEnabled(false);
            }
        }

        /// <summary>
        /// Returns the file column token text for the given column name.
        /// </summary>
        private string GetExpressionStringForTextBox(string name) {
            if (this.expressionSettings != null) {
                return FilePicker.InsertFileColumnTokenString(this.expressionSettings, name, null, null, null, false, false, false, string.Empty, null);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the Folder Path from the TypifiedText.
        /// </summary>
        private TypifiedText GetFolderPath() {
            return this.PathEditor.TypifiedText;
        }

        /// <summary>
        /// Sets the Folder Path into the TypifiedText.
        /// </summary>
        private void SetFolderPath(TypifiedText typifiedText) {
            this.PathEditor.TypifiedText = typifiedText;
        }
    }
}
