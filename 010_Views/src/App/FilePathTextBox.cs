/*
 * Edits a file or folder path as text and offers two template buttons. One opens a file or folder
 * dialog, and the other switches the path between absolute and relative to the directory of a base
 * file. Browse, F4 and the find button all go through the static BrowseForPath, which turns a
 * relative path absolute for the dialog and makes the choice relative again when ShowBrowseButton
 * is set. The relative button's icon is recomputed on each text or base change. Handlers added
 * with AddChangedHandler run only on Return or a successful browse, not on each keystroke.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace App
{
    internal sealed class FilePathTextBox : TextBox
    {
        /// <summary>
        /// Returned by MustExist and passed to BrowseForPath as isDirectory, so true opens the
        /// folder dialog instead of the file dialog.
        /// </summary>
        private bool _isDirectory;
        /// <summary>
        /// When true, IsValidPath accepts '*' in the path; '?' is rejected either way.
        /// </summary>
        private bool _allowWildcards;
        private EventHandler _filePicked;
        /// <summary>
        /// Filter and DefaultExtension store into these two fields, which reach the dialog calls as
        /// the fileExtensions and filterString arguments.
        /// </summary>
        private string _fileExtensions = string.Empty;
        private string _filterString = "All Files (*.*)|*.*";
        /// <summary>
        /// Exposed as Title and passed to the dialog as lookupInMode.
        /// </summary>
        private string _lookupInMode = "Open";
        private bool _allowFolders = true;
        /// <summary>
        /// Exposed as ShowBrowseButton. Besides hiding or showing the relative-path button, it is
        /// passed to BrowseForPath as makeRelative.
        /// </summary>
        private bool _showBrowseButton = true;
        private ImageSource _openRelativeIcon = ImageResources.GetImage("question_mark");
        private ImageSource _openAbsoluteIcon = ImageResources.GetImage("upload");
        /// <summary>
        /// Holds the path of the base file, not a folder, because relative paths resolve against
        /// Path.GetDirectoryName of this value. When it is empty, the relative icon stays and the
        /// toggle only warns.
        /// </summary>
        private string _currentFile = string.Empty;

        public FilePathTextBox()
        {
            Template = (ControlTemplate)FindResource("FilePickerTemplate");
        }

        public string Filter
        {
            get { return _fileExtensions; }
            set { _fileExtensions = value; }
        }

        public string DefaultExtension
        {
            get { return _filterString; }
            set { _filterString = value; }
        }

        public bool MustExist
        {
            get { return _isDirectory; }
            set { _isDirectory = value; }
        }

        public string Title
        {
            get { return _lookupInMode; }
            set { _lookupInMode = value; }
        }

        public bool GetAllowWildcards()
        {
            return _allowWildcards;
        }

        public void SetAllowWildcards(bool value)
        {
            _allowWildcards = value;
        }

        public bool GetAllowFolders()
        {
            return _allowFolders;
        }

        public void SetAllowFolders(bool value)
        {
            _allowFolders = value;
        }

        public override void OnApplyTemplate()
        {
            // Template parts are optional; a template without them simply gets no handler or
            // tooltip for that button.
            Border openFileButton = (Border)GetTemplateChild("PART_OpenFileButton");
            if (openFileButton != null)
            {
                openFileButton.MouseLeftButtonUp += OpenFileButton_MouseLeftButtonUp;
                openFileButton.ToolTip = "Find file";
            }

            Border openRelativeButton = (Border)GetTemplateChild("PART_OpenRelativePathButton");
            if (openRelativeButton != null)
            {
                openRelativeButton.MouseLeftButtonUp += OpenRelativeButton_MouseLeftButtonUp;
                openRelativeButton.ToolTip = "Make path relative to settings file";
            }
			
            // Sets the icon once the template parts exist, since earlier calls may have found no
            // image.
            _updateIcon();
            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 opens the dialog, and Return raises the changed notification for typed text; both
            // keys still reach the base handler.
            if (e.Key == Key.F4)
            {
                Browse();
            }
            else if (e.Key == Key.Return)
            {
                OnPathChanged(EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            _updateIcon();
            base.OnTextChanged(e);
        }

        public void Browse()
        {
            // MustExist selects the folder dialog, ShowBrowseButton asks for a relative result,
            // and the current path seeds the dialog. An empty result, such as a cancelled dialog,
            // leaves the text and the handlers untouched.
            string filePath = BrowseForPath(MustExist, ShowBrowseButton, GetBaseDirectory(), Filter, DefaultExtension, GetPath(), GetAllowFolders(), Title, Window.GetWindow(this));
            if (!string.IsNullOrEmpty(filePath))
            {
                SetPath(filePath);
                OnPathChanged(EventArgs.Empty);
            }
        }

        private void ToggleRelativePath()
        {
            // Guards run in order: an empty path does nothing, a missing base warns, a UNC path or
            // base does nothing, invalid characters warn, and a leading backslash does nothing.
            if (string.IsNullOrWhiteSpace(GetPath()))
            {
                return;
            }

            if (string.IsNullOrEmpty(GetBaseDirectory()))
            {
                MessageDisplay.ShowWarning("Please save the settings file first.", this);
                return;
            }

            if (FileSystemUtil.PathIsUNC(GetPath()) || FileSystemUtil.PathIsUNC(GetBaseDirectory()))
            {
                return;
            }

            if (!IsValidPath(GetPath(), GetAllowWildcards()))
            {
                MessageDisplay.ShowWarning("The path string is not valid.", this);
                return;
            }

            if (GetPath().StartsWith("\\"))
            {
                return;
            }

            try
            {
                var file = GetPath();

                // A rooted path becomes relative to the base through PathUtil. Otherwise the path
                // is combined with the base file's directory and made absolute. Neither branch
                // notifies the changed handlers.
                if (Path.IsPathRooted(file))
                {
                    SetPath(PathUtil.GetRelativePath(GetPath(), GetBaseDirectory()));
                }
                else
                {
                    // The Uri round trip collapses '..' segments, and UnescapeDataString undoes
                    // escapes such as %20. Example: base C:\proj\settings.xml and path
                    // ..\data\a.txt combine to C:\proj\..\data\a.txt, which becomes C:/data/a.txt
                    // and then C:\data\a.txt.
                    var relativeUri = new Uri(Path.Combine(Path.GetDirectoryName(GetBaseDirectory()), GetPath()));
                    string absolutePath = Uri.UnescapeDataString(relativeUri.AbsolutePath);
                    var absoluteWindowsPath = absolutePath.Replace('/', '\\');
                    SetPath(absoluteWindowsPath);
                }
            }
            catch (UriFormatException)
            {
                MessageDisplay.ShowWarning("The path string is not valid.", this);
            }
            catch (Exception ex)
            {
                MessageDisplay.ShowWarning(ex.Message, this);
            }
        }

        public string GetBaseDirectory()
        {
            return _currentFile;
        }

        public void SetBaseDirectory(string value)
        {
            _currentFile = value;
            _updateIcon();
        }

        public string GetPath()
        {
            // Trimmed, so every check and dialog sees the path without surrounding whitespace
            // while Text keeps what was typed.
            return Text.Trim();
        }

        public void SetPath(string value)
        {
            Text = value;
        }

        public bool ShowBrowseButton
        {
            get { return _showBrowseButton; }
            set
            {
                _showBrowseButton = value;
                _updateIconVisibility();
            }
        }
		
        private void _updateIcon()
        {
            // The icon shows what the button would do. The relative icon appears when the path is
            // rooted or toggling is not possible. The absolute icon appears when a valid relative
            // path and a base are both present.
            ImageSource icon = 
                string.IsNullOrEmpty(GetBaseDirectory()) || 
                string.IsNullOrEmpty(GetPath()) || 
                !IsValidPath(GetPath(), GetAllowWildcards()) || 
                Path.IsPathRooted(GetPath()) 
                    ? _openRelativeIcon 
                    : _openAbsoluteIcon;
            // Forces the template to be built, so the image part can be found even before the
            // control is loaded.
            ApplyTemplate();
            Image image = (Image)GetTemplateChild("PART_OpenRelativePath");

            if (image != null)
            {
                image.Source = icon;
            }
        }
		
        private void _updateIconVisibility()
        {
            ApplyTemplate();
            Border openRelativeButton = (Border)GetTemplateChild("PART_OpenRelativePathButton");

            if (openRelativeButton != null)
            {
                // Only the relative-path button follows ShowBrowseButton here; the find button is
                // not touched.
                WpfUtil.SetVisibility(ShowBrowseButton, openRelativeButton);
            }
        }

        public bool Validate(bool isRequired, Action focusAction)
        {
            // An empty path passes when not required, because IsValidPath of an empty string is
            // true. On failure, the optional focusAction runs before this box takes focus, and
            // then a warning is shown.
            if (isRequired && string.IsNullOrEmpty(GetPath()))
            {
                if (focusAction != null)
                {
                    focusAction();
                }

                Focus();
                MessageDisplay.ShowWarning("Please enter a value.", this);
                return false;
            }

            if (!IsValidPath(GetPath(), GetAllowWildcards()))
            {
                if (focusAction != null)
                {
                    focusAction();
                }

                Focus();
                MessageDisplay.ShowWarning("The path string is not valid.", this);
                return false;
            }

            return true;
        }

        public void AddChangedHandler(EventHandler toAdd)
        {
            EventHandler initialHandler;
            EventHandler oldValue;
            // Lock-free add: read the current delegate, build the combined one, and store it only
            // if the field still holds what was read. Otherwise another thread changed the field
            // in between, and the loop retries.
            do
            {
                initialHandler = _filePicked;
                var combinedValue = (EventHandler)Delegate.Combine(initialHandler, toAdd);
                oldValue = Interlocked.CompareExchange(ref _filePicked, combinedValue, initialHandler);
            } while (oldValue != initialHandler);
        }

        public void RemoveChangedHandler(EventHandler toRemove)
        {
            EventHandler initialHandler;
            EventHandler oldValue;
            // Same retry pattern as AddChangedHandler. Removing a handler that was never added
            // leaves the invocation list unchanged.
            do
            {
                initialHandler = _filePicked;
                var combinedValue = (EventHandler)Delegate.Remove(initialHandler, toRemove);
                oldValue = Interlocked.CompareExchange(ref _filePicked, combinedValue, initialHandler);
            } while (oldValue != initialHandler);
        }

        private void OnPathChanged(EventArgs e)
        {
            _filePicked?.Invoke(this, e);
        }

        public static string BrowseForPath(
            bool isDirectory,
            bool makeRelative,
            string currentFile,
            string fileExtensions,
            string filterString,
            string selectedFile,
            bool allowFolders,
            string lookupInMode,
            Window window)
        {
            // Before the dialog opens, a valid, relative, non-UNC selection is resolved against
            // the base file's directory so the dialog starts at the real location. Any exception
            // leaves selectedFile as given.
            if (makeRelative && !string.IsNullOrEmpty(selectedFile) && !string.IsNullOrEmpty(currentFile))
            {
                try
                {
                    if (IsValidPath(selectedFile, false))
                    {
                        if (!Path.IsPathRooted(selectedFile) && 
                            !FileSystemUtil.PathIsUNC(selectedFile) && 
                            !FileSystemUtil.PathIsUNC(currentFile) &&
                            !selectedFile.StartsWith("\\")
                            )
                        {
                            var relativeUri = new Uri(Path.Combine(Path.GetDirectoryName(currentFile), selectedFile));
                            string absolutePath = Uri.UnescapeDataString(relativeUri.AbsolutePath);
                            selectedFile = absolutePath.Replace('/', '\\');
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            string result;
            if (isDirectory)
            {
                // The folder call passes true in the position where the file call passes
                // allowFolders.
                result = FileDialogService.BrowseForFolder(lookupInMode, fileExtensions, filterString, selectedFile, true, window);
            }
            else
            {
                result = FileDialogService.BrowseForFile(lookupInMode, fileExtensions, filterString, selectedFile, allowFolders, window);
            }

            if (!string.IsNullOrEmpty(result) && makeRelative)
            {
                // When makeRelative is set, a chosen path comes back relative to the base file; an
                // empty result stays empty.
                result = PathUtil.MakeRelativePath(result, currentFile);
            }

            return result;
        }

        public static bool IsValidPath(string path, bool isDirectory)
        {
            // Fails on any character from Path.GetInvalidPathChars or on '?'. '*' also fails
            // unless the second argument is true. Example: C:\logs\*.txt is valid with true and
            // invalid with false, and a?.txt is invalid either way.
            bool isValid = path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && path.IndexOf('?') < 0;
            if (isValid && !isDirectory)
            {
                isValid = path.IndexOf('*') < 0;
            }

            return isValid;
        }

        private void OpenFileButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Browse();
        }

        private void OpenRelativeButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ToggleRelativePath();
        }
    }
}
