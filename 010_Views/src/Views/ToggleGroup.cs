/*
 * Builds a horizontal strip of toggle buttons that behaves like a single-choice selector, with
 * each button placed in a wrap panel inside a rounded border. Text buttons and image buttons are
 * added in order, and their position among the panel's ToggleButton children is the index used by
 * SelectedIndex, GetSelectedTag and the Set* helpers. A button's Checked and Click handlers route
 * every user click into the SelectedIndex setter, which unchecks the rest and raises
 * SelectionChanged. The style fields act as defaults for buttons added later, and their property
 * setters also push the new value onto every existing button.
 */
using System.Linq;

    namespace Views {
        
        internal sealed class ToggleGroup : global::System.Windows.Controls.UserControl {
            /// <summary>
            /// Null means buttons keep whatever font size they inherit; only a value is ever
            /// applied to them.
            /// </summary>
            private double? buttonFontSize;
            
            /// <summary>
            /// Null means buttons keep their template's own background.
            /// </summary>
            private global::System.Windows.Media.Brush buttonBackground;
            
            /// <summary>
            /// Backing delegate for SelectionChanged, swapped atomically by the event accessors.
            /// </summary>
            private global::System.EventHandler selectionChanged;
            
            private readonly global::System.Windows.Controls.Border border = new global::System.Windows.Controls.Border{
                    CornerRadius = new global::System.Windows.CornerRadius(3),
                };
            
            private readonly global::System.Windows.Controls.WrapPanel panel = new global::System.Windows.Controls.WrapPanel{
                    Orientation = global::System.Windows.Controls.Orientation.Horizontal,
                };
            
            /// <summary>
            /// Position of the checked button in GetButtons(); -1 when none is selected, which is
            /// also the state after clearing.
            /// </summary>
            private int selectedIndex = -1;
            
            /// <summary>
            /// Backing field for <see cref="ButtonTemplateKey"/>.
            /// </summary>
            private string buttonTemplateKey = ResourceStrings.ResolveString(548643164);
            
            /// <summary>
            /// Backing field for <see cref="ButtonStyleKey"/>.
            /// </summary>
            private string buttonStyleKey = ResourceStrings.ResolveString(548539514);
            
            private global::System.Windows.FontWeight buttonFontWeight = global::System.Windows.FontWeights.Normal;
            
            private global::System.Windows.Thickness buttonMargin = new global::System.Windows.Thickness(2);
            
            private global::System.Windows.Thickness buttonPadding = new global::System.Windows.Thickness(5);
            
            /// <summary>
            /// A transparent (non-null) background makes empty parts of the control take part in
            /// hit testing.
            /// </summary>
            public ToggleGroup() {
                this.Background = global::System.Windows.Media.Brushes.Transparent;
                this.Content = this.border;
                this.border.Child = this.panel;
            }
            
            /// <summary>
            /// Adds one plain text button per string, with no size, content or tag, in array order.
            /// </summary>
            public void AddItems(string[] items) {
                foreach (var item in items) {
                    this.AddButton(item, null, default(double?), default(double?), null);
                }
            }
            
            /// <summary>
            /// When no content is given, the text is wrapped in a TextBlock; the text always
            /// becomes the tooltip. Width and height are only set when supplied, so null lets
            /// layout size the button.
            /// </summary>
            public void AddButton(string text, object content, double? width, double? height, object tag) {
                if (content == null) {
                    content = new global::System.Windows.Controls.TextBlock {
                            Text = text,
                        };
                }
                var newButton = new global::System.Windows.Controls.Primitives.ToggleButton() {
                        Content = content,
                        ToolTip = text,
                        Padding = this.buttonPadding,
                        Margin = this.buttonMargin,
                        FontWeight = this.buttonFontWeight,
                        VerticalAlignment = global::System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = global::System.Windows.HorizontalAlignment.Left,
                        HorizontalContentAlignment = global::System.Windows.HorizontalAlignment.Center,
                        VerticalContentAlignment = global::System.Windows.VerticalAlignment.Center,
                        Template = ((global::System.Windows.Controls.ControlTemplate)(this.FindResource(this.buttonTemplateKey))),
                        Tag = tag,
                        FocusVisualStyle = ((global::System.Windows.Style)(this.FindResource(this.buttonStyleKey))),
                    };
                var button = newButton;
                if ((this.buttonBackground != null)) {
                    button.Background = this.buttonBackground;
                }
                if (this.buttonFontSize.HasValue) {
                    button.FontSize = this.buttonFontSize.Value;
                }
                if (width.HasValue) {
                    button.Width = width.Value;
                }
                if (height.HasValue) {
                    button.Height = height.Value;
                }
                // Checked turns a user click into a selection change; Click keeps a clicked button
                // checked.
                button.Checked += this.OnButtonChecked;
                button.Click += this.OnButtonClick;
                this.panel.Children.Add(button);
            }
            
            /// <summary>
            /// Icon size defaults to the natural size of the first non-null image in the order
            /// checked, unchecked, hover; imageWidth and imageHeight then override it. For example,
            /// a 16x16 checked image with imageWidth 24 gives a 24x16 icon.
            /// </summary>
            public void AddImageButton(string text, global::System.Windows.Media.ImageSource uncheckedImage, global::System.Windows.Media.ImageSource checkedImage, global::System.Windows.Media.ImageSource hoverImage, double? width, double? height, double? imageWidth, double? imageHeight, bool showText, global::System.Windows.Controls.Orientation orientation, object tag) {
                var imageButton = new ImageToggleButton2{
                        UncheckedImage = uncheckedImage,
                    };
                imageButton.SetCheckedImage(checkedImage);
                imageButton.SetHoverImage(hoverImage);
                imageButton.Padding = this.buttonPadding;
                imageButton.Margin = this.buttonMargin;
                imageButton.FontWeight = this.buttonFontWeight;
                imageButton.VerticalAlignment = global::System.Windows.VerticalAlignment.Center;
                imageButton.HorizontalAlignment = global::System.Windows.HorizontalAlignment.Left;
                imageButton.LayoutOrientation = orientation;
                imageButton.Template = ((global::System.Windows.Controls.ControlTemplate)(this.FindResource(this.buttonTemplateKey)));
                imageButton.Tag = tag;
                imageButton.FocusVisualStyle = ((global::System.Windows.Style)(this.FindResource(this.buttonStyleKey)));
                // The label margin is fixed at 2 and is not tied to ButtonMargin.
                imageButton.SetLabelMargin(2);
                var button = imageButton;
                if ((checkedImage != null)) {
                    button.IconWidth = checkedImage.Width;
                    button.IconHeight = checkedImage.Height;
                }
                else if ((uncheckedImage != null)) {
                    button.IconWidth = uncheckedImage.Width;
                    button.IconHeight = uncheckedImage.Height;
                }
                else if ((hoverImage != null)) {
                    button.IconWidth = hoverImage.Width;
                    button.IconHeight = hoverImage.Height;
                }
                // These group defaults are applied before the per-call sizes, so explicit width,
                // height and icon sizes take precedence.
                if ((this.buttonBackground != null)) {
                    button.Background = this.buttonBackground;
                }
                if (this.buttonFontSize.HasValue) {
                    // The group font size goes to the label font size here instead of FontSize.
                    button.LabelFontSize = this.buttonFontSize.Value;
                }
                if (width.HasValue) {
                    button.Width = width.Value;
                }
                if (height.HasValue) {
                    button.Height = height.Value;
                }
                if (imageWidth.HasValue) {
                    button.IconWidth = imageWidth.Value;
                }
                if (imageHeight.HasValue) {
                    button.IconHeight = imageHeight.Value;
                }
                // With showText the text is shown as a label and no tooltip is set; without it the
                // text appears only as a tooltip.
                if (showText) {
                    button.Text = text;
                }
                else {
                    button.ToolTip = text;
                }
                button.Checked += this.OnButtonChecked;
                button.Click += this.OnButtonClick;
                this.panel.Children.Add(button);
            }
            
            /// <summary>
            /// Single-image form: the same image serves as both the unchecked and the checked
            /// image, and there is no hover image.
            /// </summary>
            public void AddImageButton(string text, global::System.Windows.Media.ImageSource image, double? width, double? height, double? imageWidth, double? imageHeight, bool showText, global::System.Windows.Controls.Orientation orientation, object tag) {
                this.AddImageButton(text, image, image, null, width, height, imageWidth, imageHeight, showText, orientation, tag);
            }
            
            /// <summary>
            /// Handlers are detached before the children are removed so that removed buttons stop
            /// driving this group's selection. The index is reset without raising SelectionChanged.
            /// </summary>
            public void ClearButtons() {
                var self = this;
                self.GetButtons().ForEach(new global::System.Action<global::System.Windows.Controls.Primitives.ToggleButton>(button => {
                    button.Checked -= self.OnButtonChecked;
                    button.Click -= self.OnButtonClick;
                }));
                self.panel.Children.Clear();
                self.selectedIndex = -1;
            }
            
            public int GetItemCount() {
                return this.panel.Children.Count;
            }
            
            /// <summary>
            /// Unchecking raises Unchecked rather than Checked, so OnButtonChecked does not run,
            /// and SelectionChanged is not raised here either.
            /// </summary>
            public void UncheckAll() {
                this.GetButtons().ForEach(new System.Action<global::System.Windows.Controls.Primitives.ToggleButton>(button => {
                    button.IsChecked = false;
                }));
                this.selectedIndex = -1;
            }
            
            /// <summary>
            /// The index is the sender's position in GetButtons(), so it matches the index that
            /// SelectedIndex and the other index-based methods use.
            /// </summary>
            private void OnButtonChecked(object sender, global::System.Windows.RoutedEventArgs e) {
                var index = this.GetButtons().IndexOf((global::System.Windows.Controls.Primitives.ToggleButton)sender);
                this.SelectedIndex = index;
            }
            
            /// <summary>
            /// A ToggleButton toggles itself before raising Click, so clicking the checked button
            /// first sets it to false; this puts it back to true. The Checked event that follows
            /// reaches OnButtonChecked with an unchanged index, and the setter returns early, so a
            /// repeat click leaves the selection as it is.
            /// </summary>
            private void OnButtonClick(object sender, global::System.Windows.RoutedEventArgs e) {
                ((global::System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked = true;
            }
            
            /// <summary>
            /// Builds a new list on each call from the panel children that are ToggleButtons, in
            /// panel order. Callers that index into it must stay within its Count.
            /// </summary>
            public global::System.Collections.Generic.List<global::System.Windows.Controls.Primitives.ToggleButton> GetButtons() {
                return this.panel
                    .Children.Cast<global::System.Windows.UIElement>()
                    .OfType<global::System.Windows.Controls.Primitives.ToggleButton>()
                    .ToList();
            }
            
            public global::System.Windows.Controls.Orientation GetOrientation() {
                return this.panel.Orientation;
            }
            
            public void SetOrientation(global::System.Windows.Controls.Orientation orientation) {
                this.panel.Orientation = orientation;
            }
            
            /// <summary>
            /// Focuses the selected button, or the first button when nothing is selected; with no
            /// buttons it does nothing.
            /// </summary>
            public void FocusSelected() {
                if ((this.selectedIndex > -1)) {
                    this.GetButtons()[this.selectedIndex].Focus();
                }
                else if ((this.GetButtons().Count > 0)) {
                    this.GetButtons()[0].Focus();
                }
            }

            public int SelectedIndex {
                get {
                    return this.selectedIndex;
                }
                // Setting the current value, or setting any value while there are no buttons,
                // returns without raising the event. Otherwise the value must be a valid index,
                // because the list indexer throws for -1 or for a value past the end.
                set {
                    if (((this.selectedIndex == value) 
                                || (this.GetButtons().Count == 0))) {
                        return;
                    }
                    var selected = this.GetButtons()[value];
                    if ((selected != null)) {
                        // deselect the others
                        this.GetButtons().Except(new SingleItemList<global::System.Windows.Controls.Primitives.ToggleButton>(selected)).ToList().ForEach(new System.Action<global::System.Windows.Controls.Primitives.ToggleButton>(button => {
                            // The Checked handler is detached around each IsChecked change so the
                            // setter is not re-entered through OnButtonChecked.
                            button.Checked -= this.OnButtonChecked;
                            button.IsChecked = false;
                            button.Checked += this.OnButtonChecked;
                        }));
                        // When set from code, checking the button would raise Checked and call
                        // this setter again before selectedIndex is updated; detaching prevents
                        // that recursion. When called from OnButtonChecked, the button is already
                        // checked.
                        selected.Checked -= this.OnButtonChecked;
                        selected.IsChecked = true;
                        selected.Checked += this.OnButtonChecked;
                    }
                    this.selectedIndex = value;
                    // Raised once per real index change, whether the change came from a click or
                    // from code.
                    this.selectionChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
            
            /// <summary>
            /// Returns the Tag of the selected button, or null when nothing is selected or the
            /// button has no tag.
            /// </summary>
            public object GetSelectedTag() {
                if ((this.SelectedIndex != -1)) {
                    return this.GetButtons()[this.SelectedIndex].Tag;
                }
                return null;
            }
            
            /// <summary>
            /// Tags are compared with Equals, and buttons with a null tag are skipped.
            /// SingleOrDefault throws if more than one button matches; if none matches, nothing
            /// changes.
            /// </summary>
            public void SelectByTag(object tagValue) {
                var match = this.GetButtons().SingleOrDefault(new System.Func<global::System.Windows.Controls.Primitives.ToggleButton, bool>(c => ((c.Tag != null)
                                && c.Tag.Equals(tagValue))));
                if ((match != null)) {
                    this.GetButtons().Except(new SingleItemList<global::System.Windows.Controls.Primitives.ToggleButton>(match)).ToList().ForEach(new System.Action<global::System.Windows.Controls.Primitives.ToggleButton>(c => {
                        c.IsChecked = false;
                    }));
                    // The Checked handler stays attached here, so checking an unchecked match runs
                    // OnButtonChecked, which updates SelectedIndex and raises SelectionChanged.
                    // For example, if tag "B" sits on the second button, SelectedIndex becomes 1.
                    // A match that is already checked raises no event.
                    match.IsChecked = true;
                }
            }
            
            /// <summary>
            /// Uses the same matching rule as SelectByTag but accepts any number of matches.
            /// </summary>
            public bool ContainsTag(object tagValue) {
                var self = this;
                return self.GetButtons().Any(new System.Func<global::System.Windows.Controls.Primitives.ToggleButton, bool>(c => ((c.Tag != null)
                                && (c.Tag.Equals(tagValue)))));
            }
            
            /// <summary>
            /// True gives the border a 1-pixel thickness and 1-pixel padding; false removes both.
            /// </summary>
            public bool ShowBorder {
                set {
                    this.border.BorderThickness = (value ? new global::System.Windows.Thickness(1) : new global::System.Windows.Thickness(0));
                    this.border.Padding = (value ? new global::System.Windows.Thickness(1) : new global::System.Windows.Thickness(0));
                }
            }
            
            /// <summary>
            /// Hides the inherited BorderBrush and writes to the inner border instead of the
            /// control's own border.
            /// </summary>
            public new global::System.Windows.Media.Brush BorderBrush {
                set {
                    this.border.BorderBrush = value;
                }
            }
            
            public global::System.Windows.Media.Brush BorderBackground {
                set {
                    this.border.Background = value;
                }
            }
            
            /// <summary>
            /// The setter stores the brush for buttons added later and applies it to every existing
            /// button. A null value is also written to them.
            /// </summary>
            public global::System.Windows.Media.Brush ButtonBackground {
                get {
                    return this.buttonBackground;
                }
                set {
                    var self = this;
                    self.buttonBackground = value;
                    self.GetButtons().ForEach(button => {
                        button.Background = self.buttonBackground;
                    });
                }
            }
            
            public string ButtonTemplateKey {
                get {
                    return this.buttonTemplateKey;
                }
                // The template is resolved once, and the lookup throws before the buttons change
                // if the key is not found; the new key is stored before the lookup either way.
                set {
                    var self = this;
                    self.buttonTemplateKey = value;
                    var template = ((global::System.Windows.Controls.ControlTemplate)(self.FindResource(self.buttonTemplateKey)));
                    self.GetButtons().ForEach(button => {
                        button.Template = template;
                    });
                }
            }
            
            public string ButtonStyleKey {
                get {
                    return this.buttonStyleKey;
                }
                // Works like ButtonTemplateKey, but the resolved Style is applied as each button's
                // focus visual.
                set {
                    var self = this;
                    self.buttonStyleKey = value;
                    var style = ((global::System.Windows.Style)(self.FindResource(self.buttonStyleKey)));
                    self.GetButtons().ForEach(button => {
                        button.FocusVisualStyle = style;
                    });
                }
            }
            
            public double? ButtonFontSize {
                get {
                    return this.buttonFontSize;
                }
                // Setting null only affects buttons added later; existing buttons keep the font
                // size they already have.
                set {
                    this.buttonFontSize = value;
                    if (this.buttonFontSize.HasValue) {
                        this.GetButtons().ForEach(button => {
                            button.FontSize = this.buttonFontSize.Value;
                        });
                    }
                }
            }
            
            public global::System.Windows.FontWeight ButtonFontWeight {
                get {
                    return this.buttonFontWeight;
                }
                set {
                    this.buttonFontWeight = value;
                    this.GetButtons().ForEach(button => {
                        button.FontWeight = this.buttonFontWeight;
                    });
                }
            }
            
            /// <summary>
            /// ButtonMargin and ButtonPadding are struct values that are stored for new buttons and
            /// copied onto every existing one.
            /// </summary>
            public global::System.Windows.Thickness ButtonMargin {
                get {
                    return this.buttonMargin;
                }
                set {
                    this.buttonMargin = value;
                    this.GetButtons().ForEach(button => {
                        button.Margin = this.buttonMargin;
                    });
                }
            }
            
            public global::System.Windows.Thickness ButtonPadding {
                get {
                    return this.buttonPadding;
                }
                set {
                    this.buttonPadding = value;
                    this.GetButtons().ForEach(button => {
                        button.Padding = this.buttonPadding;
                    });
                }
            }
            
            /// <summary>
            /// A semicolon-separated list replaces every button with plain text buttons; for
            /// example "A;B;C" gives three buttons with indexes 0 to 2. Null or empty leaves the
            /// group empty. The index is reset without raising SelectionChanged, and in design mode
            /// the setter does nothing.
            /// </summary>
            public string Items {
                set {
                    var self = this;
                    if (Morph.Wpf.Common.Utils.WpfUtil.IsDesignMode()) {
                        return;
                    }
                    self.panel.Children.Clear();
                    self.selectedIndex = -1;
                    if (!string.IsNullOrEmpty(value)) {
                        foreach (var item in value.Split(';')) {
                            self.AddButton(item, null, default(double?), default(double?), null);
                        }
                    }
                }
            }
            
            /// <summary>
            /// Each accessor reads the delegate, builds the combined or reduced delegate, and swaps
            /// it in with CompareExchange. If another thread changed the field in between, the loop
            /// retries with the newer value, so concurrent subscriptions are not lost.
            /// </summary>
            public event global::System.EventHandler SelectionChanged {
                add {
                    global::System.EventHandler handler = this.selectionChanged;
                    global::System.EventHandler eventHandler;
                    do {
                        eventHandler = handler;
                        global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Combine(eventHandler, value)));
                        handler = global::System.Threading.Interlocked.CompareExchange(ref this.selectionChanged, combined, eventHandler);
                    }
                    while ((handler != eventHandler));
                }
                remove {
                    global::System.EventHandler handler = this.selectionChanged;
                    global::System.EventHandler eventHandler;
                    do {
                        eventHandler = handler;
                        global::System.EventHandler remaining = ((global::System.EventHandler)(global::System.Delegate.Remove(eventHandler, value)));
                        handler = global::System.Threading.Interlocked.CompareExchange(ref this.selectionChanged, remaining, eventHandler);
                    }
                    while ((handler != eventHandler));
                }
            }
            
            /// <summary>
            /// Replaces the button's content with the given string; the tooltip set when the button
            /// was added stays unchanged.
            /// </summary>
            public void SetButtonContent(int index, string content) {
                this.GetButtons()[index].Content = content;
            }
            
            /// <summary>
            /// The index refers to GetButtons() order. The helper is given a one-element array
            /// holding just this button.
            /// </summary>
            public void SetButtonEnabled(int index, bool enabled) {
                var button = this.GetButtons()[index];
                Morph.Wpf.Common.Utils.WpfUtil.EnableControls(enabled, new System.Windows.UIElement[] {
                            button,
                });
            }
            
            public void SetButtonVisible(int index, bool visible) {
                var button = this.GetButtons()[index];
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(visible, new global::System.Windows.UIElement[] {
                            button,
                });
            }
            
            /// <summary>
            /// A null tag returns early, since no tagged button can match it. Otherwise this uses
            /// the same Equals matching as SelectByTag, including the exception when several
            /// buttons match.
            /// </summary>
            public void SetForegroundByTag(object tagValue, global::System.Windows.Media.Brush foreground) {
                if ((tagValue == null)) {
                    return;
                }
                var match = this.GetButtons().SingleOrDefault(new System.Func<global::System.Windows.Controls.Primitives.ToggleButton, bool>(c => ((c.Tag != null) 
                                && (c.Tag.Equals(tagValue)))));
                if ((match != null)) {
                    match.Foreground = foreground;
                }
            }
            
            protected void OnSelectionChanged(global::System.EventArgs e) {
                if ((this.selectionChanged != null)) {
                    this.selectionChanged(this, e);
                }
            }
        }
    }
