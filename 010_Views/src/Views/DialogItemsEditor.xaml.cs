/*
 * Shows a modal, resizable dialog listing a caller's parameter changes. Edit hands the list to a
 * new dialog through SetItems, and the Loaded handler later binds that list to ItemsList. Edit's
 * result is true only when OK was used to close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Util;
// The item the dialog lists is the parameter change the main windows record (ParameterChange).
using DialogItem = ParameterChange;

namespace Views {

    internal sealed partial class DialogItemsEditor : DialogWindowBase {

        private List<DialogItem> _items;

        public DialogItemsEditor() {
            InitializeComponent();
            Loaded += DialogItemsEditor_Loaded;
        }

        public List<DialogItem> GetItems() {
            return _items;
        }

        public void SetItems(List<DialogItem> items) {
            _items = items;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing lets the user's grip resizing stick instead of the window snapping
            // back to its content size.
            SizeToContent = SizeToContent.Manual;
        }

        private void DialogItemsEditor_Loaded(object sender, RoutedEventArgs e) {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // This runs on Loaded rather than in the constructor, so the list that Edit passes
            // through SetItems after construction is already present when it is bound.
            ItemsList.ItemsSource = GetItems();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        public static bool Edit(List<DialogItem> items) {

            var editor = new DialogItemsEditor();
            editor.SetItems(items);

            // Setting DialogResult in OkButton_Click closes the dialog with true. Cancel or the
            // window's close button leave DialogResult unset, so this comparison yields false.
            return editor.ShowDialog() == true;

        }

    }
}
