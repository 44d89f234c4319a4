/*
 * A combo box whose items can be drawn as an icon next to a text and can be shown under bold group
 * headers. SetItemTemplatePaths stores two binding paths and rebuilds the item template through
 * ApplyItemTemplate, which calls the overridable BuildItemVisualTree. The template is built from
 * code with FrameworkElementFactory helpers that subclasses can reuse. AddGrouping and
 * RemoveGrouping change both the grouping, through WpfUtil, and the GroupStyle collection, so they
 * should be called in pairs. The highlight brush, item padding and default-template flag are held
 * in fields, and each setter calls ApplyTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

/// <summary>
/// Vylepseny combobox
/// </summary>
internal class GroupedComboBox : ComboBox
{
    #region Private fields

    /// <summary>
    /// Only read in SetHighlightBrush, where the brush is applied only while this field is
    /// non-null.
    /// </summary>
    private ToggleButton _toggleButton;
    /// <summary>
    /// Binding path for the item's text. It and GroupNamePath must both be non-empty for
    /// BuildItemVisualTree to build a template.
    /// </summary>
    protected string ItemTextPath = string.Empty;
    /// <summary>
    /// Binding path bound to the item's Image source, not to the group header, which uses its own
    /// path in CreateGroupStyle.
    /// </summary>
    protected string GroupNamePath = string.Empty;
    private bool _useDefaultTemplate = true;
    private Brush _highlightBrush;
    private System.Nullable<Thickness> _itemPadding;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public GroupedComboBox()
    {
        // FindResource throws if the key can't be resolved, so these resources must be reachable
        // from the control when it is constructed.
        Style = (Style)FindResource(ResourceStrings.aau(-1182743056));
        ItemsPanel = (ItemsPanelTemplate)FindResource(ResourceStrings.aau(-1182743093));
    }

    #endregion

    #region Public method

    /// <summary>
    /// Nastavi sablonu pro polozku a nazvy vlastnosti objektu, ktere z nej pouzit
    /// </summary>
    /// <param name="textProperty"></param>
    /// <param name="imageProperty"></param>
    public void SetItemTemplatePaths(string textProperty, string imageProperty)
    {
        // The second argument goes to GroupNamePath and ends up as the image source binding. For
        // ("Name", "Icon") each item shows a 16x16 image bound to Icon followed by text bound to
        // Name.
        ItemTextPath = textProperty;
        GroupNamePath = imageProperty;
        ApplyItemTemplate();
    }

    /// <summary>
    /// Nastavi, co se maji pouzit za nazvy zobrazene u skupin
    /// </summary>
    /// <param name="propertyName"></param>
    public void AddGrouping(string propertyName)
    {
        // Each call appends another GroupStyle, so calling it twice without RemoveGrouping adds
        // two header styles.
        WpfUtil.AddGroupingToItemsControl(this, propertyName);
        GroupStyle.Add(CreateGroupStyle());
    }

    /// <summary>
    /// Odstrani nadpisy skupin
    /// </summary>
    public void RemoveGrouping()
    {
        WpfUtil.RemoveGroupingsFromItemsControl(this);
        GroupStyle.Clear();
    }

    public bool AddItemAction(string value, System.Action problemCallback)
    {
        // Returns the helper's verdict unchanged. No item is added here.
        return ValidationHelper.ValidateComboBox(this, value, problemCallback);
    }

    /// <summary>
    /// Odstrani vsechny polozky
    /// </summary>
    public void ClearItems()
    {
        // WPF throws InvalidOperationException from Items.Clear while ItemsSource is set, so this
        // only works for items added directly.
        Items.Clear();
    }

    #endregion

    #region Private methods

    private GroupStyle CreateGroupStyle()
    {
        var groupStyle = new GroupStyle();

        var template = new DataTemplate();
        // Padding 1 becomes Thickness(1), one unit on every side of the bold header text.
        var factory = CreateGroupHeader(ResourceStrings.aau(-1182743528), 1);
        template.VisualTree = factory;
        groupStyle.HeaderTemplate = template;

        return groupStyle;
    }

    private FrameworkElementFactory CreateGroupHeader(string bindingName, int padding)
    {
        var element = new FrameworkElementFactory(typeof(TextBlock));

        element.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
        element.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
        element.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        var binding = new System.Windows.Data.Binding(bindingName);
        element.SetBinding(TextBlock.TextProperty, binding);

        return element;
    }

    /// <summary>
    /// Nastavi sablonu polozek
    /// </summary>
    private DataTemplate ApplyItemTemplate()
    {
        var template = new DataTemplate();
        var factory = BuildItemVisualTree();
        // With no tree the template is cleared rather than left stale, so items fall back to the
        // default display.
        if (factory == null)
        {
            ItemTemplate = null;
            return null;
        }
        template.VisualTree = factory;
        ItemTemplate = template;

        return template;
    }

    /// <summary>
    /// Nastavi sablonu polozky
    /// </summary>
    protected virtual FrameworkElementFactory BuildItemVisualTree()
    {
        // If either path is empty, the result is null and ApplyItemTemplate removes the item
        // template.
        if (!string.IsNullOrEmpty(GroupNamePath) && !string.IsNullOrEmpty(ItemTextPath))
        {
            var stackPanel = CreateStackPanel();
            stackPanel.AppendChild(CreateIconImage(GroupNamePath, 16, 16));
            stackPanel.AppendChild(CreateTextBinding(ItemTextPath));
            return stackPanel;
        }

        return null;
    }

    protected FrameworkElementFactory CreateTextBinding(string bindingName)
    {
        var element = new FrameworkElementFactory(typeof(TextBlock));

        element.SetValue(NameProperty, ResourceStrings.aau(-1182743451));
        element.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        if (!string.IsNullOrEmpty(bindingName))
        {
            var binding = new System.Windows.Data.Binding(bindingName);
            element.SetBinding(TextBlock.TextProperty, binding);
        }

        return element;
    }

    protected FrameworkElementFactory CreateIconImage(string bindingname, double width, double height)
    {
        var element = new FrameworkElementFactory(typeof(Image));

        element.SetValue(NameProperty, ResourceStrings.aau(-1182743435));
        element.SetValue(FocusableProperty, false);
        element.SetValue(MarginProperty, new Thickness(3, 0, 3, 0));
        element.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        element.SetValue(WidthProperty, width);
        element.SetValue(HeightProperty, height);

        if (!string.IsNullOrEmpty(bindingname))
        {
            var binding = new System.Windows.Data.Binding(bindingname);
            element.SetBinding(Image.SourceProperty, binding);
        }

        return element;
    }

    protected FrameworkElementFactory CreateStackPanel()
    {
        var panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        return panel;
    }

    #endregion

    #region Properties

    public bool GetUseDefaultTemplate()
    {
        return _useDefaultTemplate;
    }

    public void SetUseDefaultTemplate(bool value)
    {
        _useDefaultTemplate = value;
        ApplyTemplate();
    }

    /// <summary>
    /// Barva pozadi
    /// </summary>
    public Brush GetHighlightBrush()
    {
        return _highlightBrush;
    }

    public void SetHighlightBrush(Brush value)
    {
        _highlightBrush = value;
        // ApplyTemplate runs first. The brush is then copied to the toggle button only if both
        // exist. A null brush leaves the previous background in place.
        ApplyTemplate();

        if (_toggleButton != null && _highlightBrush != null)
        {
            _toggleButton.Background = _highlightBrush;
        }
    }

    /// <summary>
    /// Vypln bounds
    /// </summary>
    public Thickness? GetItemPadding()
    {
        return _itemPadding;
    }

    public void SetItemPadding(Thickness? value)
    {
        _itemPadding = value;
        ApplyTemplate();
    }

    #endregion
}
