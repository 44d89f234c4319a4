/*
 * Text box for a file path, with template buttons that open a file dialog and switch the path
 * between absolute and relative to ProjectFilePath, plus an icon showing which form the text is
 * in. A value assigned through FileName before the control is loaded is held back and written on
 * Loaded with text-changed handling suppressed. The icon is recomputed whenever the text or the
 * project path changes. FileNameChanged is raised only after a dialog selection or on F9, not
 * while typing. The static ShowFileDialog and IsFileNameValid hold the dialog and validation logic
 * and work without an instance.
 */
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Morph.Controls
{
    internal class FileTextBox : TextBox
    {
        private readonly ImageSource _absolutePathImage = ResourceHelper.GetImageSource("AbsolutePath");
        private readonly ImageSource _relativePathImage = ResourceHelper.GetImageSource("RelativePath");
        private string _projectFilePath = string.Empty;
        private string _text = string.Empty;
        private bool _showAbsoluteRelativeButton = true;
        private Border _buttonBorder1;
        private Border _buttonBorder2;
        /// <summary>
        /// This is true only while control_Loaded writes the pending text, so OnTextChanged skips
        /// base.OnTextChanged and TextChanged handlers do not fire for that write.
        /// </summary>
        private bool _suppressTextChanged;

        public bool UseSaveDialog { get; set; }

        /// <summary>
        /// When true, '*' is accepted in file names; '?' is rejected either way.
        /// </summary>
        public bool AllowAsteriskWildcards { get; set; }

        public string DefaultExt { get; set; } = string.Empty;

        public string Filter { get; set; } = "All files (*.*)|*.*";

        public string DialogTitle { get; set; } = "Open";

        public bool CheckFileExists { get; set; } = true;

        public bool OverwritePrompt { get; set; } = true;

        /// <summary>
        /// This is the dialog's starting path only while FileName is empty.
        /// </summary>
        public string DefaultInitialPath { get; set; } = string.Empty;

        public FileTextBox()
        {
            Template = (ControlTemplate)FindResource("MorphFileTextBox");

            Loaded += control_Loaded;
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty pending value is not written, so setting FileName to empty before loading
            // leaves Text as it is.
            if (!string.IsNullOrEmpty(_text))
            {
                _suppressTextChanged = true;
                Text = _text;
                _suppressTextChanged = false;
                _text = string.Empty;
            }
        }

        public override void OnApplyTemplate()
        {
            _buttonBorder1 = (Border)GetTemplateChild("PART_ButtonBorder1");

            if (_buttonBorder1 != null)
            {
                // Clicking the first border opens the dialog, and clicking the second switches the
                // path between absolute and relative.
                _buttonBorder1.MouseLeftButtonUp += (sender, e) => ShowFileDialog();

                _buttonBorder1.ToolTip = "Click to select a file";
            }

            _buttonBorder2 = (Border)GetTemplateChild("PART_ButtonBorder2");

            if (_buttonBorder2 != null)
            {
                _buttonBorder2.MouseLeftButtonUp += (sender, e) => MakeAbsoluteOrRelativePath();

                _buttonBorder2.ToolTip = "Toggle absolute/relative path";
            }

            // The icon is refreshed here because the template's image part now exists.
            SetAbsoluteRelativePathImage();

            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4
            if (e.Key == Key.F4 && !IsReadOnly)
            {
                // F4 does not open the dialog in a read-only box, just as the browse border is
                // hidden then.
                ShowFileDialog();
            }
            // F9
            else if (e.Key == Key.F9)
            {
                // F9 raises FileNameChanged for the current text without changing it.
                OnFileNameChanged(EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The icon follows every text change, including the suppressed write made on Loaded.
            SetAbsoluteRelativePathImage();

            if (!_suppressTextChanged)
            {
                base.OnTextChanged(e);
            }
        }

        public void ShowFileDialog()
        {
            string filePath = string.IsNullOrEmpty(FileName) ? DefaultInitialPath : FileName;

            // The variable holds the chosen file path returned by the static overload. Only a
            // non-empty result replaces FileName and raises FileNameChanged.
            string directory = ShowFileDialog(UseSaveDialog, ShowAbsoluteRelativeButton, ProjectFilePath, DefaultExt, Filter, filePath, CheckFileExists, OverwritePrompt, DialogTitle, Window.GetWindow(this));

            if (!string.IsNullOrEmpty(directory))
            {
                FileName = directory;
                OnFileNameChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A rooted path becomes relative to ProjectFilePath, and any other path is resolved
        /// against the project's directory. Each rejected case shows an error box and leaves
        /// FileName unchanged, except the silent returns for an empty name and a '//' prefix.
        /// </summary>
        private void MakeAbsoluteOrRelativePath()
        {
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }

            if (string.IsNullOrEmpty(ProjectFilePath))
            {
                MessageBoxHelper.ErrorMessageBox("Can't use a relative path in an unsaved project. Please save the project first.", this);
                return;
            }

            if (FileSystemUtil.PathIsUNC(FileName) || FileSystemUtil.PathIsUNC(ProjectFilePath))
            {
                MessageBoxHelper.ErrorMessageBox("Can't convert a network path to a relative path.", this);
                return;
            }

            if (!IsFileNameValid(FileName, AllowAsteriskWildcards))
            {
                MessageBoxHelper.ErrorMessageBox("File name contains invalid characters.", this);
                return;
            }

            // is it a network share path like //10.0.0.1/testshared, which Path.IsPathRooted would return false for
            if (FileName.StartsWith("//"))
            {
                return;
            }

            try
            {
                if (Path.IsPathRooted(FileName))
                {
                    string driveRoot = FileSystemUtil.GetDrivePath(ProjectFilePath);
                    string driveOfAbsPath = FileSystemUtil.GetDrivePath(FileName);
                    // Drives are compared case-insensitively, so c: and C: count as the same; a
                    // relative path cannot cross drives.
                    if (!StringUtil.AreStringsEqualCaseInsensitive(driveRoot, driveOfAbsPath))
                    {
                        MessageBoxHelper.ErrorMessageBox("Can't convert the path to relative. The specified path and the project are on different drives.", this);
                        return;
                    }
                    FileName = RelativePathHelper.GetRelativePath(FileName, ProjectFilePath);
                }
                else
                {
                    // Example: project C:\Proj\a.proj and FileName ..\data\x.txt combine to
                    // C:\Proj\..\data\x.txt. The Uri collapses the '..' segment and escapes
                    // characters such as spaces, which UnescapeDataString restores, and the
                    // slashes are turned back into backslashes, giving C:\data\x.txt.
                    Uri bpUri = new Uri(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ProjectFilePath), FileName));
                    string localPath = Uri.UnescapeDataString(bpUri.AbsolutePath);
                    FileName = localPath.Replace("/", @"\");
                }
            }
            catch (UriFormatException)
            {
                MessageBoxHelper.ErrorMessageBox("The given path's format is not supported.", this);
            }
            catch (Exception exc)
            {
                MessageBoxHelper.ErrorMessageBox(exc.Message, this);
            }
        }

        public string ProjectFilePath
        {
            get => _projectFilePath;
            set
            {
                _projectFilePath = value;
                // The icon depends on whether a project path exists, so it is refreshed on every
                // set.
                SetAbsoluteRelativePathImage();
            }
        }

        public string FileName
        {
            // Whitespace around the path is trimmed on read. Before Loaded this still reads Text,
            // not the value pending in _text.
            get => Text.Trim();
            set {
                if (IsLoaded)
                {
                    Text = value;                    
                }
                else
                {
                    _text = value;
                }
            }
        }

        public bool ShowAbsoluteRelativeButton
        {
            get => _showAbsoluteRelativeButton;
            set {
                _showAbsoluteRelativeButton = value;
                SetAbsoluteRelativeButtonVisibility();
            }
        }

        private void SetAbsoluteRelativePathImage()
        {
            // The relative icon appears only when a project path is set and the name is non-empty,
            // valid and not rooted. For example, data\x.txt shows the relative icon, while
            // C:\x.txt or an empty box shows the absolute one.
            ImageSource imageSource = string.IsNullOrEmpty(ProjectFilePath)
                                      || string.IsNullOrEmpty(FileName)
                                      || !IsFileNameValid(FileName, AllowAsteriskWildcards)
                                      || Path.IsPathRooted(FileName)
                                          ? _absolutePathImage
                                          : _relativePathImage;

            // ApplyTemplate lets this run from setters and text changes before layout has
            // happened; it does nothing when a template is already applied.
            ApplyTemplate();

            Image ari = (Image) GetTemplateChild("PART_AbsoluteRelativeImage");
            if (ari != null)
            {
                ari.Source = imageSource;
            }
        }

        private void SetAbsoluteRelativeButtonVisibility()
        {
            ApplyTemplate();

            if (_buttonBorder2 != null)
            {
                // The switch button is visible only when ShowAbsoluteRelativeButton is true and
                // the box is editable.
                WpfUtil.SetVisibility(ShowAbsoluteRelativeButton && !IsReadOnly, _buttonBorder2);
            }
        }

        /// <summary>
        /// An empty name passes when required is false, because IsFileNameValid accepts the empty
        /// string. The callback runs before focus moves and the error box appears.
        /// </summary>
        public bool Validate(bool required = true, Action beforeMessageCallback = null)
        {
            if (required && string.IsNullOrEmpty(FileName))
            {
                if (beforeMessageCallback != null)
                {
                    beforeMessageCallback();
                }
                Focus();
                MessageBoxHelper.ErrorMessageBox("Please select a file.", this);
                return false;
            }

            if (!IsFileNameValid(FileName, AllowAsteriskWildcards))
            {
                if (beforeMessageCallback != null)
                {
                    beforeMessageCallback();
                }
                Focus();
                MessageBoxHelper.ErrorMessageBox("Please enter a valid file name.", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This hides TextBox.IsReadOnly with new, so the buttons update only when the property is
        /// set through a FileTextBox reference. Through a TextBox-typed reference, only the base
        /// property changes.
        /// </summary>
        public new bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;

                ApplyTemplate();

                if (_buttonBorder1 != null)
                {
                    WpfUtil.SetVisibility(!value, _buttonBorder1);
                }
                if (_buttonBorder2 != null)
                {
                    WpfUtil.SetVisibility(!value && _showAbsoluteRelativeButton, _buttonBorder2);
                }
            }
        }

        public void SetCustomBackground(Brush background)
        {
            ApplyTemplate();

            // This paints the template's PART_Border, not the TextBox Background.
            Border b = GetTemplateChild("PART_Border") as Border;

            if (b != null)
            {
                b.Background = background;
            }
        }

        /// <summary>
        /// Raised after a non-empty dialog selection and on F9; typing and
        /// MakeAbsoluteOrRelativePath do not raise it.
        /// </summary>
        public event EventHandler FileNameChanged;

        protected virtual void OnFileNameChanged(EventArgs e)
        {
            FileNameChanged?.Invoke(this, e);
        }

        public static string ShowFileDialog(bool useSaveDialog, bool useRelative,
                                            string projectFilePath, string defaultExt, string filter,
                                            string initialFilePath = "", bool checkFileExists = true, bool overwritePrompt = true,
                                            string title = "", Window owner = null)
        {
            // A relative initial path is resolved against the project directory the same way as in
            // MakeAbsoluteOrRelativePath, so the dialog opens at the resolved location. '*' is not
            // accepted at this step.
            if (useRelative && !string.IsNullOrEmpty(initialFilePath) && !string.IsNullOrEmpty(projectFilePath))
            {
                try {
                    if (IsFileNameValid(initialFilePath, false) && !Path.IsPathRooted(initialFilePath) && !FileSystemUtil.PathIsUNC(initialFilePath) && !FileSystemUtil.PathIsUNC(projectFilePath)
                       && !initialFilePath.StartsWith("//"))
                    {
                        Uri bpUri = new Uri(Path.Combine(Path.GetDirectoryName(projectFilePath), initialFilePath));
                        initialFilePath = Uri.UnescapeDataString(bpUri.AbsolutePath);
                        initialFilePath = initialFilePath.Replace("/", @"\");
                    }
                }
                catch (Exception)
                {
                    // Just leave the path as it is if converting it to an absolute one doesn't work.
                    // The user will see it in the dialog
                }
            }

            // checkFileExists reaches only the open dialog, and overwritePrompt only the save
            // dialog.
            string file = useSaveDialog 
                            ? FileDialogHelper.ShowSaveFileDialog(title, defaultExt, filter, initialFilePath, overwritePrompt, owner)                            
                            : FileDialogHelper.ShowOpenFileDialog(title, defaultExt, filter, initialFilePath, checkFileExists, owner);

            if (!string.IsNullOrEmpty(file) & useRelative)
            {
                // In relative mode, the chosen file is passed with the project path to
                // RelativePathHelper.ConvertToRelativePathIfInProjectDirectory.
                file = RelativePathHelper.ConvertToRelativePathIfInProjectDirectory(file, projectFilePath);
            }

            return file;
        }

        public static bool IsFileNameValid(string fileName, bool allowAsteriskWildcards)
        {
            // '?' is rejected whatever the flag says. For example, a*.txt is valid only when
            // allowAsteriskWildcards is true, and a?.txt is never valid.
            bool valid = fileName.IndexOfAny(Path.GetInvalidPathChars()) < 0 && fileName.IndexOf('?') < 0;

            if (valid && !allowAsteriskWildcards)
            {
                valid = fileName.IndexOf('*') < 0;
            }

            return valid;
        }
    }
}
