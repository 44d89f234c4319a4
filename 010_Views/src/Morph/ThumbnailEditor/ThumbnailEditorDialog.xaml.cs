/*
 * WPF dialog that edits a Thumbnail. ShowThumbnailEditorDialog creates it with the thumbnail,
 * shows it modally and returns the edited thumbnail on OK, or null otherwise. On load, the
 * thumbnail's color tag and content are pushed into the color picker and the thumbnail control.
 * Items enter the thumbnail control from the tab control by add requests or drag-and-drop. They
 * leave through the Delete key or by being dragged onto a deletion zone that is visible only while
 * an item is dragged out of the thumbnail control. Window location and size are restored on
 * initialization and saved on closing through the global configuration.
 */
using System;
using Morph.ThumbnailEditor;
using Morph.CSContracts;
using Morph.CSContracts.Thumbnails;
using Morph.CSContracts.Util;
using Morph.CSContracts.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Icons;
using Window = System.Windows.Window;

namespace Morph.ThumbnailEditor
{
    /// <summary>
    /// Interaction logic for ThumbnailEditorDialog.xaml
    /// </summary>
#pragma warning disable IDE1006 // Naming Styles
    internal partial class ThumbnailEditorDialog
#pragma warning restore IDE1006 // Naming Styles
    {
        /// <summary>
        /// Must be set before the window loads, because window_Loaded dereferences it with the
        /// null-forgiving operator. After OK it holds the result of ctlThumbnail.GetThumbnail.
        /// </summary>
        public Morph.CSContracts.Thumbnails.Thumbnail? Thumbnail { get; set; }

        public ThumbnailEditorDialog()
        {
            InitializeComponent();
            Loaded += window_Loaded;
            // This default color is replaced on load by Thumbnail.ColorTag.
            ctlColor.SelectColor(ColorDefaults.GetDefaultThumbnailColor());
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            this.FocusElement<Button>(ResourceLookup.GetString(23587648));
            ctlColor.SelectedColor = Thumbnail!.ColorTag;
            ctlThumbnail.SetThumbnail(Thumbnail);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // SizeToContent is set to Manual before ReadSettings so the restored width and height
            // are kept rather than recomputed from the content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
            ReadSettings();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved on every closing attempt, even one that a later handler cancels.
            SaveSettings();
            base.OnClosing(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The preview (tunneling) handler sees Delete before focused child controls do.
            // Marking it handled stops them from also acting on the key.
            if (e.Key == Key.Delete && ctlThumbnail.SelectedThumbnail != null)
            {
                ctlThumbnail.DeleteSelected(ctlThumbnail.SelectedThumbnail.Type);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

#pragma warning disable IDE1006 // Naming Styles
        private void tabControl_AddRequest(object sender, StringEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            // A false return from Add is reported to the user as a duplicate item.
            if (!ctlThumbnail.Add(new ThumbnailItem(e.Value)))
            {
                ErrorReporter.ShowMessage("Already added.", this);
            }
        }

#pragma warning disable IDE1006 // Naming Styles
        private void bdrThumbnail_MouseDown(object sender, MouseButtonEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            // Clicking the thumbnail border's background clears the selection.
            ctlThumbnail.SelectItem(null);
        }

#pragma warning disable IDE1006 // Naming Styles
        private void ctlColor_PropertyChanged(object sender, EventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            // Every color change clears the selection and applies the picked color to the whole
            // thumbnail. It then copies the picker's custom colors into the global configuration,
            // and the cast requires CustomColors to be an IntListConfiguration.
            ctlThumbnail.SelectItem(null);
            ctlThumbnail.ColorTag = ColorTag;
            ((IntListConfiguration)Global.Configuration.CustomColors).Array = ctlColor.CustomColors;
        }

#pragma warning disable IDE1006 // Naming Styles
        private void chkEnableUnused_Checked(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            // The checkbox switches the tab control between showing all items and showing only
            // used ones.
            tabControl.ShowAll();
        }

#pragma warning disable IDE1006 // Naming Styles
        private void chkEnableUnused_Unchecked(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            tabControl.ShowUsedOnly();
        }

#pragma warning disable IDE1006 // Naming Styles
        private void btnOK_Click(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            Thumbnail = ctlThumbnail.GetThumbnail();
            // Setting DialogResult to true closes the modal dialog and makes ShowDialog return
            // true.
            DialogResult = true;
        }

        System.Windows.Media.Color ColorTag
        {
            get => ctlColor.SelectedColor;
            set => ctlColor.SelectedColor = value;
        }

#pragma warning disable IDE1006 // Naming Styles
        private void tabControl_DragRequest(object sender, StringEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            // The dragged item is a new ThumbnailItem built from the tab's string. DoDragDrop
            // blocks until the drop ends, after which the selection effect is redrawn.
            ThumbnailItem t = new ThumbnailItem(e.Value);
            ctlThumbnail.SelectNothing(t);
            var data = new DataObject(typeof(ThumbnailItem), t);
            DragDrop.DoDragDrop((DependencyObject)sender, data, DragDropEffects.Move);
            ctlThumbnail.ShowSelectedEffect();
        }

#pragma warning disable IDE1006 // Naming Styles
        private void dzDelete_DragEnter(object sender, DragEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            // The zone is highlighted only when the dragged data may be dropped on it.
            if (CanDropOnDeletionZone(sender, e))
            {
                dzDelete.MarkAsActive(true);
            }
        }

#pragma warning disable IDE1006 // Naming Styles
        private void dzDelete_DragLeave(object sender, DragEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            dzDelete.MarkAsActive(false);
        }

#pragma warning disable IDE1006 // Naming Styles
        private void dzDelete_DragOver(object sender, DragEventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            CanDropOnDeletionZone(sender, e);
            e.Handled = true;
        }

#pragma warning disable IDE1006 // Naming Styles
        private void ctlThumbnail_DragRequest(object sender, ObjectEventArgs<ThumbnailItem> e)
#pragma warning restore IDE1006 // Naming Styles
        {
            // The deletion zone is shown only for the duration of this blocking drag and hidden
            // once DoDragDrop returns, so drags that start in the tab control never reveal it.
            WpfUtil.SetVisibility(true, dzDelete);
            ctlThumbnail.SelectNothing(e.Object);
            var data = new DataObject(typeof(ThumbnailItem), e.Object);
            DragDrop.DoDragDrop((DependencyObject)sender, data, DragDropEffects.Move);
            WpfUtil.SetVisibility(false, dzDelete);
            ctlThumbnail.ShowSelectedEffect();
        }

        private void ReadSettings()
        {
            CSContracts.Configuration.ConfigurationUtil.ReadWindowLocationAndSize(this,
                Global.Configuration.ThumbnailEditorDialogLocationAndSize);
        }

        private void SaveSettings()
        {
            CSContracts.Configuration.ConfigurationUtil.SaveWindowLocationAndSize(this,
                Global.Configuration.ThumbnailEditorDialogLocationAndSize);
        }

        public static Thumbnail? ShowThumbnailEditorDialog(Thumbnail thumbnail, Window? owner = null)
        {
            var dialog = new ThumbnailEditorDialog {Thumbnail = thumbnail, Owner = owner};
            // ShowDialog returns a bool?, so both false (for example, closing with the window's
            // close button) and null give a null result; only OK yields the edited thumbnail.
            return dialog.ShowDialog() == true ? dialog.Thumbnail : null;
        }
    }
}
