/*
 * A ListBox whose item template is built in code from binding paths: an optional check box and an
 * optional image, then a text label. Its item containers report clicks, double-clicks, check
 * changes, drag starts and context-menu requests through the list's own events. The constructor
 * applies resource styles, attaches per-item handlers through EventSetters on the container style,
 * then forces the template so the named border can be found and given its brush. SetItemBindings
 * must be called to store the paths and build the ItemTemplate. The preview mouse down, move and
 * up handlers share dragStartPosition to detect a drag.
 */
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Controls;

internal sealed class ActionListBox : ListBox
{
    /// <summary>
    /// Binding paths for the label text, check state, label tooltip, image source and image
    /// tooltip; an empty path skips its binding, and an empty image path also leaves the image out
    /// of the template.
    /// </summary>
    protected String labelBinding;
    protected String checkBinding;
    protected String labelTooltipBinding;
    protected String extraBinding;
    protected String extraTooltipBinding;
    /// <summary>
    /// Border named templateItem in the control template; null until OnApplyTemplate finds it, and
    /// while null the border getters return defaults and the setters do nothing.
    /// </summary>
    private Border? borderItem;
    /// <summary>
    /// Pointer position, relative to this list, of the last left press on an item; cleared on
    /// release or when a drag is raised, so one press yields at most one drag.
    /// </summary>
    private Point? dragStartPosition;
    private bool boolShowCheckBox;

    public ActionListBox()
    {
        labelBinding        = String.Empty;
        checkBinding        = String.Empty;
        labelTooltipBinding = String.Empty;
        extraBinding        = String.Empty;
        extraTooltipBinding = String.Empty;
        // FindResource throws if the key is not found in the resources in reach of this control.
        Style = (Style)this.FindResource("folderFileList");
        this.ItemContainerStyle = new Style(typeof(ListBoxItem))
        {
            BasedOn = (Style)this.FindResource("ContainerStyle")
        };

        // EventSetters put these handlers on every generated ListBoxItem, so the sender in each
        // handler is the item container, not this list.
        this.ItemContainerStyle.Setters.Add(new EventSetter(
            MouseDoubleClickEvent, new MouseButtonEventHandler(onMouseDoubleClick)));
        this.ItemContainerStyle.Setters.Add(new EventSetter(
            PreviewMouseDownEvent, new MouseButtonEventHandler(onPreviewMouseDown)));
        this.ItemContainerStyle.Setters.Add(new EventSetter(
            PreviewMouseMoveEvent, new MouseEventHandler(onMouseMove)));
        this.ItemContainerStyle.Setters.Add(new EventSetter(
            PreviewMouseUpEvent, new MouseButtonEventHandler(onPreviewMouseUp)));
        this.ItemContainerStyle.Setters.Add(new EventSetter(
            ContextMenuOpeningEvent, new ContextMenuEventHandler(onContextMenuOpening)));
        // Applying the template now runs OnApplyTemplate, which fills borderItem before the brush
        // is set; otherwise SetBorderBrush would find null and do nothing.
        ApplyTemplate();
        SetBorderBrush((Brush)this.FindResource("borderBrush"));
    }

    /// <summary>
    /// Stores the binding paths and rebuilds the ItemTemplate from them; a later call replaces the
    /// template. image and imageTip go to extraBinding and extraTooltipBinding.
    /// </summary>
    public void SetItemBindings(bool showCheckBox, String label, String isChecked, String toolTip,
        String image, String imageTip)
    {
        boolShowCheckBox    = showCheckBox;
        labelBinding        = label;
        checkBinding        = isChecked;
        labelTooltipBinding = toolTip;
        extraBinding        = image;
        extraTooltipBinding = imageTip;
        createTemplate();
    }

    public override void OnApplyTemplate()
    {
        // The as cast leaves borderItem null when the template has no Border by that name.
        borderItem = GetTemplateChild("templateItem") as Border;
        base.OnApplyTemplate();
    }

    /// <summary>
    /// Wraps the factory tree from the current binding fields in a new DataTemplate and assigns it
    /// as the ItemTemplate.
    /// </summary>
    private DataTemplate createTemplate()
    {
        var template     = new DataTemplate();
        var visualTree   = CreateItemVisualTree();
        template.VisualTree = visualTree;
        this.ItemTemplate  = template;
        return template;
    }

    private void onMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The container's Content is the data item itself, which ItemDoubleClicked receives;
        // marking the event handled stops the routed event here.
        object item = ((ListBoxItem)sender).Content;
        OnItemDoubleClicked(new ObjectEventArgs(item));
        e.Handled = true;
    }

    /// <summary>
    /// Selecting first makes SelectedItem the item at index, so ScrollIntoView can target it.
    /// </summary>
    public void SelectAndScrollTo(int index)
    {
        this.SelectedIndex = index;
        this.ScrollIntoView(this.SelectedItem);
    }

    public void ToggleAllItems()
    {
        // Runs only once containers have been generated; ContainerFromItem gives null for an item
        // without a realized container, and that item is left unchanged. Each other item's
        // selection is inverted: with A selected and B not, A ends unselected and B selected.
        if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
        {
            foreach (var item in this.Items) // Note: not selected items but ALL itmes.
            {
                var listBoxItem = ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (listBoxItem != null)
                    listBoxItem.IsSelected = !listBoxItem.IsSelected;
            }
        }
    }

    public String? GetSelectedText()
    {
        // The item's ToString, or null when nothing is selected.
        return this.SelectedItem?.ToString();
    }

    public Brush? GetBorderBrush()
    {
        return borderItem?.BorderBrush;
    }

    public void SetBorderBrush(Brush? value)
    {
        if (borderItem != null) borderItem.BorderBrush = value;
    }

    public Thickness GetBorderThickness()
    {
        // Without the template border the reported thickness is zero on all sides.
        if (borderItem == null) return new Thickness(0);
        return borderItem.BorderThickness;
    }

    public void SetBorderThickness(Thickness value)
    {
        if (borderItem != null) borderItem.BorderThickness = value;
    }

    public void SetItemContextMenu(ContextMenu? value)
    {
        // A style in use is sealed and can take no more setters, so a new style based on the
        // current one replaces it before the setter is added. A null value adds a setter that sets
        // the item ContextMenu to null.
        if (this.ItemContainerStyle.IsSealed)
            this.ItemContainerStyle = new Style(typeof(ListBoxItem), this.ItemContainerStyle);
        if (value != null)
            this.ItemContainerStyle.Setters.Add(new Setter(ContextMenuProperty, value));
        else
            this.ItemContainerStyle.Setters.Add(new Setter(ContextMenuProperty, null));
    }

    private void onContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Passes on the item container as the sender, not this list, so handlers can tell which
        // item the menu opens for.
        OnContextMenuRequested(sender, e);
    }

    #region Drag & Drop events

    private void onPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // In any mode but Single the handler returns here, so no press position is recorded and
        // onMouseMove can never raise a drag.
        if (SelectionMode != SelectionMode.Single) return;
        if (sender is ListBoxItem item)
        {
            // The pressed item becomes the selection on the preview down, before the default
            // handling of the press.
            this.SelectedItem = this.ItemContainerGenerator.ItemFromContainer(item);
            item.IsSelected   = true;
        }

        if (e.LeftButton == MouseButtonState.Pressed)
        {
            dragStartPosition = e.GetPosition(this);
        }
    }

    private void onMouseMove(object sender, MouseEventArgs e)
    {
        // A drag is raised only while the left button stays down, after a press was recorded and
        // once the pointer has moved past the helper's threshold of 3 by 3 from the press point.
        if (e.LeftButton == MouseButtonState.Pressed &&
            dragStartPosition != null &&
            WpfHelpers.IsDragBeyondThreshold(dragStartPosition.Value, e.GetPosition(this), 3, 3))
        {
            // Clearing before raising means further moves during the same press raise no second
            // drag.
            dragStartPosition = null;
            OnDragStarted(e);
        }
    }

    private void onPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // A release ends drag tracking and reports a click carrying the item's data.
        dragStartPosition = null;
        OnItemClicked(new ObjectEventArgs(((ListBoxItem)sender).Content));
    }

    #endregion

    private void onCheckChanged(object sender, RoutedEventArgs e)
    {
        CheckBox checkbox      = (CheckBox)sender;
        // The parent lookup walks up from the check box to its ListBoxItem; the check box itself
        // is made non-focusable in CreateCheckBoxFactory.
        var      listboxItem = WpfUtil.FindParentByType<ListBoxItem>(checkbox);
        // The listbox item that contains the checkbox needs to receive keyboard focus because
        // otherwise user cannot navigate up/down by pressing arrow key when focus is on a button.
        listboxItem.Focus();
        // ItemFromContainer maps the container back to its data item, which check-changed handlers
        // receive; both Checked and Unchecked route here.
        object? item = this.ItemContainerGenerator.ItemFromContainer(listboxItem);
        OnItemCheckChanged(new ObjectEventArgs(item));
    }

    #region Construct factories that will build the item template

    /// <summary>
    /// Builds a horizontal stack of check box, image and label, in that order, when either extra is
    /// wanted, or else a bare label. For example, showCheckBox true with an empty image path gives
    /// a check box then the label; with both off only the label is built, and its tooltip path is
    /// then not bound.
    /// </summary>
    protected FrameworkElementFactory CreateItemVisualTree()
    {
        bool hasImage = !String.IsNullOrEmpty(extraBinding);
        if (boolShowCheckBox || hasImage)
        {
            var stack = CreateStackPanelFactory();
            if (boolShowCheckBox)
                stack.AppendChild(CreateCheckBoxFactory(checkBinding));
            if (hasImage)
                stack.AppendChild(CreateImageFactory(extraBinding, extraTooltipBinding));
            stack.AppendChild(CreateTextFactory(labelBinding, labelTooltipBinding, false, 0));
            return stack;
        }

        return CreateTextFactory(labelBinding, null, false, 0);
    }

    protected static FrameworkElementFactory CreateStackPanelFactory()
    {
        var stack = new FrameworkElementFactory(typeof(StackPanel));
        stack.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        return stack;
    }

    /// <summary>
    /// Binds Text and ToolTip to the given paths, skipping any that are null or empty; padding is
    /// applied equally on all four sides.
    /// </summary>
    protected static FrameworkElementFactory CreateTextFactory(String value, String? toolTip,
        bool isBoldWeight, int padding)
    {
        var block = new FrameworkElementFactory(typeof(TextBlock));
        block.SetValue(NameProperty, "templateText");
        if (isBoldWeight)
            block.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);
        block.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
        block.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        if (!String.IsNullOrEmpty(value))
        {
            var valueBinding = new System.Windows.Data.Binding(value);
            block.SetBinding(TextBlock.TextProperty, valueBinding);
        }

        if (!String.IsNullOrEmpty(toolTip))
        {
            var valueBinding = new System.Windows.Data.Binding(toolTip);
            block.SetBinding(ToolTipProperty, valueBinding);
        }

        return block;
    }

    /// <summary>
    /// An instance method because it looks up checkBoxTemplate through this control's resources and
    /// wires the instance handler onCheckChanged.
    /// </summary>
    protected FrameworkElementFactory CreateCheckBoxFactory(String isChecked)
    {
        var check = new FrameworkElementFactory(typeof(CheckBox));
        check.SetValue(NameProperty, "templateCheck");
        // Keeping the check box out of focus lets keyboard focus stay on the list item.
        check.SetValue(UIElement.FocusableProperty, false);
        check.SetValue(MarginProperty, new Thickness(3));
        check.SetValue(Control.TemplateProperty, (ControlTemplate)this.FindResource("checkBoxTemplate"));
        check.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        if (!String.IsNullOrEmpty(isChecked))
        {
            // With an empty path the check box is still shown, but its state is bound to no data.
            var bind = new System.Windows.Data.Binding(isChecked);
            check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, bind);
        }

        check.AddHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, new
            RoutedEventHandler(onCheckChanged));
        check.AddHandler(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, new
            RoutedEventHandler(onCheckChanged));

        return check;
    }

    /// <summary>
    /// Image whose Source and ToolTip are bound to the given paths; CreateItemVisualTree calls it
    /// only with a non-empty image path.
    /// </summary>
    protected static FrameworkElementFactory CreateImageFactory(String image, String imageTip)
    {
        var factory = new FrameworkElementFactory(typeof(Image));
        factory.SetValue(NameProperty, "templateImage");
        factory.SetValue(UIElement.FocusableProperty, false);
        factory.SetValue(MarginProperty, new Thickness(3));
        factory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        if (!String.IsNullOrEmpty(image))
        {
            var binding = new System.Windows.Data.Binding(image);
            factory.SetBinding(Image.SourceProperty, binding);
        }

        if (!String.IsNullOrEmpty(imageTip))
        {
            var binding = new System.Windows.Data.Binding(imageTip);
            factory.SetBinding(ToolTipProperty, binding);
        }

        return factory;
    }

    #endregion

    #region Event registration methods

    /// <summary>
    /// The double-click event is public; the other events are private and exposed through Add and
    /// Remove methods.
    /// </summary>
    public event ObjectEventHandler ItemDoubleClicked;

    private event ObjectEventHandler itemClicked;

    public void AddItemClickedHandler(ObjectEventHandler handler)
    {
        itemClicked += handler;
    }

    public void RemoveItemClickedHandler(ObjectEventHandler handler)
    {
        itemClicked -= handler;
    }

    private event ObjectEventHandler itemCheckChanged;

    public void AddItemCheckChangedHandler(ObjectEventHandler handler)
    {
        itemCheckChanged += handler;
    }

    public void RemoveItemCheckChangedHandler(ObjectEventHandler handler)
    {
        itemCheckChanged -= handler;
    }

    private event MouseEventHandler dragStarted;

    public void AddDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted += handler;
    }

    public void RemoveDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted -= handler;
    }

    private event ContextMenuEventHandler contextMenuRequested;

    public void AddContextMenuRequestedHandler(ContextMenuEventHandler handler)
    {
        contextMenuRequested += handler;
    }

    public void RemoveContextMenuRequestedHandler(ContextMenuEventHandler handler)
    {
        contextMenuRequested -= handler;
    }

    #endregion

    #region Event methods

    protected void OnItemDoubleClicked(ObjectEventArgs e)
    {
        ItemDoubleClicked?.Invoke(this, e);
    }

    protected void OnItemClicked(ObjectEventArgs e)
    {
        itemClicked?.Invoke(this, e);
    }

    protected void OnItemCheckChanged(ObjectEventArgs e)
    {
        itemCheckChanged?.Invoke(this, e);
    }

    protected void OnDragStarted(MouseEventArgs e)
    {
        dragStarted?.Invoke(this, e);
    }

    /// <summary>
    /// Unlike the other raisers, this passes on the sender it was given, which is the item
    /// container.
    /// </summary>
    protected void OnContextMenuRequested(object sender, ContextMenuEventArgs e)
    {
        contextMenuRequested?.Invoke(sender, e);
    }

    #endregion
}
