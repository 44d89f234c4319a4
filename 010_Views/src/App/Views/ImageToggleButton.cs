/*
 * Builds a toggle button whose content is a grid holding one icon and one text label, laid out
 * side by side or stacked depending on Orientation. Checking, unchecking and hovering swap the
 * icon's source among up to three images, and leaving the pointer puts back the image for the
 * current checked state. Enabling or disabling the button dims the icon and recolours the label
 * from application resources. Margins, brushes and images are kept in fields so their getters
 * return the last value set, and most setters push the new value to the child controls at once.
 */
namespace App.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using Morph.CSContracts;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.Util;
    
    
    /// <summary>
    /// ToggleButtonWithText
    /// </summary>
    internal sealed class ImageToggleButton : ImageToggleBase {
        
        /// <summary>
        /// The single Image whose Source is swapped among checkedImage, uncheckedImage and
        /// hoverImage; it is not rebuilt when the layout changes.
        /// </summary>
        private System.Windows.Controls.Image image;
        
        private System.Windows.Controls.TextBlock label;
        
        private System.Windows.Controls.Grid grid;
        
        /// <summary>
        /// Stored so GetIconMargin returns the last value; SetIconMargin turns it into a left or
        /// top margin depending on orientation.
        /// </summary>
        private int iconMargin;
        
        private int labelMargin;
        
        /// <summary>
        /// Any of the three images may be null; a null image means the matching event leaves the
        /// current source in place.
        /// </summary>
        private System.Windows.Media.ImageSource checkedImage;
        
        private System.Windows.Media.ImageSource uncheckedImage;
        
        private System.Windows.Media.ImageSource hoverImage;
        
        private System.Windows.Controls.Orientation orientation;
        
        /// <summary>
        /// Both brushes default to black and reach the label only through SetCheckedBrush and
        /// SetUncheckedBrush, when the current checked state matches.
        /// </summary>
        private System.Windows.Media.Brush checkedBrush = System.Windows.Media.Brushes.Black;
        
        private System.Windows.Media.Brush uncheckedBrush = System.Windows.Media.Brushes.Black;
        
        /// <summary>
        /// The grid, image and label are created before Orientation is set on the last line,
        /// because the Orientation setter runs BuildLayout, which adds image and label to the grid.
        /// The two FindResource calls throw if those resource keys cannot be found from this
        /// element.
        /// </summary>
        public ImageToggleButton() {
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            this.grid = new System.Windows.Controls.Grid();
            this.Content = this.grid;
            this.image = ControlFactory.CreateImage(null, 16, 16, new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(2)), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
            this.image.Stretch = System.Windows.Media.Stretch.Fill;
            this.label = ControlFactory.CreateTextBlock(string.Empty, default(System.Nullable<System.Windows.Thickness>), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, true, false, null);
            this.Template = ((System.Windows.Controls.ControlTemplate)(this.FindResource("ToolbarToggleButtonTemplate")));
            this.FocusVisualStyle = ((System.Windows.Style)(this.FindResource("NoFocusVisualStyle")));
            // Going through the Text setter rather than the label hides the label while the text
            // is empty.
            this.Text = string.Empty;
            this.IsEnabledChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.Handle_EnabledChanged);
            this.Orientation = System.Windows.Controls.Orientation.Horizontal;
        }
        
        /// <summary>
        /// With no checked image set, the icon keeps whatever source it already shows.
        /// </summary>
        protected override void OnChecked(System.Windows.RoutedEventArgs e) {
            if ((this.checkedImage != null)) {
                this.image.Source = this.checkedImage;
            }
            base.OnChecked(e);
        }
        
        protected override void OnUnchecked(System.Windows.RoutedEventArgs e) {
            if ((this.uncheckedImage != null)) {
                this.image.Source = this.uncheckedImage;
            }
            base.OnUnchecked(e);
        }
        
        /// <summary>
        /// The hover image is shown only while the pointer is over the button; OnMouseLeave
        /// replaces it.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) {
            if ((this.hoverImage != null)) {
                this.image.Source = this.hoverImage;
            }
            base.OnMouseEnter(e);
        }
        
        /// <summary>
        /// Falls back to the other state's image when the matching one is null. Example: checked,
        /// with only uncheckedImage set, shows uncheckedImage.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
            if (IsChecked.Value) {
                this.image.Source = (this.checkedImage != null ? this.checkedImage : this.uncheckedImage);
            }
            else {
                this.image.Source = (this.uncheckedImage != null ? this.uncheckedImage : this.checkedImage);
            }
            base.OnMouseLeave(e);
        }
        
        private void Handle_EnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            // Full opacity when enabled, 0.3 when disabled; the label brushes come from resources,
            // not from checkedBrush or uncheckedBrush.
            this.image.Opacity = (this.IsEnabled ? 1 : 0.3);
            this.label.Foreground = (this.IsEnabled ? ((System.Windows.Media.Brush)(this.FindResource("NormalTextColorBrush"))) : ((System.Windows.Media.Brush)(this.FindResource("Global_LighterGrey_1_BrushKey"))));
        }
        
        public double IconWidth {
            get {
                return this.image.Width;
            }
            set {
                this.image.Width = value;
            }
        }
        
        public double IconHeight {
            get {
                return this.image.Height;
            }
            set {
                this.image.Height = value;
            }
        }
        
        public int GetIconMargin() {
            return this.iconMargin;
        }
        
        public void SetIconMargin(int value) {
            this.iconMargin = value;
            // Horizontal puts the margin on the left, vertical on the top; a value of 4 gives
            // Thickness(4,0,0,0) or Thickness(0,4,0,0). Switching to vertical later resets the
            // icon margin to 2 on every side inside BuildLayout.
            if ((this.Orientation == System.Windows.Controls.Orientation.Horizontal)) {
                this.image.Margin = new System.Windows.Thickness(this.iconMargin, 0, 0, 0);
            }
            else {
                this.image.Margin = new System.Windows.Thickness(0, this.iconMargin, 0, 0);
            }
        }
        
        public int GetLabelMargin() {
            return this.labelMargin;
        }
        
        public void SetLabelMargin(int value) {
            this.labelMargin = value;
            // The same value is used for the left and right margins, leaving top and bottom at 0.
            this.label.Margin = new System.Windows.Thickness(this.labelMargin, 0, this.labelMargin, 0);
        }
        
        public string Text {
            get {
                return this.label.Text;
            }
            set {
                this.label.Text = value;
                // Hides the label when the new text is null or empty, so an icon-only button has
                // no empty label.
                WpfUtil.SetVisibility((string.IsNullOrEmpty(this.label.Text) == false), this.label);
            }
        }
        
        public System.Windows.Controls.Orientation Orientation {
            get {
                return this.orientation;
            }
            set {
                this.orientation = value;
                // Every assignment rebuilds the grid, even if the value did not change.
                this.BuildLayout();
            }
        }
        
        public double TextFontSize {
            get {
                return this.label.FontSize;
            }
            set {
                this.label.FontSize = value;
            }
        }
        
        public System.Windows.Media.ImageSource GetCheckedImage() {
            return this.checkedImage;
        }

        /// <summary>
        /// The new image is shown at once only while the button is checked; the icon's visibility
        /// then follows whether any of the three images is set.
        /// </summary>
        public void SetCheckedImage(System.Windows.Media.ImageSource value) {
            this.checkedImage = value;
            if (IsChecked.Value) {
                this.image.Source = this.checkedImage;
            }
            WpfUtil.SetVisibility(this.HasImage(), this.image);
        }
        
        public System.Windows.Media.ImageSource UncheckedImage {
            get {
                return this.uncheckedImage;
            }
            set {
                this.uncheckedImage = value;
                if ((IsChecked.Value == false)) {
                    this.image.Source = this.uncheckedImage;
                }
                WpfUtil.SetVisibility(this.HasImage(), this.image);
            }
        }
        
        public System.Windows.Media.ImageSource GetHoverImage() {
            return this.hoverImage;
        }
        
        /// <summary>
        /// Only stored here; the icon changes on the next OnMouseEnter.
        /// </summary>
        public void SetHoverImage(System.Windows.Media.ImageSource value) {
            this.hoverImage = value;
            WpfUtil.SetVisibility(this.HasImage(), this.image);
        }
        
        public System.Windows.Media.Brush GetCheckedBrush() {
            return this.checkedBrush;
        }
        
        public void SetCheckedBrush(System.Windows.Media.Brush value) {
            this.checkedBrush = value;
            // Applies the brush at once only when the button is in the matching state; otherwise
            // it waits for a later setter call.
            if ((IsChecked.Value && (this.label != null))) {
                this.label.Foreground = this.checkedBrush;
            }
        }
        
        public System.Windows.Media.Brush GetUncheckedBrush() {
            return this.uncheckedBrush;
        }
        
        public void SetUncheckedBrush(System.Windows.Media.Brush value) {
            this.uncheckedBrush = value;
            if (((IsChecked.Value == false) && (this.label != null))) {
                this.label.Foreground = this.uncheckedBrush;
            }
        }
        
        /// <summary>
        /// True if at least one of the three images is set; drives the icon's visibility.
        /// </summary>
        private bool HasImage() {
            return ((this.checkedImage != null) 
                        || ((this.uncheckedImage != null) 
                        || (this.hoverImage != null)));
        }
        
        /// <summary>
        /// Clears columns, rows and children first so repeated calls do not stack definitions.
        /// Horizontal: an Auto column for the icon and a star column for the label. Vertical: an
        /// Auto row for the centred icon and a star row for the centred label text.
        /// </summary>
        private void BuildLayout() {
            this.grid.ColumnDefinitions.Clear();
            this.grid.RowDefinitions.Clear();
            this.grid.Children.Clear();
            if ((this.orientation == System.Windows.Controls.Orientation.Horizontal)) {
                this.image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this.image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                this.label.TextAlignment = System.Windows.TextAlignment.Left;
                WpfUtil.AddGridColumns(this.grid, System.Windows.GridLength.Auto, new System.Windows.GridLength(1, System.Windows.GridUnitType.Star));
                WpfUtil.AddToGrid(this.image, this.grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(this.label, this.grid, 1, 0, 1, 1);
            }
            else {
                this.image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                this.image.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                this.image.Margin = new System.Windows.Thickness(2);
                this.label.TextAlignment = System.Windows.TextAlignment.Center;
                WpfUtil.AddGridRows(this.grid, System.Windows.GridLength.Auto, new System.Windows.GridLength(1, System.Windows.GridUnitType.Star));
                WpfUtil.AddToGrid(this.image, this.grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(this.label, this.grid, 0, 1, 1, 1);
            }
        }
    }
}
