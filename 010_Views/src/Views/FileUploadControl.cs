/*
 * Lets the user collect local files for upload and checks them against the limits of a
 * FileUploadsParameter. Files arrive from a file dialog or by drag and drop, and both paths end in
 * AddFiles, which resolves shortcuts, checks each file and appends the whole batch to the list
 * bound to FileList or adds nothing. UpdateUi re-derives the empty-state, hint and notice
 * visibility from the list and the read-only flag after every change. SetParameter must be called
 * before files are added or validated, because the limits, the info lines and Validate all read
 * the stored parameter.
 */
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for FileUploadControl.xaml
    /// </summary>
    internal sealed partial class FileUploadControl : System.Windows.Controls.UserControl
    {
        private FileUploadsParameter _param;
        private bool _emptinessAllowed;
        private bool _disableDragging;

        public FileUploadControl()
        {
            // InitializeComponent has to run first, since SetUploadedFiles and UpdateUi touch
            // FileList and the other named elements it creates.
            InitializeComponent();
            this.SetUploadedFiles(new ObservableCollection<UploadedFileInfo>());
        }

        private void UpdateUi()
        {
            // The hint is hidden whenever files exist; when the list is empty it shows unless the
            // control is read-only and emptiness is allowed.
            bool hasFiles = !CollectionUtil.IsListNullOrEmpty(this.GetUploadedFiles());
            WpfUtil.SetVisibility(!hasFiles, EmptyState);
            WpfUtil.SetVisibility(!hasFiles && (!_disableDragging || !_emptinessAllowed), HintText);
            WpfUtil.SetVisibility(!this.IsReadOnly(), ReadOnlyNotice);
            ContentBorder.Margin = !this.IsReadOnly() ? new Thickness(0,5,0,0) : new Thickness(0);
        }

        private void UpdateInfo()
        {
            // Rebuilds the limit summary from scratch; a limit of zero or less adds no line, and
            // the block hides when no line was added.
            Messages.Clear();
            if (this.GetParameter().MinFileCount > 0)
            {
                Messages.AddLine("Minimum file count: " + ContractsUtil.QuantityString(this.GetParameter().MinFileCount, "file"));
            }
            if (this.GetParameter().MaxFileCount > 0)
            {
                Messages.AddLine("Maximum file count: " + ContractsUtil.QuantityString(this.GetParameter().MaxFileCount, "file"));
            }
            var extensions = this.GetParameter().AllowedExtensionsToString();
            if (!string.IsNullOrEmpty(extensions))
            {
                Messages.AddLine("Allowed extensions are " + extensions);
            }
            if (this.GetParameter().MaxFileSizeKB > 0)
            {
                Messages.AddLine($"Maximum file size: {this.GetParameter().MaxFileSizeKB} KB");
            }
            WpfUtil.SetVisibility(!Messages.IsEmpty(), Messages);
        }

        /// <summary>
        /// Works all-or-nothing: every file is checked into a local batch first, and the first
        /// directory, failed condition or duplicate shows one error and returns before anything
        /// reaches the list, so valid earlier files of the same drop are dropped too.
        /// </summary>
        private void AddFiles(string[] files)
        {
            if (!CollectionUtil.IsListNullOrEmpty(files))
            {
                List<UploadedFileInfo> toBeUploadedFiles = new List<UploadedFileInfo>();
                for (int i = 0; i < files.Length; i++)
                {
                    // Shortcuts are resolved first, so the directory, extension and size checks
                    // apply to the target rather than the link.
                    string path = ShortcutHelper.ResolveShortcut(files[i]);
                    if (FileSystemUtil.IsDirectoryPath(path))
                    {
                        ActionImages.PlayExclamation(this);
                        ErrorReporter.ShowError("Cannot add a directory", Window.GetWindow(this));
                        return;
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(path);
                        if (!this.AreFileConditionsFulfilled(fileInfo, toBeUploadedFiles.Count))
                        {
                            return;
                        }
                        UploadedFileInfo uploadedFileInfo = UploadedFileInfo.FromFileInfo(fileInfo);
                        // Duplicates are found through UploadedFileInfo.Equals, against files
                        // already in the list and earlier files of the same batch.
                        if (this.GetUploadedFiles().Any(x => x.Equals(uploadedFileInfo))
                            || toBeUploadedFiles.Any(x => x.Equals(uploadedFileInfo)))
                        {
                            ActionImages.PlayExclamation(this);
                            ErrorReporter.ShowError("File already added: "+fileInfo.Name, Window.GetWindow(this));
                            return;
                        }
                        toBeUploadedFiles.Add(uploadedFileInfo);
                    }
                }
                // Files are added only after the whole batch passed, so the bound list never holds
                // part of a failed batch.
                foreach (var uFile in toBeUploadedFiles)
                {
                    this.GetUploadedFiles().Add(uFile);
                }
                this.UpdateUi();
            }
        }

        /// <summary>
        /// Checks count, extension and size in that order and reports only the first failure; with
        /// no parameter set every file passes.
        /// </summary>
        private bool AreFileConditionsFulfilled(FileInfo fileInfo, int batchCount)
        {
            if (this.GetParameter() != null)
            {
                // Counts the incoming file and the earlier files of the same batch as already
                // added, so with 3 files listed and MaxFileCount 3 a fourth is refused.
                if (this.GetUploadedFiles().Count + batchCount + 1 > this.GetParameter().MaxFileCount)
                {
                    ActionImages.PlayExclamation(this);
                    ErrorReporter.ShowError($"There are already {this.GetParameter().MaxFileCount} file(s).", Window.GetWindow(this));
                    return false;
                }
                if (!this.GetParameter().IsExtensionAllowed(fileInfo.Extension))
                {
                    ActionImages.PlayExclamation(this);
                    ErrorReporter.ShowError("File extension '"+ StringUtil.RemoveIfStartsWith(fileInfo.Extension, ".") + "' not allowed. Please select " + this.GetParameter().AllowedExtensionsToString() , Window.GetWindow(this));
                    return false;
                }
                // The division is integer, so a 2047-byte file counts as 1 KB and passes a
                // MaxFileSizeKB of 1.
                if (fileInfo.Length / 1024 > this.GetParameter().MaxFileSizeKB)
                {
                    ActionImages.PlayExclamation(this);
                    ErrorReporter.ShowError($"File exceeds maximum size {this.GetParameter().MaxFileSizeKB} KB.", Window.GetWindow(this));
                    return false;
                }
            }
            return true;
        }

        private void _importFilesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the dialog or from adding, such as a file that cannot be
                // read, is shown as a single error rather than escaping the click handler.
                var files = FileDialogs.SelectFiles("Add a file", null, "All files (*.*)|*.*", null, true, Window.GetWindow(this));
                if (!CollectionUtil.IsListNullOrEmpty(files))
                {
                    this.AddFiles(files);
                }
            } catch (Exception ex)
            {
                ActionImages.PlayExclamation(this);
                ErrorReporter.ShowError("Could not add file: " + ex.Message, Window.GetWindow(this));
            }
        }

        private void _deleteFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Each delete button carries its row's UploadedFileInfo in Tag, which identifies the
            // item to remove.
            UploadedFileInfo toBeRemoved  = (UploadedFileInfo)((Morph.Controls.ImageButton)sender).Tag;
            this.GetUploadedFiles().Remove(toBeRemoved);
            this.UpdateUi();
        }

        /// <summary>
        /// Rechecks the whole current list against the parameter; on the first failure it calls the
        /// optional callback before showing the error, then returns false.
        /// </summary>
        public bool Validate(Action? f)
        {
            if (this.GetUploadedFiles().Count < _param.MinFileCount)
            {
                f?.Invoke();
                ErrorReporter.ShowError($"At least {_param.MinFileCount} files are required.", this);
                return false;
            }
            if (this.GetUploadedFiles().Count > _param.MaxFileCount)
            {
                f?.Invoke();
                ErrorReporter.ShowError($"At most {_param.MaxFileCount} files are required.", this);
                return false;
            }
            foreach (UploadedFileInfo uFile in this.GetUploadedFiles())
            {
                // The length is divided by 1024 before the comparison, so the size test rounds
                // down as in AreFileConditionsFulfilled.
                if ((double)(uFile.Length / 1024) > (double)_param.MaxFileSizeKB)
                {
                    f?.Invoke();
                    ErrorReporter.ShowError($"File {uFile.DisplayName} exceeds maximum size {_param.MaxFileSizeKB} KB.", this);
                    return false;
                }
            }
            return true;
        }

        public bool IsDropOverlayShown()
        {
            return DropOverlay.Visibility == Visibility.Visible;
        }

        public void ShowDropOverlay()
        {
            // The hint is hidden so it does not show through the overlay; HideDropOverlay restores
            // it through UpdateUi.
            if (HintText.IsVisible)
            {
                WpfUtil.SetVisibility(false, HintText);
            }
            WpfUtil.SetVisibility(true, DropOverlay);
        }

        public void HideDropOverlay() 
        {
            WpfUtil.SetVisibility(false, DropOverlay);
            this.UpdateUi();
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Effects start as None, so a drag carrying no files, any directory, or arriving while
            // dragging is disabled shows the no-drop cursor and the overlay stays hidden.
            e.Effects = DragDropEffects.None;
            if (!_disableDragging && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // A single directory anywhere in the drag rejects the whole drag, matching
                // AddFiles, which would refuse it on drop.
                for (int i = 0; i < files.Length; i++)
                {
                    string path = ShortcutHelper.ResolveShortcut(files[i]);
                    if (FileSystemUtil.IsDirectoryPath(path))
                    {
                        return;
                    }
                }
                e.Effects = DragDropEffects.Copy;
                this.ShowDropOverlay();
                e.Handled = true;
            }
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            if (DropOverlay.Visibility == Visibility.Visible)
            {
                this.HideDropOverlay();
                e.Handled = true;
            }
            base.OnDragLeave(e);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // The overlay is hidden right away; HideDropOverlay below also recomputes the hint
            // before the files are added.
            WpfUtil.SetVisibility(false, DropOverlay);
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                this.HideDropOverlay();
                this.AddFiles(files);
            }
        }

        public ObservableCollection<UploadedFileInfo> GetUploadedFiles()
        {
            // Returns null if ItemsSource was replaced by anything other than this collection
            // type, which the constructor avoids by installing an empty one.
            return FileList.ItemsSource as ObservableCollection<UploadedFileInfo>;
        }

        public void SetUploadedFiles(ObservableCollection<UploadedFileInfo> files)
        {
            FileList.ItemsSource = files;
            this.UpdateUi();
        }

        public FileUploadsParameter GetParameter()
        {
            return _param;
        }

        public void SetParameter(FileUploadsParameter parameter)
        {
            _param = parameter;
            this.UpdateInfo();
        }

        public bool GetHintVisible()
        {
            return _emptinessAllowed;
        }

        /// <summary>
        /// The flag stored here is the one UpdateUi uses for the hint; the hint text is replaced
        /// only when emptiness is not allowed.
        /// </summary>
        public void SetHintVisible(bool emptinessAllowed)
        {
            _emptinessAllowed = emptinessAllowed;
            if (!_emptinessAllowed)
            {
                HintText.Text = "No files to upload.";
            }
            this.UpdateUi();
        }

        public bool IsReadOnly()
        {
            return _disableDragging;
        }

        public void SetReadOnly(bool draggingDisabled)
        {
            // The flag both drives UpdateUi and turns off AllowDrop, and OnDragEnter checks it as
            // well.
            _disableDragging = draggingDisabled;
            this.UpdateUi();
            base.AllowDrop = !_disableDragging;
        }

        public bool IsEditable => !this.IsReadOnly();
    }
}
