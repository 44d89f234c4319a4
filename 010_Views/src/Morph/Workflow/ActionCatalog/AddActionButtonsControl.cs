using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;
using Views;
using Table = Morph.CSContracts.Table;

namespace Morph.Workflow.ActionCatalog
{
  /// <summary>
  /// Panel contains button for every action supported
  /// </summary>
  internal partial class AddActionButtonsControl : UserControl
  {
    #region SCALAR DATA

    private readonly StackPanel _nonExtendedActionsPanel;
    private StackPanel _extendedActionsPanel;
    private readonly StackPanel _stackPanelContainer;
    private readonly ScrollHost _scrollViewer;
    private readonly WorkAreaControl _workArea;
    private readonly ContextMenu _menu;
    private readonly MenuItem _mnuUse, _mnuHelp, _mnuAddToFavorites, _mnuRemoveFromFavorites, _mnuHide;
    private Grid _gridHelpMeChoose;

    private ResizeGuideAdorner _insertionAdorner;
    private bool _dragInProgress;
    private CheckBox _chkExtendedSearch;
    private bool _showDescriptions = true;
    #endregion

    #region CONSTRUCTOR

    public AddActionButtonsControl()
    {
      // The work area is read once here, so this control stays bound to the work area that exists
      // at construction.
      _workArea = Global.WorkArea;

      _stackPanelContainer = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(5, 0, 5, 0), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
      _scrollViewer = ControlFactory.CreateContentScroller(_stackPanelContainer, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);

      _scrollViewer.EnableDragScrolling();

      _nonExtendedActionsPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(5, 0, 5, 0), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
      _stackPanelContainer.Children.Add(_nonExtendedActionsPanel);

      _menu = new ContextMenu();
      _mnuUse = ControlFactory.CreateMenuItem(Localizer.Localize("Use"), mnuUse_Click, null, null, null);
      _menu.Items.Add(_mnuUse);
      _mnuHelp = ControlFactory.CreateMenuItem(Localizer.Localize("Help"), mnuHelp_Click, null, null, null);
      _menu.Items.Add(_mnuHelp);
      _mnuAddToFavorites = ControlFactory.CreateMenuItem(Localizer.Localize("Add to Favourites"), mnuAddToFavorites_Click, null, null, null);
      _menu.Items.Add(_mnuAddToFavorites);
      _mnuRemoveFromFavorites = ControlFactory.CreateMenuItem(Localizer.Localize("Remove from Favourites"), mnuRemoveFromFavorites_Click, null, null, null);
      _menu.Items.Add(_mnuRemoveFromFavorites);
      _mnuHide = ControlFactory.CreateMenuItem(Localizer.Localize("Hide"), mnuHide_Click, null, null, null);
      _menu.Items.Add(_mnuHide);

      this.Content = _scrollViewer;
    }
    #endregion

    #region CREATE CATALOG

    /// <summary>
    /// Adds checkbox with text "Extended Search"
    /// </summary>
    public void AddExtendedSearchBlock()
    {
      // The initial state comes from configuration. The handlers are attached afterwards, so
      // setting that initial state raises no event.
      _chkExtendedSearch = ControlFactory.CreateCheckBox(Localizer.Localize("Extended Search"),
        Global.Configuration.UseExtendedSearch,
        new Thickness(0, 10, 10, 10),
        null,
        HorizontalAlignment.Left,
        VerticalAlignment.Center,
        null,
        null);
      _chkExtendedSearch.Checked += chkExtendedSearch_Checked;
      _chkExtendedSearch.Unchecked += chkExtendedSearch_Unchecked;
      // The checkbox and the extended panel go below the main panel. A second call would add
      // another pair and replace both fields.
      _stackPanelContainer.Children.Add(_chkExtendedSearch);
      _extendedActionsPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(5, 0, 5, 0), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
      _stackPanelContainer.Children.Add(_extendedActionsPanel);
    }

    /// <summary>
    /// Adds the help me choose.
    /// </summary>
    public void AddHelpMeChoose()
    {
      _gridHelpMeChoose = new Grid { Margin = new Thickness(0, 5, 0, 5) };
      WpfUtil.AddGridRows(_gridHelpMeChoose, GridLength.Auto, GridLength.Auto);
      WpfUtil.AddGridColumns(_gridHelpMeChoose, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));

      WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(Localizer.Localize("Couldn't find the action to use?"), new Thickness(0, 5, 0, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null), _gridHelpMeChoose, 0, 0, 3, 1);
      var btnHelpMeChoose = ControlFactory.CreateImageTextButton("Help me choose", ResourceLoader.GetImage("HelpMeChoose"), null, 36, 24, 24, new Thickness(0), new Thickness(5, 0, 5, 0), HorizontalAlignment.Left, VerticalAlignment.Center, "CommandBarImageButtonStyle", Orientation.Horizontal, null, btnHelpMeChoose_Click);
      var btnAskCommunity = ControlFactory.CreateImageTextButton("Ask the community", ResourceLoader.GetImage("AskCommunity"), null, 36, 24, 24, new Thickness(10, 0, 0, 0), new Thickness(5, 0, 5, 0), HorizontalAlignment.Left, VerticalAlignment.Center, "CommandBarImageButtonStyle", Orientation.Horizontal, null, btnAskCommunity_Click);
      WpfUtil.AddToGrid(btnHelpMeChoose, _gridHelpMeChoose, 0, 1, 1, 1);
      WpfUtil.AddToGrid(btnAskCommunity, _gridHelpMeChoose, 1, 1, 1, 1);

      _stackPanelContainer.Children.Add(_gridHelpMeChoose);
    }

    private void btnHelpMeChoose_Click(object sender, RoutedEventArgs e)
    {
      CapabilitiesDialog.ShowCapabilitiesDialog(Window.GetWindow(this));
    }

    private void btnAskCommunity_Click(object sender, RoutedEventArgs e)
    {
      Global.OpenCommunity();
    }

    /// <summary>
    /// Adds the no matching actions message.
    /// </summary>
    public void AddNoMatchingActionsMessage()
    {
      var text = ControlFactory.CreateTextBlock(Localizer.Localize("No Actions Found"),
        new Thickness(10),
        HorizontalAlignment.Stretch,
        VerticalAlignment.Center,
        false,
        false,
        true,
        null,
        null);
      text.FontSize = 15;
      _nonExtendedActionsPanel.Children.Add(text);
    }

    public void ClearExtendedSearch()
    {
      _extendedActionsPanel?.Children.Clear();
    }

    /// <summary>Shows the extended search.</summary>
    /// <param name="useExtendedSearch">if set to <c>true</c> [use extended search].</param>
    public void ShowExtendedSearch(bool useExtendedSearch)
    {
      // Does nothing until AddExtendedSearchBlock has run.
      if (_chkExtendedSearch == null || _extendedActionsPanel == null) return;
      _extendedActionsPanel.Visibility = useExtendedSearch ? Visibility.Visible : Visibility.Collapsed;
    }
    #endregion

    #region EVENT HANDLERS

    /// <summary>
    /// Cancelling here sets IsChecked back to false, which raises Unchecked, so subscribers still
    /// get SearchOptionsChanged(false) even though no true was ever sent.
    /// </summary>
    private void chkExtendedSearch_Checked(object sender, RoutedEventArgs e)
    {
      var ce = new CancelEventArgs();
      this.OnEnablingExtendedSearch(ce);
      if (ce.Cancel)
      {
        _chkExtendedSearch.IsChecked = false;
        return;
      }
      OnSearchOptionsChanged(true);
    }

    private void chkExtendedSearch_Unchecked(object sender, RoutedEventArgs e)
    {
      OnSearchOptionsChanged(false);
    }

    /// <summary>
    /// Moves the focus to the next action button whose name starts with the pressed letter.
    /// </summary>
    /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Key.A to Key.Z format as the single letters "A" to "Z", which are matched against the
      // start of each display name, ignoring case. Repeated presses cycle through the matches and
      // wrap around. For example, with "Add", "Append" and "Sort" and "Append" focused, pressing A
      // moves to "Add".
      if (e.Key >= Key.A && e.Key <= Key.Z)
      {
        var letter = e.Key.ToString();
        var buttons = _nonExtendedActionsPanel.Children.OfType<Button>().Where(b => ((ActionInfo)b.Tag).DisplayName.StartsWith(letter, StringComparison.InvariantCultureIgnoreCase)).ToList();
        if (buttons.Count > 0)
        {
          var focusedButton = GetFocusedActionButton();
          // When focus is on no tile, or on a tile starting with another letter, the first match
          // gets focus.
          if (focusedButton != null && buttons.Contains(focusedButton))
          {
            var index = buttons.IndexOf(focusedButton);
            if (index == (buttons.Count - 1))
            {
              buttons[0].Focus();
            }
            else
            {
              buttons[index + 1].Focus();
            }
          }
          else
          {
            buttons[0].Focus();
          }
        }
      }
      base.OnKeyDown(e);
    }

    #region Add Action Buttons Click Handlers

    /// <summary>
    /// Prepares the context menu for the given action button.
    /// </summary>
    /// <param name="btn">The action button the menu is opened for.</param>
    private void HandleContextMenuOpening(ActionTile btn)
    {
      var mapping = (ActionInfo)btn.Tag;

      var isFavorite = IsFavoriteAction(mapping.GetTypeName());

      WpfUtil.SetVisibility(!isFavorite, _mnuAddToFavorites);
      WpfUtil.SetVisibility(isFavorite, _mnuRemoveFromFavorites);

      _menu.Tag = btn;
      // Both favourite items get the same type name, so either tag can be read back when the menu
      // item is clicked.
      _mnuAddToFavorites.Tag = mapping.GetTypeName();
      _mnuRemoveFromFavorites.Tag = mapping.GetTypeName();
    }

    /// <summary>
    /// Handles the Click event of the btnAdd control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      var mapping = (ActionInfo)((ActionTile)sender).Tag;
      AddActionWithTutorial(mapping);
    }

    private void btnAdd_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      HandleContextMenuOpening((ActionTile)sender);
    }

    private void btnAdd_MenuButtonClick(object sender, EventArgs e)
    {
      HandleContextMenuOpening((ActionTile)sender);
    }

    /// <summary>
    /// Handles the Click event of the mnuAddToFavorites control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuAddToFavorites_Click(object sender, RoutedEventArgs e)
    {
      var btn = (ActionTile)_menu.Tag;
      this.AddToFavorites((string)_mnuAddToFavorites.Tag);
      btn.SetDisabledImageVisible(true);
    }

    /// <summary>
    /// Handles the Click event of the mnuRemoveFromFavorites control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuRemoveFromFavorites_Click(object sender, RoutedEventArgs e)
    {
      var btn = (ActionTile)_menu.Tag;
      // Reads the add item's tag, which holds the same type name as the remove item's tag.
      this.RemoveFromFavorites((string)_mnuAddToFavorites.Tag);
      btn.SetDisabledImageVisible(false);
    }

    /// <summary>
    /// Handles the Click event of the mnuUse control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuUse_Click(object sender, RoutedEventArgs e)
    {
      var mapping = (ActionInfo)((ActionTile)_menu.Tag).Tag;
      this.AddAction(mapping);
    }

    /// <summary>
    /// Handles the Click event of the mnuHelp control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuHelp_Click(object sender, RoutedEventArgs e)
    {
      var btn = (ActionTile)_menu.Tag;
      var mapping = (ActionInfo)btn.Tag;
      Global.OpenActionHelp(mapping.GetCategory());
    }

    /// <summary>
    /// Handles the Click event of the mnuHide control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuHide_Click(object sender, RoutedEventArgs e)
    {
      var borderButton = (ActionTile)_menu.Tag;
      var mapping = (ActionInfo)borderButton.Tag;
      // An already hidden type is left alone, so the event is not raised a second time. The tile
      // is removed only from the main panel.
      if (IsHiddenAction(mapping.GetTypeName())) return;

      Global.Configuration.ActionCatalog.AddHiddenTypeName(mapping.GetTypeName());
      _nonExtendedActionsPanel.Children.Remove(borderButton);
      this.OnItemStateChanged(mapping.GetTypeName(), ActionItemState.Hidden);
    }
    #endregion

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Focus on the first action button
    /// Return true if succeeded, otherwise false
    /// </summary>
    public bool FocusFirstActionButton()
    {
      // Headers and message text are skipped; returns false when the main panel holds no button.
      var button = _nonExtendedActionsPanel.Children.OfType<Button>().FirstOrDefault();
      if (button != null)
      {
        button.Focus();
        return true;
      }
      return false;
    }

    private Button GetFocusedActionButton()
    {
      // Only a focused Button whose Tag is an ActionInfo counts, so headers and other controls are
      // ignored.
      var button = Keyboard.FocusedElement as Button;
      if (button == null || !(button.Tag is ActionInfo)) return null;
      return button;
    }

    /// <summary>
    /// Clears action buttons
    /// </summary>
    public void Clear()
    {
      // Scrolls to the top before clearing, so the rebuilt list starts at its first entry.
      _scrollViewer.ScrollToHome();
      _nonExtendedActionsPanel.Children.Clear();
      _extendedActionsPanel?.Children.Clear();
    }

    /// <summary>
    /// Adds action button.
    /// </summary>
    /// <param name="mapping">The mapping.</param>
    public void AddActionButton(ActionInfo mapping)
    {
      AddActionButton(mapping, null);
    }

    public void AddActionButton(ActionInfo mapping, ActionButtonDescriptor? descriptor)
    {
      AddActionButton(mapping, descriptor, false);
    }

    public void AddExtendedActionButton(ActionInfo mapping, ActionButtonDescriptor? descriptor)
    {
      AddActionButton(mapping, descriptor, true);
    }

    /// <summary>
    /// A null mapping or a hidden type adds nothing. An extended tile is only added after
    /// AddExtendedSearchBlock has created its panel; before that the tile is dropped.
    /// </summary>
    private void AddActionButton(ActionInfo mapping, ActionButtonDescriptor? descriptor, bool isExtended)
    {
      if (mapping == null || IsHiddenAction(mapping.GetTypeName())) return;

      var actionWrapper = new ActionTile
      {
        Title = mapping.DisplayName,
        Description = mapping.MiniHelp,
        Image = mapping.Image,
      };
      actionWrapper.SetHelpTopic(mapping.GetCategory());
      actionWrapper.Margin = new Thickness(0, 3, 0, 0);
      actionWrapper.Padding = new Thickness(3);
      actionWrapper.Tag = mapping;
      actionWrapper.HorizontalAlignment = HorizontalAlignment.Stretch;
      // All tiles share one menu. HandleContextMenuOpening stores the tile that opened it in
      // _menu.Tag, and every menu handler reads the tile from there.
      actionWrapper.ContextMenu = _menu;
      actionWrapper.SetDescriptionVisible(_showDescriptions);
      // The hover image appears only for pinned actions in the free version.
      actionWrapper.SetHoverImageVisible(Morph.Licensing.LicenseManager.LicenseInfo.IsFreeVersion() && mapping.GetIsPinned());
      // This image marks favourites; the favourite menu handlers switch it on and off.
      actionWrapper.SetDisabledImageVisible(IsFavoriteAction(mapping.GetTypeName()));

      // With a null descriptor no case matches and no status is set. Custom and Minimum both show
      // the size as formatted text, for example 120 gives "120" and 1.5 gives "1.5" (the decimal
      // separator follows the current culture). Default shows "Auto".
      switch (descriptor?.GetMode())
      {
        case ActionButtonDescriptor.DescriptionMode.Default:
          actionWrapper.SetStatus("Auto");
          break;

        case ActionButtonDescriptor.DescriptionMode.Custom:
          actionWrapper.SetStatus($"{descriptor?.GetSize()}");
          break;

        case ActionButtonDescriptor.DescriptionMode.Minimum:
          actionWrapper.SetStatus($"{descriptor?.GetSize()}");
          break;
      }

      actionWrapper.Click += btnAdd_Click;
      actionWrapper.ContextMenuOpening += btnAdd_ContextMenuOpening;
      // Both right-click and the tile's menu button pass through HandleContextMenuOpening, so
      // _menu.Tag is set whichever way the menu opens.
      actionWrapper.SubscribeMenuRequested(btnAdd_MenuButtonClick);
      actionWrapper.AddDragMoved(btnAdd_BigMouseMove);
      actionWrapper.DragEnter += btnAdd_DragEnter;
      actionWrapper.DragLeave += btnAdd_DragLeave;
      actionWrapper.DragOver += btnAdd_DragOver;
      actionWrapper.Drop += btnAdd_Drop;

      if (!isExtended)
      {
        _nonExtendedActionsPanel.Children.Add(actionWrapper);
        return;
      }
      _extendedActionsPanel?.Children.Add(actionWrapper);
    }

    /// <summary>
    /// Adds the category header.
    /// </summary>
    /// <param name="categoryName">Name of the category.</param>
    public void AddCategoryHeader(string categoryName)
    {
      var name = ControlFactory.CreateTextBlock(categoryName,
        new Thickness(0, 10, 10, 5),
        HorizontalAlignment.Stretch,
        VerticalAlignment.Center,
        false,
        false,
        true,
        null,
        null);
      _nonExtendedActionsPanel.Children.Add(name);
    }

    /// <summary>
    /// Adds the control.
    /// </summary>
    /// <param name="ctl">The control.</param>
    public void AddControl(FrameworkElement ctl)
    {
      _nonExtendedActionsPanel.Children.Add(ctl);
    }

    /// <summary>
    /// Adds to favorites.
    /// </summary>
    /// <param name="typeName">Name of the type.</param>
    private void AddToFavorites(string typeName)
    {
      // Skips tiles that are already favourites, so ItemStateChanged fires only on a real change.
      // RemoveFromFavorites uses the same rule in reverse.
      if (IsFavoriteAction(typeName)) return;

      Global.Configuration.ActionCatalog.AddFavoriteTypeName(typeName);
      OnItemStateChanged(typeName, ActionItemState.Favorite);
    }

    /// <summary>
    /// Removes from favorites.
    /// </summary>
    /// <param name="typeName">Name of the type.</param>
    private void RemoveFromFavorites(string typeName)
    {
      if (!IsFavoriteAction(typeName)) return;

      Global.Configuration.ActionCatalog.RemoveFavoriteTypeName(typeName);
      OnItemStateChanged(typeName, ActionItemState.Normal);
    }
    #endregion

    #region PROPERTIES

    /// <summary>A value whether or not the action buttons control has action buttons.</summary>
    public bool HasActionButtons => ActionButtons.Count > 0;

    /// <summary>Gets the action buttons.</summary>
    /// <value>The action buttons.</value>
    public List<ActionTile> ActionButtons => _nonExtendedActionsPanel.Children.OfType<ActionTile>().ToList();

    public List<ActionInfo> ActionMappings => ActionButtons.Select(b => (ActionInfo)b.Tag).ToList();

    public static bool IsFavoriteAction(string typeName) => Global.Configuration.ActionCatalog.IsFavoriteType(typeName);

    public static bool IsHiddenAction(string typeName) => Global.Configuration.ActionCatalog.IsHiddenType(typeName);

    #endregion

    #region PRIVATE METHODS

    private void AddActionWithTutorial(ActionInfo mapping)
    {
      AddAction(mapping);
      // The tip is offered only after the action has been added, and only for these two action
      // types.
      if (mapping.GetItemType() == typeof(ExpressionFilterAction) || mapping.GetItemType() == typeof(AddColumnsAction))
      {
        QuickTutorialManager.TryShowTip(ActionItem.NEXT_STEPS, null);
      }
    }

    /// <summary>
    /// Creating the action needs a public parameterless constructor on the mapped type. In analysis
    /// mode the action always goes to the selected table, and no dialog is shown.
    /// </summary>
    private void AddAction(ActionInfo mapping)
    {
      ExpandSideBarFlyout.Hide();

      var action = (ActionBase)Activator.CreateInstance(mapping.GetItemType());
      action.AutoStatus = ActionRegistry.IsInSpecialGroup(mapping);

      if (_workArea.AnalysisMode)
      {
        _workArea.AddActionToTable(_workArea.SelectedTableControl, action);
        return;
      }

      AddAction(action, _workArea, Window.GetWindow(this));
    }

    /// <summary>
    /// Picks the target table in this order: the selected table, then the only table of a selected
    /// group, then a table chosen in a dialog. Returns false only when that dialog is cancelled,
    /// and in that case nothing is added. A start action never goes into an existing table, even
    /// when a table is selected.
    /// </summary>
    public static bool AddAction(ActionBase action, WorkAreaControl workArea, Window owner)
    {
      var isStartAction = ContractsUtil.IsStartAction(action);
      #region establish table to add action
      var tableControl = default(WorkspaceTableControl);
      if (workArea.SelectedTable != null)
      {
        //first see if a table is selected, if so add action to it
        tableControl = workArea.SelectedTableControl;
      }
      else if (workArea.SelectedGroup != null && workArea.SelectedGroup.Tables.Count == 1 && !isStartAction)
      {
        //if we have a selected group with only one table in it, we can use that table
        tableControl = workArea.SelectedWorkspace.WorkspaceTableControls[0];
      }
      if (!isStartAction && tableControl == null && !CollectionUtil.IsListNullOrEmpty(workArea.Module.Tables))
      {
        //otherwise open a dialog showing all tables
        var selectedTable = default(Table);
        var selectedGroupName = workArea.SelectedGroup != null ? workArea.SelectedGroup.Name : string.Empty;
        if (!AddActionDialog.ShowDialog(workArea.Module.Tables, ref selectedTable, workArea.Module.Groups, selectedGroupName, owner))
        {
          return false;
        }
        if (selectedTable != null)
        {
          tableControl = workArea.FindTableControlByTable(selectedTable);
        }
      }
      #endregion

      //if no tables were defined, or we have a start action, we always create a new table
      if (isStartAction || tableControl == null)
      {
        workArea.AddTableToSelectedWorkspace(new List<ActionBase> { action }, null);
      }
      else
      {
        workArea.AddActionToTable(tableControl, action);
      }

      return true;
    }

    /// <summary>
    /// Gets or sets a value whether or not to show the description of the action in the catalog
    /// </summary>
    /// <value><c>true</c> if show description; otherwise, <c>false</c>.</value>
    public bool ShowDescriptions
    {
      get { return _showDescriptions; }
      set
      {
        _showDescriptions = value;
        foreach (var actionBtn in _nonExtendedActionsPanel.Children.OfType<ActionTile>())
        {
          actionBtn.SetDescriptionVisible(_showDescriptions);
          // The tooltip shows the mini help only when the description text is hidden, so it is
          // never shown twice.
          actionBtn.ToolTip = actionBtn.GetDescriptionVisible() ? null : ((ActionInfo)actionBtn.Tag).MiniHelp;
        }
      }
    }

    public bool AllowInternalDragDrop { get; set; }

    protected override void OnDragEnter(System.Windows.DragEventArgs e)
    {
      // The drag-enter style is applied only while internal drag-drop is switched on.
      if (AllowInternalDragDrop) _scrollViewer.BeginAutoScroll();
      base.OnDragEnter(e);
    }

    protected override void OnDragLeave(System.Windows.DragEventArgs e)
    {
      if (AllowInternalDragDrop) _scrollViewer.EndAutoScroll();
      base.OnDragLeave(e);
    }

    protected override void OnPreviewDragOver(DragEventArgs e)
    {
      if (AllowInternalDragDrop)
      {
        // Returning before the base call leaves foreign drags out of the base handling while
        // internal drag-drop is on.
        if (!e.Data.GetDataPresent(typeof(ActionInfo))) return;

        _scrollViewer.UpdateAutoScroll(e);
      }

      base.OnPreviewDragOver(e);
    }

    /// <summary>
    /// DoDragDrop blocks until the drop finishes or is cancelled, so the cursor reset and hiding
    /// the drop zones below run only after the drag is over. A fresh action instance is built for
    /// every drag.
    /// </summary>
    private void btnAdd_BigMouseMove(object sender, MouseEventArgs e)
    {
      ExpandSideBarFlyout.Hide();

      var borderButton = (ActionTile)sender;
      var mapping = (ActionInfo)borderButton.Tag;

      var action = (ActionBase)Activator.CreateInstance(mapping.GetItemType());
      action.AutoStatus = ActionRegistry.IsInSpecialGroup(mapping);

      _workArea.SelectedWorkspace.ShowActionDropZones(false);

      var data = new DataObject(typeof(List<ActionBase>), new List<ActionBase> { action });

      // OnPreviewDragOver checks for this format, so without it a drag started here never scrolls
      // the panel.
      if (AllowInternalDragDrop) data.SetData(typeof(ActionInfo), mapping);

      DragDrop.DoDragDrop(borderButton, data, DragDropEffects.Copy);

      borderButton.ResetCursor();
      _workArea.SelectedWorkspace.HideActionDropZones();
    }

    private void btnAdd_DragEnter(object sender, DragEventArgs e)
    {
      if (!AllowInternalDragDrop) return;

      _dragInProgress = true;
    }

    private void btnAdd_DragLeave(object sender, DragEventArgs e)
    {
      if (!AllowInternalDragDrop) return;

      _scrollViewer.EndAutoScroll();

      if (e.Data.GetDataPresent(typeof(ActionInfo)))
      {
        var borderButton = (ActionTile)sender;
        _dragInProgress = false;
        // The flag was cleared just above and the removal is deferred through the dispatcher. If
        // the pointer moves straight onto a neighbouring tile, that tile's DragEnter sets the flag
        // back to true before this callback runs, so the insertion marker stays instead of
        // flickering off and on.
        borderButton.Dispatcher.BeginInvoke(new Action(() =>
        {
          if (!_dragInProgress)
          {
            RemoveInsertionAdorner();
          }
        }));
        e.Handled = true;
      }
    }

    /// <summary>
    /// An internal drag (a tile of this panel, ActionInfo data) over a tile shows the insertion marker before or
    /// after it, by the half of the tile the pointer is in.
    /// </summary>
    private void btnAdd_DragOver(object sender, DragEventArgs e)
    {
      if (!AllowInternalDragDrop || !e.Data.GetDataPresent(typeof(ActionInfo))) return;

      var borderButton = (ActionTile)sender;
      bool afterItem = e.GetPosition(borderButton).Y > borderButton.ActualHeight / 2;
      RemoveInsertionAdorner();
      AddInsertionAdorner(borderButton, afterItem);
      e.Effects = DragDropEffects.Move;
      e.Handled = true;
    }

    /// <summary>
    /// An internal drop on a tile moves the dragged tile before or after it (the side the marker showed).
    /// </summary>
    private void btnAdd_Drop(object sender, DragEventArgs e)
    {
      if (!AllowInternalDragDrop || !e.Data.GetDataPresent(typeof(ActionInfo))) return;

      _dragInProgress = false;
      RemoveInsertionAdorner();
      _scrollViewer.EndAutoScroll();

      var target = (ActionTile)sender;
      var mapping = (ActionInfo)e.Data.GetData(typeof(ActionInfo));
      var dragged = ActionButtons.FirstOrDefault(b => b.Tag == mapping);
      if (dragged != null && dragged != target)
      {
        bool afterItem = e.GetPosition(target).Y > target.ActualHeight / 2;
        int oldIndex = ActionButtons.IndexOf(dragged);
        int newIndex = ActionButtons.IndexOf(target) + (afterItem ? 1 : 0);
        // Taking the dragged tile out shifts the tiles after it one place up.
        if (oldIndex < newIndex) newIndex--;
        Move(dragged, newIndex);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Returns false without changing anything when the tile is not among the main panel's tiles or
    /// newIndex is past the last tile.
    /// </summary>
    private bool Move(ActionTile btn, int newIndex)
    {
      var borders = ActionButtons;
      var oldIndex = borders.IndexOf(btn);
      if (oldIndex == -1 || newIndex > (borders.Count - 1)) return false;
      var targetIndex = _nonExtendedActionsPanel.Children.IndexOf(borders[newIndex]);
      _nonExtendedActionsPanel.Children.Remove(btn);
      _nonExtendedActionsPanel.Children.Insert(targetIndex, btn);
      HandleItemMoved((ActionInfo)btn.Tag, newIndex);
      return true;
    }

    public void AddInsertionAdorner(ActionTile btn, bool afterItem)
    {
      if (_insertionAdorner == null)
      {
        _insertionAdorner = new ResizeGuideAdorner(btn, afterItem, 0, afterItem ? 2 : -2, null);
        btn.BringIntoView();
        AdornerLayer.GetAdornerLayer(this).Add(_insertionAdorner);
      }
    }

    public void RemoveInsertionAdorner()
    {
      if (_insertionAdorner != null)
      {
        AdornerLayer.GetAdornerLayer(this).Remove(_insertionAdorner);
        _insertionAdorner = null;
      }
    }

    protected virtual void HandleItemMoved(ActionInfo mapping, int newIndex)
    {
    }
    #endregion

    #region EVENTS

    /// <summary>
    /// Occurs when the state of an action catalog item has changed.
    /// </summary>
    public event ObjectEventHandler<Tuple<string, ActionItemState>> ItemStateChanged;

    /// <summary>
    /// Occurs when extended search checkbox got checked.
    /// </summary>
    public event CancelEventHandler EnablingExtendedSearch;

    public event ObjectEventHandler<bool> SearchOptionsChanged;


    /// <summary>
    /// Raises the <see cref="ItemStateChanged"/> event.
    /// </summary>
    /// <param name="e">The event arguments holding the type name and the state.</param>
    protected void OnItemStateChanged(ObjectEventArgs<Tuple<string, ActionItemState>> e)
    {
      ItemStateChanged?.Invoke(this, e);
    }

    protected void OnItemStateChanged(string typeName, ActionItemState state)
    {
      OnItemStateChanged(new ObjectEventArgs<Tuple<string, ActionItemState>>(new Tuple<string, ActionItemState>(typeName, state)));
    }

    /// <summary>
    /// Raises the <see cref="EnablingExtendedSearch"/> event,
    /// occurs just before the extended search get enabled.
    /// </summary>
    /// <param name="ce">The ce.</param>
    protected virtual void OnEnablingExtendedSearch(CancelEventArgs ce)
    {
      EnablingExtendedSearch?.Invoke(this, ce);
    }

    protected virtual void OnSearchOptionsChanged(bool useExtendedSearch)
    {
      SearchOptionsChanged?.Invoke(this, new ObjectEventArgs<bool>(useExtendedSearch));
    }
    #endregion

    #region ActionButtonDescriptor

    /// <summary>
    /// The default value has mode Default and size 0.
    /// </summary>
    public struct ActionButtonDescriptor
    {
      public enum DescriptionMode
      {
        Default,
        Minimum,
        Custom,
        // The names the search results give their buttons: primary results at full size, secondary and
        // external ones sized by their score
        Primary = Default,
        Secondary = Custom,
        External = Minimum
      }

      private DescriptionMode _sizeOptions;

      public readonly DescriptionMode GetMode() => _sizeOptions;

      public void SetMode(DescriptionMode value) => _sizeOptions = value;

      private float _buttonWidth;

      public readonly float GetSize() => _buttonWidth;

      public void SetSize(float value) => _buttonWidth = value;
    }
    #endregion
  }
}
