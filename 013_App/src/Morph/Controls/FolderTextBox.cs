using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
    /// <summary>
    /// <see cref="TextBox"/> that can be used to select a folder path.
    /// </summary>
    internal class FolderTextBox : TextBox
    {
        /// <summary>
        /// The default prompt text displayed in the folder browse dialog.
        /// </summary>
        public const string DefaultDialogPrompt = "Select a folder:";

        /// <summary>
        /// The prompt text displayed in the folder browse dialog.
        /// </summary>
        public string DialogPrompt { get; set; } = DefaultDialogPrompt;

        /// <summary>
        /// The path of the project file for the current project if any; this is used to resolve relative
        /// paths using the current project file directory.
        /// </summary>
        public string ProjectFilePath { get; set; } = string.Empty;

        /// <summary>
        /// Initializes an instance of the <see cref="FolderTextBox"/> class.
        /// </summary>
        public FolderTextBox()
            : base()
        {
            // FindResource throws if the "MorphFileTextBox" template is not reachable from this
            // element or the application resources, so construction fails outright rather than
            // falling back to the default look.
            this.Template = (ControlTemplate)this.FindResource("MorphFileTextBox");
        }

        /// <summary>
        /// Builds the visual tree for the <see cref="FolderTextBox"/> when a new
        /// template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template parts are optional; when a template lacks a part, GetTemplateChild
            // returns null and that feature is simply skipped.
            Border folderBrowserDialogBtn = (Border)GetTemplateChild("PART_ButtonBorder1");
            if (folderBrowserDialogBtn != null)
            {
                // A new handler is attached on every template application, so a template
                // re-applied to the same part would open the dialog more than once per click.
                folderBrowserDialogBtn.MouseLeftButtonUp += (sender, e) => { ShowFolderBrowserDialog(); };
                folderBrowserDialogBtn.ToolTip = "Click to select a folder";
            }

            // We do not use the clear text button for folders...
            Border clearfieldBtn = (Border)GetTemplateChild("PART_ButtonBorder2");
            if (clearfieldBtn != null)
            {
                // The shared template also serves file boxes; for folders only the browse part
                // stays visible.
                WpfUtil.SetVisibility(false, clearfieldBtn);
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Handle <see cref="TextBox"/> <see cref="UIElement.KeyDown"/> event.
        /// </summary>
        /// <param name="e">Event info.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 opens the browser and Return commits typed text; both still reach the base
            // handler, so neither key is marked handled.
            if (e.Key == Key.F4)
            {
                ShowFolderBrowserDialog();
            }
            else if (e.Key == Key.Return)
            {
                // Typing alone never raises FolderPathChanged; only Return or a confirmed dialog
                // selection do.
                OnFolderPathChanged(EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Show the folder browser dialog to select a folder.
        /// </summary>
        public void ShowFolderBrowserDialog()
        {
            try
            {
                // FolderPath is already trimmed, so leading or trailing spaces never reach the
                // path checks.
                string selectedFolderPath = this.FolderPath;
                
                // If the currently selected folder is a relative path, then use the project
                // file directory, if any, to browse for the selected folder.
                // The Uri class is leveraged to resolve .. and . tokens.
                if (!string.IsNullOrEmpty(this.ProjectFilePath) &&
                    IsFolderPathValid(selectedFolderPath) &&
                    !Path.IsPathRooted(selectedFolderPath) &&
                    !FileSystemUtil.PathIsUNC(selectedFolderPath) &&
                    !FileSystemUtil.PathIsUNC(this.ProjectFilePath) &&
                    !selectedFolderPath.StartsWith("//")
                )
                {
                    // Path.GetInvalidPathChars is checked first because Path.Combine throws on
                    // those characters. Example: project "C:\P\a.proj" with "..\out" combines to
                    // "C:\P\..\out", which Uri normalizes to "C:/out".
                    Uri uri = new Uri(Path.Combine(Path.GetDirectoryName(this.ProjectFilePath), selectedFolderPath), UriKind.Absolute);
                    // AbsolutePath is percent-escaped, so a space would appear as "%20" without
                    // this unescape.
                    selectedFolderPath = Uri.UnescapeDataString(uri.AbsolutePath);
                    // Finally, flip the forward slashes back to windows path separators.
                    selectedFolderPath = selectedFolderPath.Replace("/", "\\");
                }

                // The resolved absolute path only seeds the dialog; the text box keeps its
                // relative text unless the user confirms a choice.
                // The built folder dialog always offers a new folder, so the new-folder flag this call
                // passed has no counterpart; the dialog is owned by this box's window.
                string filePath = FileDialogHelper.ShowFolderBrowserDialog(
                    this.DialogPrompt, selectedFolderPath, Window.GetWindow(this)
                );
                // A null result means the dialog was cancelled, so the text is left unchanged and
                // no change event is raised.
                if (filePath != null)
                {
                    this.FolderPath = filePath;
                    OnFolderPathChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed Uri or dialog error, is reported to the user
                // instead of propagating out of a UI event handler.
                MessageBoxHelper.ErrorMessageBox("An error has occured:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// The folder path entered or selected through the folder browser dialog.
        /// </summary>
        public string FolderPath
        {
            get
            {
                // Trimmed so that a value of only spaces counts as empty in Validate.
                return this.Text.Trim();
            }
            set
            {
                this.Text = value;
            }
        }

        /// <summary>
        /// Return <c>true</c> if <paramref name="path"/> is a valid full or relative folder path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns><c>True</c> if you should consider the path is a valid path name.</returns>
        private bool IsFolderPathValid(string path)
        {
            // Check for illegal path characters...
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Validate the <see cref="FolderTextBox"/> field value.
        /// </summary>
        /// <param name="isRequired">If <paramref name="isRequired"/> then the value cannot be empty.</param>
        /// <param name="beforeMessageCallback">Optional callback made before message is shown.</param>
        /// <returns><c>True</c> value is valid; otherwise false.</returns>
        public bool Validate(bool isRequired = true, Action beforeMessageCallback = null)
        {
            // An empty value passes when isRequired is false; it then only has to contain no
            // invalid path characters, which an empty string never does.
            if (isRequired && string.IsNullOrEmpty(this.FolderPath))
            {
                if (beforeMessageCallback != null)
                {
                    // The callback runs before focus moves and the message box shows, letting the
                    // caller reveal the field first, for example by switching to its page.
                    beforeMessageCallback();
                }

                this.Focus();
                MessageBoxHelper.ErrorMessageBox("Please select a folder.");
                
                return false;
            }

            if (!IsFolderPathValid(this.FolderPath))
            {
                if (beforeMessageCallback != null)
                {
                    beforeMessageCallback();
                }

                this.Focus();
                MessageBoxHelper.ErrorMessageBox("Please enter a valid folder path.");
                return false;
            }

            return true;
        }

        public event EventHandler FolderPathChanged;

        protected virtual void OnFolderPathChanged(EventArgs e)
        {
            // Raised with this control as sender, not the inner TextBox.
            FolderPathChanged?.Invoke(this, e);
        }
    }
}
