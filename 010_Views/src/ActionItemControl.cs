/*
 * A two-row tile that shows one action. The top row holds a drag-capable button wrapping an
 * icon-and-text tile, with a small image button in a side column. The lower row holds a note view
 * that spans both columns. Bind fills the tile from an ActionBase and stores that action in Tag,
 * which the Action property reads back, so Action is null until Bind has run. The button's click,
 * its drag-move notification and the image button's click are each forwarded to one of three
 * handler chains, which callers join and leave through the Add and Remove methods, and every chain
 * is invoked with this control as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

internal sealed class ActionItemControl : UserControl
{
    #region private fields
    private readonly IconTextTile _labelImage;
    private readonly DragInitiatingButton _itemButton;
    private readonly NoteLinkView _noteHyperTextBox;
    private readonly ImageButton _recipePreview;
    #endregion
    #region ctor
    public ActionItemControl()
    {
        AllowDrop = true;

        var grid = new Grid();
        // Column 0 takes all leftover width and column 1 sizes to its content, so the label
        // stretches while the image button keeps its own width.
        grid.AddGridColumns([new GridLength(1, GridUnitType.Star), GridLength.Auto]);
        grid.AddGridRows();

        _labelImage = new IconTextTile();
        _labelImage.SetTextLines(2);
        _labelImage.Margin = new Thickness(5);

        _itemButton = new DragInitiatingButton
        {
            Content = _labelImage,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Template = (ControlTemplate)FindResource("ButtonNeutralContentTemplate"),
            FocusVisualStyle = (Style)FindResource("ButtonFocusVisualStyle"),
        };
        _itemButton.Click += LayoutControlClick;
        // Drag movement over the button is reported through the hover chain, not the click chain,
        // and OnHovered passes the mouse arguments on unchanged.
        _itemButton.AddDragMoved(SelectedItemMouseEnter);

        grid.AddGridRow();
        _itemButton.AddToGrid(grid, 0, -1, 1, 1);

        const double ImageButtonSize = 16;
        // The same resource string is used both to look up the button image and as the next
        // argument. The size constant gives a 16 by 16 button, and RecipePreviewClicked is wired
        // as its click handler.
        _recipePreview = ControlFactory.CreateImageButton(ResourceLoader.GetImage(ResourceStrings.GetString(548612714)),
                                                          ResourceStrings.GetString(548612714),
                                                          null,
                                                          null,
                                                          ImageButtonSize,
                                                          ImageButtonSize,
                                                          null,
                                                          null,
                                                          null,
                                                          true,
                                                          HorizontalAlignment.Center,
                                                          VerticalAlignment.Center,
                                                          null,
                                                          null,
                                                          RecipePreviewClicked);
        _recipePreview.AddToGrid(grid, 1, -1, 1, 1);

        _noteHyperTextBox = new NoteLinkView
        {
            Margin = new Thickness(48, 3, 0, 3)
        };
        grid.AddGridRow();
        // The note spans both columns (column span 2), and its left margin of 48 offsets it from
        // the tile's left edge.
        _noteHyperTextBox.AddToGrid(grid, 0, -1, 2, 1);

        Content = grid;
    }
    #endregion
    #region properties
    /// <summary>
    /// Returns whatever Bind stored in Tag, or null before Bind has run or when Tag holds something
    /// that is not an ActionBase.
    /// </summary>
    public ActionBase? Action => Tag as ActionBase;
    #endregion
    #region public methods

    /// <summary>Initialize the image, text and tooltip.</summary>
    /// <param name="action">The action.</param>
    /// <param name="text">The text.</param>
    /// <param name="selected">if set to <c>true</c> the item is shown as selected.</param>
    /// <param name="showRecipePreview">if set to <c>true</c> the recipe preview button is shown.</param>
    public void Bind(ActionBase action, string text, bool selected, bool showRecipePreview)
    {
        _labelImage.Text = text;
        _labelImage.Image = ActionRegistry.GetActionImage(action);
        _labelImage.SetSelected(selected);
        // The tooltip gets the text abbreviated with an ellipsis to a limit of 150, while the tile
        // itself shows up to the two text lines set in the constructor.
        _itemButton.ToolTip = StringUtil.AbbreviateWithEllipsis(text, 150);

        _labelImage.SetBadgeImage(WindowHelper.GetOverlayImage(action));

        _noteHyperTextBox.Note = action.Note;
        // The note view is hidden when the action's note is null or empty, so only actions with a
        // note show the second row's content.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(action.Note), _noteHyperTextBox);

        WpfUtil.SetVisibility(showRecipePreview, _recipePreview);

        // Tag is set last, so Action only returns the new action after every visual part has been
        // updated.
        Tag = action;
    }
    #endregion
    #region events
    private void LayoutControlClick(object sender, RoutedEventArgs e)
    {
        OnSelected(e);
    }

    private void SelectedItemMouseEnter(object sender, MouseEventArgs e)
    {
        OnHovered(e);
    }
    private void RecipePreviewClicked(object sender, RoutedEventArgs e)
    {
        OnChanged(EventArgs.Empty);
    }

    /// <summary>
    /// The checked state lives in the label tile, which is the same flag Bind sets from its
    /// selected argument.
    /// </summary>
    public bool IsChecked() => _labelImage.IsSelected();

    public void SetChecked(bool value)
    {
        _labelImage.SetSelected(value);
    }

    public void AddSelected(RoutedEventHandler value)
    {
        // Delegate.Combine keeps every handler added, duplicates included. Delegate.Remove takes
        // off the last matching entry, and a chain left empty becomes null.
        _onItemClicked = (RoutedEventHandler?)Delegate.Combine(_onItemClicked, value);
    }

    public void RemoveSelected(RoutedEventHandler value)
    {
        _onItemClicked = (RoutedEventHandler?)Delegate.Remove(_onItemClicked, value);
    }

    public void AddHovered(MouseEventHandler value)
    {
        _selectedItemMouseEnter = (MouseEventHandler?)Delegate.Combine(_selectedItemMouseEnter, value);
    }

    public void RemoveHovered(MouseEventHandler value)
    {
        _selectedItemMouseEnter = (MouseEventHandler?)Delegate.Remove(_selectedItemMouseEnter, value);
    }

    public void AddChanged(EventHandler value)
    {
        _selectedItemMouseLeave = (EventHandler?)Delegate.Combine(_selectedItemMouseLeave, value);
    }

    public void RemoveChanged(EventHandler value)
    {
        _selectedItemMouseLeave = (EventHandler?)Delegate.Remove(_selectedItemMouseLeave, value);
    }
    #endregion

    #region event raising
    private RoutedEventHandler? _onItemClicked;
    private MouseEventHandler? _selectedItemMouseEnter;
    /// <summary>
    /// Holds the handlers joined through AddChanged. OnChanged invokes them when the recipe preview
    /// button is clicked.
    /// </summary>
    private EventHandler? _selectedItemMouseLeave;

    protected void OnSelected(RoutedEventArgs e)
    {
        // The null-conditional invoke makes raising with no subscribers a no-op. The same holds
        // for the other two raise methods.
        _onItemClicked?.Invoke(this, e);
    }

    protected void OnHovered(MouseEventArgs e)
    {
        _selectedItemMouseEnter?.Invoke(this, e);
    }

    protected void OnChanged(EventArgs e)
    {
        _selectedItemMouseLeave?.Invoke(this, e);
    }
    #endregion
}
