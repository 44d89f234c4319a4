#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

#endregion

namespace Editors
{
    /// <summary>
    ///   Path control for selecting and validating the path to a file.
    /// </summary>
    internal sealed class PathTextBox : TextBox
    {
        #region Fields

        private string _filter;
        private string _dialogFilter;
        private bool _saveMode;
        private string _dialogTitle;
        private Project _project;
        private bool _showBrowseButton = true;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="T:PathTextBox" /> class.
        /// </summary>
        public PathTextBox()
        {
            // FindResource throws if the template resource is not reachable from this control, so
            // the box can only be built where that resource is in scope.
            Template = (ControlTemplate)FindResource("TextBoxPathValidationTemplate");
            DialogFilter = "All Files|*.*";
            SaveMode = false;
            DialogTitle = "Select a File";
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets the value passed to the file dialog after its title.
        /// </summary>
        public string Filter
        {
            // Passed to the file dialogs alongside DialogFilter; this class does not otherwise
            // read it.
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        ///   Gets or sets the filter (used in file dialog).
        /// </summary>
        /// <value>The filter.</value>
        public string DialogFilter
        {
            get { return _dialogFilter; }
            set { _dialogFilter = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether this instance represents a file path to save rather than open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance represents a file path to save; otherwise, <c>false</c>.
        /// </value>
        public bool SaveMode
        {
            get { return _saveMode; }
            set { _saveMode = value; }
        }

        /// <summary>
        ///   Gets or sets the title used in title bar for file dialog.
        /// </summary>
        /// <value>The title.</value>
        public string DialogTitle
        {
            get { return _dialogTitle; }
            set { _dialogTitle = value; }
        }

        public bool ShowBrowseButton
        {
            get { return _showBrowseButton; }
            set
            {
                _showBrowseButton = value;
                // The flag toggles the relative-path reset border, not the browse border, despite
                // the property name.
                SetShowPath();
            }
        }

        #endregion

        #region Event handling

        public event EventHandler PathChanged;

        protected void OnPathChanged(EventArgs e)
        {
            if (PathChanged != null)
            {
                PathChanged(this, e);
            }
        }

        #endregion Event handling

        #region Methods

        /// <summary>
        /// Handlers are attached only when the template actually contains the named parts, so a
        /// template without them still works, just without browse or reset.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Used to override the open file dialog
            Border browseBorder = (Border)GetTemplateChild("PartBrowseBorder");
            if (browseBorder != null)
            {
                browseBorder.MouseLeftButtonUp += BrowseBorder_MouseLeftButtonUp;
                browseBorder.ToolTip = "Show open file dialog";
            }

            Border resetBorder = (Border)GetTemplateChild("PartToRelativePathBorder");
            if (resetBorder != null)
            {
                resetBorder.MouseLeftButtonUp += ResetBorder_MouseLeftButtonUp;
                resetBorder.ToolTip = "Recompute relative path";
            }

            // Called before base.OnApplyTemplate so the relative-path icon reflects the current
            // text and project as soon as the template exists.
            SetRelativeFlag();
            base.OnApplyTemplate();
        }

        /// <summary>
        ///   The derived class can handle keypress events here, but must call this base method to ensure the event is raised.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs" /> instance containing the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 opens the dialog and Return raises PathChanged; the key still goes on to the base
            // handler either way.
            if (e.Key == Key.F4)
            {
                OpenDialog();
            }
            else if (e.Key == Key.Return)
            {
                OnPathChanged(EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Refreshes the relative-path icon on every edit, so typing a rooted path or invalid
            // characters disables it at once.
            SetRelativeFlag();
            base.OnTextChanged(e);
        }

        public Project GetProject()
        {
            return _project;
        }

        /// <summary>
        ///   Sets the project source path.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetProject(Project value)
        {
            _project = value;
            SetRelativeFlag();
        }

        /// <summary>
        ///   Gets the project file path.
        /// </summary>
        /// <returns>The project file path.</returns>
        public string GetProjectPath()
        {
            if (_project == null)
            {
                return string.Empty;
            }
            return _project.FilePath;
        }

        /// <summary>
        ///   Gets the path.
        /// </summary>
        /// <returns>The path.</returns>
        public string GetTrimmedText()
        {
            return Text.Trim();
        }

        /// <summary>
        ///   Sets the path.
        /// </summary>
        /// <param name="value">The path.</param>
        public void SetText(string value)
        {
            Text = value;
        }

        private void SetRelativeFlag()
        {
            // The reset icon shows as enabled only when there is a project, non-empty text, no
            // invalid characters and a path that is not rooted.
            var newImageSource = String.IsNullOrEmpty(GetProjectPath()) || String.IsNullOrEmpty(GetTrimmedText())
                                 || !IsValidPath() || System.IO.Path.IsPathRooted(GetTrimmedText())
                                     ? Morph.Global.GetImageSource("Morph.DataDrivers.Base/ItemEdit/reset-relative-path-disabled.png")
                                     : Morph.Global.GetImageSource("Morph.DataDrivers.Base/ItemEdit/reset-relative-path.png");

            // ApplyTemplate is forced because this can run from SetProject or the text setter
            // before the template is applied, when GetTemplateChild would return null.
            ApplyTemplate();
            var relativeFlag = (Image)GetTemplateChild("PartRelativeFlag");
            if (relativeFlag != null)
            {
                relativeFlag.Source = newImageSource;
            }
        }

        private void SetShowPath()
        {
            ApplyTemplate();
            Border border = (Border)GetTemplateChild("PartToRelativePathBorder");
            if (border != null)
            {
                WpfUtil.SetVisibility(ShowBrowseButton, new UIElement[] { border });
            }
        }

        /// <summary>
        ///   Show the open dialog.
        /// </summary>
        public void OpenDialog()
        {
            string result = null;
            if (SaveMode)
            {
                // Save mode passes no initial path, while open mode starts the dialog from the
                // current text.
                result = Morph.FileDialogHelper.ShowSaveFileDialog(DialogTitle, Filter, DialogFilter, null, true, null);
            }
            else
            {
                result = Morph.FileDialogHelper.ShowOpenFileDialog(DialogTitle, Filter, DialogFilter, GetTrimmedText(), owner: null);
            }

            // A null result means the dialog was cancelled, so the text stays as it was and
            // PathChanged is not raised.
            if (result != null)
            {
                SetText(result);
                OnPathChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        ///   Determines whether the path is valid (doesn't contain invalid chars).
        /// </summary>
        /// <returns>
        ///   <c>true</c> if is the path is valid;otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidPath()
        {
            return GetTrimmedText().IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>
        ///   Sets the path to relative (if it can be made relative).
        /// </summary>
        private void ResetRelativePath()
        {
            // Empty text, UNC paths and text starting with "@" are left untouched without a
            // message; a missing project or invalid characters show an error instead.
            if (string.IsNullOrEmpty(GetTrimmedText()))
            {
                return;
            }

            if (string.IsNullOrEmpty(GetProjectPath()))
            {
                Morph.Wpf.Common.Utils.MessageBoxUtil.ErrorMessageBox("Project source is not set", null);
                return;
            }

            if (FileSystemUtil.PathIsUNC(GetTrimmedText()) || FileSystemUtil.PathIsUNC(GetProjectPath()))
            {
                return;
            }

            if (!IsValidPath())
            {
                Morph.Wpf.Common.Utils.MessageBoxUtil.ErrorMessageBox("Path contains invalid chars", null);
                return;
            }

            if (GetTrimmedText().StartsWith("@"))
            {
                return;
            }

            try
            {
                // A rooted path is made relative to the project file, and a relative path is
                // expanded to an absolute one, so the button toggles between the two forms.
                if (System.IO.Path.IsPathRooted(GetTrimmedText()))
                {
                    // A path equal to the project file path, ignoring case, becomes just its file
                    // name, for example C:\p\a.prj becomes a.prj.
                    if (String.Compare(GetTrimmedText(), GetProjectPath(), StringComparison.CurrentCultureIgnoreCase) != 0)
                    {
                        var absolutePath = new Uri(GetTrimmedText());
                        // The project file path itself is used as the base; Uri.MakeRelativeUri
                        // resolves against its folder, so C:\p\a.prj and C:\p\data\x.csv give
                        // data/x.csv.
                        var dir = GetProjectPath() == GetTrimmedText()
                                      ? new Uri(System.IO.Path.GetDirectoryName(GetProjectPath()))
                                      : new Uri(GetProjectPath());
                        var relativeUri = dir.MakeRelativeUri(absolutePath);
                        // MakeRelativeUri escapes characters such as spaces as %20 and uses '/',
                        // so the result is unescaped and then switched back to backslashes.
                        SetText(Uri.UnescapeDataString(relativeUri.ToString()));
                        SetText(GetTrimmedText().Replace('/', '\\'));
                    }
                    else
                    {
                        SetText(System.IO.Path.GetFileName(GetTrimmedText()));
                    }
                }
                else
                {
                    var absoluteUri = new Uri(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetProjectPath()), GetTrimmedText()));
                    // AbsolutePath is escaped, so it is decoded before GetFullPath normalizes
                    // segments such as "..".
                    SetText(System.IO.Path.GetFullPath(Uri.UnescapeDataString(absoluteUri.AbsolutePath)));
                }
            }
            catch (System.UriFormatException)
            {
            }
        }

        /// <summary>
        ///   Validates the specified is not empty.
        /// </summary>
        /// <param name="isNotEmpty">if set to <c>true</c> [is not empty].</param>
        /// <param name="onInvalid">Action invoked before the error is shown.</param>
        /// <returns>
        ///   <c>true</c> if valid; otherwise <c>false</c>.
        /// </returns>
        public bool Validate(bool isNotEmpty, Action onInvalid)
        {
            // onInvalid runs before focus moves and the message box is shown, so a caller can
            // first bring the control into view.
            if (isNotEmpty && string.IsNullOrEmpty(GetTrimmedText()))
            {
                if (onInvalid != null)
                {
                    onInvalid();
                }
                Focus();
                Morph.Wpf.Common.Utils.MessageBoxUtil.ErrorMessageBox("Path must have a value", null);
                return false;
            }

            if (!IsValidPath())
            {
                if (onInvalid != null)
                {
                    onInvalid();
                }
                Focus();
                Morph.Wpf.Common.Utils.MessageBoxUtil.ErrorMessageBox("Path contains invalid characters", null);
                return false;
            }

            return true;
        }

        private void BrowseBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenDialog();
        }

        private void ResetBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ResetRelativePath();
        }

        #endregion Methods
    }
}
