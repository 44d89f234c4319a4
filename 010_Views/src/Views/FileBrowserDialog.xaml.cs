using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Views
{
    /// <summary>
    /// Interaction logic for FileBrowserDialog.xaml
    /// </summary>
    internal sealed partial class FileBrowserDialog : DialogWindow
    {
        #region Fields ----------------------------------------------------

        private bool allowFiles = false;
        private bool allowFolders = false;
        private bool allowRootFolder = false;
        private FileBrowserBase fileBrowser = null;
        private string itemPath = string.Empty;
        private string itemName = string.Empty;
        private string fileFilter = string.Empty;
        private string fullBrowseItem = string.Empty;

        #endregion

        #region Constructor -----------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="FileBrowserDialog" /> class.
        /// </summary>
        public FileBrowserDialog()
        {
            this.InitializeComponent();
            this.Loaded += Init;
        }

        #endregion

        #region Getters & Setters -----------------------------------------

        /// <summary>
        /// Gets the selected item path.
        /// </summary>
        /// 
        /// <returns>The selected item path.</returns>
        public string GetResultPath()
        {
            return this.itemPath;
        }

        /// <summary>
        /// Sets the selected item path.
        /// </summary>
        /// 
        /// <param name="path">The selected item path.</param>
        public void SetResultPath(string path)
        {
            this.itemPath = path;
        }

        /// <summary>
        /// Gets the message shown above the tree.
        /// </summary>
        /// 
        /// <returns>The message.</returns>
        public string GetMessage()
        {
            return this.itemName;
        }

        /// <summary>
        /// Sets the message shown above the tree.
        /// </summary>
        /// 
        /// <param name="name">The message.</param>
        public void SetMessage(string name)
        {
            this.itemName = name;
        }

        /// <summary>
        /// Gets the message shown when the selection is not valid.
        /// </summary>
        /// 
        /// <returns>The message for an invalid selection.</returns>
        public string GetEmptyMessage()
        {
            return this.fileFilter;
        }

        /// <summary>
        /// Sets the message shown when the selection is not valid.
        /// </summary>
        /// 
        /// <param name="filter">The message for an invalid selection.</param>
        public void SetEmptyMessage(string filter)
        {
            this.fileFilter = filter;
        }

        /// <summary>
        /// Gets the initial file name text.
        /// </summary>
        /// 
        /// <returns>The initial file name text.</returns>
        public string GetInitialText()
        {
            return this.fullBrowseItem;
        }

        /// <summary>
        /// Sets the initial file name text.
        /// </summary>
        /// 
        /// <param name="browse">The initial file name text.</param>
        public void SetInitialText(string browse)
        {
            this.fullBrowseItem = browse;
        }

        /// <summary>
        /// Checks if a file name is entered by the user.
        /// </summary>
        /// 
        /// <returns>If a file name is entered by the user.</returns>
        public bool GetIsFileNameEntry()
        {
            return this.allowFiles;
        }

        /// <summary>
        /// Sets if a file name is entered by the user.
        /// </summary>
        /// 
        /// <param name="isEnabled">If a file name is entered by the user.</param>
        public void SetIsFileNameEntry(bool isEnabled)
        {
            this.allowFiles = isEnabled;
        }

        /// <summary>
        /// Checks if a selection without a file is treated as empty.
        /// </summary>
        /// 
        /// <returns>If a selection without a file is treated as empty.</returns>
        public bool GetAllowEmptySelection()
        {
            return this.allowFolders;
        }

        /// <summary>
        /// Sets if a selection without a file is treated as empty.
        /// </summary>
        /// 
        /// <param name="isEnabled">If a selection without a file is treated as empty.</param>
        public void SetAllowEmptySelection(bool isEnabled)
        {
            this.allowFolders = isEnabled;
        }

        /// <summary>
        /// Checks if root folder selection is allowed.
        /// </summary>
        /// 
        /// <returns>If root folder selection is allowed.</returns>
        public bool GetAllowRootSelection()
        {
            return this.allowRootFolder;
        }

        /// <summary>
        /// Sets if root folder selection is allowed.
        /// </summary>
        /// 
        /// <param name="isAllowed">If root folder selection is allowed.</param>
        public void SetAllowRootSelection(bool isAllowed)
        {
            this.allowRootFolder = isAllowed;
        }

        /// <summary>
        /// Retrieves the file tree browser.
        /// </summary>
        /// 
        /// <returns>The file browser.</returns>
        public FileBrowserBase GetBrowser()
        {
            return this.fileBrowser;
        }

        /// <summary>
        /// Sets the file tree browser.
        /// </summary>
        /// 
        /// <param name="browser">The file browser.</param>
        public void SetBrowser(FileBrowserBase browser)
        {
            this.fileBrowser = browser;
        }

        #endregion

        #region Event Handlers -------------------------------------------

        /// <summary>
        /// async void is needed because this is an event handler. An exception thrown after an
        /// await is not returned to any caller.
        /// </summary>
        [SuppressMessage("Major Code Smell", "S3168:\"async\" methods should not return \"void\"", Justification = "<Pending>")]
        private async void Init(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            this.RefreshFullBrowseItemName();

            // The awaits below let the window show and take input before the tree has loaded. The
            // message and initial name are set only after loading ends.
            this.fileTree.Focus();
            if (this.GetBrowser() != null)
            {
                // With no starting path, only the root is loaded. Otherwise the tree is asked to
                // select the given path, and the result of that call is discarded.
                if (string.IsNullOrEmpty(this.GetResultPath()))
                {
                    await this.fileTree.LoadRootAsync(this.GetBrowser());
                }
                else
                {
                    _ = await this.fileTree.SelectPathAsync(this.GetBrowser(), this.GetResultPath());
                }
            }

            if (!string.IsNullOrEmpty(this.GetMessage()))
            {
                this.messageBlock.Text = this.GetMessage();
            }

            // The initial text goes into nameBox only in file-name-entry mode. This raises
            // TextChanged, so pathBox is built from whatever the tree has selected by then.
            if (this.GetIsFileNameEntry())
            {
                this.nameBox.Text = this.GetInitialText();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Set after base initialization so the window can be resized freely. Manual sizing
            // keeps the size from the markup rather than fitting the content.
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }

        /// <summary>
        /// Shows the name and path rows only in file-name-entry mode. Otherwise the tree margin
        /// drops its bottom edge, so the tree sits against the button row.
        /// </summary>
        private void RefreshFullBrowseItemName()
        {
            WpfUtil.SetVisibility(this.GetIsFileNameEntry(), this.nameLabel, this.nameBox, this.pathLabel, this.pathBox);

            this.fileTree.Margin = this.GetIsFileNameEntry() ? new System.Windows.Thickness(10) : new System.Windows.Thickness(10, 10, 10, 0);
        }

        private void RefreshDisplayedItemName(object sender, EventArgs e)
        {
            if (!this.GetIsFileNameEntry())
            {
                return;
            }

            // The handler is detached while the boxes are filled from the tree selection, so that
            // setting nameBox.Text does not run HandleItemNameChanged and rebuild pathBox from the
            // new name. It is attached again at the end, so the user's later typing still updates
            // the path.
            this.nameBox.TextChanged -= this.HandleItemNameChanged;
            if (this.fileTree.GetSelectedFile() != null)
            {
                this.nameBox.Text = this.fileTree.GetSelectedFile().Name;
                this.pathBox.Text = this.fileTree.GetSelectedFile().FullPath;
            }
            else
            {
                this.nameBox.Text = string.Empty;
                this.pathBox.Text = string.Empty;
            }

            this.nameBox.TextChanged += this.HandleItemNameChanged;
        }

        private void HandleFileSelectionFailure(object sender, ErrorEventArgs e)
        {
            // A null title is replaced by an empty string so that ToLower does not fail. The error
            // is reported first and then shown, owned by this dialog.
            string title = e.GetTitle() ?? string.Empty;
            ErrorReporter.Report(e.GetException(), title);
            MessageService.ShowError(ResourceStrings.Lookup(1419730331) + title.ToLower() + ResourceStrings.Lookup(1419730342) + e.GetException().Message, this);
        }

        private void HandleItemNameChanged(object sender, TextChangedEventArgs e)
        {
            // Leading and trailing spaces typed by the user never reach the path.
            string itemName = this.nameBox.Text.Trim();

            // The path is built from what is selected. For a file, the file's Path, plus a
            // looked-up string if that Path is not empty, plus the trimmed name. For a root
            // folder, only the name. For any other folder, its FullPath, the same looked-up
            // string, then the name. With nothing selected, the path is cleared.
            if (this.fileTree.GetSelectedFile() != null)
            {
                string itemPath = this.fileTree.GetSelectedFile().Path;
                if (!string.IsNullOrEmpty(itemPath))
                {
                    itemPath = itemPath + ResourceStrings.Lookup(1419678360);
                }

                this.pathBox.Text = itemPath + itemName;
            }
            else if (this.fileTree.GetSelectedFolder() != null)
            {
                if (this.fileTree.GetSelectedFolder().IsRoot)
                {
                    this.pathBox.Text = itemName;
                }
                else
                {
                    this.pathBox.Text = this.fileTree.GetSelectedFolder().FullPath + ResourceStrings.Lookup(1419678360) + itemName;
                }
            }
            else
            {
                this.pathBox.Text = string.Empty;
            }
        }

        private void SelectedInputItem(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.GetIsFileNameEntry())
            {
                // In file-name-entry mode the path text alone is the result, whatever the tree
                // selection is. An empty pathBox leads to the warning below.
                this.SetResultPath(this.pathBox.Text);
            }
            else if (this.fileTree.GetSelectedItem() != null)
            {
                // When allowFolders is set and the selection is not a file (for example a folder),
                // the result is cleared on purpose. The dialog then fails unless the root check
                // below accepts the selection.
                if (this.GetAllowEmptySelection() && this.fileTree.GetSelectedFile() == null)
                {
                    this.SetResultPath(null);
                }
                else
                {
                    this.SetResultPath(this.fileTree.GetSelectedItem().FullPath);
                }
            }
            else
            {
                this.SetResultPath(null);
            }

            // A non-empty result path always closes the dialog with success. A null or empty path
            // gets one more chance through the root check below. Without that, the error message
            // is shown and the dialog stays open.
            if (!string.IsNullOrEmpty(this.GetResultPath()))
            {
                this.DialogResult = true;
            }

            // Check Root
            else if (this.fileTree.GetSelectedItem() is Folder && this.fileTree.GetSelectedItem().ParentFolder == null && this.GetAllowRootSelection())
            {
                this.DialogResult = true;
            }
            else
            {
                /////////////////// Item selection failed ////////////////

                string warningMessage = string.Empty;
                // Message precedence: the caller's empty message, then a message for the
                // allowFolders mode, then a default.
                if (!string.IsNullOrEmpty(this.GetEmptyMessage()))
                {
                    warningMessage = this.GetEmptyMessage();
                }
                else if (this.GetAllowEmptySelection())
                {
                    warningMessage = ResourceStrings.Lookup(1419658575);
                }
                else
                {
                    warningMessage = ResourceStrings.Lookup(1419730348);
                }

                MessageService.ShowError(warningMessage, this);
            }
        }

        #endregion

        #region Misc ----------------------------------------------------

        /// <summary>
        /// Creates and shows a modal item browse dialog box.
        /// </summary>
        /// 
        /// <param name="browser">The tree browser.</param>
        /// <param name="selectedPath">The path selected initially.</param>
        /// <param name="title">The title to use.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="emptyMessage">The message to display on selection failure.</param>
        /// <param name="isFileNameEntry">If a file name is entered by the user.</param>
        /// <param name="allowEmptySelection">If a selection without a file is treated as empty.</param>
        /// <param name="allowRootSelection">If the root folder is acceptable.</param>
        /// <param name="initialText">The initial file name text.</param>
        /// <param name="owner">The parent window.</param>
        /// 
        /// <returns>The item browsed.</returns>
        public static string ShowFileBrowser(FileBrowserBase browser, string selectedPath, string title, string message,
            string emptyMessage, bool isFileNameEntry, bool allowEmptySelection, bool allowRootSelection, string initialText, Window owner)
        {
            // The setters below only store values. The tree, message and name box read them in the
            // Loaded handler, so they must all be set before ShowDialog.
            FileBrowserDialog inputDialog = new FileBrowserDialog();

            inputDialog.SetBrowser(browser);
            inputDialog.SetResultPath(selectedPath);
            inputDialog.SetMessage(message);
            inputDialog.SetEmptyMessage(emptyMessage);
            inputDialog.SetIsFileNameEntry(isFileNameEntry);
            inputDialog.SetAllowEmptySelection(allowEmptySelection);
            inputDialog.SetAllowRootSelection(allowRootSelection);
            inputDialog.SetInitialText(initialText);

            // Set Title
            if (!string.IsNullOrEmpty(title))
            {
                inputDialog.Title = title;
            }

            // ShowDialog returns a nullable bool. Value works here because a dialog closed through
            // ShowDialog has its result set to true or false.
            if (inputDialog.ShowDialog().Value)
            {
                return inputDialog.GetResultPath();
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
