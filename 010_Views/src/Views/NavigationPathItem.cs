using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Views
{
  /// <summary>
  /// An element in the upper 'path' tree of the Navigate UC
  /// </summary>
  internal sealed class NavigationPathItem : UserControl
  {
    // ctor ******************************************

    /// <summary>
    /// Creates a Navigate element
    /// </summary>
    public NavigationPathItem()
    {
      // Brushes are resolved once here, so later changes to these resources do not reach an
      // existing item.
      selectedBrush = (Brush) FindResource("Morph.GUI.Resx.Main.Window.NavigationPanel.Selected");
      notSelectedBrush = (Brush) FindResource("Morph.GUI.Resx.Main.Window.NavigationPanel.NotSelected");
      mouseOverBrush = (Brush) FindResource("Morph.GUI.Resx.Main.Window.NavigationPanel.MouseOver");
      textBrush = (Brush) FindResource("Morph.GUI.Resx.Main.Window.NavigationPanel.ItemTextForeground");
      inverseTextBrush = (Brush) FindResource("Morph.GUI.Resx.Normal.ComputedColumnHost.TextInverse");

      // pnlMain
      mainPanel = new DockPanel
      {
        LastChildFill = true
      };
      // Dock order matters: the arrow docks left, the options button and details box dock right,
      // and the title is added last so LastChildFill gives it the remaining width.
      Content = mainPanel;

      // imgUpArrow
      upArrowImage = new Image
      {
        Source = AppContext.LoadImage("01 Infrastructure.16.Common.UpwardArrow-Small.gif"),
        Stretch = Stretch.None,
        VerticalAlignment = VerticalAlignment.Top,
        Margin = new Thickness(5, 0, 5, 0),
        Visibility = Visibility.Collapsed,
        ToolTip = "Click to Navigate Upward"
      };
      mainPanel.Children.Add(upArrowImage);

      // butOptions
      optionsButton = new ImageButton
      {
        Margin = new Thickness(2),
        ImageHeight = 16,
        ImageWidth = 16,
        Width = 20,
        Height = 20,
        ImageMargin = 0,
        Focusable = false
      };
      optionsButton.Click += OnOptionsClick;
      DockPanel.SetDock(optionsButton, Dock.Right);
      mainPanel.Children.Add(optionsButton);

      // detailsBox
      detailsBox = new NavigateDetailsBox();
      // Menu clicks in the details box are re-raised with this item as sender.
      detailsBox.AddMenuClickedHandler(delegate { RaiseMenuClicked(); });
      DockPanel.SetDock(detailsBox, Dock.Right);
      mainPanel.Children.Add(detailsBox);

      // txtTitle
      titleText = new TextBlock
      {
        Foreground = textBrush,
        Padding = new Thickness(4, 0, 4, 0),
        VerticalAlignment = VerticalAlignment.Center,
        TextTrimming = TextTrimming.CharacterEllipsis
      };
      mainPanel.Children.Add(titleText);

      // txtEditName
      editNameBox = new TextBox
      {
        FontFamily = titleText.FontFamily,
        FontSize = titleText.FontSize,
        BorderThickness = new Thickness(0),
        VerticalContentAlignment = VerticalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Top,
        Height = (18 + 4)
      };
      // The edit box is not in the panel until BeginEdit adds it, so these handlers fire only
      // during an edit.
      editNameBox.KeyDown += OnEditKeyDown;
      editNameBox.LostFocus += OnEditLostFocus;

      SizeChanged += OnSizeChanged;
    }

    /// <summary>
    /// Returns whether or not this User Control is in edit mode
    /// </summary>
    public bool IsEditing()
    {
      return editing;
    }

    /// <summary>
    /// Turns on or off the edit mode for this UC
    /// </summary>
    public void SetEditing(bool value)
    {
      editing = value;
    }

    // Event Handlers ******************************

    /// <summary>
    /// When the size of the UC changes
    /// </summary>
    void OnSizeChanged(object sender, SizeChangedEventArgs args)
    {
      UpdateDetailsVisibility();
    }

    /// <summary>
    /// When the Mouse is dbl-clicked.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      // We use a hit test here to ensure this dbl-click wasn't actually intended
      // for a child, such as the menu button or when a child is being edited. 
      var hit = VisualTreeHelper.HitTest(this, e.GetPosition(this));
      // A null hit counts as a click on the item itself; clicks on the options button or details
      // box do not activate.
      if ((hit == null) || (hit.VisualHit == titleText))
      {
        RaiseActivated();
      }

      base.OnMouseDoubleClick(e);
    }

    /// <summary>
    /// Sets the child visibles based off the mode of the UC
    /// </summary>
    void UpdateDetailsVisibility()
    {
      // When the details box is not managed by this item, its visibility is left as DockOverflow
      // set it.
      if (detailsEnabled == false)
        return;
      // Below 180 pixels the details box is hidden so the title keeps room.
      if (IsPinned()
        // when collapsing
        || (ActualWidth < 180))
        // when current node is too small
      {
        WpfUtil.SetVisibility(false, detailsBox);
      }
      else
        // otherwise
      {
        WpfUtil.SetVisibility(true, detailsBox);
      }
    }

    /// <summary>
    /// Sets the color of the background based on the selection of this item.
    /// </summary>
    void UpdateBackground()
    {
      // Selection takes precedence over mouse-over, and only the mouse-over state uses the inverse
      // text colour.
      if (selected == true)
      {
        Background = selectedBrush;
        titleText.Foreground = textBrush;
      }
      else if (mouseOver)
        // mouse is over
      {
        Background = mouseOverBrush;
        titleText.Foreground = inverseTextBrush;
      }
      else
      {
        Background = notSelectedBrush;
        titleText.Foreground = textBrush;
      }
    }

    /// <summary>
    /// Puts control into edit mode
    /// </summary>
    public void BeginEdit()
    {
      // A second call while editing is ignored so the panel children are not removed twice.
      if (IsEditing())
        return;
      SetEditing(true);

      // Every child except the edit box is removed so the edit box, added last, fills the whole
      // panel.
      mainPanel.Children.Remove(upArrowImage);
      mainPanel.Children.Remove(optionsButton);
      if (detailsEnabled)
        mainPanel.Children.Remove(detailsBox);
      mainPanel.Children.Remove(titleText);
      mainPanel.Children.Add(editNameBox);

      editNameBox.Text = GetTitle();
      editNameBox.Focus();
      editNameBox.SelectAll();
    }

    /// <summary>
    /// Renames the item to what is in the edit textbox
    /// </summary>
    public bool CommitEdit()
    {
      if (IsEditing())
      {
        // Handlers validate the trimmed name, which is also what gets stored on the title below.
        var newName = editNameBox.Text.Trim();
        var args = new SaveRequestedEventArgs(this, GetTitle(), newName);
        RaiseValidating(args);
        // A cancelled rename leaves the control in edit mode with the typed text kept; the caller
        // gets false.
        if (args.Cancel)
          return false;

        mainPanel.Children.Remove(editNameBox);
        // Children are re-added in the constructor's order so docking and LastChildFill lay out as
        // before.
        mainPanel.Children.Add(upArrowImage);
        mainPanel.Children.Add(optionsButton);
        if (detailsEnabled)
          mainPanel.Children.Add(detailsBox);
        mainPanel.Children.Add(titleText);
        titleText.Text = newName;
        // Editing is cleared before Committed fires, so handlers see the item out of edit mode.
        SetEditing(false);
        RaiseCommitted();
        return true;
      }
      // False here means there was no edit in progress.
      return false;
    }

    /// <summary>
    /// Stops item from being renamed
    /// </summary>
    public void CancelEdit()
    {
      // Restores the layout without touching the title, so the typed text is discarded.
      if (IsEditing())
      {
        mainPanel.Children.Remove(editNameBox);
        mainPanel.Children.Add(upArrowImage);
        mainPanel.Children.Add(optionsButton);
        if (detailsEnabled)
          mainPanel.Children.Add(detailsBox);
        mainPanel.Children.Add(titleText);
        SetEditing(false);
      }
    }

    // Textbox Event Handlers **********************************

    /// <summary>
    /// Handles Esc and Enter key presses for the textbox
    /// </summary>
    void OnEditKeyDown(object sender, KeyEventArgs args)
    {
      if (args.Key == Key.Return)
      {
        CommitEdit();
        args.Handled = true;
      }
      else if (args.Key == Key.Escape)
      {
        CancelEdit();
        args.Handled = true;
      }
    }

    /// <summary>
    /// Removes edit and name textboxes when lost focus
    /// </summary>
    void OnEditLostFocus(object sender, RoutedEventArgs args)
    {
      // If validation rejects the name, losing focus abandons the edit instead of staying in edit
      // mode.
      if (!CommitEdit())
        CancelEdit();
    }

    /// <summary>
    /// Handles btnOptions Click
    /// </summary>
    void OnOptionsClick(object sender, RoutedEventArgs args)
    {
      RaiseActivated();
    }

    // Get/Sets ***************************

    /// <summary>
    /// Current Text for this part of navigation
    /// </summary>
    public string GetTitle()
    {
      return titleText.Text;
    }

    /// <summary>
    /// Sets the current text for this part of navigation.
    /// </summary>
    public void SetTitle(string value)
    {
      titleText.Text = value;
    }

    /// <summary>
    /// Returns or sets whether or not this item is selected
    /// </summary>
    public bool IsSelected
    {
      get { return selected; }
      set
      {
        selected = value;
        UpdateBackground();

        // Deselecting ends any edit in progress, committing if validation allows and otherwise
        // discarding it.
        if (selected == false)
        {
          // Because CommitEdit raises Validating, a deselection can run the rename handlers.
          if (!CommitEdit())
            CancelEdit();

          if (detailsEnabled)
            detailsBox.CloseMenu();
        }
      }
    }

    /// <summary>
    /// Returns whether or not the mouse is over this item
    /// </summary>
    public bool IsMarked()
    {
      return mouseOver;
    }

    /// <summary>
    /// Sets whether or not the mouse is over this item
    /// </summary>
    public void SetMarked(bool value)
    {
      mouseOver = value;
      UpdateBackground();
    }

    /// <summary>
    /// Returns true if the control is hiding its editing UI element
    /// </summary>
    public bool IsPinned()
    {
      return collapsed;
    }

    /// <summary>
    /// Sets whether or not the control is hiding its editing UI element
    /// </summary>
    public void SetPinned(bool value)
    {
      collapsed = value;
      // The tooltip is set to the same image name strings loaded on the next line.
      optionsButton.ToolTip = collapsed ? "02 Common.Navigation.MoreOptions.gif" : "02 Common.Navigation.HideOptions.gif";
      optionsButton.Image = collapsed ? AppContext.LoadImage("02 Common.Navigation.MoreOptions.gif") : AppContext.LoadImage("02 Common.Navigation.HideOptions.gif");
      // Pinning hides the details box through UpdateDetailsVisibility.
      UpdateDetailsVisibility();
    }

    /// <summary>
    /// Returns if the horizontal caret is visible
    /// </summary>
    public bool IsIconVisible()
    {
      return upArrowImage.Visibility == Visibility.Visible;
    }

    /// <summary>
    /// True to show the horizontal caret/arrow
    /// </summary>
    public void SetIconVisible(bool value)
    {
      WpfUtil.SetVisibility(value, upArrowImage);
    }

    /// <summary>
    /// True means the detail box is shown and managed by this item
    /// </summary>
    public bool DockOverflow
    {
      get { return detailsEnabled; }
      set
      {
        detailsEnabled = value;
        // Turning this off hides the details box and stops resizing and pinning from changing its
        // visibility.
        WpfUtil.SetVisibility(detailsEnabled, detailsBox);
      }
    }

    /// <summary>
    /// Used to get the current item of the detail box
    /// </summary>
    public FileDataGrid GetMenuItem()
    {
      return detailsBox.GetMenuItem();
    }

    /// <summary>
    /// Used to set the current item of the detail box
    /// </summary>
    public void SetMenuItem(FileDataGrid value)
    {
      detailsBox.SetMenuItem(value);
    }

    /// <summary>
    /// Adds a handler called before a rename is accepted.
    /// </summary>
    public void AddValidatingHandler(RenamingHandler handler)
    {
      validating += handler;
    }

    /// <summary>
    /// Removes a handler called before a rename is accepted.
    /// </summary>
    public void RemoveValidatingHandler(RenamingHandler handler)
    {
      validating -= handler;
    }

    /// <summary>
    /// Adds a handler called when edit is finished.
    /// </summary>
    public void AddCommittedHandler(EventHandler handler)
    {
      committed += handler;
    }

    /// <summary>
    /// Removes a handler called when edit is finished.
    /// </summary>
    public void RemoveCommittedHandler(EventHandler handler)
    {
      committed -= handler;
    }

    /// <summary>
    /// Adds a handler called when the item is opened.
    /// </summary>
    public void AddActivatedHandler(EventHandler handler)
    {
      activated += handler;
    }

    /// <summary>
    /// Removes a handler called when the item is opened.
    /// </summary>
    public void RemoveActivatedHandler(EventHandler handler)
    {
      activated -= handler;
    }

    /// <summary>
    /// Event to hook when the user clicks the menu button of the detail box.
    /// </summary>
    public event EventHandler MenuClicked
    {
      add { menuClicked += value; }
      remove { menuClicked -= value; }
    }

    /// <summary>
    /// Invokes the validating handlers
    /// </summary>
    void RaiseValidating(SaveRequestedEventArgs e)
    {
      // Delegates are invoked only when at least one handler is attached, avoiding a null call.
      if (validating != null)
        validating(this, e);
    }

    /// <summary>
    /// Invokes the committed handlers
    /// </summary>
    void RaiseCommitted()
    {
      if (committed != null)
        committed(this, EventArgs.Empty);
    }

    /// <summary>
    /// Invokes the activated handlers
    /// </summary>
    void RaiseActivated()
    {
      if (activated != null)
        activated(this, EventArgs.Empty);
    }

    /// <summary>
    /// Invokes the MenuClicked event
    /// </summary>
    void RaiseMenuClicked()
    {
      if (menuClicked != null)
        menuClicked(this, EventArgs.Empty);
    }

    // Members ***************************************************************

    // UI Elements
    DockPanel mainPanel;
    bool selected,
      mouseOver,
      collapsed;

    Image upArrowImage;
    TextBlock titleText;
    ImageButton optionsButton;
    TextBox editNameBox;
    NavigateDetailsBox detailsBox;
    /// <summary>
    /// Starts true, so a new item manages and shows its details box until DockOverflow is set
    /// otherwise.
    /// </summary>
    bool detailsEnabled = true;
    bool editing;

    // styles for different selection modes
    Brush selectedBrush,
      notSelectedBrush;
    Brush mouseOverBrush;
    Brush textBrush;
    Brush inverseTextBrush;

    // Handlers called when the user wants to rename the current navigate entry
    RenamingHandler validating;

    // Handlers called when a rename has been accepted
    EventHandler committed;

    // Handlers called when the user opens the item
    EventHandler activated;

    // Handlers called when the user clicks the menu button
    EventHandler menuClicked;
  }
}
