/*
 * Builds a scrollable, bordered, two-column grid of check boxes, one row per item, with an
 * optional image in the first column and the check box in the second. AddItem appends each item
 * and also records its check box in an ordered list, and that list drives bulk checking, tag and
 * index queries, validation and focus. Checked state can be read or set by tag or by position,
 * where position is the order of AddItem calls since the last Clear. Clicks on a check box are
 * passed on as ItemActivated or ItemToggled events that carry the sender's Tag.
 */
namespace Views {
    internal class CheckListControl : System.Windows.Controls.UserControl {
        private bool isSelectionRequired;
        /// <summary>
        /// Null gives Auto-height rows, and a value such as 24 gives fixed rows 24 units tall. It
        /// is read only when AddItem runs, so rows that already exist keep their height.
        /// </summary>
        private System.Nullable<int> rowHeight;
        private readonly ScrollHost scrollHost;
        private readonly System.Windows.Controls.Border border;
        private readonly System.Windows.Controls.Grid grid;
        /// <summary>
        /// Kept in AddItem order, so index i matches grid row i because each AddItem adds exactly
        /// one row and one check box. Clear replaces the list with a new empty one.
        /// </summary>
        private System.Collections.Generic.List<Morph.Controls.CheckBoxEx> checkBoxes = new System.Collections.Generic.List<Morph.Controls.CheckBoxEx>();
        /// <summary>
        /// Applied to check boxes created by later AddItem calls. ApplySelectionStyle changes it,
        /// but boxes already created keep the margin they got.
        /// </summary>
        private System.Windows.Thickness checkBoxMargin = new System.Windows.Thickness(5d, 0d, 0d, 0d);
        public CheckListControl() {
            grid = new System.Windows.Controls.Grid();
            // Column 0 sizes to fit the images, and column 1 takes the remaining width for the
            // check boxes.
            Morph.Wpf.Common.Utils.WpfUtil.AddGridColumns(grid, new System.Windows.GridLength[]{System.Windows.GridLength.Auto, new System.Windows.GridLength(1d, System.Windows.GridUnitType.Star)});
            scrollHost = ControlFactory.CreateContentScroller(grid, false, new System.Windows.Thickness(1d), System.Windows.Controls.ScrollBarVisibility.Auto, System.Windows.Controls.ScrollBarVisibility.Auto, null);
            string background = StringTable.GetString(548603395);
            string borderBrush = StringTable.GetString(548603512);
            System.Nullable<System.Windows.CornerRadius> cornerRadius = new System.Windows.CornerRadius(2d);
            border = ControlFactory.CreateBorder(scrollHost, background, borderBrush, null, null, cornerRadius, null);
            base.Content = border;
        }
        public bool IsSelectionRequired {
            get {
                return isSelectionRequired;
            }
            set {
                isSelectionRequired = value;
            }
        }
        public System.Nullable<int> RowHeight {
            get {
                return rowHeight;
            }
            set {
                rowHeight = value;
            }
        }
        public void AddItem(string text, bool isChecked, string description, System.Windows.Media.ImageSource image) {
            System.Windows.Controls.RowDefinition row = new System.Windows.Controls.RowDefinition();
            // With RowHeight 24 the row is a fixed 24 units tall, and with RowHeight null it sizes
            // to its content.
            row.Height = RowHeight.HasValue ? new System.Windows.GridLength(RowHeight.Value) : System.Windows.GridLength.Auto;
            grid.RowDefinitions.Add(row);
            // A non-blank description is appended after a separator taken from the string table. A
            // null or whitespace description leaves the caption as the text alone.
            string caption = string.Concat(text, string.IsNullOrWhiteSpace(description) ? string.Empty : string.Concat(StringTable.GetString(548604189), description));
            var label = ControlFactory.CreateTextBlock(caption, new System.Windows.Thickness(3d), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, true, false, null, null);
            // The lambda and HandleItemToggled are the two handlers passed to CreateCheckBox. Each
            // reads the sender's Tag and raises ItemActivated or ItemToggled respectively.
            Morph.Controls.CheckBoxEx checkBox = ControlFactory.CreateCheckBox(label, isChecked, checkBoxMargin, text, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, (object sender, System.Windows.RoutedEventArgs args) => {
                string tag = ((Morph.Controls.CheckBoxEx)sender).Tag as string;
                OnItemActivated(tag);
            }, HandleItemToggled);
            checkBoxes.Add(checkBox);
            // Count - 1 is the index of the row added above, so the check box goes into column 1
            // of the new row.
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(checkBox, grid, 1, grid.RowDefinitions.Count - 1, 1, 1);
            if (image != null) {
                // The image's own Width and Height set its size, and it sits in column 0 of the
                // same row.
                Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(ControlFactory.CreateImage(image, image.Width, image.Height, new System.Windows.Thickness(0d, 0d, 3d, 0d), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null), grid, 0, grid.RowDefinitions.Count - 1, 1, 1);
            }
        }
        public void AddItems(System.Collections.Generic.IEnumerable<string> items) {
            foreach (string item in items) {
                AddItem(item, false, null, null);
            }
        }
        private void HandleItemToggled(object sender, System.Windows.RoutedEventArgs args) {
            string tag = ((Morph.Controls.CheckBoxEx)sender).Tag as string;
            OnItemToggled(tag);
        }
        public void Clear() {
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            checkBoxes = new System.Collections.Generic.List<Morph.Controls.CheckBoxEx>();
        }
        public void CheckAll() {
            foreach (Morph.Controls.CheckBoxEx checkBox in checkBoxes) {
                // A null IsChecked does not compare equal to false, so indeterminate boxes are
                // left as they are.
                if (checkBox.IsChecked == false) {
                    checkBox.IsChecked = true;
                }
            }
        }
        public void UncheckAll() {
            foreach (Morph.Controls.CheckBoxEx checkBox in checkBoxes) {
                // GetValueOrDefault treats a null IsChecked as unchecked, so indeterminate boxes
                // are skipped.
                if (checkBox.IsChecked.GetValueOrDefault()) {
                    checkBox.IsChecked = false;
                }
            }
        }
        public System.Collections.Generic.List<string> GetCheckedTags() {
            System.Collections.Generic.List<string> tags = new System.Collections.Generic.List<string>();
            foreach (Morph.Controls.CheckBoxEx checkBox in checkBoxes) {
                if (checkBox.IsChecked.GetValueOrDefault()) {
                    // The direct cast throws if Tag holds something other than a string, while a
                    // null Tag is added as null.
                    tags.Add((string)checkBox.Tag);
                }
            }
            return tags;
        }
        public void SetCheckedTags(System.Collections.Generic.List<string> tags) {
            foreach (Morph.Controls.CheckBoxEx checkBox in checkBoxes) {
                // Every box is set, so boxes whose tag is not in the list become unchecked. A null
                // Tag makes ToString throw.
                string tag = checkBox.Tag.ToString();
                checkBox.IsChecked = tags.Contains(tag);
            }
        }
        public System.Collections.Generic.List<int> GetCheckedIndices() {
            System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>();
            for (int i = 0; i <= checkBoxes.Count - 1; i++) {
                if (checkBoxes[i].IsChecked.GetValueOrDefault()) {
                    indices.Add(i);
                }
            }
            return indices;
        }
        public void SetCheckedIndices(System.Collections.Generic.List<int> indices) {
            for (int i = 0; i <= checkBoxes.Count - 1; i++) {
                // Only sets boxes to checked, so boxes not listed keep their current state.
                // Indices outside 0..Count-1 are never matched.
                if (indices.Contains(i)) {
                    checkBoxes[i].IsChecked = true;
                }
            }
        }
        public bool ValidateSelection(string fieldName) {
            // Fails only when a selection is required and no box is checked. In that case it
            // focuses the first item and shows an error that names fieldName.
            if (IsSelectionRequired && Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(GetCheckedTags())) {
                FocusFirst();
                MessageDialogs.ShowError(StringTable.GetString(548572679) + fieldName + StringTable.GetString(548572723), this);
                return false;
            }
            return true;
        }
        public void FocusFirst() {
            if (HasItems()) {
                // With no items there is nothing to focus inside the list, so the control itself
                // takes focus.
                System.Linq.Enumerable.First(checkBoxes).Focus();
                return;
            }
            base.Focus();
        }
        public bool HasItems() {
            return !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(checkBoxes);
        }
        public void ApplySelectionStyle(bool framed) {
            // When framed, the border is 1 thick, the scroller margin is 2 and later check boxes
            // get a left margin of 5. When unframed, all three are 0.
            border.BorderThickness = framed ? new System.Windows.Thickness(1d) : new System.Windows.Thickness(0d);
            scrollHost.Margin = framed ? new System.Windows.Thickness(2d) : new System.Windows.Thickness(0d);
            checkBoxMargin = framed ? new System.Windows.Thickness(5d, 0d, 0d, 0d) : new System.Windows.Thickness(0d);
        }
        public event Morph.CSContracts.StringEventHandler ItemActivated;
        public event Morph.CSContracts.StringEventHandler ItemToggled;
        protected virtual void OnItemActivated(Morph.CSContracts.StringEventArgs args) {
            // The null-conditional call makes raising the event a no-op when no handler is
            // attached.
            ItemActivated?.Invoke(this, args);
        }
        protected virtual void OnItemActivated(string value) {
            OnItemActivated(new Morph.CSContracts.StringEventArgs(value));
        }
        protected virtual void OnItemToggled(Morph.CSContracts.StringEventArgs args) {
            ItemToggled?.Invoke(this, args);
        }
        protected virtual void OnItemToggled(string value) {
            OnItemToggled(new Morph.CSContracts.StringEventArgs(value));
        }
    }
}
