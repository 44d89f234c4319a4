using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.FileManager;

namespace Views
{
    /// <summary>
    /// The file list of one file manager location (the browser of its FileDropPanel): lists the
    /// location's current folder, keeps the selection, and navigates (into a folder, up, to a path,
    /// to another partition, back). Each navigation keeps the partition and path it left, so Back
    /// returns there.
    /// </summary>
    internal sealed class LocationBrowser : UserControl
    {
        private readonly DataGrid grid = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            CanUserAddRows = false,
            SelectionMode = DataGridSelectionMode.Extended,
            SelectionUnit = DataGridSelectionUnit.FullRow,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.None
        };
        private readonly Stack<Tuple<Partition, string>> history = new Stack<Tuple<Partition, string>>();
        private CancellationTokenSource listing;
        private string listedPath;
        private bool isBusy;
        private ContextMenu fileContextMenu;
        private ContextMenu folderContextMenu;
        private Point? dragStart;

        private EventHandler locationChanged;
        private EventHandler selectionChanged;
        private ObjectEventHandler<DataObject> dragData;
        private EventHandler dragCompleted;

        public LocationBrowser()
        {
            var name = new FrameworkElementFactory(typeof(StackPanel));
            name.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var icon = new FrameworkElementFactory(typeof(Image));
            icon.SetValue(Image.WidthProperty, 16.0);
            icon.SetValue(Image.HeightProperty, 16.0);
            icon.SetValue(Image.MarginProperty, new Thickness(0, 0, 4, 0));
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(FileListItem.Image)));
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(FileListItem.Name)));
            name.AppendChild(icon);
            name.AppendChild(text);
            grid.Columns.Add(new DataGridTemplateColumn { Header = "Name", CellTemplate = new DataTemplate { VisualTree = name }, SortMemberPath = nameof(FileListItem.SortName), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            grid.Columns.Add(new DataGridTextColumn { Header = "Type", Binding = new Binding(nameof(FileListItem.Extension)) });
            grid.Columns.Add(new DataGridTextColumn { Header = "Size", Binding = new Binding(nameof(FileListItem.SizeStr)), SortMemberPath = nameof(FileListItem.Size) });
            grid.Columns.Add(new DataGridTextColumn { Header = "Modified", Binding = new Binding(nameof(FileListItem.ModifiedStr)), SortMemberPath = nameof(FileListItem.Modified) });

            grid.SelectionChanged += (sender, e) => selectionChanged?.Invoke(this, EventArgs.Empty);
            grid.MouseDoubleClick += OnGridDoubleClick;
            grid.ContextMenuOpening += OnGridContextMenuOpening;
            grid.PreviewMouseLeftButtonDown += (sender, e) => dragStart = e.GetPosition(grid);
            grid.PreviewMouseMove += OnGridMouseMove;
            Content = grid;
        }

        public ILocation Location { get; set; }

        public event EventHandler ListingStarted;

        /// <summary>
        /// Raised instead of ListingStarted when the folder listed last is listed again.
        /// </summary>
        public event EventHandler Refreshing;

        public event EventHandler ListingCompleted;

        public event EventHandler<ExceptionEventArgs> ListingFailed;

        #region Listing

        /// <summary>
        /// Lists the location's current folder. A listing still running is cancelled first and its
        /// result dropped; a failure is reported through ListingFailed, not thrown.
        /// </summary>
        public async Task ListAsync()
        {
            if (Location == null)
            {
                return;
            }

            listing?.Cancel();
            var current = new CancellationTokenSource();
            listing = current;
            isBusy = true;
            string path = Location.Path;
            (path == listedPath ? Refreshing : ListingStarted)?.Invoke(this, EventArgs.Empty);
            try
            {
                var result = await Location.List(current.Token);
                if (current.IsCancellationRequested)
                {
                    return;
                }

                grid.ItemsSource = result.Folders.Select(FileListItem.FromFolder).Concat(result.Files.Select(FileListItem.FromFile)).ToList();
                listedPath = path;
                isBusy = false;
                ListingCompleted?.Invoke(this, EventArgs.Empty);
                locationChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException) when (current.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                if (listing == current)
                {
                    isBusy = false;
                    ListingFailed?.Invoke(this, new ExceptionEventArgs(ex));
                }
            }
            finally
            {
                if (listing == current)
                {
                    isBusy = false;
                    listing = null;
                }
            }
        }

        public void CancelListing()
        {
            listing?.Cancel();
            listing = null;
            isBusy = false;
        }

        public bool GetIsBusy()
        {
            return isBusy;
        }

        /// <summary>
        /// Number of folders in the last listing (0 before the first one).
        /// </summary>
        public int GetFolderCount()
        {
            return (grid.ItemsSource as IEnumerable<FileListItem>)?.Count(item => item.IsFolder) ?? 0;
        }

        /// <summary>
        /// Number of files in the last listing (0 before the first one).
        /// </summary>
        public int GetFileCount()
        {
            return (grid.ItemsSource as IEnumerable<FileListItem>)?.Count(item => !item.IsFolder) ?? 0;
        }

        #endregion

        #region Navigation

        public bool CanGoBack()
        {
            return history.Count > 0;
        }

        public bool CanGoUp()
        {
            return Location != null && !string.IsNullOrEmpty(Location.Path);
        }

        public async Task GoUpAsync()
        {
            Remember();
            await Location.GoUp(CancellationToken.None);
            await ListAsync();
        }

        /// <summary>
        /// Returns to the partition and path the last navigation left, and gives that partition
        /// (null when there is nothing to go back to).
        /// </summary>
        public async Task<Partition> GoBackAsync()
        {
            if (history.Count == 0)
            {
                return null;
            }

            var previous = history.Pop();
            await Location.ChangePartitionAndPath(previous.Item1, previous.Item2, CancellationToken.None);
            await ListAsync();
            return previous.Item1;
        }

        public void NavigateTo(string path)
        {
            Remember();
            Location.Path = path;
            _ = ListAsync();
        }

        public async Task ChangePartitionAsync(Partition partition)
        {
            Remember();
            await Location.ChangePartition(partition, CancellationToken.None);
            await ListAsync();
        }

        public async Task ChangePartitionAndPathAsync(Partition partition, string path)
        {
            Remember();
            await Location.ChangePartitionAndPath(partition, path, CancellationToken.None);
            await ListAsync();
        }

        private void Remember()
        {
            history.Push(Tuple.Create(Location.Partition, Location.Path));
        }

        private void OnGridDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsSingleFolderSelected())
            {
                NavigateTo(GetSingleSelectedItem().Path);
            }
        }

        #endregion

        #region Selection

        public List<FileListItem> GetSelectedItems()
        {
            return grid.SelectedItems.Cast<FileListItem>().ToList();
        }

        public bool HasSelectedItems()
        {
            return grid.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The selected item when exactly one is selected, else null.
        /// </summary>
        public FileListItem GetSingleSelectedItem()
        {
            return grid.SelectedItems.Count == 1 ? (FileListItem)grid.SelectedItems[0] : null;
        }

        public bool IsSingleFileSelected()
        {
            return GetSingleSelectedItem()?.IsFolder == false;
        }

        public bool IsSingleFolderSelected()
        {
            return GetSingleSelectedItem()?.IsFolder == true;
        }

        /// <summary>
        /// True when no selected item is a folder, with nothing selected too.
        /// </summary>
        public bool HasNoFolderSelected()
        {
            return GetSelectedItems().All(item => !item.IsFolder);
        }

        public string GetSelectedItemName()
        {
            var item = GetSingleSelectedItem();
            return item == null ? string.Empty : GetFullName(item);
        }

        /// <summary>
        /// Names (with extension) of the selected files; selected folders are left out.
        /// </summary>
        public List<string> GetSelectedFileNames()
        {
            return GetSelectedItems().Where(item => !item.IsFolder).Select(GetFullName).ToList();
        }

        /// <summary>
        /// Paths of the selected files, in the same order as GetSelectedFileNames.
        /// </summary>
        public List<string> GetSelectedFilePaths()
        {
            return GetSelectedItems().Where(item => !item.IsFolder).Select(item => item.Path).ToList();
        }

        /// <summary>
        /// GetSelectedFilePaths under the name the upload window's opener reads (RequestFile), as
        /// LocationItem.GetItemPaths hands them on.
        /// </summary>
        public List<string> GetPaths() => GetSelectedFilePaths();

        /// <summary>
        /// GetSelectedFileNames under the name the upload window's opener reads, in the order of
        /// GetPaths.
        /// </summary>
        public List<string> GetNames() => GetSelectedFileNames();

        /// <summary>
        /// Paths of every selected item, files and folders.
        /// </summary>
        public List<string> GetSelectedPaths()
        {
            return GetSelectedItems().Select(item => item.Path).ToList();
        }

        public void SelectAllRows()
        {
            grid.SelectAll();
        }

        public void UnselectAllRows()
        {
            grid.UnselectAll();
        }

        public void SelectItemByName(string name)
        {
            var item = (grid.ItemsSource as IEnumerable<FileListItem>)?.FirstOrDefault(i => string.Equals(GetFullName(i), name, StringComparison.OrdinalIgnoreCase));
            grid.SelectedItem = item;
            if (item != null)
            {
                grid.ScrollIntoView(item);
            }
        }

        public void FocusGrid()
        {
            grid.Focus();
        }

        private static string GetFullName(FileListItem item)
        {
            return item.IsFolder ? item.Name : item.NameWithExtension;
        }

        #endregion

        #region Menus and handlers

        public void SetFileContextMenu(ContextMenu menu)
        {
            fileContextMenu = menu;
        }

        public void SetFolderContextMenu(ContextMenu menu)
        {
            folderContextMenu = menu;
        }

        /// <summary>
        /// A single selected folder gets the folder menu; any other selection the file menu.
        /// </summary>
        private void OnGridContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            grid.ContextMenu = IsSingleFolderSelected() ? folderContextMenu : fileContextMenu;
            if (grid.ContextMenu == null || !HasSelectedItems())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Dragging selected rows hands them on as an ArrayList of FileListItem (and, on a local
        /// location, as a file drop of their paths); DragData is raised before the drag and
        /// DragCompleted after it.
        /// </summary>
        private void OnGridMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || dragStart == null || !HasSelectedItems())
            {
                return;
            }

            Vector moved = e.GetPosition(grid) - dragStart.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            dragStart = null;
            var data = new DataObject();
            data.SetData(typeof(ArrayList), new ArrayList(GetSelectedItems()));
            if (Location?.LocationType == LocationType.Local)
            {
                data.SetData(DataFormats.FileDrop, GetSelectedPaths().ToArray());
            }

            dragData?.Invoke(this, new ObjectEventArgs<DataObject>(data));
            DragDrop.DoDragDrop(grid, data, DragDropEffects.Copy | DragDropEffects.Move);
            dragCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void AddLocationChangedHandler(EventHandler handler) => locationChanged += handler;

        public void RemoveLocationChangedHandler(EventHandler handler) => locationChanged -= handler;

        public void AddSelectionChangedHandler(EventHandler handler) => selectionChanged += handler;

        public void RemoveSelectionChangedHandler(EventHandler handler) => selectionChanged -= handler;

        public void AddDragDataHandler(ObjectEventHandler<DataObject> handler) => dragData += handler;

        public void RemoveDragDataHandler(ObjectEventHandler<DataObject> handler) => dragData -= handler;

        public void AddDragCompletedHandler(EventHandler handler) => dragCompleted += handler;

        public void RemoveDragCompletedHandler(EventHandler handler) => dragCompleted -= handler;

        #endregion
    }
}
