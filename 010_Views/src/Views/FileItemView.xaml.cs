using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.MorphServer;
using Morph.FileManager;

namespace Views
{
    sealed partial class FileItemView : UserControl
    {
        LocationItem entry;
        Point? dragStartPoint;
        MouseEventHandler dragStarted;
        ObjectEventHandler<LocationItem> activated;
        ObjectEventHandler<LocationItem> contextMenuRequested;
        FileDropHandler filesDropped;
        public FileItemView()
        {
            InitializeComponent();
        }
        public LocationItem GetEntry()
        {
            return entry;
        }
        void SetEntry(LocationItem b)
        {
            entry = b;
        }
        /// <summary>
        /// The entry must be stored first, since the icon, path and colour steps all read it back
        /// through GetEntry.
        /// </summary>
        public void Bind(LocationItem b)
        {
            SetEntry(b);
            icon.Source = GetEntry().Image;
            nameText.Text = b.Location.DisplayName;
            RefreshPath();
            Refresh();
            UpdateColors();
        }
        void OnActivate(object b, RoutedEventArgs d)
        {
            RaiseActivated(GetEntry());
        }
        void OnActionButtonClick(object b, RoutedEventArgs d)
        {
            RaiseContextMenuRequested(GetEntry());
        }
        /// <summary>
        /// Selection state is kept on the LocationItem, not on the view, so it survives rebinding
        /// the same entry. The setter recolours at once.
        /// </summary>
        public bool IsSelected
        {
            get { return GetEntry().IsSelected; }
            set
            {
                GetEntry().IsSelected = value;
                UpdateColors();
            }
        }
        /// <summary>
        /// Nothing is recoloured when the entry has no Location. Selected and unselected states
        /// pick different fill and background brushes from resources.
        /// </summary>
        void UpdateColors()
        {
            if (GetEntry().Location != null)
            {
                Brush b = GetEntry().IsSelected ? (Brush)FindResource(BrushKeys.SelectedFill) :
                    (Brush)FindResource(BrushKeys.Fill);
                selectionRectangle.Fill = b;
                Brush d = GetEntry().IsSelected ? (Brush)FindResource(BrushKeys.SelectedBackground) :
                    (Brush)FindResource(BrushKeys.Background);
                itemBorder.Background = d;
            }
        }
        public void RefreshPath()
        {
            pathText.Text = GetEntry().Location.DisplayPath;
        }
        public void RefreshName()
        {
            nameText.Text = GetEntry().Location.DisplayName;
        }
        /// <summary>
        /// The folder count and the file count come from the listing state. Each part is left out
        /// when its count is zero, so zero of both gives an empty text.
        /// </summary>
        public void RefreshSizeText()
        {
            int b = GetEntry().GetListingState().GetFolderCount();
            int d = GetEntry().GetListingState().GetFileCount();
            string e = b > 0 ? Morph.CSContracts.Util.ContractsUtil.QuantityString(b, "folder") + ", " : string.Empty;
            string r = d > 0 ? Morph.CSContracts.Util.ContractsUtil.QuantityString(d, "file") : string.Empty;
            sizeText.Text = e + r;
        }
        /// <summary>
        /// Refresh only recolours. Name, path and size have their own Refresh methods.
        /// </summary>
        public void Refresh()
        {
            UpdateColors();
        }
        public void ShowUploadFilesAction()
        {
            dropButton.Image = ActionIcons.GetOperationIcon(DropAction.UploadFiles);
            dropButton.Text = Global.Morph.ResolveDropDataFilesAction;
            dropButton.Tag = DropAction.UploadFiles;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, dropButton);
        }
        public void ShowUploadFolderAction()
        {
            dropButton.Image = ActionIcons.GetOperationIcon(DropAction.UploadFolder);
            dropButton.Text = Global.Morph.ResolveDropDataFolderAction;
            dropButton.Tag = DropAction.UploadFolder;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, dropButton);
        }
        public void ShowDownloadFilesAction()
        {
            dropButton.Image = ActionIcons.GetOperationIcon(DropAction.DownloadFiles);
            dropButton.Text = Global.FileManager.ResolveDropHtmlFilesAction;
            dropButton.Tag = DropAction.DownloadFiles;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, dropButton);
        }
        public void ShowDownloadFolderAction()
        {
            dropButton.Image = ActionIcons.GetOperationIcon(DropAction.DownloadFolder);
            dropButton.Text = Global.FileManager.ResolveDropHtmlFolderAction;
            dropButton.Tag = DropAction.DownloadFolder;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, dropButton);
        }
        public void ShowCopyFolderAction()
        {
            dropButton.Image = ActionIcons.GetOperationIcon(DropAction.CopyFolder);
            dropButton.Text = Global.FileManager.ResolveDropCopyFolderAction;
            dropButton.Tag = DropAction.CopyFolder;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, dropButton);
        }
        public void ShowCopyListAction()
        {
            dropButton.Image = ActionIcons.GetOperationIcon(DropAction.CopyListOfFiles);
            dropButton.Text = Global.Morph.ResolveDropHtmlSelectionAction;
            dropButton.Tag = DropAction.CopyListOfFiles;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, dropButton);
        }
        /// <summary>
        /// Clears image, text and Tag along with hiding the button, so no action from an earlier
        /// drag is left on it.
        /// </summary>
        public void HideTransferButton()
        {
            dropButton.Image = null;
            dropButton.Text = string.Empty;
            dropButton.Tag = null;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, dropButton);
        }
        /// <summary>
        /// Visible means one of the Show...Action methods ran since the last hide or drop.
        /// </summary>
        public bool IsTransferButtonVisible()
        {
            return dropButton.Visibility == Visibility.Visible;
        }
        /// <summary>
        /// The DropAction comes from the button's Tag, which one of the Show...Action methods sets
        /// to the action it displays.
        /// </summary>
        void OnDropButtonDrop(object b, DragEventArgs d)
        {
            dropButton.IsHighlighted = false;
            if (d.Data.GetDataPresent(typeof(System.Collections.ArrayList)))
            {
                System.Collections.ArrayList e = (System.Collections.ArrayList)d.Data.GetData(typeof(System.Collections.ArrayList));
                if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(e))
                {
                    // Only the first item's type is checked before every item is cast to
                    // FileListItem and reduced to its path.
                    if (e[0] is FileListItem)
                    {
                        RaiseFilesDropped(GetEntry().Location, e.Cast<FileListItem>().Select(m => m.Path).ToArray(), ((DropAction)dropButton.Tag));
                    }
                }
                // The button is hidden after any ArrayList drop, even one with an empty list or
                // with items that are not FileListItem.
                HideTransferButton();
            }
        }
        void OnDropButtonDragLeave(object b, DragEventArgs d)
        {
            dropButton.IsHighlighted = false;
        }
        /// <summary>
        /// Only the first item of the dragged ArrayList is inspected. A drag whose first item is a
        /// FileListItem that is not a folder shows Copy and highlights the button. Every other
        /// case, including an empty list or other data, shows None.
        /// </summary>
        void OnDropButtonDragOver(object b, DragEventArgs d)
        {
            if (d.Data.GetDataPresent(typeof(System.Collections.ArrayList)))
            {
                System.Collections.ArrayList e = (System.Collections.ArrayList)d.Data.GetData(typeof(System.Collections.ArrayList));
                if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(e))
                {
                    FileListItem r = e[0] as FileListItem;
                    if (r != null)
                    {
                        if (!r.IsFolder)
                        {
                            d.Effects = DragDropEffects.Copy;
                            dropButton.IsHighlighted = true;
                            return;
                        }
                    }
                }
            }
            d.Effects = DragDropEffects.None;
            dropButton.IsHighlighted = false;
        }
        protected override void OnMouseDown(MouseButtonEventArgs b)
        {
            base.OnMouseDown(b);
            if (b.LeftButton == MouseButtonState.Pressed)
                dragStartPoint = b.GetPosition(this);
        }
        protected override void OnMouseUp(MouseButtonEventArgs b)
        {
            // Cleared on release, so a later move with the button pressed does not start a drag
            // from a stale point.
            dragStartPoint = null;
            base.OnMouseUp(b);
        }
        /// <summary>
        /// A drag is raised only while the left button is still held, a start point was recorded by
        /// OnMouseDown, and the pointer has moved past the threshold.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs b)
        {
            if (b.LeftButton == MouseButtonState.Pressed)
            {
                if (dragStartPoint != null)
                {
                    if (WpfHelpers.IsDragBeyondThreshold(b.GetPosition(this), (Point)dragStartPoint, null, null))
                    {
                        // The start point is cleared before raising, so one press-and-move gesture
                        // raises DragStarted once, not on every later move.
                        dragStartPoint = null;
                        RaiseDragStarted(b);
                    }
                }
            }
        }

        /// <summary>
        /// Lock-free subscribe. It reads the current delegate, builds the combined one, and
        /// publishes it only if the field still holds what was read. Otherwise it retries with the
        /// newer value, so a handler added at the same moment on another thread is not lost.
        /// </summary>
        public void AddDragStartedHandler(MouseEventHandler b)
        {
            MouseEventHandler d, e;
            d = dragStarted;
            do
            {
                e = d;
                MouseEventHandler r = (MouseEventHandler)Delegate.Combine(e, b);
                d = Interlocked.CompareExchange(ref dragStarted, r, e);
            } while (!ReferenceEquals(d, e));
        }
        /// <summary>
        /// Same compare-and-swap pattern as the add method. Removing a handler that was never added
        /// leaves the list unchanged and still ends the loop.
        /// </summary>
        public void RemoveDragStartedHandler(MouseEventHandler b)
        {
            MouseEventHandler d, e;
            d = dragStarted;
            do
            {
                e = d;
                MouseEventHandler r = (MouseEventHandler)Delegate.Remove(e, b);
                d = Interlocked.CompareExchange(ref dragStarted, r, e);
            } while (!ReferenceEquals(d, e));
        }
        /// <summary>
        /// The field is copied to a local first, so a concurrent remove that sets it to null cannot
        /// slip in between the null check and the call.
        /// </summary>
        protected void RaiseDragStarted(MouseEventArgs b)
        {
            MouseEventHandler d = dragStarted;
            d?.Invoke(this, b);
        }
        public void AddActivatedHandler(ObjectEventHandler<LocationItem> b)
        {
            ObjectEventHandler<LocationItem> d, e;
            d = activated;
            do
            {
                e = d;
                ObjectEventHandler<LocationItem> r = (ObjectEventHandler<LocationItem>)Delegate.Combine(e, b);
                d = Interlocked.CompareExchange(ref activated, r, e);
            } while (!ReferenceEquals(d, e));
        }
        public void RemoveActivatedHandler(ObjectEventHandler<LocationItem> b)
        {
            ObjectEventHandler<LocationItem> d, e;
            d = activated;
            do
            {
                e = d;
                ObjectEventHandler<LocationItem> r = (ObjectEventHandler<LocationItem>)Delegate.Remove(e, b);
                d = Interlocked.CompareExchange(ref activated, r, e);
            } while (!ReferenceEquals(d, e));
        }
        public void AddContextMenuRequestedHandler(ObjectEventHandler<LocationItem> b)
        {
            ObjectEventHandler<LocationItem> d, e;
            d = contextMenuRequested;
            do
            {
                e = d;
                ObjectEventHandler<LocationItem> r = (ObjectEventHandler<LocationItem>)Delegate.Combine(e, b);
                d = Interlocked.CompareExchange(ref contextMenuRequested, r, e);
            } while (!ReferenceEquals(d, e));
        }
        public void RemoveContextMenuRequestedHandler(ObjectEventHandler<LocationItem> b)
        {
            ObjectEventHandler<LocationItem> d, e;
            d = contextMenuRequested;
            do
            {
                e = d;
                ObjectEventHandler<LocationItem> r = (ObjectEventHandler<LocationItem>)Delegate.Remove(e, b);
                d = Interlocked.CompareExchange(ref contextMenuRequested, r, e);
            } while (!ReferenceEquals(d, e));
        }
        public void AddFilesDroppedHandler(FileDropHandler b)
        {
            FileDropHandler d, e;
            d = filesDropped;
            do
            {
                e = d;
                FileDropHandler r = (FileDropHandler)Delegate.Combine(e, b);
                d = Interlocked.CompareExchange(ref filesDropped, r, e);
            } while (!ReferenceEquals(d, e));
        }
        public void RemoveFilesDroppedHandler(FileDropHandler b)
        {
            FileDropHandler d, e;
            d = filesDropped;
            do
            {
                e = d;
                FileDropHandler r = (FileDropHandler)Delegate.Remove(e, b);
                d = Interlocked.CompareExchange(ref filesDropped, r, e);
            } while (!ReferenceEquals(d, e));
        }
        protected void RaiseActivated(ObjectEventArgs<LocationItem> b)
        {
            activated?.Invoke(this, b);
        }
        protected void RaiseActivated(LocationItem b)
        {
            RaiseActivated(new ObjectEventArgs<LocationItem>(b));
        }
        protected void RaiseContextMenuRequested(ObjectEventArgs<LocationItem> b)
        {
            contextMenuRequested?.Invoke(this, b);
        }
        protected void RaiseContextMenuRequested(LocationItem b)
        {
            RaiseContextMenuRequested(new ObjectEventArgs<LocationItem>(b));
        }
        protected void RaiseFilesDropped(LocationEventArgs b)
        {
            filesDropped?.Invoke(this, b);
        }
        protected void RaiseFilesDropped(ILocation b, string[] d, DropAction e)
        {
            filesDropped?.Invoke(this, new LocationEventArgs(b, d, e));
        }
    }
}
