/*
 * A ComboBox subclass that builds its item and group header templates in code instead of XAML. The
 * constructor takes a style and a wrapping items panel from resources, so it must be created where
 * those resource keys resolve. SetPaths stores the text and icon property names and rebuilds
 * ItemTemplate from CreateItemVisualTree, which subclasses can override. AddGrouping groups the
 * items by a property and attaches a bold group header style. The background, padding and
 * template-enabled setters store their value and then call ApplyTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal class GroupedComboBox : ComboBox
    {
        #region Members

        private ToggleButton? m_toggleButton;
        /// <summary>
        /// Held so GetBackground returns the last value given to SetBackground, even when that
        /// value was null.
        /// </summary>
        private Brush? m_toggleButtonBackground;
        private Thickness? m_itemPadding;
        /// <summary>
        /// Protected so that overrides of CreateItemVisualTree can read the paths given to
        /// SetPaths.
        /// </summary>
        protected string textPath = string.Empty;
        protected string iconPath = string.Empty;
        private bool m_isTemplateEnabled = true;
        
        #endregion

        #region Constructor

        public GroupedComboBox()
        {
            // FindResource throws when a key is not found, so construction fails outside a scope
            // that defines these two resources.
            Style = (Style)FindResource("MultiColumnComboBoxWithWrapPanelTransparent");
            ItemsPanel = (ItemsPanelTemplate)FindResource("MultiColumnComboBoxWithWrapPanelTransparentItemsPanelTemplate");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Both paths are needed; if either is empty no item template is set and items fall back to
        /// default display.
        /// </summary>
        public void SetPaths(string textPropertyName, string iconPropertyName)
        {
            textPath = textPropertyName;
            iconPath = iconPropertyName;
            RefreshHeaderItemTemplate();
        }

        public void AddGrouping(string groupingPropertyName)
        {
            WpfUtil.AddGroupingToItemsControl(this, groupingPropertyName);

            // Each call appends another GroupStyle without clearing the old ones, so calling
            // AddGrouping twice leaves two header styles; RemoveGrouping clears them all.
            GroupStyle.Add(CreateGroupStyle());
        }

        public void RemoveGrouping()
        {
            WpfUtil.RemoveGroupingsFromItemsControl(this);

            GroupStyle.Clear();
        }

        public bool ExecuteWithGrouping(string itemHeader, Action setValueAsKnownAction)
        {
            return ValidationHelper.ValidateComboBox(this, itemHeader, setValueAsKnownAction);
        }

        public void ClearItems()
        {
            if (Items != null)
            {
                // WPF throws on Items.Clear while ItemsSource is set, so this only suits items
                // that were added directly.
                Items.Clear();
            }
        }

        #endregion

        #region Private Methods

        private GroupStyle CreateGroupStyle()
        {
            GroupStyle groupStyle = new();
            DataTemplate groupStyleGroupingItemTemplate = new();
            // A WPF group item's Name is the value its items were grouped by, so each header shows
            // that value; a margin of 1 gives 1-pixel padding on every side.
            FrameworkElementFactory groupStyleGroupingHeaderItemElementFactory = CreateGroupStyleGroupingHeaderTextBlockElementFactory("Name", 1);
            groupStyleGroupingItemTemplate.VisualTree = groupStyleGroupingHeaderItemElementFactory;
            groupStyle.HeaderTemplate = groupStyleGroupingItemTemplate;

            return groupStyle;
        }

        private FrameworkElementFactory CreateGroupStyleGroupingHeaderTextBlockElementFactory(string propertyName, int margin)
        {
            FrameworkElementFactory listBoxItemTextBlockElementFactory = new(typeof(TextBlock));
            listBoxItemTextBlockElementFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            listBoxItemTextBlockElementFactory.SetValue(TextBlock.PaddingProperty, new Thickness(margin));
            listBoxItemTextBlockElementFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            System.Windows.Data.Binding nameBinding = new(propertyName);
            listBoxItemTextBlockElementFactory.SetBinding(TextBlock.TextProperty, nameBinding);            

            return listBoxItemTextBlockElementFactory;
        }

        private DataTemplate RefreshHeaderItemTemplate()
        {
            DataTemplate listboxItemDataTemplate = new();
            FrameworkElementFactory? listBoxItemStackPanelElementFactory = CreateItemVisualTree();
            if (listBoxItemStackPanelElementFactory == null)
            {
                // Clearing ItemTemplate here means a SetPaths call with an empty path removes any
                // earlier template instead of keeping it.
                ItemTemplate = null;
                return null;
            }
            listboxItemDataTemplate.VisualTree = listBoxItemStackPanelElementFactory;
            ItemTemplate = listboxItemDataTemplate;
            return listboxItemDataTemplate;
        }

        protected virtual FrameworkElementFactory? CreateItemVisualTree()
        {
            // Example: SetPaths("Label", "Icon") gives a horizontal panel with a 16 by 16 image
            // bound to Icon, followed by text bound to Label; SetPaths("Label", "") yields no
            // template.
            if (!string.IsNullOrEmpty(iconPath) && !string.IsNullOrEmpty(textPath))
            {
                FrameworkElementFactory listBoxItemStackPanelElementFactory = CreateStackFactory();
                listBoxItemStackPanelElementFactory.AppendChild(CreateImageFactory(iconPath, 16, 16));
                listBoxItemStackPanelElementFactory.AppendChild(CreateTextFactory(textPath));

                return listBoxItemStackPanelElementFactory;
            }
            else
            {
                return null;
            }
        }

        protected FrameworkElementFactory CreateTextFactory(string propertyName)
        {
            FrameworkElementFactory listBoxItemTextBlockElementFactory = new(typeof(TextBlock));
            // The names "NameTextBlock" and "PictureImage" make the generated parts findable by
            // name within each item's template.
            listBoxItemTextBlockElementFactory.SetValue(NameProperty, "NameTextBlock");
            listBoxItemTextBlockElementFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            // With an empty property name the TextBlock is still created but left unbound.
            if (!string.IsNullOrEmpty(propertyName))
            {
                System.Windows.Data.Binding nameBinding = new(propertyName);
                listBoxItemTextBlockElementFactory.SetBinding(TextBlock.TextProperty, nameBinding);
            }

            return listBoxItemTextBlockElementFactory;
        }

        protected FrameworkElementFactory CreateImageFactory(string propertyName, double width, double height)
        {
            FrameworkElementFactory listBoxItemImageElementFactory = new(typeof(System.Windows.Controls.Image));
            listBoxItemImageElementFactory.SetValue(NameProperty, "PictureImage");
            listBoxItemImageElementFactory.SetValue(FocusableProperty, false);
            // Margins of 3 pixels on the left and right separate the icon from the edge and from
            // the text that follows it.
            listBoxItemImageElementFactory.SetValue(MarginProperty, new Thickness(3, 0, 3, 0));
            listBoxItemImageElementFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            listBoxItemImageElementFactory.SetValue(WidthProperty, width);
            listBoxItemImageElementFactory.SetValue(HeightProperty, height);

            if (!string.IsNullOrEmpty(propertyName))
            {
                System.Windows.Data.Binding nameBinding = new(propertyName);
                listBoxItemImageElementFactory.SetBinding(System.Windows.Controls.Image.SourceProperty, nameBinding);
            }

            return listBoxItemImageElementFactory;
        }

        protected FrameworkElementFactory CreateStackFactory()
        {
            FrameworkElementFactory listBoxItemStackPanelElementFactory = new(typeof(StackPanel));
            listBoxItemStackPanelElementFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);            

            return listBoxItemStackPanelElementFactory;
        }

        #endregion

        #region Properties     

        public bool IsTemplateEnabled
        {
            get
            {
                return m_isTemplateEnabled;
            }
            set
            {
                m_isTemplateEnabled = value;
                ApplyTemplate();
            }
        }

        public Brush? GetBackground()
        {
            return m_toggleButtonBackground;
        }

        public void SetBackground(Brush? value)
        {
            m_toggleButtonBackground = value;
            ApplyTemplate();
            // A null brush is stored but not applied, so passing null leaves the toggle button's
            // current background in place; the button is only touched once m_toggleButton has been
            // set.
            if (m_toggleButton != null && m_toggleButtonBackground != null)
            {
                m_toggleButton.Background = m_toggleButtonBackground;
            }
        }

        public Thickness? ItemPadding
        {
            get
            {
                return m_itemPadding;
            }
            set
            {
                m_itemPadding = value;
                ApplyTemplate();
            }
        }

        #endregion

    }
}
