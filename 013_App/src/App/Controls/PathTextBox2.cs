/*
 * Text box for entering a file path that can browse with a file dialog and switch the path between
 * absolute and relative to a base path. Text set before the control is loaded is held back and
 * written on Loaded without base TextChanged handling. Every text or base-path change refreshes an
 * icon that shows whether the path counts as relative. The browse and relative buttons are
 * optional template parts clicked with the left mouse button, and F4 also browses.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Controls
{
    internal sealed class PathTextBox2 : TextBox
    {
        private bool required;
        /// <summary>
        /// Dialog settings handed to ComputeSelectedPath by BrowseForPath; required goes in as its
        /// first argument, so a required path browses with the save dialog.
        /// </summary>
        private string dialogFilter = string.Empty;
        private string dialogTitle = ResourceStrings.aau(-1182740793);
        private string defaultExtension = ResourceStrings.aau(-1182741215);
        private bool allowWildcards;
        /// <summary>
        /// Both default to true; checkExists reaches only the open dialog and restoreDirectory only
        /// the save dialog.
        /// </summary>
        private bool checkExists = true;
        private bool restoreDirectory = true;
        /// <summary>
        /// Used as the dialog's starting value only when the box is empty.
        /// </summary>
        private string fallbackPath = string.Empty;
        private readonly ImageSource absoluteIcon = IconLoader.Load(ResourceStrings.aau(-1182741206));
        private readonly ImageSource relativeIcon = IconLoader.Load(ResourceStrings.aau(-1182741185));
        private Border browseBorder;
        private Border relativeBorder;
        /// <summary>
        /// Relative entries are resolved against this path's directory part, so C:\Proj\main.prj
        /// resolves against C:\Proj while C:\Proj would resolve against C:\.
        /// </summary>
        private string basePath = string.Empty;
        /// <summary>
        /// Holds text set before Loaded; OnLoaded applies it and then clears it.
        /// </summary>
        private string pendingText = string.Empty;
        private bool canMakeRelative = true;
        /// <summary>
        /// True only while OnLoaded writes pendingText, so that write skips the base TextChanged
        /// handling.
        /// </summary>
        private bool suppressTextChanged;

        public PathTextBox2()
        {
            // FindResource throws if the template key cannot be found, so the control cannot be
            // built without that resource.
            this.Template = (ControlTemplate)this.FindResource((object)ResourceStrings.aau(-1182741232));
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        public string DialogFilter
        {
            get => this.dialogFilter;
            set => this.dialogFilter = value;
        }

        public string DialogTitle
        {
            get => this.dialogTitle;
            set => this.dialogTitle = value;
        }

        public bool IsRequired() => this.required;

        public void SetRequired(bool value) => this.required = value;

        public string GetDefaultExtension() => this.defaultExtension;

        public void SetDefaultExtension(string value) => this.defaultExtension = value;

        public bool GetAllowWildcards() => this.allowWildcards;

        public void SetAllowWildcards(bool value) => this.allowWildcards = value;

        public bool IsCheckExists() => this.checkExists;

        public void SetCheckExists(bool value) => this.checkExists = value;

        public bool IsRestoreDirectory() => this.restoreDirectory;

        public void SetRestoreDirectory(bool value) => this.restoreDirectory = value;

        public string GetFallbackPath() => this.fallbackPath;

        public void SetFallbackPath(string value) => this.fallbackPath = value;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.pendingText))
                return;
            // The icon is still refreshed during this write, because OnTextChanged updates it
            // before checking the flag.
            this.suppressTextChanged = true;
            this.Text = this.pendingText;
            this.pendingText = string.Empty;
            this.suppressTextChanged = false;
        }

        public override void OnApplyTemplate()
        {
            // Both buttons are optional; a template without them simply offers no mouse action for
            // browsing or toggling.
            this.browseBorder = this.GetTemplateChild(ResourceStrings.aau(-1182741143)) as Border;
            if (this.browseBorder != null)
            {
                this.browseBorder.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnBrowseBorderClick);
                this.browseBorder.ToolTip = (object)ResourceStrings.aau(-1182741184);
            }
            this.relativeBorder = this.GetTemplateChild(ResourceStrings.aau(-1182741153)) as Border;
            if (this.relativeBorder != null)
            {
                this.relativeBorder.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnRelativeBorderClick);
                this.relativeBorder.ToolTip = (object)ResourceStrings.aau(-1182741066);
            }
            // Run here because the icon part exists only once the template has been applied.
            this.UpdatePathIcon();
            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 browses unless the box is read-only, and Enter raises PathChanged; in both cases
            // the key still reaches base handling.
            if (e.Key == Key.F4 && !IsReadOnly)
                this.BrowseForPath();
            else if (e.Key == Key.Enter)
                this.OnPathChanged(EventArgs.Empty);
            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            this.UpdatePathIcon();
            // Suppressed changes still refresh the icon; only the base handling, which raises
            // TextChanged, is skipped.
            if (this.suppressTextChanged)
                return;
            base.OnTextChanged(e);
        }

        public void BrowseForPath()
        {
            // An empty box starts the dialog at the fallback path instead.
            string text = string.IsNullOrEmpty(this.GetPathText()) ? this.GetFallbackPath() : this.GetPathText();
            string folder = PathTextBox2.ComputeSelectedPath(this.IsRequired(), this.CanMakeRelative, this.GetBasePath(), this.DialogFilter, this.DialogTitle, text, this.IsCheckExists(), this.IsRestoreDirectory(), this.GetDefaultExtension(), Window.GetWindow(this));
            // An empty result, such as a cancelled dialog, leaves the text unchanged and raises no
            // event.
            if (string.IsNullOrEmpty(folder))
                return;
            this.SetPathText(folder);
            this.OnPathChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A rooted path becomes relative to the base path, and a relative path is resolved to an
        /// absolute one. Each refused case shows an error and leaves the text as it is, and no
        /// toggle raises PathChanged.
        /// </summary>
        private void TogglePathRelative()
        {
            if (string.IsNullOrEmpty(this.GetPathText()))
                return;
            if (string.IsNullOrEmpty(this.GetBasePath()))
            {
                MessageDialogs.ShowError(ResourceStrings.aau(-1182741094), (DependencyObject)this);
            }
            else if (FileSystemUtil.PathIsUNC(this.GetPathText()) || FileSystemUtil.PathIsUNC(this.GetBasePath()))
            {
                MessageDialogs.ShowError(ResourceStrings.aau(-1182741456), (DependencyObject)this);
            }
            else if (!PathTextBox2.IsValidPathText(this.GetPathText(), this.GetAllowWildcards()))
            {
                MessageDialogs.ShowError(ResourceStrings.aau(-1182741399), (DependencyObject)this);
            }
            else if (this.GetPathText().StartsWith(ResourceStrings.aau(-1182741420)))
            {
            }
            else
            {
                // Reached only for text that is valid, not UNC and does not begin with the prefix
                // tested above; text with that prefix is left unchanged and no message is shown.
                try
                {
                    if (System.IO.Path.IsPathRooted(this.GetPathText()))
                    {
                        // Both paths must be on the same drive, compared without case: C:\a and
                        // c:\b pass, while C:\a and D:\b are refused because no relative path
                        // joins two drives.
                        string drivePath1 = FileSystemUtil.GetDrivePath(this.GetBasePath());
                        string drivePath2 = FileSystemUtil.GetDrivePath(this.GetPathText());
                        if (!StringUtil.AreStringsEqualCaseInsensitive(drivePath1, drivePath2))
                        {
                            MessageDialogs.ShowError(ResourceStrings.aau(-1182741409), (DependencyObject)this);
                            return;
                        }
                        this.SetPathText(Morph.RelativePathHelper.GetRelativePath(this.GetPathText(), this.GetBasePath()));
                    }
                    else
                    {
                        // With base C:\Proj\main.prj and text ..\lib\a.txt, the URI path becomes
                        // C:/lib/a.txt with the .. collapsed; unescaping turns %20 back into
                        // spaces, and the slashes are then flipped to backslashes.
                        Uri uri = new Uri(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.GetBasePath()), this.GetPathText()));
                        string str = Uri.UnescapeDataString(uri.AbsolutePath);
                        this.SetPathText(str.Replace('/', '\\'));
                    }
                }
                catch (UriFormatException)
                {
                    // A malformed URI gets its own message; any other failure shows the
                    // exception's own message.
                    MessageDialogs.ShowError(ResourceStrings.aau(-1182741307), (DependencyObject)this);
                }
                catch (Exception ex)
                {
                    MessageDialogs.ShowError(ex.Message, this);
                }
            }
        }

        public string GetBasePath() => this.basePath;

        public void SetBasePath(string value)
        {
            this.basePath = value;
            // Changing the base path alone can flip the icon between relative and absolute.
            this.UpdatePathIcon();
        }

        /// <summary>
        /// Trimmed, so surrounding spaces never count toward emptiness or validity.
        /// </summary>
        public string GetPathText() => this.Text.Trim();

        public void SetPathText(string value)
        {
            // Before Loaded the value is parked in pendingText, so GetPathText keeps returning the
            // old text until Loaded.
            if (this.IsLoaded)
                this.Text = value;
            else
                this.pendingText = value;
        }

        public bool CanMakeRelative
        {
            get => this.canMakeRelative;
            set
            {
                this.canMakeRelative = value;
                this.UpdateRelativeButtonVisibility();
            }
        }

        private void UpdatePathIcon()
        {
            // The relative icon shows only when base path and text are both non-empty and the text
            // is valid and not rooted: with a base set, data\a.txt shows relative, while C:\a.txt
            // or an empty base shows absolute.
            ImageSource imageSource = string.IsNullOrEmpty(this.GetBasePath()) || string.IsNullOrEmpty(this.GetPathText()) || !PathTextBox2.IsValidPathText(this.GetPathText(), this.GetAllowWildcards()) || System.IO.Path.IsPathRooted(this.GetPathText()) ? this.absoluteIcon : this.relativeIcon;
            // ApplyTemplate makes the icon part available even before the first layout pass.
            this.ApplyTemplate();
            if (!(this.GetTemplateChild(ResourceStrings.aau(-1182741707)) is Image template))
                return;
            template.Source = imageSource;
        }

        private void UpdateRelativeButtonVisibility()
        {
            this.ApplyTemplate();
            if (this.relativeBorder == null)
                return;
            // Shown only when relative conversion is allowed and the box is editable, the same
            // rule that SetReadOnly applies.
            WpfUtil.SetVisibility(this.CanMakeRelative && !this.IsReadOnly, this.relativeBorder);
        }

        public bool CheckRequiredPath(bool validate, Action focus)
        {
            // With validate false an empty path passes, because IsValidPathText accepts the empty
            // string.
            if (validate && string.IsNullOrEmpty(this.GetPathText()))
            {
                // In both failures the caller's focus action runs first, then the box takes focus,
                // then the error is shown.
                if (focus != null)
                    focus();
                this.Focus();
                MessageDialogs.ShowError(ResourceStrings.aau(-1182741740), (DependencyObject)this);
                return false;
            }
            // Validity does not depend on whether the path exists; '*' passes only when wildcards
            // are allowed.
            if (PathTextBox2.IsValidPathText(this.GetPathText(), this.GetAllowWildcards()))
                return true;
            if (focus != null)
                focus();
            this.Focus();
            MessageDialogs.ShowError(ResourceStrings.aau(-1182741648), (DependencyObject)this);
            return false;
        }

        public bool GetReadOnly() => this.IsReadOnly;

        public void SetReadOnly(bool value)
        {
            this.IsReadOnly = value;
            this.ApplyTemplate();
            // Read-only hides the browse button, and the relative button also needs
            // CanMakeRelative to be shown.
            if (this.browseBorder != null)
                WpfUtil.SetVisibility(!value, this.browseBorder);
            if (this.relativeBorder == null)
                return;
            WpfUtil.SetVisibility(!value && this.canMakeRelative, this.relativeBorder);
        }

        public void SetBorderBackground(Brush value)
        {
            this.ApplyTemplate();
            // Does nothing when the template lacks the named border.
            if (!(this.GetTemplateChild(ResourceStrings.aau(-1182742846)) is System.Windows.Controls.Border template))
                return;
            template.Background = value;
        }

        public event EventHandler PathChanged;

        /// <summary>
        /// Raised by Enter and by a completed browse; typing and TogglePathRelative do not raise
        /// it.
        /// </summary>
        protected void OnPathChanged(EventArgs e)
        {
            PathChanged?.Invoke(this, e);
        }

        public static string ComputeSelectedPath(
          bool onlyFolders,
          bool convertToRelativePathIfPossible,
          string currentFolder,
          string startingFolder,
          string startingFile,
          string currentValue,
          bool onlyFiles,
          bool useFileDialog,
          string fileFilter,
          Window owner)
        {
            // A relative current value is made absolute before the dialog is shown, with the same
            // directory resolution as TogglePathRelative, so the dialog receives an absolute path.
            if (convertToRelativePathIfPossible && !string.IsNullOrEmpty(currentValue) && !string.IsNullOrEmpty(currentFolder))
            {
                try
                {
                    // Any exception thrown while resolving is caught below, and the value then
                    // goes to the dialog unchanged.
                    if (PathTextBox2.IsValidPathText(currentValue, false) && !System.IO.Path.IsPathRooted(currentValue) && !FileSystemUtil.PathIsUNC(currentValue) &&
                    !FileSystemUtil.PathIsUNC(currentFolder) && !currentValue.StartsWith(ResourceStrings.aau(-1182741420)))
                    {
                        Uri uri = new Uri(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(currentFolder), currentValue));
                        currentValue = Uri.UnescapeDataString(uri.AbsolutePath);
                        currentValue = currentValue.Replace('/', '\\');
                    }
                }
                catch (Exception)
                {
                }
            }
            // onlyFolders chooses between the two pickers; the arguments after it are passed in
            // order under different names: by BrowseForPath, fileFilter is the default extension,
            // startingFolder the filter, startingFile the title, onlyFiles the check that the file
            // exists and useFileDialog the overwrite prompt.
            string newPath = onlyFolders ? Morph.FileDialogHelper.ShowSaveFileDialog(startingFile, fileFilter, startingFolder, currentValue, useFileDialog, owner) : Morph.FileDialogHelper.ShowOpenFileDialog(startingFile, fileFilter, startingFolder, currentValue, onlyFiles, owner);
            // Only a non-empty result goes through the relative conversion, with currentFolder as
            // its directory argument.
            if (!string.IsNullOrEmpty(newPath) & convertToRelativePathIfPossible)
                newPath = Morph.RelativePathHelper.ConvertToRelativePathIfInProjectDirectory(newPath, currentFolder);
            return newPath;
        }

        public static bool IsValidPathText(string value, bool allowAsterisk)
        {
            // Rejects the platform's invalid path characters and '?', and rejects '*' unless
            // allowAsterisk is true, so data\*.txt passes only when wildcards are allowed.
            bool flag1 = value.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0 && value.IndexOf('?') < 0;
            if (flag1 && !allowAsterisk)
                flag1 = value.IndexOf('*') < 0;
            return flag1;
        }

        private void OnBrowseBorderClick(object sender, MouseButtonEventArgs e) => this.BrowseForPath();

        private void OnRelativeBorderClick(object sender, MouseButtonEventArgs e) => this.TogglePathRelative();
    }
}
