using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
namespace Editors
{
    /// <summary>
    /// A text box for a file or directory path, with a browse button and a button that switches between relative and absolute paths.
    /// </summary>
    internal sealed class FileNameTextBox : TextBox
    {
        private bool useFolderDialog;
        private bool allowWildcards;
        private string filter = string.Empty;
        private string title = "Dialog_FilePathSelector_DefaultFilter";
        private string initialDirectory = "Dialog_FilePathSelector_DefaultPrompt";
        private bool allowCreate = true;
        private bool allowMultiple = true;
        private string defaultPath = string.Empty;
        private bool showBrowseButton = true;
        private readonly ImageSource absolutePathImage = ImageResources.GetImage("Dialog_FilePathSelector_Title");
        private readonly ImageSource relativePathImage = ImageResources.GetImage("image_FilePathSelector_RelativeTitle");
        private string referenceFile = string.Empty;
        /// <summary>
        /// Holds text assigned through SetPathText before the control loads; OnLoaded applies it.
        /// </summary>
        private string pendingText = string.Empty;
        /// <summary>
        /// While true, OnTextChanged skips raising TextChanged but still updates the image.
        /// </summary>
        private bool suppressTextChanged;
        /// <summary>
        /// Initializes a new instance of the <see cref="FileNameTextBox"/> class.
        /// </summary>
        public FileNameTextBox()
        {
            // The template must supply the browse button, relative button and image that are
            // looked up by name below; a missing part is skipped, not reported.
            this.Template = (ControlTemplate)this.FindResource("dJpb8OvS4VLuTZPHcA");
            this.Loaded += this.OnLoaded;
        }
        /// <summary>
        /// Gets or sets the filter passed to the browser.
        /// </summary>
        public string Filter
        {
            get { return this.filter; }
            set { this.filter = value; }
        }
        /// <summary>
        /// Gets or sets the title passed to the browser.
        /// </summary>
        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }
        /// <summary>
        /// Gets or sets whether the browser selects directories instead of files.
        /// </summary>
        public bool UseFolderDialog
        {
            get { return this.useFolderDialog; }
            set { this.useFolderDialog = value; }
        }
        /// <summary>
        /// Gets or sets the initial directory passed to the browser.
        /// </summary>
        public string InitialDirectory
        {
            get { return this.initialDirectory; }
            set { this.initialDirectory = value; }
        }
        /// <summary>
        /// Gets whether the path may contain the '*' wildcard.
        /// </summary>
        public bool GetAllowWildcards()
        {
            return this.allowWildcards;
        }
        public void SetAllowWildcards(bool allowWildcards)
        {
            this.allowWildcards = allowWildcards;
        }
        /// <summary>
        /// Gets whether the file browser allows creating a file (default true).
        /// </summary>
        public bool GetAllowCreate()
        {
            return this.allowCreate;
        }
        public void SetAllowCreate(bool allowCreate)
        {
            this.allowCreate = allowCreate;
        }
        public bool GetAllowMultiple()
        {
            return this.allowMultiple;
        }
        public void SetAllowMultiple(bool allowMultiple)
        {
            this.allowMultiple = allowMultiple;
        }
        /// <summary>
        /// Gets the path used when the browser is opened while the text is empty.
        /// </summary>
        public string GetDefaultPath()
        {
            return this.defaultPath;
        }
        public void SetDefaultPath(string defaultPath)
        {
            this.defaultPath = defaultPath;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Applies text set before load without raising TextChanged, so handlers do not see the
            // initial value. An empty pending value is skipped and leaves the current text.
            if (!string.IsNullOrEmpty(this.pendingText)) {
                this.suppressTextChanged = true;
                this.Text = this.pendingText;
                this.suppressTextChanged = false;
                this.pendingText = string.Empty;
            }
        }
        /// <summary>
        /// Hooks up the browse and relative path buttons of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var browseButton = this.GetTemplateChild("ZhpHQEAGFeyWAnyk") as Border;
            if (browseButton != null) {
                browseButton.MouseLeftButtonUp += (object sender, MouseButtonEventArgs e) => {
                    this.Browse();
                };
                browseButton.ToolTip = "Dialog_FilePathSelector_BrowseTooltip";
            }
            var relativeButton = this.GetTemplateChild("GSWaVWMvTECOsLPW") as Border;
            if (relativeButton != null) {
                relativeButton.MouseLeftButtonUp += this.OnRelativeButtonClick;
                relativeButton.ToolTip = "Dialog_FilePathSelector_RelativeTooltip";
            }
            // Runs after the parts are hooked up so the image matches the current text and
            // reference file.
            this.UpdateRelativeImage();
            base.OnApplyTemplate();
        }
        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.KeyDown"/> event occurs.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 opens the browser; Return raises PathChanged without changing the text. Both keys
            // still reach base.OnKeyDown.
            if (e.Key == Key.F4) {
                this.Browse();
            } else if (e.Key == Key.Return) {
                this.OnPathChanged(EventArgs.Empty);
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Called when the <see cref="E:System.Windows.Controls.Primitives.TextBoxBase.TextChanged"/> event occurs.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Runs before the suppression check so the image also follows text applied from
            // pendingText.
            this.UpdateRelativeImage();
            if (!this.suppressTextChanged) {
                base.OnTextChanged(e);
            }
        }
        /// <summary>
        /// Presents the browser; if a path is selected, sets it as the text and raises PathChanged.
        /// </summary>
        public void Browse()
        {
            // Whitespace-only text counts as empty and falls back to the default path.
            var path = string.IsNullOrEmpty(this.GetTrimmedText()) ? this.GetDefaultPath() : this.GetTrimmedText();
            // ShowBrowseButton is passed as convertToRelative, so relative conversion in the
            // dialog follows that property.
            var selectedPath = FileNameTextBox.ShowPathDialog(UseFolderDialog, ShowBrowseButton, this.GetReferenceFile(), Filter, Title, path, GetAllowCreate(), GetAllowMultiple(), InitialDirectory, Window.GetWindow(this));
            // A cancelled browse returns null or empty; the text stays and PathChanged is not
            // raised.
            if (!string.IsNullOrEmpty(selectedPath)) {
                this.SetPathText(selectedPath);
                this.OnPathChanged(EventArgs.Empty);
            }
        }
        private void ToggleRelativePath()
        {
            // Checks run in this order: empty text does nothing; a missing reference file shows an
            // error; a UNC path on either side does nothing; invalid characters show an error; a
            // leading '~' does nothing.
            if (string.IsNullOrEmpty(this.GetTrimmedText()))
                return;
            if (string.IsNullOrEmpty(this.GetReferenceFile())) {
                DialogHelper.ShowError("CommandPackageEditor_EnabledIf_RelativeToBasePath_BasePathEmpty", this);
                return;
            }
            if (FileSystemUtil.PathIsUNC(this.GetTrimmedText()) || FileSystemUtil.PathIsUNC(this.GetReferenceFile())) return;
            if (!FileNameTextBox.IsValidPath(this.GetTrimmedText(), this.GetAllowWildcards())) {
                DialogHelper.ShowError("CommandPackageEditor_ValidationError_FilePathInvalidCharacters", this);
                return;
            }
            if (this.GetTrimmedText().StartsWith("~")) return;
            try {
                // A rooted path becomes relative to the reference file; any other path is resolved
                // against the reference file's directory.
                if (Path.IsPathRooted(this.GetTrimmedText())) {
                    this.SetPathText(PathResolver.ConvertToRelative(this.GetTrimmedText(), this.GetReferenceFile()));
                } else {
                    // Example: reference C:\data\model.mdl and text ..\in\my file.csv combine to
                    // C:\data\..\in\my file.csv; the Uri collapses the '..' and escapes the space
                    // in AbsolutePath (C:/in/my%20file.csv), and unescaping plus the slash swap
                    // give C:\in\my file.csv.
                    var uri = new Uri(Path.Combine(Path.GetDirectoryName(this.GetReferenceFile()), this.GetTrimmedText()));
                    var path = Uri.UnescapeDataString(uri.AbsolutePath);
                    this.SetPathText(path.Replace('/', '\\'));
                }
            } catch (UriFormatException) {
                DialogHelper.ShowError("Dialog_FilePathSelector_ConvertUnsuccessful", this);
            } catch (Exception ex) {
                DialogHelper.ShowError(ex.Message, this);
            }
        }
        /// <summary>
        /// Get the base path used when relative paths are attempted to be converted.
        /// </summary>
        public string GetReferenceFile()
        {
            return this.referenceFile;
        }
        /// <summary>
        /// Set the base path used when relative paths are attempted to be converted.
        /// </summary>
        public void SetReferenceFile(string referenceFile)
        {
            this.referenceFile = referenceFile;
            // The image depends on whether a reference file is set, so it is refreshed here.
            this.UpdateRelativeImage();
        }
        /// <summary>
        /// Get the contents of the Text portion of this control.
        /// </summary>
        public string GetTrimmedText()
        {
            return this.Text.Trim();
        }
        /// <summary>
        /// Set the contents of the Text portion of this control.
        /// </summary>
        public void SetPathText(string text)
        {
            // Before load, the text is held in pendingText and later applied without TextChanged;
            // after load it is set directly and TextChanged is raised as usual. A second call
            // before load replaces the pending value.
            if (this.IsLoaded) {
                this.Text = text;
            } else {
                this.pendingText = text;
            }
        }
        /// <summary>
        /// When true, relative to button is visible; otherwise hidden.
        /// </summary>
        public bool ShowBrowseButton
        {
            // Shows or hides the relative-path button part; Browse also passes this value as
            // convertToRelative.
            get { return this.showBrowseButton; }
            set {
                this.showBrowseButton = value;
                this.UpdateRelativeButtonVisibility();
            }
        }
        private void UpdateRelativeImage()
        {
            // The relative-path image appears only when a reference file is set and the text is a
            // non-empty, valid, non-rooted path; otherwise the absolute-path image is shown.
            var image = string.IsNullOrEmpty(this.GetReferenceFile()) || string.IsNullOrEmpty(this.GetTrimmedText()) || !FileNameTextBox.IsValidPath(this.GetTrimmedText(), this.GetAllowWildcards()) || Path.IsPathRooted(this.GetTrimmedText()) ? this.absolutePathImage : this.relativePathImage;
            // Forces the template to be applied so its parts exist even when this runs before the
            // control is displayed, for example from SetReferenceFile.
            this.ApplyTemplate();
            var imageControl = this.GetTemplateChild("yengvtJyLaKOachX") as Image;
            if (imageControl != null) {
                imageControl.Source = image;
            }
        }
        private void UpdateRelativeButtonVisibility()
        {
            this.ApplyTemplate();
            var relativeButton = this.GetTemplateChild("GSWaVWMvTECOsLPW") as Border;
            if (relativeButton != null) {
                WpfUtil.SetVisibility(this.ShowBrowseButton, relativeButton);
            }
        }
        /// <summary>
        /// Returns false, after invoking the given action, focusing the control and showing a message, if the text is required but empty or contains invalid characters; otherwise true.
        /// </summary>
        public bool ValidateRequired(bool required, Action onInvalid)
        {
            // When not required, empty text passes, since it contains no invalid characters.
            if (required && string.IsNullOrEmpty(this.GetTrimmedText())) {
                // onInvalid runs before the control is focused and the message is shown.
                if (onInvalid != null) {
                    onInvalid();
                }
                this.Focus();
                DialogHelper.ShowError("DataDriver_MissingRequiredFilePath", this);
                return false;
            }
            if (!FileNameTextBox.IsValidPath(this.GetTrimmedText(), this.GetAllowWildcards())) {
                if (onInvalid != null) {
                    onInvalid();
                }
                this.Focus();
                DialogHelper.ShowError("Dialog_FilePathSelector_InvalidCharacters", this);
                return false;
            }
            return true;
        }
        public event System.EventHandler PathChanged;
        /// <summary>
        /// Raises the <see cref="PathChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected void OnPathChanged(System.EventArgs e)
        {
            this.PathChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Presents a browser, allowing the user to select a file or a directory.
        /// </summary>
        /// <param name="useFolderDialog">When true, select directories; otherwise, select files.</param>
        /// <param name="convertToRelative">When true, a relative path is resolved against the reference file before browsing, and the selected path is converted back to a relative one.</param>
        /// <param name="referenceFile">The file whose directory is the base of relative paths.</param>
        /// <param name="filter">The filter passed to the browser.</param>
        /// <param name="title">The title passed to the browser.</param>
        /// <param name="path">The path selected when the browser opens.</param>
        /// <param name="allowCreate">Passed to the file browser.</param>
        /// <param name="allowMultiple">Passed to the folder browser.</param>
        /// <param name="initialDirectory">The initial directory passed to the browser.</param>
        /// <param name="owner">The owner window for the dialog, or null if the browser has no owner.</param>
        /// <returns>The path selected, or null or empty if nothing was selected.</returns>
        public static string ShowPathDialog(bool useFolderDialog, bool convertToRelative, string referenceFile, string filter, string title, string path, bool allowCreate, bool allowMultiple, string initialDirectory, System.Windows.Window owner)
        {
            #region Convert relative to absolute path if desired.
            // Best effort: only a valid, non-rooted, non-UNC path not starting with '~' is
            // resolved, the same way ToggleRelativePath does; any exception leaves the path as it
            // was for the browser.
            if (convertToRelative && !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(referenceFile)) {
                try {
                    // Perform the conversion if possible; else ignore and will fail on the Browser.
                    if (FileNameTextBox.IsValidPath(path, false) && !Path.IsPathRooted(path) && !FileSystemUtil.PathIsUNC(path) && !FileSystemUtil.PathIsUNC(referenceFile) && !path.StartsWith("~")) {
                        var uri = new Uri(Path.Combine(Path.GetDirectoryName(referenceFile), path));
                        path = Uri.UnescapeDataString(uri.AbsolutePath);
                        path = path.Replace('/', '\\');
                    }
                } catch (Exception) {
                    // Invalid path characters or something else.
                }
            }
            #endregion

            // Show the dialog.
            var selectedPath = useFolderDialog ? DialogService.ShowFolderDialog(initialDirectory, filter, title, path, allowMultiple, owner)
                      : DialogService.ShowFileDialog(initialDirectory, filter, title, path, allowCreate, owner);

            // Convert path back to relative path if appropriate.
            if (!string.IsNullOrEmpty(selectedPath) & convertToRelative)
                selectedPath = PathResolver.ToRelativePath(selectedPath, referenceFile);
            // With convertToRelative set, a non-empty selection has been passed through
            // PathResolver.ToRelativePath; null or empty is returned unchanged.
            return selectedPath;
        }
        /// <summary>
        /// Returns true if the given path value is valid and can be used in a filename; false otherwise. Valid does not mean that the directory and/or file must exist, or that the drive must be present.
        /// </summary>
        public static bool IsValidPath(string path, bool allowWildcards)
        {
            #region Characters like ! @ # $ % ^ &
            // The following characters are NOT considered invalid: , - . _
            bool isValid = path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && path.IndexOf('?') < 0;

            // '?' is always rejected and '*' only when wildcards are not allowed. Example:
            // C:\in\*.csv passes only with allowWildcards, while a?.csv never passes. path must
            // not be null.
            if (isValid && !allowWildcards) isValid = path.IndexOf('*') < 0;

            return isValid;
            #endregion
        }
        /// <summary>
        /// Switches the text between a relative and an absolute path.
        /// </summary>
        private void OnRelativeButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.ToggleRelativePath();
        }
    }
}
