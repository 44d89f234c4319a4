/*
 * A resizable dialog for editing a Thumbnail: a list of items, a color picker whose color applies
 * to the list, and drag-and-drop for adding and removing items. EditThumbnail shows the dialog
 * modally and returns the list's rebuilt Thumbnail only when the confirm button set DialogResult
 * to true. The window's location and size are read from configuration during initialization and
 * saved on closing. Each drag first adds the dragged item to the list in an interactive state,
 * runs the synchronous DoDragDrop, and then rolls that interactive state back.
 */
namespace App.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using Morph.CSContracts;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.Thumbnails;
    using Morph.CSContracts.Util;

    /// <summary>
    ///         Interaction logic for ThumbnailEditorDialog.xaml
    /// </summary>
    internal sealed partial class ThumbnailEditorDialogView : DialogWindowBase, IComponentConnector
    {
        /// <summary>
        /// Holds the input thumbnail until Button_Click replaces it with the list's rebuilt
        /// thumbnail.
        /// </summary>
        private Thumbnail thumbnail;

        public ThumbnailEditorDialogView()
        {
            this.InitializeComponent();
            this.Loaded += this.Window_Loaded;
            this.ColorPicker.SetPaletteColors(AppContext2.GetPaletteColors());
        }

        public Thumbnail Thumbnail
        {
            get
            {
                return this.thumbnail;
            }

            set
            {
                this.thumbnail = value;
            }
        }

        /// <summary>
        /// Returns null for any result other than true; for example, closing with the window's
        /// close button leaves DialogResult false, so the caller gets null and its thumbnail is
        /// left alone.
        /// </summary>
        public static Thumbnail EditThumbnail(
                            Thumbnail thumbnail,
                            Window owner)
        {
            var useResource = true;
            var owner_ = new ThumbnailEditorDialogView
                            {
                                Thumbnail = thumbnail,
                                Owner = owner
                            };
            var result = owner_.ShowDialog();
            // Equivalent to result == true, since useResource is always true.
            if (result.GetValueOrDefault() == useResource && result.HasValue)
            {
                return owner_.Thumbnail;
            }

            return null;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // SizeToContent is set to Manual before the saved size is restored, so the restored
            // width and height are kept rather than replaced by content sizing.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
            this.DerializeLocationAndSize();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Runs before base.OnClosing, so the location and size are saved even if a later
            // handler cancels the close.
            this.SerializeLocationAndSize();
            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Delete removes the active item's pair only when an item is active; marking the event
            // handled stops it from tunnelling on to child controls.
            if (e.Key == Key.Delete && this.ThumbnailList.
                            GetActiveItem() != null)
            {
                this.ThumbnailList.Delete(
                            this.ThumbnailList.GetActiveItem().GetPair());
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            this.LoadStyles<Button>(
                            StringResources.Get(1620328174),
                            Array.Empty<string>());
            // Dereferences Thumbnail, so EditThumbnail must receive a non-null thumbnail before
            // the window loads.
            this.ColorPicker.SetSelectedColor(this.Thumbnail.ColorTag);
            this.ThumbnailList.LoadThumbnail(this.Thumbnail);
        }

        private void NameValuePairEditorView_NameAdded(
                            object sender,
                            StringEventArgs e)
        {
            // TryAdd returning false means the list did not accept the new item; the user is then
            // shown a resource message.
            if (!this.ThumbnailList.TryAdd(
                            new ThumbnailItem(e.Value)))
            {
                MessageDialogs.Show(
                            StringResources.Get(1620490823),
                            this);
            }
        }

        private void Border_MouseDown(
                            object sender,
                            MouseButtonEventArgs e)
        {
            this.ThumbnailList.SetActiveItem(null);
        }

        private void ColorPicker_SelectedColorChanged(
                            object sender,
                            EventArgs e)
        {
            // Clears the active item before pushing the new color to the list, and then stores the
            // picker's custom colors in the app configuration.
            this.ThumbnailList.SetActiveItem(null);
            this.ThumbnailList.RefreshColor(this.GetColor());
            AppContext2.GetConfig().CustomColors.AddColors(
                            this.ColorPicker.GetCustomColors());
        }

        private void ColorPicker_OnClearRequested(
                            object sender,
                            RoutedEventArgs e)
        {
            this.ActionBar.ClearRequest();
        }

        private void ColorPicker_OnDefaultRequested(
                            object sender,
                            RoutedEventArgs e)
        {
            this.ActionBar.DefaultRequest();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Thumbnail = this.ThumbnailList.GetThumbnail();
            // Setting DialogResult closes the modal window and makes ShowDialog in EditThumbnail
            // return true.
            this.DialogResult = true;
        }

        private Color GetColor()
        {
            return this.ColorPicker.SelectedColor();
        }

        private void SetColor(Color value)
        {
            this.ColorPicker.SetSelectedColor(value);
        }

        private void SourceList_NameDragged(
                            object sender,
                            StringEventArgs e)
        {
            var newName = new ThumbnailItem(e.Value);
            // The item is added interactively before the drag starts; DoDragDrop blocks until the
            // drop completes or is cancelled, and RollOffInteractive then undoes that interactive
            // addition.
            this.ThumbnailList.AddOrChangeInteractive(newName);
            var dataObject = new DataObject(
                            typeof(ThumbnailItem),
                            newName);
            DragDrop.DoDragDrop(
                            (DependencyObject)sender,
                            dataObject,
                            DragDropEffects.Move);
            this.ThumbnailList.RollOffInteractive();
        }

        private void Trash_OnPreviewDragOver(
                            object sender,
                            DragEventArgs e)
        {
            if (this.IsValidDrag(sender, e))
            {
                // Highlights the drop marker only for drags that IsValidDrag accepts;
                // Image_OnPreviewDragLeave removes the highlight again.
                this.DropMarker.SetHighlighted(true);
            }
        }

        private void Image_OnPreviewDragLeave(
                            object sender,
                            DragEventArgs e)
        {
            this.DropMarker.SetHighlighted(false);
        }

        private void Image_OnDrop(object sender, DragEventArgs e)
        {
            // The return value of IsValidDrag is not used here, and the drop is marked handled
            // either way.
            this.IsValidDrag(sender, e);
            e.Handled = true;
        }

        private void ThumbnailItemView_EditRequest(
                            object sender,
                            ObjectEventArgs<ThumbnailItem> e)
        {
            // The drop marker is visible only while this drag runs and is hidden again once
            // DoDragDrop returns.
            WpfUtil.SetVisibility(true, this.DropMarker);
            this.ThumbnailList.AddOrChangeInteractive(e.Object);
            var dataObject = new DataObject(typeof(ThumbnailItem), e.Object);
            DragDrop.DoDragDrop(
                            (DependencyObject)sender,
                            dataObject,
                            DragDropEffects.Move);
            WpfUtil.SetVisibility(false, this.DropMarker);
            this.ThumbnailList.RollOffInteractive();
        }

        private void DerializeLocationAndSize()
        {
            // The final false is passed unchanged to ReadWindowLocationAndSize; the same
            // configuration entry is written back by SerializeLocationAndSize.
            ConfigurationUtil.ReadWindowLocationAndSize(
                            this,
                            AppContext2.GetConfig().
                            ThumbnailEditorDialogLocationAndSize,
                            false);
        }

        private void SerializeLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(
                            this,
                            AppContext2.GetConfig().
                            ThumbnailEditorDialogLocationAndSize);
        }
    }
}
