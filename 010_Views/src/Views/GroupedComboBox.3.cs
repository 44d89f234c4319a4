using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Morph.CSContracts.Util;
namespace Views
{
    internal class GroupedComboBox : ComboBox
    {
        private string labelText = string.Empty;
        private string iconSource = string.Empty;
        private bool isMainTheme = true;
        /// <summary>
        /// Custom combobox that has a different visual style
        /// </summary>
        public GroupedComboBox()
        {
        }
        /// <summary>
        /// Bind in XAML to determine which theme we're in
        /// Returns true if the theme is the main, teal theme
        /// </summary>
        public bool IsMainTheme
        {
            // A plain CLR property rather than a dependency property, so it can only be set once
            // in XAML and cannot be data-bound.
            get { return isMainTheme; }
            set { isMainTheme = value; }
        }
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // Style and panel are set here rather than in the constructor because FindResource
            // needs the element's resource chain, which is not available until initialization.
            Style = (System.Windows.Style)FindResource( ResourceStrings.Lookup(1419659286) );
            // Change the popup style to be like a tile/wrap panel
            ItemsPanel = (System.Windows.Controls.ItemsPanelTemplate)this.FindResource( ResourceStrings.Lookup(1419659309) );

            // When we're in the teal theme, let's also add an icon on the 
            // left side of the combobox.
            if (IsMainTheme) {
                ApplyItemTemplate();
            }
        }

        /// <summary>
        /// Adds one level of grouping (header) to the items
        /// </summary>
        public void EnableGrouping(string e)
        {
            // add grouping of items by the data field name
            WpfUtil.AddGroupingToItemsControl(this, e);

            // add a group header template
            // that is styled much nicer and has bold category header
            GroupStyle.Add( CreateGroupStyle() );
        }

        /// <summary>
        /// Removes one level of grouping (headers)
        /// </summary>
        public void DisableGrouping()
        {
            // Grouping and header styles are removed together. If the group style were left
            // behind, the next EnableGrouping call would add a second header template.
            WpfUtil.RemoveGroupingsFromItemsControl(this);
            GroupStyle.Clear();
        }

        /// <summary>
        /// Sets the item template of the combobox
        /// Used when the theme is the main, teal theme
        /// </summary>
        protected void ApplyItemTemplate()
        {
            // Create the item template
            DataTemplate itemTemplate = new DataTemplate();
            // A new DataTemplate is assigned on every call, so items are regenerated each time the
            // label or icon changes.
            FrameworkElementFactory framework = CreateItemVisualTree();
            itemTemplate.VisualTree = framework;
            ItemTemplate = itemTemplate;
        }

        private System.Windows.FrameworkElementFactory CreateItemVisualTree()
        {
            // create a stackpanel to contain the icon (if any) and text
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            // optionally add icon
            if (!string.IsNullOrEmpty(GetIconSource()))
            {
                // create a binding for the icon
                FrameworkElementFactory imageFrameworkElement = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
                // The icon source is a binding path on each item, not a file path. Every item
                // therefore needs a property with this name.
                imageFrameworkElement.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding(GetIconSource()));
                // Icons are capped at 16×16 with a 2-unit right gap, so they line up with one line
                // of text.
                imageFrameworkElement.SetValue(System.Windows.Controls.Image.MaxWidthProperty, (double)16);
                imageFrameworkElement.SetValue(System.Windows.Controls.Image.MaxHeightProperty, (double)16);
                imageFrameworkElement.SetValue(System.Windows.Controls.Image.MarginProperty, new System.Windows.Thickness(0, 0, 2, 0));
                imageFrameworkElement.SetValue(System.Windows.Controls.Image.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
                panel.AppendChild(imageFrameworkElement);
            }

            // add a binding for the text
            panel.AppendChild( CreateTextCell( GetLabelText(), false, 0));

            return panel;
        }

        private GroupStyle CreateGroupStyle()
        {
            GroupStyle groupingStyle = new GroupStyle();
            DataTemplate groupHeaderTemplate = new DataTemplate();
            // Group headers bind to the group's own field through the looked-up path, unlike item
            // cells, which bind to the label path.
            FrameworkElementFactory textHeader = CreateTextCell( ResourceStrings.Lookup(1419670717), true, 1);
            groupHeaderTemplate.VisualTree = textHeader;
            groupingStyle.HeaderTemplate = groupHeaderTemplate;
            return groupingStyle;
        }

        /// <summary>
        /// Returns a text cell for a DataTemplate, such as for the ItemTemplate
        /// or group header template
        /// </summary>
        /// <param name="datafield">Field to display in this cell</param>
        /// <param name="isheader">True if this cell is the header</param>
        /// <param name="padding">Padding for the cell</param>
        private FrameworkElementFactory CreateTextCell(string datafield, bool isheader, int padding)
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            // All text cells share one element name. This is fine because each template instance
            // has its own namescope.
            text.SetValue(System.Windows.Controls.TextBlock.NameProperty, ResourceStrings.Lookup(1419659469));

            // Make the header bold
            if (isheader)
            {
                text.SetValue(System.Windows.Controls.TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);
            }

            // Set padding/margins
            text.SetValue(System.Windows.Controls.TextBlock.PaddingProperty, new System.Windows.Thickness(padding));
            text.SetValue(System.Windows.Controls.TextBlock.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);

            Binding b = new Binding(datafield);
            text.SetBinding(TextBlock.TextProperty, b);

            return text;
        }
        /// <summary>
        /// Sets the string of elements to show within this combobox
        /// Splits string into list
        /// </summary>
        public void SetItemsFromList(string e)
        {
            // Splits on every ';' with no trimming, so "A;;B" yields an empty middle item and an
            // empty input string yields one empty item. A null argument throws.
            string[] items = e.Split( new char[] { ';' } );
            this.ItemsSource = items;
        }

        /// <summary>
        /// Validates that an option was chosen in our combobox
        /// Displays a message to the user if an option is not
        /// chosen. If an action is provided, it is run first
        /// </summary>
        public bool ValidateSelection(string e, System.Action v)
        {
            // if it is editable and there is text, then validation passed
            if (IsEditable && !string.IsNullOrWhiteSpace(Text))
                return true;

            // otherwise validate
            if (this.SelectedIndex == -1 ||
                this.SelectedValue == null ||
                this.SelectedValue.ToString() == string.Empty)
            {
                // The optional callback runs before focus moves and before the error message is
                // shown.
                if (v != null) {
                    v();
                }
                this.Focus();
                // The caller's field name is prefixed to the shared error message.
                MessageService.ShowError(e + ResourceStrings.Lookup(1419666300), null);
                return false;
            }
            return true;
        }

        public string GetLabelText()
        {
            return labelText;
        }

        public void SetLabelText(string e)
        {
            // Skips the rebuild when the value is unchanged. A change rebuilds the item template
            // only in the main theme, so in the other theme the new label has no visible effect.
            if (labelText == e) return;
            labelText = e;
            if (IsMainTheme) {
                ApplyItemTemplate();
            }
        }

        public string GetIconSource()
        {
            return iconSource;
        }

        public void SetIconSource(string e)
        {
            // A new icon path changes whether an Image column is created at all, so the whole
            // template has to be rebuilt rather than patched.
            if (iconSource == e) return;
            iconSource = e;
            if (IsMainTheme) {
                ApplyItemTemplate();
            }
        }
    }
}
