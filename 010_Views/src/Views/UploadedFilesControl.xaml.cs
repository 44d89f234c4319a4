/*
 * Manages a list of UploadedFileInfo items shown in fileList, filled either from the Add button's
 * file dialog or by dropping files onto the control, and checked against the limits of a
 * FileUploadsParameter. Both routes end in FilesReceived, which validates each path and adds the
 * batch only if every file passes. ResizeControl then refreshes which hint, icon and summary
 * elements show. SetParameter must run before files arrive for the limits to apply, since
 * ValidateFile skips every check while no parameter is set. Locking the control hides the drop
 * icon and turns off dropping, and ValidateFiles is a separate later check of the whole list
 * against the same limits.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    sealed partial class FileUploadControl : UserControl
    {
        #region fields

        /// <summary>
        /// Limits used for validation and for the requirement tags; null until SetParameter is
        /// called.
        /// </summary>
        FileUploadsParameter _Parameter;
        bool _ShowsHint;
        bool _Locked;
        /// <summary>
        /// Number of files already accepted from the batch FilesReceived is processing.
        /// ValidateFile reads it so that earlier files of the same batch count against the maximum.
        /// </summary>
        int _BatchFileCount;

        #endregion fields

        #region constructors

        public FileUploadControl()
        {
            InitializeComponent();
            // Starting with an empty collection keeps GetFiles from returning null before a caller
            // supplies its own list.
            SetFiles(new ObservableCollection<UploadedFileInfo>());
        }

        #endregion constructors

        #region methods

        void ResizeControl()
        {
            bool w_ItemsVisible = !CollectionUtil.IsListNullOrEmpty(GetFiles());
            WpfUtil.SetVisibility(w_ItemsVisible, itemSummary);
            // The empty-list text shows only when there are no files. Even then it is hidden only
            // when the control is locked and the hint is on, so a locked control with no hint
            // still shows it.
            WpfUtil.SetVisibility(!w_ItemsVisible && (!_Locked || !_ShowsHint), emptyText);
            WpfUtil.SetVisibility(!IsLocked(), dropIcon);
            // A locked control loses the 5-unit top margin along with the drop icon.
            itemsBorder.Margin = IsLocked() ? new Thickness(0) : new Thickness(0, 5, 0, 0);
        }

        /// <summary>
        /// Builds one tag per limit above zero; a maximum count or size of zero gets no tag, though
        /// ValidateFile still refuses files against it.
        /// </summary>
        void InitializeAttributeValidationResult()
        {
            requirementsPanel.ResetTags();

            if (GetParameter().MinFileCount > 0)
            {
                requirementsPanel.AddTag("Minimum: " 
                    + ContractsUtil.QuantityString(GetParameter().MinFileCount, "files"));
            }

            if (GetParameter().MaxFileCount > 0)
            {
                requirementsPanel.AddTag("Maximum: " 
                    + ContractsUtil.QuantityString(GetParameter().MaxFileCount, "files"));
            }

            string w_AllowedExtensionsString = GetParameter().AllowedExtensionsToString("files");
            if (!string.IsNullOrEmpty(w_AllowedExtensionsString))
            {
                requirementsPanel.AddTag("Formats allowed: " + w_AllowedExtensionsString);
            }

            if (GetParameter().MaxFileSizeKB > 0)
            {
                requirementsPanel.AddTag($"File should be smaller than {GetParameter().MaxFileSizeKB} KB.");
            }

            WpfUtil.SetVisibility(requirementsPanel.HasTags(), requirementsPanel);
        }

        void FilesReceived(string[] a_Files)
        {
            if (!CollectionUtil.IsListNullOrEmpty(a_Files))
            {
                List<UploadedFileInfo> w_FilesToAdd = [];

                // Any failure in this loop returns at once, before the add loop below, so one bad
                // path means no file from the batch is added.
                for (int w_Index = 0; w_Index <= a_Files.Length - 1; w_Index++)
                {
                    // Shortcut paths are resolved first, so the folder, extension and size checks
                    // see the resolved path.
                    string w_FilePath = ShortcutHelper.ResolveShortcut(a_Files[w_Index]);
                    if (FileSystemUtil.IsDirectoryPath(w_FilePath))
                    {
                        WindowHelper.ActivateParentWindow(this);
                        MessageDialogs.ShowError("Folders cannot be uploaded.", Window.GetWindow(this));
                        return;
                    }

                    FileInfo w_FileInfo = new FileInfo(w_FilePath);
                    // Example: with two files listed and a maximum of three, dropping two files
                    // passes the first (2 + 0 + 1 = 3) and refuses the second (2 + 1 + 1 = 4), so
                    // neither is added.
                    _BatchFileCount = w_FilesToAdd.Count;
                    if (!ValidateFile(w_FileInfo))
                    {
                        return;
                    }

                    UploadedFileInfo w_UploadedFileInfo = UploadedFileInfo.FromFileInfo(w_FileInfo);
                    // Duplicates are checked against files already in the list and against
                    // others in the same batch.
                    if (GetFiles().Any(a_X => a_X.Equals(w_UploadedFileInfo))
                        || w_FilesToAdd.Any(a_X => a_X.Equals(w_UploadedFileInfo)))
                    {
                        WindowHelper.ActivateParentWindow(this);
                        MessageDialogs.ShowError("The file " + w_FileInfo.Name + " already exists.", Window.GetWindow(this));
                        return;
                    }
                    w_FilesToAdd.Add(w_UploadedFileInfo);
                }

                foreach (UploadedFileInfo w_UploadedFileInfo in w_FilesToAdd)
                {
                    GetFiles().Add(w_UploadedFileInfo);
                }
                ResizeControl();
            }
        }

        bool ValidateFile(FileInfo a_FileInfo)
        {
            if (GetParameter() != null)
            {
                // Counts files already added and earlier files of the same batch. A MaxFileCount
                // of zero refuses every file, as the parameter's own count check does.
                if (GetFiles().Count + _BatchFileCount + 1 > GetParameter().MaxFileCount)
                {
                    WindowHelper.ActivateParentWindow(this);
                    MessageDialogs.ShowError($"Maxiumum allowed number of uploaded files is {GetParameter().MaxFileCount}.", Window.GetWindow(this));
                    return false;
                }
                if (!GetParameter().IsExtensionAllowed(a_FileInfo.Extension))
                {
                    WindowHelper.ActivateParentWindow(this);
                    // The extension from FileInfo includes its leading dot, and the allowed list
                    // is appended after a resolved resource string.
                    MessageDialogs.ShowError("File extensions allowed: "
                        + a_FileInfo.Extension.RemoveIfStartsWith("|")
                        + ResourceStrings.ResolveString(548532478)
                        + GetParameter().AllowedExtensionsToString("")
                        , Window.GetWindow(this));
                    return false;
                }
                // Integer division truncates the size to whole kilobytes. With a 100 KB limit, a
                // file of 103,423 bytes counts as 100 KB and passes, while one of 103,424 bytes
                // counts as 101 and fails. A limit of zero still admits files under 1,024 bytes.
                if ((a_FileInfo.Length / 1024) > GetParameter().MaxFileSizeKB)
                {
                    WindowHelper.ActivateParentWindow(this);
                    MessageDialogs.ShowError($"Maximum allowed file size is {GetParameter().MaxFileSizeKB} KB.", Window.GetWindow(this));
                    return false;
                }
            }

            return true;
        }

        void ButtonAddClick(object a_Sender, RoutedEventArgs a_Args)
        {
            // Errors from the dialog or from reading file details, such as FileInfo.Length on a
            // path that no longer exists, end up here as one error message instead of propagating.
            try
            {
                string[] w_Files = FileDialogService.ShowOpenFiles(ResourceStrings.ResolveString(548532315), null, "Select one or more files to import",
                    null, true, Window.GetWindow(this));
                if (!CollectionUtil.IsListNullOrEmpty(w_Files))
                {
                    FilesReceived(w_Files);
                }
            }
            catch (Exception w_Exception)
            {
                WindowHelper.ActivateParentWindow(this);
                MessageDialogs.ShowError("Error uploading file(s): " + w_Exception.Message, Window.GetWindow(this));
            }
        }

        void RemoveFileClick(object a_Sender, RoutedEventArgs a_Args)
        {
            // The sender must be an ImageButton whose Tag holds the list item. A Tag that is null
            // or not in the list makes Remove do nothing.
            UploadedFileInfo w_UploadedFileInfo = (UploadedFileInfo)(((ImageButton)a_Sender).Tag);
            GetFiles().Remove(w_UploadedFileInfo);
            ResizeControl();
        }

        /// <summary>
        /// Checks the whole list in order: minimum count, maximum count, then each file's size with
        /// the same truncated kilobyte comparison as ValidateFile. Only the first failure is
        /// reported, and the callback runs before its error dialog appears. The parameter's fields
        /// are read directly, so SetParameter must have been given a parameter first.
        /// </summary>
        public bool ValidateFiles(Action a_ValidationFailedAction)
        {
            if (GetFiles().Count < GetParameter().MinFileCount)
            {
                a_ValidationFailedAction?.Invoke();
                MessageDialogs.ShowError($"Imports require a minimum of {GetParameter().MinFileCount} files.", this);
                return false;
            }

            if (GetFiles().Count > GetParameter().MaxFileCount)
            {
                a_ValidationFailedAction?.Invoke();
                MessageDialogs.ShowError($"Imports allow a maximum of {GetParameter().MaxFileCount} files.", this);
                return false;
            }

            foreach (UploadedFileInfo w_UF in GetFiles())
            {
                if ((w_UF.Length / 1024) > GetParameter().MaxFileSizeKB)
                {
                    a_ValidationFailedAction?.Invoke();
                    MessageDialogs.ShowError($"File {w_UF.DisplayName} is larger than the maximum allowed file size ({GetParameter().MaxFileSizeKB} KB)",
                        this);
                    return false;
                }
            }

            return true;
        }

        public bool IsDropOverlayVisible()
        {
            return dropOverlay.Visibility == Visibility.Visible;
        }

        public void ShowDropOverlay()
        {
            // The empty-list text is hidden while the overlay shows; HideDropOverlay restores it
            // through ResizeControl.
            if (emptyText.IsVisible)
            {
                WpfUtil.SetVisibility(false, emptyText);
            }
            WpfUtil.SetVisibility(true, dropOverlay);
        }

        public void HideDropOverlay()
        {
            WpfUtil.SetVisibility(false, dropOverlay);
            ResizeControl();
        }

        protected override void OnDragEnter(DragEventArgs a_DragEventArgs)
        {
            // Refusing is the default: the effect stays None when the control is locked, when the
            // data holds no file paths, or when any dropped path resolves to a folder.
            a_DragEventArgs.Effects = DragDropEffects.None;
            if (IsEditable && a_DragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] w_Files = (string[])a_DragEventArgs.Data.GetData(DataFormats.FileDrop);
                for (int w_Index = 0; w_Index <= w_Files.Length - 1; w_Index++)
                {
                    if (FileSystemUtil.IsDirectoryPath(ShortcutHelper.ResolveShortcut(w_Files[w_Index])))
                    {
                        // Returning here skips both the overlay and the base handler for the whole
                        // drag.
                        return;
                    }
                }
                a_DragEventArgs.Effects = DragDropEffects.Move;
                ShowDropOverlay();
                a_DragEventArgs.Handled = true;
            }
            base.OnDragEnter(a_DragEventArgs);
        }

        protected override void OnDragLeave(DragEventArgs a_DragEventArgs)
        {
            if (dropOverlay.Visibility == Visibility.Visible)
            {
                HideDropOverlay();
                a_DragEventArgs.Handled = true;
            }
            base.OnDragLeave(a_DragEventArgs);
        }

        void WousedropOnDragandDrop(object a_Sender, DragEventArgs a_DragEventArgs)
        {
            // Without file data only the overlay is hidden. With file data, HideDropOverlay also
            // reruns ResizeControl before the files are processed.
            WpfUtil.SetVisibility(false, dropOverlay);
            if (a_DragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] w_Files = (string[])a_DragEventArgs.Data.GetData(DataFormats.FileDrop);
                HideDropOverlay();
                FilesReceived(w_Files);
            }
        }

        #endregion methods

        #region properties

        public ObservableCollection<UploadedFileInfo> GetFiles()
        {
            // The as cast returns null if ItemsSource has been set to anything other than an
            // ObservableCollection of UploadedFileInfo.
            return fileList.ItemsSource as ObservableCollection<UploadedFileInfo>;
        }

        public void SetFiles(ObservableCollection<UploadedFileInfo> a_FilesSource)
        {
            fileList.ItemsSource = a_FilesSource;
            ResizeControl();
        }

        public FileUploadsParameter GetParameter()
        {
            return _Parameter;
        }

        public void SetParameter(FileUploadsParameter a_Parameter)
        {
            // The requirement tags are rebuilt right away from the new parameter's fields, so this
            // expects a non-null parameter.
            _Parameter = a_Parameter;
            InitializeAttributeValidationResult();
        }

        public bool GetShowsHint()
        {
            return _ShowsHint;
        }

        public void SetShowsHint(bool a_Value)
        {
            _ShowsHint = a_Value;
            // Turning the hint off replaces the empty-list text with drag-and-drop instructions.
            // Turning it back on leaves that text in place and only changes when it shows.
            if (!_ShowsHint)
            {
                emptyText.Text = "Drag and drop a file or click the plus button to add a file.";
            }
            ResizeControl();
        }

        public bool IsLocked()
        {
            return _Locked;
        }

        public void SetLocked(bool a_Value)
        {
            _Locked = a_Value;
            ResizeControl();
            // Clearing AllowDrop keeps a locked control from acting as a drop target; OnDragEnter
            // also checks IsEditable.
            AllowDrop = !_Locked;
        }

        public bool IsEditable
        {
            get => !IsLocked();
        }

        #endregion properties
    }
}
