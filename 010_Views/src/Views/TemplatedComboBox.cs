/*
 * A ComboBox that builds its item template in code from configurable binding paths and takes its
 * style and items panel from resources. The text and image paths are read only when the template
 * is built. That happens in OnInitialized, so the paths must be set before then, or
 * ApplyItemTemplate must be called again. Grouping support adds bold group headers, and
 * ValidateSelection checks that the user picked or typed a value before an error is reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Morph.CSContracts.Util;

namespace Views
{
    internal class TemplatedComboBox : ComboBox
    {
        /// <summary>
        /// When null, the text binding has no path and binds to the item itself, which suits the
        /// plain strings from SetItemsFromText.
        /// </summary>
        private string _itemTextPath;
        /// <summary>
        /// An image is added to each item only when this path is non-empty.
        /// </summary>
        private string _imagePath;
        private int _itemIndent;
        private int _groupIndent;

        public TemplatedComboBox ()
            {
            }

        public string GetItemTextPath ()
            {
            return _itemTextPath;
            }

        public void SetItemTextPath (string value)
            {
            _itemTextPath = value;
            }

        public string GetImagePath ()
            {
            return _imagePath;
            }

        public void SetImagePath (string value)
            {
            _imagePath = value;
            }

        public int GetItemIndent ()
            {
            return _itemIndent;
            }

        public void SetItemIndent (int value)
            {
            _itemIndent = value;
            }

        public int GetGroupIndent ()
            {
            return _groupIndent;
            }

        public void SetGroupIndent (int value)
            {
            _groupIndent = value;
            }

        protected override void OnInitialized (EventArgs e)
            {
            // The base call runs first, then the resource lookups; FindResource throws if either
            // key is missing.
            base.OnInitialized (e);
            Style = (Style) FindResource ("DcmComboBoxStyle");
            ItemsPanel = (ItemsPanelTemplate) FindResource ("DcmComboBoxItemsPanelTemplate");
            ApplyItemTemplate ();
            }

        public void AddGrouping (string grouper)
            {
            // Every call adds another GroupStyle, so the same header template is added once per
            // call.
            WpfUtil.AddGroupingToItemsControl (this, grouper);
            GroupStyle.Add (BuildGroupStyle ());
            }

        public void RemoveGrouping ()
            {
            WpfUtil.RemoveGroupingsFromItemsControl (this);
            // Clears every group style, including those added by repeated AddGrouping calls.
            GroupStyle.Clear ();
            }

        protected void ApplyItemTemplate ()
            {
            // Replaces ItemTemplate as a whole, picking up the current image and text paths.
            var template = new DataTemplate ();
            var factory = CreateComboItemTemplate ();
            template.VisualTree = factory;
            ItemTemplate = template;
            }

        private FrameworkElementFactory CreateComboItemTemplate ()
            {
            var stackPanelFactory = new FrameworkElementFactory (typeof (StackPanel));
            stackPanelFactory.SetValue (StackPanel.OrientationProperty, Orientation.Horizontal);

            if (!string.IsNullOrEmpty (GetImagePath ()))
                {
                var imageFactory = new FrameworkElementFactory (typeof (Image));
                imageFactory.SetBinding (Image.SourceProperty, new Binding (GetImagePath ()));
                stackPanelFactory.AppendChild (imageFactory);
                }

            // Item text gets zero padding, unlike group headers.
            stackPanelFactory.AppendChild (BuildTextFactory (GetItemTextPath (), false, 0));
            return stackPanelFactory;
            }

        public GroupStyle BuildGroupStyle ()
            {
            var groupStyle = new GroupStyle ();
            var template = new DataTemplate ();
            // Group headers bind to "Name", the name a CollectionViewGroup exposes, shown bold
            // with padding 1.
            var factory = BuildTextFactory ("Name", true, 1);
            template.VisualTree = factory;
            groupStyle.HeaderTemplate = template;
            return groupStyle;
            }

        public FrameworkElementFactory BuildTextFactory (string path, bool bold, int left)
            {
            var textFactory = new FrameworkElementFactory (typeof (TextBlock));
            textFactory.SetValue (NameProperty, "txt");
            if (bold)
                {
                textFactory.SetValue (TextBlock.FontWeightProperty, FontWeights.Bold);
                }

            // Thickness(left) sets all four sides; a left of 1 gives padding of 1 on every side.
            textFactory.SetValue (TextBlock.PaddingProperty, new Thickness (left));
            var binding = new Binding (path);
            textFactory.SetBinding (TextBlock.TextProperty, binding);
            return textFactory;
            }

        public void SetItemsFromText (string cases)
            {
            // Empty segments are kept: "a;b;" yields the three items "a", "b" and "".
            var items = cases.Split (';');
            ItemsSource = items;
            }

        /// <summary>
        /// Returns true when an editable box has typed text, or when an item whose string form is
        /// non-empty is selected. Selecting the "" item from "a;b;" is rejected.
        /// </summary>
        public bool ValidateSelection (string label, Action onValNecessRejected)
            {
            // If a search item has been entered, skip the value validation
            if (IsEditable && !string.IsNullOrWhiteSpace (Text))
                {
                return true;
                }

            if (SelectedIndex != -1 && SelectedValue != null &&
                SelectedValue.ToString () != string.Empty)
                {
                return true;
                }
            // The callback runs before the box takes focus and the error dialog appears.
            onValNecessRejected?.Invoke ();
            Focus ();

            DialogService.ShowError (string.Format ("The {0} value cannot be empty.", label), null);
            return false;
            }
        }
}
