/*
 * Wraps ItemSelector in a toggle header and popup, and raises DropDownOpened and DropDownClosed
 * around its use. Checking HeaderToggle opens the popup, and unchecking it closes the popup. When
 * the popup closes on its own, the Closed handler brings the toggle back in line. After each
 * change UpdateGlyphs shows OpenGlyph or ClosedGlyph to match the toggle. SetExpanded only swaps
 * the geometry the two glyphs draw and stores the flag that IsExpanded returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Editors {
    /// <summary>
    /// Interaction logic for DropDownSelector.xaml
    /// </summary>
    internal sealed partial class DropDownSelector : UserControl {
        private bool isExpanded;

        public DropDownSelector() {
            InitializeComponent();

            // Sets up the glyph geometries for the collapsed state when the control is built.
            this.SetExpanded(false);
        }

        public event EventHandler DropDownOpened;

        public event EventHandler DropDownClosed;

        public string SelectedText {
            get {
                return ItemSelector.l1lilliIililI;
            }
            set {
                ItemSelector.l1lilliIililI = value;
            }
        }

        public int SelectedIndex {
            get {
                return ItemSelector.SelectedIndex;
            }
            set {
                ItemSelector.SelectedIndex = value;
            }
        }

        /// <summary>
        /// The Unchecked handler is detached while the toggle is reset, so HeaderToggle_Unchecked
        /// does not run a second time for a popup that is already closed. When the pointer is
        /// directly over the toggle, the toggle is left checked and its own click sets the state.
        /// </summary>
        private void DropDownPopup_Closed(object sender, EventArgs e) {
            HeaderToggle.Unchecked -= this.HeaderToggle_Unchecked;

            if (HeaderToggle != Mouse.DirectlyOver) {
                HeaderToggle.IsChecked = false;
            }

            HeaderToggle.Unchecked += this.HeaderToggle_Unchecked;

            this.UpdateGlyphs();
        }

        private void HeaderToggle_Checked(object sender, RoutedEventArgs e) {
            OnDropDownOpened(EventArgs.Empty);

            DropDownPopup.IsOpen = true;

            this.UpdateGlyphs();

            ItemSelector.SelectedIndex = this.SelectedIndex;
        }

        private void HeaderToggle_Unchecked(object sender, RoutedEventArgs e) {
            DropDownPopup.IsOpen = false;

            this.UpdateGlyphs();
        }

        /// <summary>
        /// Closes only the popup and raises DropDownClosed; the toggle itself is unchecked through
        /// DropDownPopup_Closed.
        /// </summary>
        private void ItemSelector_Selected(object sender, FormatChangedEventArgs e) {
            DropDownPopup.IsOpen = false;

            OnDropDownClosed(EventArgs.Empty);
        }

        // update visuals
        private void UpdateGlyphs() {
            // Exactly one glyph is visible at a time, chosen by the toggle's checked state.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(HeaderToggle.IsChecked.Value, OpenGlyph);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!HeaderToggle.IsChecked.Value, ClosedGlyph);
        }

        public string GetSelectedItem() {
            return ItemSelector.hoo(ItemSelector.SelectedIndex);
        }

        public void SetSelectedItem(string item) {
            ItemSelector.SelectedIndex = ItemSelector.kge(item);
        }

        public bool IsExpanded() {
            return isExpanded;
        }

        /// <summary>
        /// Picks one of two geometry pairs for the glyphs; visibility is still set only by
        /// UpdateGlyphs.
        /// </summary>
        public void SetExpanded(bool value) {
            isExpanded = value;

            if (isExpanded) {
                ClosedGlyph.Data = Geometry.Parse(ResourceStrings.ade(-272420268));
                OpenGlyph.Data = Geometry.Parse(ResourceStrings.ade(-272419907));
                return;
            }

            ClosedGlyph.Data = Geometry.Parse(ResourceStrings.ade(-272404279));
            OpenGlyph.Data = Geometry.Parse(ResourceStrings.ade(-272404255));
        }

        public bool IsSelectorEnabled() {
            return ItemSelector.IsEnabled;
        }

        public void SetSelectorEnabled(bool value) {
            ItemSelector.IsEnabled = value;
        }

        public void AddItem(string item) {
            ItemSelector.hoo(item);
        }

        public void RefreshItems() {
            ItemSelector.kgf();
        }

        protected void OnDropDownOpened(EventArgs e) {
            DropDownOpened?.Invoke(this, e);
        }

        protected void OnDropDownClosed(EventArgs e) {
            DropDownClosed?.Invoke(this, e);
        }
    }
}
