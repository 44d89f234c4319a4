/*
 * A text box that holds a file path. One template button opens an open or save dialog (F4 does the
 * same), and a second button toggles the path between absolute and relative to ProjectFilePath.
 * FileName is the trimmed Text. Together with ProjectFilePath it decides which of two icons the
 * toggle shows. A dialog result or the Return key raises FileNameChanged, while typing only
 * refreshes the icon. The static ShowFileDialog and IsFileNameValid hold the dialog and validation
 * rules and work without an instance.
 */
namespace Morph.Controls
{
    using Morph.CSContracts.Util;
    using Morph.Util;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    class FileTextBox : TextBox
    {
        public bool UseSaveDialog { get; set; }
        public string DefaultExt { get; set; } = string.Empty;
        public string Filter { get; set; } = "All files (*.*)|*.*";
        public string DialogTitle { get; set; } = "Open";
        /// <summary>
        /// CheckFileExists is used only by the open dialog; the save path ignores it.
        /// </summary>
        public bool CheckFileExists { get; set; } = true;
        /// <summary>
        /// When false, a '*' makes a name invalid. A '?' is rejected either way.
        /// </summary>
        public bool AllowAsteriskWildcards { get; set; }

        bool _showAbsoluteRelativeButton = true;
        /// <summary>
        /// Both icons are loaded once per instance, when its fields are initialized.
        /// </summary>
        ImageSource _absolutePathImage = ResourceHelper.GetImageSource("AbsolutePath");
        ImageSource _relativePathImage = ResourceHelper.GetImageSource("RelativePath");
        string _projectFilePath = string.Empty;

        public FileTextBox()
        {
            Template = (ControlTemplate)FindResource("MorphFileTextBox");
        }

        /// <summary>
        /// The buttons are wired each time a template is applied. Parts missing from the template
        /// are skipped without error.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var btnBorder1 = GetTemplateChild("PART_ButtonBorder1") as Border;
            if (btnBorder1 != null)
            {
                btnBorder1.MouseLeftButtonUp += (sender, e) => { ShowFileDialog(); };
                btnBorder1.ToolTip = "Click to select a file";
            }

            var btnBorder2 = GetTemplateChild("PART_ButtonBorder2") as Border;
            if (btnBorder2 != null)
            {
                btnBorder2.MouseLeftButtonUp += (sender, e) => { MakeAbsoluteOrRelativePath(); };
                btnBorder2.ToolTip = "Toggle absolute/relative path";
            }

            // The icon depends on Text and ProjectFilePath, which may have been set before the
            // template existed.
            SetAbsoluteRelativePathImage();

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Return raises FileNameChanged without changing the text, so listeners can act on a typed
        /// path. base.OnKeyDown runs for every key, so the TextBox still sees F4 and Return.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                ShowFileDialog();
            }
            else if (e.Key == Key.Return)
            {
                OnFileNameChanged(EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            SetAbsoluteRelativePathImage();

            base.OnTextChanged(e);
        }

        public void ShowFileDialog()
        {
            // The current FileName is passed as the dialog's starting path. A null or empty result
            // leaves the text unchanged and raises no event.
            var fileName = ShowFileDialog(UseSaveDialog, ShowAbsoluteRelativeButton, ProjectFilePath, DefaultExt, Filter, FileName, CheckFileExists, DialogTitle);
            if (!string.IsNullOrEmpty(fileName))
            {
                FileName = fileName;
                OnFileNameChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A rooted path becomes relative through RelativePathHelper, and a relative one is
        /// resolved against the project file's directory. Empty names, UNC paths on either side,
        /// and names starting with two forward slashes are left as they are. Conversion errors are
        /// shown in a message box and leave the text unchanged.
        /// </summary>
        void MakeAbsoluteOrRelativePath()
        {
            if (string.IsNullOrEmpty(FileName))
                return;

            // A relative path needs a base, so an unsaved project with an empty path is reported
            // rather than silently ignored.
            if (string.IsNullOrEmpty(ProjectFilePath))
            {
                MessageBoxHelper.ErrorMessageBox("Can't use a relative path in an unsaved project. Please save the project first.");
                return;
            }

            if (FileSystemUtil.PathIsUNC(FileName) || FileSystemUtil.PathIsUNC(ProjectFilePath))
                return;

            if (!IsFileNameValid(FileName, AllowAsteriskWildcards))
            {
                MessageBoxHelper.ErrorMessageBox("File name contains invalid characters.");
                return;
            }

            if (FileName.StartsWith("//"))
                return;

            try
            {
                if (System.IO.Path.IsPathRooted(FileName))
                {
                    FileName = RelativePathHelper.GetRelativePath(FileName, ProjectFilePath);
                }
                else
                {
                    var fullPath = new Uri(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ProjectFilePath), FileName));
                    // AbsolutePath escapes characters such as spaces as %20, so it is unescaped
                    // before forward slashes become backslashes. Uri also folds '..' segments:
                    // project C:\P\a.proj with ..\d\x.csv becomes C:\d\x.csv.
                    var unescapedFilePath = Uri.UnescapeDataString(fullPath.AbsolutePath);
                    FileName = unescapedFilePath.Replace("/", "\\");
                }
            }
            catch (UriFormatException)
            {
                MessageBoxHelper.ErrorMessageBox("The given path's format is not supported.");
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ErrorMessageBox(ex.Message);
            }
        }

        public string ProjectFilePath
        {
            get
            {
                return _projectFilePath;
            }
            set
            {
                _projectFilePath = value;
                // The icon is refreshed because whether the path counts as relative depends on the
                // project path.
                SetAbsoluteRelativePathImage();
            }
        }

        public string FileName
        {
            get
            {
                // Only the value read back is trimmed; Text itself keeps any surrounding spaces.
                return this.Text.Trim();
            }
            set
            {
                this.Text = value;
            }
        }

        public bool ShowAbsoluteRelativeButton
        {
            get
            {
                return _showAbsoluteRelativeButton;
            }
            set
            {
                _showAbsoluteRelativeButton = value;
                SetAbsoluteRelativeButtonVisibility();
            }
        }

        /// <summary>
        /// The relative icon shows only when a project path exists and the name is valid and not
        /// rooted. Anything else, including empty text, shows the absolute icon.
        /// </summary>
        void SetAbsoluteRelativePathImage()
        {
            var source = (string.IsNullOrEmpty(ProjectFilePath) || string.IsNullOrEmpty(FileName)
                || !IsFileNameValid(FileName, AllowAsteriskWildcards) || System.IO.Path.IsPathRooted(FileName))
                ? _absolutePathImage : _relativePathImage;

            // ApplyTemplate ensures the image part exists when this runs before the control is
            // loaded, for example from the ProjectFilePath setter.
            ApplyTemplate();
            var image = GetTemplateChild("PART_AbsoluteRelativeImage") as Image;
            if (image != null)
                image.Source = source;
        }

        void SetAbsoluteRelativeButtonVisibility()
        {
            ApplyTemplate();
            var button = GetTemplateChild("PART_ButtonBorder2") as Border;
            if (button != null)
                WpfUtil.SetVisibility(ShowAbsoluteRelativeButton, button);
        }

        /// <summary>
        /// Emptiness is checked only when required is true, and the characters are checked after
        /// it. The first failure runs beforeMessageCallback, focuses the box, shows an error and
        /// returns false. An empty name with required false passes, since it contains no invalid
        /// characters.
        /// </summary>
        public bool Validate(bool required = true, Action beforeMessageCallback = null)
        {
            if (required && string.IsNullOrEmpty(FileName))
            {
                if (beforeMessageCallback != null)
                    beforeMessageCallback();
                Focus();
                MessageBoxHelper.ErrorMessageBox("Please select a file.");
                return false;
            }

            if (!IsFileNameValid(FileName, AllowAsteriskWildcards))
            {
                if (beforeMessageCallback != null)
                    beforeMessageCallback();
                Focus();
                MessageBoxHelper.ErrorMessageBox("Please enter a valid file name.");
                return false;
            }

            return true;
        }

        public event EventHandler FileNameChanged;

        protected virtual void OnFileNameChanged(EventArgs e)
        {
            FileNameChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Before the dialog opens, a valid, non-rooted, non-UNC initialFilePath is resolved
        /// against the project directory so the dialog starts at the real location. After the
        /// dialog, a chosen path goes through
        /// RelativePathHelper.ConvertToRelativePathIfInProjectDirectory whenever useRelative is
        /// set.
        /// </summary>
        public static string ShowFileDialog(bool useSaveDialog, bool useRelative, string projectFilePath, string defaultExt, string filter, string initialFilePath = "", bool checkFileExists = true, string title = "")
        {
            if (useRelative && !string.IsNullOrEmpty(initialFilePath) && !string.IsNullOrEmpty(projectFilePath))
            {
                try
                {
                    // Asterisks are disallowed here, so an initial path containing a wildcard is
                    // not resolved.
                    if (IsFileNameValid(initialFilePath, false) &&
                        !System.IO.Path.IsPathRooted(initialFilePath) &&
                        !FileSystemUtil.PathIsUNC(initialFilePath) &&
                        !FileSystemUtil.PathIsUNC(projectFilePath) &&
                        !initialFilePath.StartsWith("//"))
                    {
                        // convert initial path to absolute path
                        var fullPath = new Uri(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(projectFilePath), initialFilePath));
                        var unescapedFilePath = Uri.UnescapeDataString(fullPath.AbsolutePath);
                        initialFilePath = unescapedFilePath.Replace("/", "\\");
                    }
                }
                catch (Exception)
                {
                    // can happen but we don't care
                }
            }

            string path = null;

            if (useSaveDialog)
            {
                path = FileDialogHelper.ShowSaveFileDialog(title, defaultExt, filter, initialFilePath);
            }
            else
            {
                path = FileDialogHelper.ShowOpenFileDialog(title, defaultExt, filter, initialFilePath, checkFileExists);
            }

            if (!string.IsNullOrEmpty(path) && useRelative)
            {
                path = RelativePathHelper.ConvertToRelativePathIfInProjectDirectory(path, projectFilePath);
            }

            return path;
        }

        /// <summary>
        /// Rejects the platform's invalid path characters and '?', and also '*' unless
        /// allowAsteriskWildcards is true. fileName must not be null, since IndexOfAny is called on
        /// it.
        /// </summary>
        public static bool IsFileNameValid(string fileName, bool allowAsteriskWildcards)
        {
            // eliminate invalid characters
            bool isValid = (fileName.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0 && fileName.IndexOf('?') < 0);

            // change wildcard behaviour
            if (isValid && !allowAsteriskWildcards)
                isValid = (fileName.IndexOf('*') < 0);

            return isValid;
        }
    }
}
