/*
 * Extends the WPF ComboBox with a style and items panel taken from resources, a generated item
 * template that shows an image beside bound text, optional item grouping with bold headers, and
 * settable border, background and content margin. The three visual settings are stored in fields
 * and applied in two places: by OnApplyTemplate each time a template is applied, and directly by
 * their setters, which first call ApplyTemplate so the template parts can be found. The
 * constructor sets no ItemTemplate, so Initialize must run for items to get one. The protected
 * Create*Factory methods build FrameworkElementFactory trees that subclasses can reuse through the
 * virtual CreateItemFactory.
 */
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;

namespace Morph.Controls
{
    internal class ComboBoxEx : System.Windows.Controls.ComboBox
    {
        /// <summary>
        /// PART_ToggleButton of the current template; it stays null until a template containing
        /// that part has been applied.
        /// </summary>
        private ToggleButton _tgl;
        private Brush _customBackground;
        /// <summary>
        /// Null means no override, so PART_ContentSite keeps the margin its template gives it.
        /// </summary>
        private Thickness? _contentMargin;
        /// <summary>
        /// Initialize overwrites both paths, including with null. They are read only when
        /// Initialize builds the item template, so later changes have no effect until Initialize
        /// runs again.
        /// </summary>
        protected string _bindingPath = string.Empty;
        protected string _imagePath = string.Empty;
        private bool _showBorder = true;

        public ComboBoxEx()
        {
            // FindResource throws if either key cannot be reached from this control, so these
            // resources must be loaded before any instance is constructed.
            Style = (Style) FindResource("MorphComboBoxStyle");
            ItemsPanel = (ItemsPanelTemplate) FindResource("MorphComboBoxVirtualPanel");
        }

        public void Initialize(string bindingPath = null, string imagePath = null)
        {
            _bindingPath = bindingPath;
            _imagePath = imagePath;

            // When either path is null or empty, CreateItemFactory returns null and the new
            // template has no visual tree.
            InitializeItemTemplate();
        }

        public override void OnApplyTemplate()
        {
            _tgl = (ToggleButton) GetTemplateChild("PART_ToggleButton");

            if (_tgl != null)
            {
                // Border and background are set here as well as in the setters, because a new
                // template brings a new toggle that would otherwise show the template's defaults.
                _tgl.BorderThickness = new Thickness(_showBorder ? 1 : 0);

                if (_customBackground != null)
                {
                    _tgl.Background = _customBackground;
                }
                else
                {
                    // Without a custom brush the toggle gets NormalBackgroundBrush. Setting
                    // CustomBackground to null therefore only takes effect at the next template
                    // application.
                    _tgl.Background = ResourceHelper.FindResource<Brush>("NormalBackgroundBrush");
                }
            }

            // The margin is applied only when one was set, so null leaves the template's margin
            // alone.
            if (_contentMargin != null)
            {
                ContentPresenter cp = (ContentPresenter) GetTemplateChild("PART_ContentSite");

                if (cp != null)
                {
                    cp.Margin = _contentMargin.Value;
                }
            }

            base.OnApplyTemplate();
        }

        public bool ShowBorder
        {
            get => _showBorder;
            set
            {
                _showBorder = value;
                // ApplyTemplate only rebuilds when no template has been applied yet; after that
                // this does not re-run OnApplyTemplate, so the thickness is also set directly on
                // the toggle.
                ApplyTemplate();

                if (_tgl != null)
                {
                    _tgl.BorderThickness = new Thickness(_showBorder ? 1 : 0);
                }
            }
        }

        public Brush CustomBackground
        {
            get => _customBackground;
            set
            {
                _customBackground = value;
                ApplyTemplate();

                // A null brush is not pushed to the toggle, which keeps its current background
                // until OnApplyTemplate runs again.
                if (_tgl != null && _customBackground != null)
                {
                    _tgl.Background = _customBackground;
                }
            }
        }

        public Thickness? ContentMargin
        {
            get => _contentMargin;
            set { 
                _contentMargin = value;
                ApplyTemplate();

                // The content site is looked up on every set rather than cached in a field. A null
                // value leaves its current margin unchanged.
                ContentPresenter cp = GetTemplateChild("PART_ContentSite") as ContentPresenter;

                if (cp != null && _contentMargin != null)
                {
                    cp.Margin = _contentMargin.Value;
                }
            }
        }

        public void AddGrouping(string propertyName)
        {
            // Each call appends another GroupStyle. Calling AddGrouping twice without
            // RemoveGroupings in between leaves two styles in the collection.
            WpfUtil.AddGroupingToItemsControl(this, propertyName);
            GroupStyle.Add(CreateGroupStyle());
        }

        public void RemoveGroupings()
        {
            WpfUtil.RemoveGroupingsFromItemsControl(this);
            // This clears every group style, including any that were not added by AddGrouping.
            GroupStyle.Clear();
        }

        public bool ValidateRequired(string name, Action beforeMessageCallback = null) => DesktopValidationUtil.ValidateRequiredComboBox(this, name, beforeMessageCallback);

        public void Clear() => Items.Clear();

        private GroupStyle CreateGroupStyle()
        {
            GroupStyle groupStyle = new GroupStyle();

            DataTemplate headerTemplate = new DataTemplate();

            // Create TextBlock
            FrameworkElementFactory textBlockFactory = CreateGroupTextBlockFactory("Name", 1);
            // The header binds to Name, which on a WPF CollectionViewGroup is the group's key
            // value, and has 1 pixel of padding on all sides.
            headerTemplate.VisualTree = textBlockFactory;
            groupStyle.HeaderTemplate = headerTemplate;

            return groupStyle;
        }

        private FrameworkElementFactory CreateGroupTextBlockFactory(string bindingPath = null, int padding = 0)
        {
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
            textBlockFactory.SetValue(System.Windows.Controls.TextBlock.FontWeightProperty, FontWeights.Bold);
            textBlockFactory.SetValue(System.Windows.Controls.TextBlock.PaddingProperty, new Thickness(padding));
            textBlockFactory.SetValue(System.Windows.Controls.TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

            // A null bindingPath gives a path-less Binding, which binds Text to the header's data
            // context itself.
            Binding binding = new Binding(bindingPath);
            textBlockFactory.SetBinding(System.Windows.Controls.TextBlock.TextProperty, binding);

            return textBlockFactory;
        }

        private DataTemplate InitializeItemTemplate()
        {
            DataTemplate dataTemplate = new DataTemplate();

            FrameworkElementFactory stackPanelFactory = CreateItemFactory();
            dataTemplate.VisualTree = stackPanelFactory;

            ItemTemplate = dataTemplate;

            return dataTemplate;
        }

        protected virtual FrameworkElementFactory CreateItemFactory()
        {
            // Both paths must be non-empty; otherwise the method returns null and the item
            // template stays empty. Overrides can supply a different tree.
            if(!string.IsNullOrEmpty(_imagePath) && !string.IsNullOrEmpty(_bindingPath))
            {
                FrameworkElementFactory stackPanelFactory = CreateStackPanelFactory();
                stackPanelFactory.AppendChild(CreateImageFactory(_imagePath));
                stackPanelFactory.AppendChild(CreateTextBlockFactory(_bindingPath));

                return stackPanelFactory;
            }
            return null;
        }

        protected FrameworkElementFactory CreateTextBlockFactory(string bindingPath = null)
        {
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
            textBlockFactory.SetValue(FrameworkElement.NameProperty, "textBlock");
            textBlockFactory.SetValue(System.Windows.Controls.TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

            // Without a path no binding is set and the TextBlock stays empty.
            if (!string.IsNullOrEmpty(bindingPath))
            {
                Binding binding = new Binding(bindingPath);
                textBlockFactory.SetBinding(System.Windows.Controls.TextBlock.TextProperty, binding);
            }

            return textBlockFactory;
        }

        /// <summary>
        /// Images default to 16 by 16 pixels, with a 3-pixel margin on the left and right, and take
        /// no keyboard focus.
        /// </summary>
        protected FrameworkElementFactory CreateImageFactory(string imagePath = null, double w = 16, double h = 16)
        {
            FrameworkElementFactory imageFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            imageFactory.SetValue(FrameworkElement.NameProperty, "image");
            imageFactory.SetValue(UIElement.FocusableProperty, false);
            imageFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0));
            imageFactory.SetValue(System.Windows.Controls.Image.VerticalAlignmentProperty, VerticalAlignment.Center);
            imageFactory.SetValue(FrameworkElement.WidthProperty, w);
            imageFactory.SetValue(FrameworkElement.HeightProperty, h);

            if (!string.IsNullOrEmpty(imagePath))
            {
                Binding imageBinding = new Binding(imagePath);
                imageFactory.SetBinding(System.Windows.Controls.Image.SourceProperty, imageBinding);
            }

            return imageFactory;
        }

        protected FrameworkElementFactory CreateStackPanelFactory()
        {
            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
            // The panel is horizontal, so in items built by CreateItemFactory the image sits to
            // the left of the text.
            stackPanelFactory.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
            return stackPanelFactory;
        }
    }
}
