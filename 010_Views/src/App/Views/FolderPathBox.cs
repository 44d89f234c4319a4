using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// A <see cref="TextBox"/> with a "..." button, that when clicked opens a file browser to select a filepath.
    /// </summary>
    internal sealed class FolderPathBox : TextBox
    {
        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public FolderPathBox()
        {
            //sets the custom template
            Template = (ControlTemplate)FindResource(StringResources.Get(1620418141));
        }

        /// <summary>
        /// Gets the extension filter
        /// </summary>
        /// <returns>The extension filter</returns>
        public string GetInitialFolder()
        {
            // Despite the method name, this returns the extension filter passed to the open-file
            // dialog in Browse.
            return _extensionFilter;
        }

        /// <summary>
        /// Sets the extension filter 
        /// </summary>
        /// <param name="extensionFilter">The extension filter</param>
        public void SetInitialFolder(string extensionFilter)
        {
            // Stores the extension filter used by Browse. It does not change which folder the
            // dialog starts in.
            _extensionFilter = extensionFilter;
        }

        /// <summary>
        /// Gets the location of the input folder
        /// </summary>
        /// <returns>File path</returns>
        public string GetBasePath()
        {
            return _inputFolderPath;
        }

        /// <summary>
        /// Sets the location of the input folder
        /// </summary>
        /// <param name="inputFolderPath">The input folder path</param>
        public void SetBasePath(string inputFolderPath)
        {
            _inputFolderPath = inputFolderPath;
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Both template parts are optional. A template without them gives a box with no browse
            // button and nothing to hide.
            Border openFileDialogButton = (Border)GetTemplateChild(StringResources.Get(1620418116));

            if (openFileDialogButton != null)
            {
                openFileDialogButton.MouseLeftButtonUp += delegate { Browse(); };
                openFileDialogButton.ToolTip = StringResources.Get(1620416677);
            }

            Border showFileData = (Border)GetTemplateChild(StringResources.Get(1620418062));

            if (showFileData != null)
            {
                WpfUtil.SetVisibility(false, showFileData);
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // base.OnKeyDown still runs afterwards, so neither key is marked handled here.
            if (e.Key == Key.F4)
            {
                //user wants to open a file dialog
                Browse();
            }
            else if (e.Key == Key.Return)
            {
                // Return raises PathChanged for the typed text without opening the dialog.
                OnPathChanged(EventArgs.Empty);
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Opens a file dialog
        /// </summary>
        public void Browse() 
        {
            try
            {
                String filePath = GetTrimmedText();
                // Relative text is resolved only when a base path is set, neither path is UNC, and
                // the text does not start with the string-table prefix. Otherwise the text goes to
                // the dialog as typed.
                if (!string.IsNullOrEmpty(_inputFolderPath))
                {
                    string possiblyRelativePath = filePath;

                    //a. The path is relative to the input folder : verify it
                    if (IsValidPath(possiblyRelativePath)
                        && !Path.IsPathRooted(possiblyRelativePath)
                        && !FileSystemUtil.PathIsUNC(possiblyRelativePath)
                        && !FileSystemUtil.PathIsUNC(_inputFolderPath)
                        && !possiblyRelativePath.StartsWith(StringResources.Get(1620418382)))
                    {
                        // The parent directory of _inputFolderPath is the base, so the field is
                        // treated as a file path. Example: base C:\data\in.csv and text
                        // ..\out\x.txt give C:\data\..\out\x.txt, which Uri normalises to
                        // C:/out/x.txt.
                        Uri file = new Uri(Path.Combine(Path.GetDirectoryName(_inputFolderPath), possiblyRelativePath));
                        // AbsolutePath is percent-escaped, so a space comes back as %20 and must
                        // be unescaped. The next line restores Windows separators.
                        filePath = Uri.UnescapeDataString(file.AbsolutePath);
                        filePath = filePath.Replace('/', '\\');
                    }
                }

                //b. Now that we have recalculated the absolute path, or retained it in the case that the input folder wasn't available, show the dialog box.
                string newFilePath = Morph.FileDialogHelper.ShowOpenFileDialog(null, null, _extensionFilter, filePath, true);
                // A null result means the dialog was cancelled, so the text and PathChanged are
                // left untouched.
                if (newFilePath != null)
                {
                    SetText(newFilePath);
                    OnPathChanged(EventArgs.Empty);                   
                }
            }
            catch (Exception e)
            {
                // Any failure is shown to the user instead of propagating. This includes
                // Path.Combine throwing when the base has no parent directory.
                MessageDialogs.ShowError(StringResources.Get(1620321651) + e.Message, (DependencyObject)this);
            }
        }

        /// <summary>
        /// The value in the text box
        /// </summary>
        /// <returns>File path</returns>
        public string GetTrimmedText()
        {
            return Text.Trim();
        }

        /// <summary>
        /// The value in the text box
        /// </summary>
        /// <param name="filePath">File path</param>
        public void SetText(string filePath)
        {
            this.Text = filePath;
        }

        /// <summary>
        /// Check if the path doesn't have illegal characters
        /// </summary>
        /// <param name="path"></param>
        /// <returns>File path</returns>
        private bool IsValidPath(string path)
        {
            return (path.IndexOfAny(Path.GetInvalidPathChars()) < 0);
        }

        /// <summary>
        /// Validates the path in the text box
        /// </summary>
        /// <param name="required">Whether an input is required</param>
        /// <param name="focusAction">Optional : an action to run before focusing the path editor const if the path/text is invalid.</param>
        /// <returns>True if validation passes.</returns>
        public bool ValidateInput(bool required, Action focusAction)
        {
            // Empty text fails only when required. When not required it reaches the next check and
            // passes, since it has no invalid characters.
            if(required && string.IsNullOrEmpty(GetTrimmedText()))
            {
                // focusAction runs before Focus and before the error dialog opens.
                if(focusAction != null) { focusAction(); }
                Focus();
                MessageDialogs.ShowError(StringResources.Get(1620416580), (DependencyObject)this);
                return false;
            }

            if(!IsValidPath(GetTrimmedText()))
            {
                if(focusAction != null) { focusAction(); }
                Focus();
                MessageDialogs.ShowError(StringResources.Get(1620416614), (DependencyObject)this);
                return false;
            }

            return true;
        }

        public event EventHandler PathChanged;

        private void OnPathChanged(EventArgs e)
        {
            PathChanged?.Invoke(this, e);
        }

        #endregion

        #region Fields

        private string _extensionFilter = StringResources.Get(1620416690);
        private string _inputFolderPath = string.Empty;

        #endregion
    }
}
