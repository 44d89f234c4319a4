/*
 * A list box that shows data items either as a bound text block or as a check box beside one, and
 * reports double-clicks, check changes and the start of a mouse drag as events. The constructor
 * attaches per-item mouse handlers through the item container style. Configure must then be called
 * to store the binding paths and build the ItemTemplate. The drag state in lastMouseDown is set on
 * mouse down, used up by the first large enough move and cleared on mouse up. Check handlers are
 * held in a private delegate reached through two methods instead of a public event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    class ParameterListBox : ListBox
    {
        #region Private Fields
        /// <summary>
        /// Binding paths stored by Configure; a null or empty path means the matching binding is
        /// not created.
        /// </summary>
        string nameFieldName;
        string nameFieldDescription;
        string nameFieldToolTip;

        /// <summary>
        /// Position, relative to this list, of the last left-button press on an item, or null when
        /// no drag is pending.
        /// </summary>
        Point? lastMouseDown;
        bool hasCheckBox;
        /// <summary>
        /// Handlers raised by OnItemChecked; they are added and removed only via
        /// AddItemCheckedHandler and RemoveItemCheckedHandler.
        /// </summary>
        ObjectEventHandler itemChecked;
        #endregion Private Fields

        #region Constructors
        

        public ParameterListBox()
        {
            // FindResource throws when no resource with this key is reachable, so the list must be
            // created where the DefaultListBox style is defined.
            this.Style = (Style)this.FindResource("DefaultListBox"); 
            
            // Double-clicking a list item raises ItemDoubleClick
            var itemContainerStyle = new Style(typeof(ListBoxItem));
            itemContainerStyle.Setters.Add(
                new EventSetter(
                    ListBoxItem.MouseDoubleClickEvent, 
                    new MouseButtonEventHandler(ListBoxItem_MouseDoubleClick)));

            // Select the item on mouse down (when using SelectionMode="Single")
            itemContainerStyle.Setters.Add(new EventSetter(
                ListBoxItem.PreviewMouseDownEvent,
                new MouseButtonEventHandler((e, v) =>
                {
                    // Only applies for Single selection:
                    if (SelectionMode != SelectionMode.Single)
                    {
                        // Because this return comes before the press position is recorded, drag
                        // detection also works only in Single selection mode.
                        return;
                    }

                    // When left button is pressed, set "last mouse down" position for drag details:
                    ListBoxItem li = e as ListBoxItem;
                    if (li != null)
                    {
                        // This is the tunnelling preview event, so the selection is set here
                        // before the list's own click handling runs.
                        this.SelectedItem = li;
                        li.IsSelected = true;
                    }
                    if (v.LeftButton == MouseButtonState.Pressed)
                    {
                        this.lastMouseDown = v.GetPosition(this);
                    }
                })));

            // Handle "dragging" of list items:
            itemContainerStyle.Setters.Add(new EventSetter(
                ListBoxItem.PreviewMouseMoveEvent,
                new MouseEventHandler((e, v) =>
                {
                    if ((v.LeftButton == MouseButtonState.Pressed) && (lastMouseDown.HasValue))
                    {
                        // Passes the press point, the current point and 3, 3 to IsBigMouseMove; a
                        // drag starts only when it reports a big move.
                        if (Morph.Util.ControlsUtil.IsBigMouseMove(lastMouseDown.Value, v.GetPosition(this), 3, 3))
                        {
                            // Cleared before raising, so one press yields at most one DragMoved
                            // even while later moves keep the left button pressed.
                            this.lastMouseDown = null;     
                            OnDragMoved(v);  
                        }
                    }
                })));

            // Dragging of list items: ensure "lastMouseDown" is cleared on mouse up
            itemContainerStyle.Setters.Add(new EventSetter(
                ListBoxItem.PreviewMouseUpEvent,
                new MouseButtonEventHandler(ListBoxItem_MouseUp)));

            this.ItemContainerStyle = itemContainerStyle;
        }

        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Supply the fields to use as the DataTemplate.
        /// </summary>
        public void Configure(bool hasCheckBox, string nameFieldName, string nameFieldDescription, string nameFieldToolTip)
        {
            this.hasCheckBox = hasCheckBox;
            this.nameFieldName = nameFieldName;
            this.nameFieldDescription = nameFieldDescription;
            this.nameFieldToolTip = nameFieldToolTip;

            // Rebuilds and replaces ItemTemplate on each call, so calling Configure again with
            // other paths changes how every item is drawn.
            CreateDataTemplate();   
        }

        public void SelectIndex(int index)
        {
            this.SelectedIndex = index;
            // Scrolling after setting the index brings the newly selected item into view in long
            // lists.
            this.ScrollIntoView(this.SelectedItem);
        }

        public void AddItemCheckedHandler(ObjectEventHandler handler)
        {
            itemChecked += handler;
        }

        public void RemoveItemCheckedHandler(ObjectEventHandler handler)
        {
            itemChecked -= handler;
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Builds the template from CreateVisualTree and assigns it at once; Configure does not use
        /// the returned template.
        /// </summary>
        DataTemplate CreateDataTemplate()
        {
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory factoryElement = CreateVisualTree();
            dataTemplate.VisualTree = factoryElement;
            this.ItemTemplate = dataTemplate;

            return dataTemplate;
        }

        /// <summary>
        /// Raise ItemDoubleClick for the double-clicked item
        /// </summary>
        void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // For a bound list, the Content of a generated ListBoxItem is the data item, so
            // handlers receive the data object and not the container.
            OnItemDoubleClick(new ObjectEventArgs(((ListBoxItem)sender).Content));
        }

        void ListBoxItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing here means a move after release never starts a drag from an old press
            // position.
            this.lastMouseDown = null;
        }

        void CheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = WpfUtil.FindParentByType<ListBoxItem>((CheckBox)sender);
            item.Focus();   // Ensure item is selected
            // Maps the container back to its data item so the event carries the bound object.
            object relatedData = this.ItemContainerGenerator.ItemFromContainer(item);

            // Raised for both Checked and Unchecked, so handlers must read the item's bound
            // property to learn the new state.
            OnItemChecked(new ObjectEventArgs(relatedData));
        }

        FrameworkElementFactory CreateVisualTree()
        {
            if (hasCheckBox == false)
            {
                // Without a check box, the template is a lone text block bound to the name path,
                // with no tooltip.
                return CreateTextBlock(nameFieldName, null, false, 0);
            }
            else
            {
                FrameworkElementFactory factoryPanel = CreateStackPanel();
                // The description path is the one bound to the check box's IsChecked; it is not
                // shown as text.
                factoryPanel.AppendChild(CreateCheckboxForDataTemplate(nameFieldDescription));
                // Check box first, then the name text with its tooltip, laid out left to right.
                factoryPanel.AppendChild(CreateTextBlock(nameFieldName, nameFieldToolTip, false, 0));
                return factoryPanel;
            }
        }

        FrameworkElementFactory CreateStackPanel()
        {
            FrameworkElementFactory wrapPanel = new FrameworkElementFactory(typeof(StackPanel));
            wrapPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return wrapPanel;
        }

        FrameworkElementFactory CreateTextBlock(string nameBindingString, string toolTipBindingString,
            bool boldFont, int paddingThickness)
        {
            FrameworkElementFactory factoryText = new FrameworkElementFactory(typeof(TextBlock));
            // Every text block gets the same name; names in a template are scoped to each
            // generated item, so they do not clash.
            factoryText.SetValue(TextBlock.NameProperty, "TextContent");
            if (boldFont)
            {
                factoryText.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            }
            // Callers here pass 0, which gives no padding.
            factoryText.SetValue(TextBlock.PaddingProperty, new Thickness(paddingThickness));
            factoryText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            if (!string.IsNullOrEmpty(nameBindingString))
            {
                var textBinding = new System.Windows.Data.Binding(nameBindingString);
                factoryText.SetBinding(TextBlock.TextProperty, textBinding);
            }
            if (!string.IsNullOrEmpty(toolTipBindingString))
            {
                var toolTipBinding = new System.Windows.Data.Binding(toolTipBindingString);
                factoryText.SetBinding(ToolTipProperty, toolTipBinding);
            }
  
            return factoryText;
        }

        FrameworkElementFactory CreateCheckboxForDataTemplate(string isCheckedBindingString)
        {
            FrameworkElementFactory fromCheck = new FrameworkElementFactory(typeof(CheckBox));
            fromCheck.SetValue(NameProperty, "CheckBox");
            fromCheck.SetValue(FocusableProperty, false);   // We wish the cheked state to change not the focus
            fromCheck.SetValue(MarginProperty, new Thickness(3));
            // Also resolved with FindResource, so DefaultToggleButtonTemplate must be reachable
            // from this list when the template is built.
            fromCheck.SetValue(TemplateProperty, (ControlTemplate)FindResource("DefaultToggleButtonTemplate"));
            fromCheck.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            if (!string.IsNullOrEmpty(isCheckedBindingString))
            {
                var binding = new System.Windows.Data.Binding(isCheckedBindingString);
                fromCheck.SetBinding(ToggleButton.IsCheckedProperty, binding);
            }

            // Both directions go to one handler, which cannot tell checking from unchecking.
            fromCheck.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(CheckBox_CheckChanged));
            fromCheck.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(CheckBox_CheckChanged));
    
            return fromCheck;
        }
        #endregion Private Methods

        #region Events
        public event ObjectEventHandler ItemDoubleClick;
        protected virtual void OnItemDoubleClick(ObjectEventArgs e)
        {
            ItemDoubleClick?.Invoke(this, e);
        }

        protected virtual void OnItemChecked(ObjectEventArgs e)
        {
            itemChecked?.Invoke(this, e);
        }

        public event MouseEventHandler DragMoved;
        protected virtual void OnDragMoved(MouseEventArgs e)
        {
            DragMoved?.Invoke(this, e);
        }
        #endregion Events
    }
}
