/*
 * Provides a text box for a file or folder path whose template supplies a browse button, a resolve
 * button and an image showing whether the text is treated as relative to a base path. A path set
 * before the control is loaded is kept in pendingPath and written when Loaded fires, with the base
 * TextChanged event held back for that write. Browse goes through BrowseForPath, which turns a
 * relative path into absolute form for the dialog and turns the chosen result back into relative
 * form. PathChanged is raised after a browse that returns a path and when Return is pressed.
 * IsValidPath is shared by validation, image choice and resolution.
 */
namespace App.Views
{
    internal sealed class PathTextBox : System.Windows.Controls.TextBox
    {
        #region Fields

        /// <summary>
        /// When true, Browse opens a folder dialog instead of a file dialog.
        /// </summary>
        private bool selectFolder;
        private bool allowWildcards;
        /// <summary>
        /// Value given to SetPath before the control was loaded; PathTextBox_Loaded writes it into
        /// Text and clears it.
        /// </summary>
        private string pendingPath;
        /// <summary>
        /// True only around the deferred write in PathTextBox_Loaded, so OnTextChanged still
        /// updates the image but skips the base TextChanged event for that write.
        /// </summary>
        private bool suppressTextChanged;
        /// <summary>
        /// Backing delegate for AddPathChanged and RemovePathChanged; RaisePathChanged invokes it.
        /// </summary>
        private System.EventHandler pathChanged;

        #endregion

        #region Settings

        private string fileFilter = string.Empty;
        private string defaultExtension = StringResources.GetString(1620418278);
        private string dialogTitle = StringResources.GetString(1620418188);
        private bool allowCreate = true;
        private bool resolveButtonVisible = true;
        private System.Windows.Media.ImageSource absoluteImage = ImageResources.GetImage(StringResources.GetString(1620418235));
        private System.Windows.Media.ImageSource relativeImage = ImageResources.GetImage(StringResources.GetString(1620418222));
        /// <summary>
        /// Empty means no base path: the image stays absolute and ResolvePath shows an error
        /// instead of converting.
        /// </summary>
        private string basePath = string.Empty;

        #endregion

        public PathTextBox()
            : base()
        {
            // FindResource throws if no resource has this key, so the template resource must be
            // reachable from the control's position in the tree.
            this.Template = (System.Windows.Controls.ControlTemplate)this.FindResource(StringResources.GetString(1620418141));
            this.Loaded += new System.Windows.RoutedEventHandler(PathTextBox_Loaded);
        }

        #region Properties

        #region Appearance

        public string FileFilter
        {
            get
            {
                return fileFilter;
            }
            set
            {
                fileFilter = value;
            }
        }
        public string DefaultExtension
        {
            get
            {
                return defaultExtension;
            }
            set
            {
                defaultExtension = value;
            }
        }
        public bool SelectFolder
        {
            get
            {
                return selectFolder;
            }
            set
            {
                selectFolder = value;
            }
        }
        public string DialogTitle
        {
            get
            {
                return dialogTitle;
            }
            set
            {
                dialogTitle = value;
            }
        }

        #endregion

        #region Wildcards

        public bool GetAllowWildcards()
        {
            return allowWildcards;
        }
        public void SetAllowWildcards(bool value)
        {
            allowWildcards = value;
        }

        #endregion

        #region Create

        public bool GetAllowCreate()
        {
            return allowCreate;
        }
        public void SetAllowCreate(bool value)
        {
            allowCreate = value;
        }

        #endregion

        #endregion

        private void PathTextBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty pending value is not written, so SetPath with an empty string before
            // loading leaves the text unchanged.
            if (!string.IsNullOrEmpty(pendingPath))
            {
                suppressTextChanged = true;
                Text = pendingPath;
                suppressTextChanged = false;
                pendingPath = null;
            }
        }

        /// <summary>
        /// Both buttons are optional template parts; a template without one simply lacks that
        /// button's handler and tooltip.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // browse button
            System.Windows.Controls.Border browseButton = (System.Windows.Controls.Border)GetTemplateChild(
                StringResources.GetString(1620418116));
            if (browseButton != null)
            {
                browseButton.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(BrowseButton_MouseLeftButtonUp);
                browseButton.ToolTip = StringResources.GetString(1620418157);
            }

            // resolve button
            System.Windows.Controls.Border resolveButton = (System.Windows.Controls.Border)GetTemplateChild(
                StringResources.GetString(1620418062));
            if (resolveButton != null)
            {
                resolveButton.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(ResolveButton_MouseLeftButtonUp);
                resolveButton.ToolTip = StringResources.GetString(1620418103);
            }

            // The image is refreshed here because the image part only exists once a template has
            // been applied.
            UpdateImage();

            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // F4 and Return both still reach the base handler afterwards, so the normal text box
            // key handling continues.
            if (e.Key == System.Windows.Input.Key.F4)
            {
                Browse();
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                RaisePathChanged(System.EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }
        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            // The image is updated on every change, including the suppressed deferred write.
            UpdateImage();

            if (!suppressTextChanged)
            {
                base.OnTextChanged(e);
            }
        }

        /// <summary>
        /// ResolveButtonVisible doubles as the relative flag, so while the resolve button is shown
        /// the chosen path comes back relative to the base path; a cancelled dialog returns empty
        /// and nothing changes or is raised.
        /// </summary>
        public void Browse()
        {
            string path
                = BrowseForPath(SelectFolder, ResolveButtonVisible, GetBasePath(), FileFilter, DefaultExtension,
                  GetPath(), GetAllowCreate(), DialogTitle, System.Windows.Window.GetWindow(this));
            if (!string.IsNullOrEmpty(path))
            {
                SetPath(path);
                RaisePathChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Switches the path between absolute and relative form: a rooted path becomes relative to
        /// the base path, and a relative one becomes absolute. UNC paths and paths with the prefix
        /// checked below are left alone without a message.
        /// </summary>
        private void ResolvePath()
        {
            if (string.IsNullOrEmpty(GetPath()))
            {
                return;
            }

            if (string.IsNullOrEmpty(GetBasePath()))
            {
                MessageDialogs.ShowError(StringResources.GetString(1620418507), this);
                return;
            }

            if (Morph.CSContracts.Util.FileSystemUtil.PathIsUNC(GetPath()) ||
                Morph.CSContracts.Util.FileSystemUtil.PathIsUNC(GetBasePath()))
            {
                return;
            }

            if (!IsValidPath(GetPath(), GetAllowWildcards()))
            {
                MessageDialogs.ShowError(StringResources.GetString(1620418493), this);
                return;
            }

            if (GetPath().StartsWith(StringResources.GetString(1620418382)))
            {
                return;
            }

            try
            {
                if (System.IO.Path.IsPathRooted(GetPath()))
                {
                    SetPath(PathResolver.GetRelativePath(GetPath(), GetBasePath()));
                }
                else
                {
                    // The directory of the base path is used, so the base is taken as a file; for
                    // base C:\proj\a.prj and path data\x.txt the combined path is
                    // C:\proj\data\x.txt, and the Uri collapses any ".." segments.
                    System.Uri uri =
                        new System.Uri(
                            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetBasePath()), GetPath()));
                    // AbsolutePath is escaped and uses forward slashes, so the text is unescaped
                    // (a space comes back from %20) and the slashes are turned back into
                    // backslashes.
                    string absolutePath = System.Uri.UnescapeDataString(uri.AbsolutePath);
                    // ReSharper disable once StringLiteralTypo
                    SetPath(absolutePath.Replace('/', '\\'));
                }
            }
            catch (System.UriFormatException)
            {
                // Other exceptions show their own message, so every failure stays inside this
                // method.
                MessageDialogs.ShowError(StringResources.GetString(1620418375), this);
            }
            catch (System.Exception ex)
            {
                MessageDialogs.ShowError(ex.Message, this);
            }
        }

        #region Contextual "Relative to:" Fields

        public string GetBasePath()
        {
            return basePath;
        }

        public void SetBasePath(string value)
        {
            basePath = value;
            UpdateImage();
        }

        #endregion

        /// <summary>
        /// Reads the current Text; before loading this does not reflect a value passed to SetPath,
        /// which is still pending.
        /// </summary>
        public string GetPath()
        {
            return Text.Trim();
        }
        public void SetPath(string value)
        {
            if (IsLoaded)
            {
                Text = value;
            }
            else
            {
                pendingPath = value;
            }
        }

        #region Resolve Button

        public bool ResolveButtonVisible
        {
            get
            {
                return resolveButtonVisible;
            }
            // Also changes Browse, which passes this flag as the relative setting.
            set
            {
                resolveButtonVisible = value;
                UpdateResolveButton();
            }
        }

        #endregion

        /// <summary>
        /// The relative image is used only when a base path is set and the path is non-empty, valid
        /// and not rooted; with a base set, data\x.txt shows relative while C:\x.txt shows
        /// absolute.
        /// </summary>
        private void UpdateImage()
        {
            System.Windows.Media.ImageSource image
                = string.IsNullOrEmpty(GetBasePath()) || string.IsNullOrEmpty(GetPath()) ||
                  !IsValidPath(GetPath(), GetAllowWildcards()) || System.IO.Path.IsPathRooted(GetPath())
                    ? absoluteImage
                    : relativeImage;

            // set new image
            ApplyTemplate();
            System.Windows.Controls.Image imageControl
                = (System.Windows.Controls.Image)GetTemplateChild(
                    StringResources.GetString(1620418327));
            if (imageControl != null)
            {
                imageControl.Source = image;
            }
        }

        private void UpdateResolveButton()
        {
            // ApplyTemplate makes sure the template parts exist before the lookup, as this setter
            // can run before the control is first laid out.
            ApplyTemplate();

            System.Windows.Controls.Border resolveButton = (System.Windows.Controls.Border)GetTemplateChild(
                StringResources.GetString(1620418062));
            if (resolveButton != null)
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(
                    ResolveButtonVisible, resolveButton);
            }
        }

        /// <summary>
        /// Checks the required rule first and then the characters; an empty path that is not
        /// required passes. onInvalid runs before focus moves back here and before the error dialog
        /// opens.
        /// </summary>
        public bool ValidatePath(bool required, System.Action onInvalid)
        {
            if (required && string.IsNullOrEmpty(GetPath()))
            {
                onInvalid?.Invoke();

                Focus();

                MessageDialogs.ShowError(StringResources.GetString(1620361377), this);
                return false;
            }

            if (!IsValidPath(GetPath(), GetAllowWildcards()))
            {
                onInvalid?.Invoke();

                Focus();


                MessageDialogs.ShowError(StringResources.GetString(1620418356), this);
                return false;
            }

            return true;
        }

        #region Event Handlers

        /// <summary>
        /// Swaps in the combined delegate with CompareExchange and retries if another thread
        /// changed pathChanged between the read and the swap, so no concurrent add or remove is
        /// lost.
        /// </summary>
        public void AddPathChanged(System.EventHandler handler)
        {
            System.EventHandler expected;
            System.EventHandler current = pathChanged;
            do
            {
                expected = current;
                System.EventHandler
                    combined = (System.EventHandler)
                        System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(
                    ref pathChanged, combined, expected);
            } while (current != expected);
        }
        /// <summary>
        /// Same retry loop as AddPathChanged, using Delegate.Remove; removing a handler that was
        /// never added leaves the list unchanged.
        /// </summary>
        public void RemovePathChanged(System.EventHandler handler)
        {
            System.EventHandler expected;
            System.EventHandler current = pathChanged;
            do
            {
                expected = current;
                System.EventHandler
                    remaining = (System.EventHandler)
                        System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(
                    ref pathChanged, remaining, expected);
            } while (current != expected);
        }
        protected void RaisePathChanged(System.EventArgs e)
        {
            // Does nothing when no handler is registered.
            pathChanged?.Invoke(this, e);
        }

        #endregion

        #region Helpers

        public static string BrowseForPath(bool folder, bool relative, string basePath,
            string filter, string defaultExtension, string path, bool allowCreate, string title,
            System.Windows.Window owner)
        {
            // A relative path is first made absolute so the dialog can start at that location; any
            // exception keeps the original path, since this step only chooses where the dialog
            // starts.
            if (relative && !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(basePath))
            {
                try
                {
                    if (IsValidPath(path, false) && !System.IO.Path.IsPathRooted(path) &&
                        !Morph.CSContracts.Util.FileSystemUtil.PathIsUNC(path) &&
                        !Morph.CSContracts.Util.FileSystemUtil.PathIsUNC(basePath) &&
                        !path.StartsWith(StringResources.GetString(1620418382)))
                    {
                        System.Uri
                            uri = new System.Uri(
                                System.IO.Path.Combine(
                                    System.IO.Path.GetDirectoryName(basePath),
                                    path));
                        path = System.Uri.UnescapeDataString(uri.AbsolutePath);
                        // ReSharper disable once StringLiteralTypo
                        path = path.Replace('/', '\\');
                    }
                }
                catch (System.Exception)
                {
                }
            }

            string result;
            if (folder)
            {
                // Folder browsing always passes true for the create flag, so allowCreate only
                // affects file dialogs.
                result = FileDialogs.BrowseForFolder(title, filter, defaultExtension, path, true, owner);
            }
            else
            {
                result = FileDialogs.BrowseForFile(title, filter, defaultExtension, path, allowCreate, owner);
            }

            // Only a non-empty result from the dialog is turned into a path relative to basePath.
            if (!string.IsNullOrEmpty(result) & relative)
            {
                result = PathResolver.ToRelativePath(result, basePath);
            }

            return result;
        }

        /// <summary>
        /// '?' is rejected in every case and '*' only when wildcards are off: "*.txt" passes with
        /// wildcards, "a?.txt" never passes.
        /// </summary>
        public static bool IsValidPath(string path, bool allowWildcards)
        {
            // verify that there are no invalid characters in the file name
            bool valid = path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0 && path.IndexOf('?') < 0;
            if (valid && !allowWildcards)
            {
                valid = path.IndexOf('*') < 0;
            }

            return valid;
        }

        #endregion

        #region Event Handlers

        private void BrowseButton_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Browse();
        }
        private void ResolveButton_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ResolvePath();
        }

        #endregion
    }
}
