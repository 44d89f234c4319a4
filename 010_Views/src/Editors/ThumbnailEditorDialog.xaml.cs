/*
 * Modal dialog for editing a thumbnail. ShowEditor passes the thumbnail in, the Loaded handler
 * pushes it and its colour tag into the thumbnail view and colour picker, and the view holds all
 * edits until Save copies its result back out. Delete key presses, add requests, colour changes
 * and drag-and-drop all act on the view. Window size and position are restored from working
 * settings during initialization and written back on closing, and custom colours the picker
 * reports are appended to the same settings when not already present.
 */
namespace Editors
{
    internal sealed partial class ThumbnailEditorDialog : DialogWindowBase
    {
        private Morph.CSContracts.Thumbnails.Thumbnail _Thumbnail;

        /// <summary>
        /// The picker gets its colour set here, before Loaded applies the thumbnail's selected
        /// colour.
        /// </summary>
        public ThumbnailEditorDialog()
        {
            InitializeComponent();

            this.Loaded += ThumbnailEditorDialog_Loaded;
            colorPicker.SetColors(AppIcons.GetColorScheme());
        }

        #region Properties
        
        public Morph.CSContracts.Thumbnails.Thumbnail Thumbnail
        {
            get { return _Thumbnail; }
            set { _Thumbnail = value; }
        }

        #endregion
        
        #region Events
        
        /// <summary>
        /// Thumbnail must already be set when the window loads, because its ColorTag is read here;
        /// ShowEditor assigns it in the object initializer before ShowDialog.
        /// </summary>
        private void ThumbnailEditorDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);

            this.FindChild<System.Windows.Controls.Button>(Morph.CSContracts.Util.Constants.DefaultButton);
            colorPicker.SetSelectedColor(this.Thumbnail.ColorTag);
            thumbnailView.SetThumbnail(this.Thumbnail);
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Resizable with a grip and sized manually, so the size read by LoadWindowLocation is
            // kept instead of the window sizing to its content.
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;

            this.LoadWindowLocation();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Saved before base.OnClosing raises Closing, so the position is written even if a
            // Closing handler then cancels.
            this.SaveWindowLocation();
            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Delete removes the selected item, looked up by its language; marking the event
            // handled stops the key from tunnelling on to the focused control. With no selection
            // the key passes through untouched.
            if (e.Key == System.Windows.Input.Key.Delete && thumbnailView.GetSelectedItem() != null)
            {
                thumbnailView.Remove(thumbnailView.GetSelectedItem().GetLanguage());
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }
        
        private void Grid_AddButtonClicked(object sender, Morph.CSContracts.StringEventArgs e)
        {
            // Add returns false when the view refuses the item, and the user then sees the
            // add-item warning, owned by this window.
            if (!thumbnailView.Add(new Morph.CSContracts.Thumbnails.ThumbnailItem(e.Value)))
            {
                MessageBoxService.ShowError(Morph.CSContracts.Util.Constants.WarningDict[Morph.CSContracts.Util.Constants.ADD_NEW_THUMBNAIL_ITEM_WARNING], this);
            }
        }
        
        private void Border_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Releasing the mouse on the border clears the view's selection.
            thumbnailView.SetSelectedItem(null);
        }

        private void Thumbnail_ColorPicker_SelectedColorChanged(object sender, System.EventArgs e)
        {
            // The selection is cleared before the new colour tag is applied to the view.
            thumbnailView.SetSelectedItem(null);
            thumbnailView.SetColorTag(this.GetColorTagColor());
            // Custom colours are added on every colour change, but only those not already saved.
            var customColors = AppIcons.GetWorkingSettings().CustomColors;
            // For example, with A saved and the picker holding A and B, only B is appended, so
            // repeated colour changes add no duplicates.
            foreach (var customColor in colorPicker.GetCustomColors())
            {
                if (!customColors.Contains(customColor))
                {
                    customColors.Add(customColor);
                }
            }
        }

        private void PreviewPanel_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toolbar tabs stay disabled while the preview option is checked and are enabled again
            // on uncheck.
            toolbar.DisableAllTabs();
        }

        private void PreviewPanel_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            toolbar.EnableAllTabs();
        }

        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the view's edited thumbnail out; setting DialogResult then closes the modal
            // window and makes ShowDialog return true.
            this.Thumbnail = thumbnailView.GetThumbnail();
            DialogResult = true;
        }

        private System.Windows.Media.Color GetColorTagColor()
        {
            return colorPicker.GetSelectedColor();
        }

        private void SetColorTagColor(System.Windows.Media.Color value)
        {
            colorPicker.SetSelectedColor(value);
        }

        private void ThumbnailItemControl_TextChanged(object sender, Morph.CSContracts.StringEventArgs e)
        {
            // The event text becomes a new item that updates the view and is then dragged as a
            // move; DoDragDrop blocks until the drop ends, so DragDropCompleted runs after it.
            var thumbnailItem = new Morph.CSContracts.Thumbnails.ThumbnailItem(e.Value);
            thumbnailView.Update(thumbnailItem);

            var data = new System.Windows.DataObject(typeof(Morph.CSContracts.Thumbnails.ThumbnailItem), thumbnailItem);
            System.Windows.DragDrop.DoDragDrop((System.Windows.DependencyObject)sender, data, System.Windows.DragDropEffects.Move);
            thumbnailView.DragDropCompleted();
        }

        private void Grid_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // The drop area is shown only when the dragged data passes the validity check.
            if (IsDropDataValid(sender, e))
            {
                this.dropIndicator.SetDropAreaVisible(true);
            }
        }

        private void Grid_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            this.dropIndicator.SetDropAreaVisible(false);
        }

        private void Grid_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            IsDropDataValid(sender, e);

            // Mark the drag/drop event as handled
            e.Handled = true;
        }

        private void Grid_DragItemChanged(object sender, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Thumbnails.ThumbnailItem> e)
        {
            // Show Drag/Drop area cue
            Morph.CSContracts.Util.WpfUtil.SetVisibility(true, dropIndicator);

            this.thumbnailView.Update(e.Object);

            var data = new System.Windows.DataObject(typeof(Morph.CSContracts.Thumbnails.ThumbnailItem), e.Object);
            // DoDragDrop returns only when the drop is over, so the cue is hidden and
            // DragDropCompleted is called after the drop.
            System.Windows.DragDrop.DoDragDrop((System.Windows.DependencyObject)sender, data, System.Windows.DragDropEffects.Move);

            // Hide Drag/Drop area cue
            Morph.CSContracts.Util.WpfUtil.SetVisibility(false, dropIndicator);
            
            this.thumbnailView.DragDropCompleted();
        }

        #endregion

        #region Methods

        private void LoadWindowLocation()
        {
            Morph.CSContracts.Configuration.ConfigurationUtil.ReadWindowLocationAndSize(this, AppIcons.GetWorkingSettings().ThumbnailEditorDialogLocationAndSize, false);
        }

        private void SaveWindowLocation()
        {
            Morph.CSContracts.Configuration.ConfigurationUtil.SaveWindowLocationAndSize(this, AppIcons.GetWorkingSettings().ThumbnailEditorDialogLocationAndSize);
        }

        #endregion
        
        #region Static Methods

        /// <summary>
        /// Returns the edited thumbnail only when the dialog closes with DialogResult true; false
        /// or null, as when the window is closed without saving, gives null.
        /// </summary>
        public static Morph.CSContracts.Thumbnails.Thumbnail ShowEditor(Morph.CSContracts.Thumbnails.Thumbnail thumbnail, System.Windows.Window owner)
        {
            var success = true;

            var thumbnailEditorDialog = new ThumbnailEditorDialog
            {
                Thumbnail = thumbnail,
                Owner = owner,
            };
            if (thumbnailEditorDialog.ShowDialog() == success)
            {
                return thumbnailEditorDialog.Thumbnail;
            }
            return null;
        }

        #endregion
    }
}
