/*
 * A list box that builds its item template in code from binding paths and turns per-row mouse,
 * check box and context menu input into its own events. The constructor loads named styles,
 * attaches event setters to every item container and applies the template at once so the border
 * part is found. Initialize then stores the paths and rebuilds the ItemTemplate through the
 * overridable CreateItemFactory. A left-button press on a row records a start point; a later move
 * past the threshold raises BigMouseMove once, and mouse up clears the point. The border
 * properties do nothing until PART_Border has been found.
 */
namespace Morph.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using CSContracts;
    using Util;
    using Morph.Wpf.Common.Utils;

    #region Class ListBoxEx

    internal class ListBoxEx : ListBox
    {
        #region Fields

        /// <summary>
        /// Binding paths read by the template factories. An empty or null path means that part of
        /// the row gets no binding. Initialize overwrites them with its arguments, which default to
        /// null.
        /// </summary>
        protected string _bindingPath;
        protected string _checkPath;
        protected string _toolTipPath;
        protected string _imagePath;
        protected string _imageToolTipPath;
        private Border _border;
        /// <summary>
        /// Passed as both the horizontal and the vertical threshold to ControlsUtil.IsBigMouseMove.
        /// </summary>
        private const int BigMouseMoveDelta = 3;
        /// <summary>
        /// Where the left button went down on a row, relative to the list box, or null when no
        /// press is pending. It is cleared after BigMouseMove is raised, so that event fires at
        /// most once per press, and again on mouse up.
        /// </summary>
        private Point? _ptStartMove;
        private bool _hasCheckBoxes;

        #endregion

        #region Ctor

        public ListBoxEx()
        {
            _bindingPath = string.Empty;
            _checkPath = string.Empty;
            _toolTipPath = string.Empty;
            _imagePath = string.Empty;
            _imageToolTipPath = string.Empty;
            // FindResource throws if any of these keys is missing from the reachable resources, so
            // the control needs those styles and templates loaded.
            Style = (Style)FindResource("MorphListBoxStyle");
            ItemsPanel = (ItemsPanelTemplate)FindResource("MorphComboBoxVirtualPanel");
            ItemContainerStyle = new Style(typeof(ListBoxItem)) { BasedOn = (Style)FindResource("MorphListBoxItemStyle") };
            // Event setters on the container style hook every generated ListBoxItem to these
            // handlers, so in each handler the sender is the row container.
            ItemContainerStyle.Setters.Add(new EventSetter(MouseDoubleClickEvent, new MouseButtonEventHandler(HandleItemDoubleClick)));
            ItemContainerStyle.Setters.Add(new EventSetter(PreviewMouseDownEvent, new MouseButtonEventHandler(HandleItemPreviewMouseDown)));
            ItemContainerStyle.Setters.Add(new EventSetter(PreviewMouseMoveEvent, new MouseEventHandler(HandleItemPreviewMouseMove)));
            ItemContainerStyle.Setters.Add(new EventSetter(PreviewMouseUpEvent, new MouseButtonEventHandler(HandleItemPreviewMouseUp)));
            ItemContainerStyle.Setters.Add(new EventSetter(ContextMenuOpeningEvent, new ContextMenuEventHandler(HandleItemContextMenuOpening)));
            // ApplyTemplate runs OnApplyTemplate now and fills _border. Without it, the brush
            // assignment below would be dropped, because the setter ignores a missing border.
            ApplyTemplate();
            CustomBorderBrush = (Brush)FindResource("NormalBorderBrush");
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Must be called to get the custom template, and calling it again rebuilds the template.
        /// With no arguments the rows show a bare TextBlock with no Text binding.
        /// </summary>
        public void Initialize(bool hasCheckBoxes = false, string bindingPath = null,
            string checkPath = null, string toolTipPath = null, string imagePath = null, string imageToolTipPath = null)
        {
            _hasCheckBoxes = hasCheckBoxes;
            _bindingPath = bindingPath;
            _checkPath = checkPath;
            _toolTipPath = toolTipPath;
            _imagePath = imagePath;
            _imageToolTipPath = imageToolTipPath;
            InitializeItemTemplate();
        }

        public override void OnApplyTemplate()
        {
            // Stays null if the template has no part of that name or the part is not a Border.
            _border = GetTemplateChild("PART_Border") as Border;
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Initialize ignores the returned template; assigning ItemTemplate is what takes effect.
        /// </summary>
        private DataTemplate InitializeItemTemplate()
        {
            var template = new DataTemplate();
            var factory = CreateItemFactory();
            template.VisualTree = factory;
            ItemTemplate = template;
            return template;
        }

        #endregion

        #region Private methods

        private void HandleItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The row's Content is its data item for generated containers. Marking the event
            // handled stops the double click from travelling further up the tree.
            OnItemDoubleClick(new CSContracts.ObjectEventArgs(((ListBoxItem)sender).Content));
            e.Handled = true;
        }

        #endregion

        #region Public methods

        public void SelectAndScrollTo(int index)
        {
            SelectedIndex = index;
            ScrollIntoView(SelectedItem);
        }

        public void InvertSelection()
        {
            // Nothing happens until every container has been generated. Items with no realized
            // container give null from ContainerFromItem and are skipped, so only those rows flip.
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in Items)
                {
                    if (ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem lbi)
                    {
                        lbi.IsSelected = !lbi.IsSelected;
                    }
                }
            }
        }

        #endregion

        #region Public properties

        public string SelectedStringValue
        {
            get
            {
                // Null when nothing is selected.
                return SelectedItem?.ToString();
            }
        }

        public Brush CustomBorderBrush
        {
            get
            {
                // Null when the template supplied no border.
                return _border?.BorderBrush;
            }
            set
            {
                if (_border != null)
                {
                    _border.BorderBrush = value;
                }
            }
        }

        public Thickness CustomBorderThickness
        {
            get
            {
                // Reports a zero thickness when no border exists, and the setter then ignores the
                // value.
                return _border == null ? new Thickness(0) : _border.BorderThickness;
            }
            set
            {
                if (_border != null)
                {
                    _border.BorderThickness = value;
                }
            }
        }

        /// <summary>
        /// Write-only. Each assignment adds another ContextMenu setter to the container style. The
        /// derived style keeps the earlier setters and event setters through its based-on style.
        /// </summary>
        public ContextMenu ItemContextMenu
        {
            set
            {
                // Once containers have been generated the style is sealed, so a derived one takes
                // the new setter.
                if (ItemContainerStyle.IsSealed)
                {
                    ItemContainerStyle = new Style(typeof(ListBoxItem), ItemContainerStyle);
                }
                if (value == null)
                {
                    // An explicit null setter overrides any context menu the base item style may
                    // set.
                    ItemContainerStyle.Setters.Add(new Setter(ContextMenuProperty, null));
                }
                else
                {
                    ItemContainerStyle.Setters.Add(new Setter(ContextMenuProperty, value));
                }
            }
        }
        #endregion

        private void HandleItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Passes the row container on as the sender, not the list box.
            OnItemContextMenuOpening(sender, e);
        }

        private void HandleItemPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only single-selection mode is handled here; other modes keep the default ListBox
            // behaviour.
            if (SelectionMode != SelectionMode.Single)
            {
                return;
            }
            // Runs for any mouse button, so a right-click also selects the row before its context
            // menu opens.
            if (sender is ListBoxItem lbi)
            {
                // The data item of the container is assigned to SelectedItem (the container itself
                // when it is its own item), and the row is marked selected.
                SelectedItem = ItemContainerGenerator.ItemFromContainer(lbi);
                lbi.IsSelected = true;
            }
            // Only a left press can start a big move.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _ptStartMove = e.GetPosition(this);
            }
        }

        private void HandleItemPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // All three tests must hold. A move with the button up, or after the event already
            // fired for this press, does nothing.
            if (e.LeftButton == MouseButtonState.Pressed &&
                _ptStartMove.HasValue &&
                ControlsUtil.IsBigMouseMove(_ptStartMove.Value,
                    e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta))
            {
                _ptStartMove = null;
                OnBigMouseMove(e);
            }
        }

        private void HandleItemPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _ptStartMove = null;
            // Raised for every button release on a row, with the row's Content as the item.
            OnItemPreviewMouseUp(new CSContracts.ObjectEventArgs(((ListBoxItem)sender).Content));
        }

        /// <summary>
        /// Wired to both Checked and Unchecked. It also runs when a bound value changes IsChecked,
        /// not only on a click.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var listBoxItem = WpfUtil.FindParentByType<ListBoxItem>((CheckBox)sender);
            // The check box is not focusable, so focus is moved to its row instead.
            listBoxItem.Focus();
            var itemValue = ItemContainerGenerator.ItemFromContainer(listBoxItem);
            OnCheckedChanged(new CSContracts.ObjectEventArgs(itemValue));
        }


        /// <summary>
        /// Example: with check boxes and an image path, each row is a horizontal panel holding
        /// CheckBox, Image, TextBlock in that order. With neither, the row is a single TextBlock
        /// bound to _bindingPath.
        /// </summary>
        protected virtual FrameworkElementFactory CreateItemFactory()
        {
            var hasImage = !string.IsNullOrEmpty(_imagePath);
            if (_hasCheckBoxes || hasImage)
            {
                var stackPanelFactory = CreateStackPanelFactory();
                if (_hasCheckBoxes)
                {
                    stackPanelFactory.AppendChild(CreateCheckBoxFactory(_checkPath));
                }
                if (hasImage)
                {
                    stackPanelFactory.AppendChild(CreateImageFactory(_imagePath, _imageToolTipPath));
                }
                stackPanelFactory.AppendChild(CreateTextBlockFactory(_bindingPath, _toolTipPath, false, 0));
                return stackPanelFactory;
            }
            return CreateTextBlockFactory(_bindingPath);
        }

        protected static FrameworkElementFactory CreateStackPanelFactory()
        {
            var result = new FrameworkElementFactory(typeof(StackPanel));
            result.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return result;
        }

        protected static FrameworkElementFactory CreateTextBlockFactory(string bindingPath = null,
            string toolTipPath = null, bool fontBold = false, int padding = 0)
        {
            var result = new FrameworkElementFactory(typeof(TextBlock));
            // The element name lets code find this TextBlock inside a generated row.
            result.SetValue(FrameworkElement.NameProperty, "textBlock");
            if (fontBold)
            {
                result.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            }
            // The padding value is applied to all four sides.
            result.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
            result.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (!string.IsNullOrEmpty(bindingPath))
            {
                var binding = new Binding(bindingPath);
                result.SetBinding(TextBlock.TextProperty, binding);
            }
            if (!string.IsNullOrEmpty(toolTipPath))
            {
                var binding = new Binding(toolTipPath);
                result.SetBinding(FrameworkElement.ToolTipProperty, binding);
            }
            return result;
        }

        /// <summary>
        /// Not static, because loading the check box template needs the instance's FindResource.
        /// </summary>
        protected FrameworkElementFactory CreateCheckBoxFactory(string checkPath = null)
        {
            var result = new FrameworkElementFactory(typeof(CheckBox));
            result.SetValue(FrameworkElement.NameProperty, "checkBox");
            result.SetValue(UIElement.FocusableProperty, false);
            result.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            result.SetValue(Control.TemplateProperty, (ControlTemplate)FindResource("MorphCheckBox"));
            result.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (!string.IsNullOrEmpty(checkPath))
            {
                var binding = new Binding(checkPath);
                // IsChecked binds two-way by default, so a toggle writes back to the item's
                // property at checkPath.
                result.SetBinding(ToggleButton.IsCheckedProperty, binding);
            }
            // Handlers added on the factory are attached to each check box the template creates.
            result.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(checkBox_CheckedChanged));
            result.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(checkBox_CheckedChanged));
            return result;
        }

        protected static FrameworkElementFactory CreateImageFactory(string imagePath = null, string imageToolTipPath = null)
        {
            // The source comes only from the binding. Without an image path the Image has no
            // source, though CreateItemFactory adds it only when a path exists.
            var result = new FrameworkElementFactory(typeof(Image));
            result.SetValue(FrameworkElement.NameProperty, "image");
            result.SetValue(UIElement.FocusableProperty, false);
            result.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            result.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (!string.IsNullOrEmpty(imagePath))
            {
                var binding = new Binding(imagePath);
                result.SetBinding(Image.SourceProperty, binding);
            }
            if (!string.IsNullOrEmpty(imageToolTipPath))
            {
                var binding = new Binding(imageToolTipPath);
                result.SetBinding(FrameworkElement.ToolTipProperty, binding);
            }
            return result;
        }

        #region Events interface implementation

        /// <summary>
        /// Событие ItemDoubleClick
        /// </summary>
        public event ObjectEventHandler ItemDoubleClick;
        /// <summary>
        /// Событие ItemPreviewMouseUp
        /// </summary>
        public event ObjectEventHandler ItemPreviewMouseUp;
        /// <summary>
        /// Событие CheckedChanged
        /// </summary>
        public event ObjectEventHandler CheckedChanged;
        /// <summary>
        /// Событие BigMouseMove
        /// </summary>
        public event MouseEventHandler BigMouseMove;
        /// <summary>
        /// Событие ItemContextMenuOpening
        /// </summary>
        public event ContextMenuEventHandler ItemContextMenuOpening;

        protected virtual void OnItemDoubleClick(ObjectEventArgs e)
        {
            // These raisers pass the list box as the sender. Being virtual, they let derived lists
            // intercept or replace each event.
            ItemDoubleClick?.Invoke(this, e);
        }
        protected virtual void OnItemPreviewMouseUp(ObjectEventArgs e)
        {
            ItemPreviewMouseUp?.Invoke(this, e);
        }
        protected virtual void OnCheckedChanged(ObjectEventArgs e)
        {
            CheckedChanged?.Invoke(this, e);
        }
        protected virtual void OnBigMouseMove(MouseEventArgs e)
        {
            BigMouseMove?.Invoke(this, e);
        }

        protected virtual void OnItemContextMenuOpening(object item, ContextMenuEventArgs e)
        {
            // Unlike the other raisers, this forwards the row container as the sender.
            ItemContextMenuOpening?.Invoke(item, e);
        }
        #endregion
    }
    #endregion
}
