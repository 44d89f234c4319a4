using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Views
{
  /// <summary>
  /// A combo box whose items may be grouped and shown with an icon.
  /// </summary>
  internal class GroupedComboBox : ComboBox
  {
    private ToggleButton toggleButton;
    private Brush toggleBackground;
    private Thickness? itemPadding;
    protected string textBinding = string.Empty;
    protected string iconBinding = string.Empty;
    private bool showBorder = true;

    /// <summary>
    /// Constructor.
    /// </summary>
    public GroupedComboBox()
    {
      // Style and items panel come from resources at construction, so the control must be created
      // where those resources can be found, or FindResource throws.
      Style = (Style)FindResource(ResourceStrings.hzz(-1197717174));
      ItemsPanel = (ItemsPanelTemplate)FindResource(ResourceStrings.hzz(-1197717215));
    }

    /// <summary>
    /// Sets the binding paths of the item text and icon and rebuilds the item template.
    /// </summary>
    /// <param name="textPath">Binding path of the item text.</param>
    /// <param name="iconPath">Binding path of the item icon.</param>
    public void SetItemBindings(string textPath, string iconPath)
    {
      textBinding = textPath;
      iconBinding = iconPath;
      ApplyItemTemplate();
    }

    /// <summary>
    /// Groups the items by the given property.
    /// </summary>
    /// <param name="propertyName">The property to group by.</param>
    public void AddGrouping(string propertyName)
    {
      // Each call adds another grouping and another group style; RemoveGrouping clears them all.
      WpfUtil.AddGroupingToItemsControl(this, propertyName);
      GroupStyle.Add(CreateGroupStyle());
    }

    /// <summary>
    /// Removes all groupings.
    /// </summary>
    public void RemoveGrouping()
    {
      WpfUtil.RemoveGroupingsFromItemsControl(this);
      GroupStyle.Clear();
    }

    /// <summary>
    /// Adds an item that runs an action when chosen.
    /// </summary>
    /// <param name="text">The item text.</param>
    /// <param name="action">The action to run.</param>
    public bool AddActionItem(string text, Action action)
    {
      return ItemHelper.iba(this, text, action);
    }

    /// <summary>
    /// Removes all items.
    /// </summary>
    public void ClearItems()
    {
      Items.Clear();
    }

    private GroupStyle CreateGroupStyle()
    {
      GroupStyle groupStyle = new GroupStyle();
      DataTemplate template = new DataTemplate();
      // Group headers are bold text with a uniform padding of 1 and bound to the given path.
      FrameworkElementFactory header = CreateGroupHeader(ResourceStrings.hzz(-1197617730), 1);
      template.VisualTree = header;
      groupStyle.HeaderTemplate = template;
      return groupStyle;
    }

    private FrameworkElementFactory CreateGroupHeader(string bindingPath, int padding)
    {
      FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
      text.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
      text.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
      text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
      Binding binding = new Binding(bindingPath);
      text.SetBinding(TextBlock.TextProperty, binding);
      return text;
    }

    /// <summary>
    /// Replaces any item template set before; the newly built template is also returned.
    /// </summary>
    private DataTemplate ApplyItemTemplate()
    {
      DataTemplate template = new DataTemplate();
      FrameworkElementFactory visualTree = CreateItemVisualTree();
      if (visualTree == null)
      {
        ItemTemplate = null;
        return null;
      }
      template.VisualTree = visualTree;
      ItemTemplate = template;
      return template;
    }

    /// <summary>
    /// Creates the visual tree of an item: an icon followed by a text.
    /// </summary>
    protected virtual FrameworkElementFactory CreateItemVisualTree()
    {
      // An icon and text tree is built only when both binding paths are set; otherwise no item
      // template is set and the items use the default rendering.
      if (!string.IsNullOrEmpty(iconBinding) && !string.IsNullOrEmpty(textBinding))
      {
        FrameworkElementFactory panel = CreateStackPanel();
        // Icons are fixed at 16 by 16 with 3 units of side margin, so every item lines up whatever
        // the image size.
        panel.AppendChild(CreateImageElement(iconBinding, 16d, 16d));
        panel.AppendChild(CreateTextElement(textBinding));
        return panel;
      }
      return null;
    }

    protected FrameworkElementFactory CreateTextElement(string bindingPath)
    {
      FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
      text.SetValue(FrameworkElement.NameProperty, ResourceStrings.hzz(-1197717038));
      text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
      if (!string.IsNullOrEmpty(bindingPath))
      {
        Binding binding = new Binding(bindingPath);
        text.SetBinding(TextBlock.TextProperty, binding);
      }
      return text;
    }

    protected FrameworkElementFactory CreateImageElement(string bindingPath, double width, double height)
    {
      FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
      image.SetValue(FrameworkElement.NameProperty, ResourceStrings.hzz(-1197717054));
      image.SetValue(UIElement.FocusableProperty, false);
      image.SetValue(FrameworkElement.MarginProperty, new Thickness(3d, 0d, 3d, 0d));
      image.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
      image.SetValue(FrameworkElement.WidthProperty, width);
      image.SetValue(FrameworkElement.HeightProperty, height);
      if (!string.IsNullOrEmpty(bindingPath))
      {
        Binding binding = new Binding(bindingPath);
        image.SetBinding(Image.SourceProperty, binding);
      }
      return image;
    }

    protected FrameworkElementFactory CreateStackPanel()
    {
      FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
      panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
      return panel;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the border is shown.
    /// </summary>
    public bool ShowBorder
    {
      get
      {
        return showBorder;
      }
      set
      {
        showBorder = value;
        // ApplyTemplate is called again so the template can use the new value.
        ApplyTemplate();
      }
    }

    /// <summary>
    /// Returns the background of the drop-down toggle.
    /// </summary>
    public Brush GetToggleBackground()
    {
      return toggleBackground;
    }

    /// <summary>
    /// Sets the background of the drop-down toggle.
    /// </summary>
    /// <param name="brush">The background brush.</param>
    public void SetToggleBackground(Brush brush)
    {
      toggleBackground = brush;
      // The template is applied first so the toggle button exists before its background is set; a
      // null brush leaves the current background as it is.
      ApplyTemplate();
      if (toggleButton != null && toggleBackground != null)
      {
        toggleButton.Background = toggleBackground;
      }
    }

    /// <summary>
    /// Gets or sets the padding of the items.
    /// </summary>
    public Thickness? ItemPadding
    {
      get
      {
        return itemPadding;
      }
      set
      {
        itemPadding = value;
        // Null leaves item padding unset.
        ApplyTemplate();
      }
    }
  }
}
