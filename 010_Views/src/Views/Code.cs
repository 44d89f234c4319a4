/*
 * Defines WPF view pieces: a row of three dots, a scrolling canvas wrapper that turns
 * column-selection changes into a Finished event, an SCP upload property page, a sorted
 * multi-select task drop-down, and a panel that lists a non-local location and accepts files
 * dropped onto it. The drop panel keeps a busy flag and swaps visibility between its browser,
 * message panel, loading overlay and drop overlay in response to listing events. A drop is checked
 * by TryGetDroppedFiles both on drag enter and on drop, and only an accepted drop opens the local
 * source location and the upload conflict window.
 */
namespace Views
{
    /// <summary>
    /// Grid that lays out three identical round dots side by side, each centred in its own
    /// equal-width column.
    /// </summary>
    internal sealed class IndicatorGrid : System.Windows.Controls.Grid
    {
        #region Constructors

        public IndicatorGrid()
        {
            // Five columns: 7-unit fixed margins at both edges and three star columns that share
            // the remaining width equally, so the dots stay evenly spaced as the grid resizes.
            Morph.Wpf.Common.Utils.WpfUtil.AddGridColumns(this, new System.Windows.GridLength[]{new System.Windows.GridLength(7D), new System.Windows.GridLength(1D, System.Windows.GridUnitType.Star), new System.Windows.GridLength(1D, System.Windows.GridUnitType.Star), new System.Windows.GridLength(1D, System.Windows.GridUnitType.Star), new System.Windows.GridLength(7D)});
            // Dots go into the star columns 1, 2 and 3 of row 0, each spanning one cell; columns 0
            // and 4 stay empty as padding.
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(CreateDot(), this, 1, 0, 1, 1);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(CreateDot(), this, 2, 0, 1, 1);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(CreateDot(), this, 3, 0, 1, 1);
        }

        #endregion Constructors

        #region Methods

        private System.Windows.Shapes.Path CreateDot()
        {
            System.Windows.Shapes.Path dot = new System.Windows.Shapes.Path();
            // A 7 by 7 ellipse at the origin draws a circle that matches the 7-unit margin
            // columns.
            System.Windows.Media.EllipseGeometry geometry = new System.Windows.Media.EllipseGeometry(new System.Windows.Rect(0.00000, 0.00000, 7.00000, 7.00000));
            dot.Data = geometry;
            // The brush comes from a resource lookup, so a missing key makes FindResource throw
            // during construction.
            dot.Fill = (System.Windows.Media.Brush)base.FindResource(ResourceStrings.ResolveString(548664370));
            dot.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            dot.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            return dot;
        }

        #endregion Methods
    }

    /// <summary>
    /// UserControl that hosts a ColumnRulerCanvas inside a scroller and exposes the canvas
    /// operations through its own methods.
    /// </summary>
    internal sealed class ScrollingLogView : System.Windows.Controls.UserControl
    {
        #region Fields

        private ColumnRulerCanvas canvas;
        private ScrollHost scroller;

        #endregion Fields

        #region Constructors

        public ScrollingLogView()
        {
            base.IsTabStop = false;
            canvas = new ColumnRulerCanvas();
            // Subscribing here routes every selected-column change on the canvas to RaiseFinished,
            // which is the only path that raises Finished.
            canvas.AddSelectedColumnChangedHandler(new System.EventHandler(OnCanvasSelectedColumnChanged));
            scroller = global::ControlFactory.CreateContentScroller(canvas, true, default(System.Nullable<System.Windows.Thickness>), System.Windows.Controls.ScrollBarVisibility.Auto, System.Windows.Controls.ScrollBarVisibility.Auto, null);
            // Linking the canvas back to its scroller lets the canvas drive the scroll bars
            // created just above.
            canvas.ScrollOwner = scroller;
            base.Content = scroller;
            base.Background = (System.Windows.Media.Brush)base.FindResource(ResourceStrings.ResolveString(548603395));
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised each time the canvas reports a selected-column change.
        /// </summary>
        public event System.EventHandler Finished;

        #endregion Events

        #region Properties

        /// <summary>
        /// Pass-through to the canvas; the view itself stores no column state.
        /// </summary>
        public Morph.CSContracts.Actions.FixedWidthColumnCollection Columns
        {
            get
            {
                return canvas.Columns;
            }
            set
            {
                canvas.Columns = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Each method from here on forwards one call to the canvas, returning its result unchanged
        /// where there is one; the public name and the canvas member it calls differ in several
        /// cases, so behaviour is set by the canvas member.
        /// </summary>
        public void AppendText(string text)
        {
            canvas.ShowMessage(text);
        }
        public void AppendLine(string text)
        {
            canvas.SetText(text);
        }

        public void ClearText()
        {
            canvas.ClearText();
        }

        public void Refresh()
        {
            canvas.Refresh();
        }

        /// <summary>
        /// Returns the canvas's GetMaxLineLength result.
        /// </summary>
        public int GetLineCount()
        {
            return canvas.GetMaxLineLength();
        }

        /// <summary>
        /// Returns the canvas's GetTotalColumnWidth result.
        /// </summary>
        public int GetVisibleLineCount()
        {
            return canvas.GetTotalColumnWidth();
        }

        /// <summary>
        /// Returns the canvas's GetSelectedColumn result.
        /// </summary>
        public int GetCharCount()
        {
            return canvas.GetSelectedColumn();
        }

        /// <summary>
        /// Passes the value to the canvas's SetSelectedColumn.
        /// </summary>
        public void SetMaxLines(int value)
        {
            canvas.SetSelectedColumn(value);
        }

        public void MoveToStart()
        {
            canvas.AddColumn();
        }

        public void MoveToEnd()
        {
            canvas.RemoveSelectedColumn();
        }

        public void ResetScroll()
        {
            canvas.ClearColumns();
        }

        /// <summary>
        /// Reports the canvas's CanAddColumn result.
        /// </summary>
        public bool CanScrollUp()
        {
            return canvas.CanAddColumn();
        }
        public bool HasSelection()
        {
            return canvas.CanRemoveColumn();
        }

        public bool IsAtEnd()
        {
            return canvas.CanClearColumns();
        }

        private void OnCanvasSelectedColumnChanged(object sender, System.EventArgs e)
        {
            RaiseFinished();
        }

        /// <summary>
        /// The null-conditional invoke makes raising with no subscribers a no-op.
        /// </summary>
        protected void RaiseFinished()
        {
            Finished?.Invoke(this, System.EventArgs.Empty);
        }
        #endregion Methods
    }

    internal sealed partial class ScpUploadPropertyPage : FileTransferPanelBase
    {
        #region Constructors

        /// <summary>
        /// Property page that edits the local file path and remote folder path of an SCP upload
        /// command.
        /// </summary>
        public ScpUploadPropertyPage()
        {
            InitializeComponent();
            // The remote folder editor is set up with its list option hidden.
            remoteFolderEditor.HideListOption();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Casts the base class's transfer command, so a command of any other type throws
        /// InvalidCastException on every call.
        /// </summary>
        public Morph.CSContracts.Commands.FileTransferCommandScpUpload GetUploadCommand()
        {
            return (Morph.CSContracts.Commands.FileTransferCommandScpUpload)GetTransferCommand();
        }

        public override void ShowProperties()
        {
            // The editors receive the Clone() results rather than the command's own path objects,
            // and the command changes only when Apply runs.
            SetLocalFilePath(GetUploadCommand().LocalFilePath.Clone());
            SetRemoteFolderPath(GetUploadCommand().RemoteFolderPath.Clone());
        }

        /// <summary>
        /// Compares each editor value with the command through Equals and records the changed ones
        /// with a label, the old value and the new value; unchanged fields add nothing to the
        /// collection.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if(!GetLocalFilePath().Equals(GetUploadCommand().LocalFilePath))
            {
                changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548544178), GetUploadCommand().LocalFilePath, GetLocalFilePath());
            }
            if(!GetRemoteFolderPath().Equals(GetUploadCommand().RemoteFolderPath))
            {
                changes.AddItem(GetUploadCommand(), ResourceStrings.ResolveString(548542528), GetUploadCommand().RemoteFolderPath, GetRemoteFolderPath());
            }
        }

        public override void Apply()
        {
            // Writes both editor values straight onto the command, with no change check.
            GetUploadCommand().LocalFilePath = GetLocalFilePath();
            GetUploadCommand().RemoteFolderPath = GetRemoteFolderPath();
        }

        private Morph.CSContracts.TypifiedPath GetLocalFilePath()
        {
            return localFilePicker.TypifiedPath;
        }

        private void SetLocalFilePath(Morph.CSContracts.TypifiedPath path)
        {
            // The source dataset is passed along so the picker can offer its column names.
            localFilePicker.SetTypifiedPathWithColumnNames(path, GetSourceDataset());
        }

        private Morph.CSContracts.TypifiedText GetRemoteFolderPath()
        {
            return remoteFolderEditor.TypifiedText;
        }

        private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText text)
        {
            remoteFolderEditor.SetValueWithColumns(text, GetSourceDataset());
        }

        #endregion Methods
    }

    /// <summary>
    /// Multi-select filterable drop-down of Tableau tasks, grouped and labelled through
    /// resource-resolved property names.
    /// </summary>
    internal sealed class TableauTaskList : FilterableDropDown<Morph.CSContracts.Commands.TableauTask>
    {
        #region Constructors

        public TableauTaskList()
        {
            SetItemHeader(ResourceStrings.ResolveString(548559483));
            SetItemProperty(ResourceStrings.ResolveString(548613903));
            // The same resource key is used for the group header and the header text.
            SetGroupHeader(ResourceStrings.ResolveString(548579375));
            SetGroupProperty(ResourceStrings.ResolveString(548581343));
            SetHeaderText(ResourceStrings.ResolveString(548579375));
            SetIsMultiSelect(true);
        }

        #endregion Constructors

        #region Methods

        public void SortTasks(System.Collections.Generic.IEnumerable<Morph.CSContracts.Commands.TableauTask> tasks, Morph.CSContracts.Commands.TableauTask selectedTask)
        {
            // Sorting by TaskType and then by Name keeps tasks of one type together in
            // alphabetical order; tasks A(type 2), B(type 1) and C(type 1) come out as B, C, A.
            System.Collections.Generic.List<Morph.CSContracts.Commands.TableauTask> sortedTasks = System.Linq.Enumerable.ToList(System.Linq.Enumerable.ThenBy(System.Linq.Enumerable.OrderBy(tasks, (Morph.CSContracts.Commands.TableauTask task) =>
            {
                return task.TaskType;
            }), (Morph.CSContracts.Commands.TableauTask task) =>
            {
                return task.Name;
            }));
            // The selected task is matched against the list with TableauTaskComparer.
            SetItems(sortedTasks, selectedTask, new Morph.CSContracts.Commands.TableauTaskComparer(), false, 0);
        }

        #endregion Methods
    }

    internal sealed partial class FileDropPanel : System.Windows.Controls.UserControl
    {
        #region Fields

        /// <summary>
        /// Set to true by ShowError and back to false only when a listing completes.
        /// </summary>
        private bool isBusy;

        #endregion Fields

        #region Constructors

        public FileDropPanel()
        {
            InitializeComponent();
            statusPanel.AddCopyButton(default(System.Nullable<System.Windows.Thickness>), true);
        }

        #endregion Constructors

        #region Properties

        public Morph.DataDrivers.FileManager.Locations.ILocation Location
        {
            get
            {
                return locationBrowser.Location;
            }
            set
            {
                locationBrowser.Location = value;
            }
        }

        #endregion Properties

        #region Methods

        public bool IsBusy()
        {
            return isBusy;
        }

        /// <summary>
        /// Cancels any delayed overlay display and any listing in progress; the null check covers a
        /// call made before the browser exists.
        /// </summary>
        public void Reload()
        {
            HideLoading();
            locationBrowser?.CancelListing();
        }

        /// <summary>
        /// Swaps the browser for the message panel, shows the exception in the status panel and
        /// marks the panel busy.
        /// </summary>
        public void ShowError(System.Exception exception)
        {
            ShowLoading();
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                locationBrowser});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, new System.Windows.UIElement[] {
                messagePanel});
            statusPanel.ShowError(exception, null, string.Empty);
            SetBusy(true);
        }

        public void ShowEmptyState()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                locationBrowser,
                messagePanel});
            // Schedules the loading overlay with an empty message and a delay argument of 200, so
            // a listing that ends first can cancel it before it shows.
            loadingOverlay.ShowAfterDelay(string.Empty, 200, null, null);
        }

        public void ShowLoading()
        {
            // Despite the method name, this hides the loading overlay.
            loadingOverlay.Hide(true);
        }

        public void HideLoading()
        {
            loadingOverlay.CancelPending();
        }

        private void SetBusy(bool value)
        {
            isBusy = value;
        }

        private void OnListingStarted(object sender, System.EventArgs e)
        {
            ShowEmptyState();
        }

        /// <summary>
        /// Restores the normal view: the browser is shown, the message panel and status error are
        /// cleared, the grid gets focus and the busy flag is reset.
        /// </summary>
        private void OnListingCompleted(object sender, System.EventArgs e)
        {
            ShowLoading();
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, new System.Windows.UIElement[] {
                locationBrowser});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                messagePanel});
            statusPanel.ShowError(null, null, string.Empty);
            locationBrowser.FocusGrid();
            SetBusy(false);
        }

        private void OnListingFailed(object sender, ExceptionEventArgs e)
        {
            ShowError(e.GetException());
        }

        private void OnRefreshing(object sender, System.EventArgs e)
        {
            ShowEmptyState();
        }

        private async void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Starts the first listing once the control has loaded; the listing handlers above
            // then update the view.
            await locationBrowser.ListAsync();
        }

        protected override void OnPreviewDragEnter(System.Windows.DragEventArgs e)
        {
            System.Collections.Generic.List<string> fileNames;
            System.Collections.Generic.List<string> filePaths;
            string folderPath;
            // The overlay is shown only when the drag carries a drop this panel would accept; the
            // out values are not used here.
            if(TryGetDroppedFiles(e.Data, out fileNames, out filePaths, out folderPath))
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, new System.Windows.UIElement[] {
                    dropOverlay});
            }
            base.OnDragEnter(e);
        }

        protected override void OnPreviewDragLeave(System.Windows.DragEventArgs e)
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                dropOverlay});
            base.OnDragLeave(e);
        }

        private async void OnFileDrop(object sender, System.Windows.DragEventArgs e)
        {
            System.Collections.Generic.List<string> fileNames;
            System.Collections.Generic.List<string> filePaths;
            string folderPath;
            if(!TryGetDroppedFiles(e.Data, out fileNames, out filePaths, out folderPath))
            {
                return;
            }
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                dropOverlay});
            try
            {
                // Opens the drop's source as a local location on the partition of the folder's
                // drive, tagged with a fixed key and value.
                Morph.DataDrivers.FileManager.Partition partition = Morph.DataDrivers.FileManager.Locations.LocalFileSystemLocation.PartitionForDrive(Morph.CSContracts.Util.FileSystemUtil.GetDrivePath(folderPath));
                Morph.DataDrivers.FileManager.OpenLocationOptions options = Morph.DataDrivers.FileManager.OpenLocationOptions.ForPath(folderPath).WithPartition(partition.Name).AddTag<string>(ResourceStrings.ResolveString(548516699), ResourceStrings.ResolveString(548516686));
                Morph.DataDrivers.FileManager.Locations.ILocation sourceLocation = await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(Morph.DataDrivers.FileManager.LocationType.Local, options, System.Threading.CancellationToken.None);
                // The conflict window receives the source location, the file paths and names in
                // matching order, this panel's Location as the target and the owning window.
                UploadConflictWindow.Open(sourceLocation, filePaths, fileNames, Location, System.Windows.Window.GetWindow(this));
            }
            catch(System.Exception exception)
            {
                // Any failure while opening the source location or the window goes to the global
                // exception handler instead of escaping the async void handler.
                Morph.Global.HandleException(exception, null, null);
            }
        }

        /// <summary>
        /// Accepts a drop only when this panel shows a non-null, non-local location and the data
        /// holds a file drop whose entries, after shortcut resolution, are all files in one folder;
        /// folderPath then holds that folder.
        /// </summary>
        private bool TryGetDroppedFiles(System.Windows.IDataObject data, out System.Collections.Generic.List<string> fileNames, out System.Collections.Generic.List<string> filePaths, out string folderPath)
        {
            // The outputs are set before any check, so callers always get non-null lists, even
            // when the result is false.
            fileNames = new System.Collections.Generic.List<string>();
            filePaths = new System.Collections.Generic.List<string>();
            folderPath = string.Empty;
            if(Location == null || Location.LocationType == Morph.DataDrivers.FileManager.LocationType.Local || !data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                return false;
            }
            try
            {
                string[] files = (string[])data.GetData(System.Windows.DataFormats.FileDrop);
                string firstFolderPath = string.Empty;
                // An empty drop skips the loop and returns true with empty lists and an empty
                // folderPath.
                for(int i = 0; i <= files.Length - 1; i++)
                {
                    // Shortcuts are resolved first, so a shortcut to a folder counts as a folder
                    // and rejects the drop.
                    string path = ShortcutHelper.ResolveShortcut(files[i]);
                    if(Morph.CSContracts.Util.FileSystemUtil.IsDirectoryPath(path))
                    {
                        return false;
                    }
                    folderPath = Morph.CSContracts.Util.FileSystemUtil.SafeGetDirectoryPath(path);
                    if(i == 0)
                    {
                        firstFolderPath = folderPath;
                    }
                    else if(folderPath != firstFolderPath)
                    {
                        return false;
                    }
                    string fileName = System.IO.Path.GetFileName(path);
                    fileNames.Add(fileName);
                    filePaths.Add(path);
                }
                return true;
            }
            catch
            {
                // Any exception while reading or resolving the dropped paths rejects the drop.
                return false;
            }
        }

        #endregion Methods
    }
}
