/*
 * Runs a search for actions that match a set of search conditions, across the current module or
 * every module in the project, and lists the hits grouped by module. From those hits the user can
 * navigate to an action, enable or disable it (permanently or temporarily), or remove its
 * annotations. Quick mode takes its single condition from the selected quick-filter tab, while
 * advanced mode uses whatever conditions the user built in conditionBuilder. Both modes end in
 * Find, which rebuilds _results, fills the module list and then the item list. Commands are
 * registered on a ShortcutManager under resource-string names, and three handlers match those
 * names to decide availability, visibility and execution. Layout sizes and the two mode flags are
 * read from configuration during construction and written back when the window closes.
 */
namespace Morph.Workflow.FindActions
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.FindActions;
    using Morph.CSContracts.Util;
    using Morph.Engine;
    using Morph.Workflow.WorkArea;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.Wpf.Common.Utils.WpfUtil;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using Views;

    internal partial class FindActionsWindow : Window
    {
        private const string MsgNoConditions = "Please specify search conditions and click the Find Actions button to perform the search.";
        private const string MsgNoMatching = "No actions matching the specified search criteria have been found:\r\n{0}";

        public const string ModeCommandName = "Mode";
        public const string RecentCommandName = "Recent";
        public const string NegateCommandName = "Negate";
        public const string RemoveCommandName = "Remove";
        public const string RemoveAllCommandName = "RemoveAll";
        public const string FindCommandName = "Find";
        public const string InAllModulesCommandName = "InAllModules";
        public const string NavigateCommandName = "Navigate";
        public const string EnableCommandName = "Enable";
        public const string DisableCommandName = "Disable";
        public const string EnableTemporarilyCommandName = "Enable temporarily";
        public const string DisableTemporarilyCommandName = "Disable temporarily";
        public const string RemoveAnnotationCommandName = "RemoveAnnotation";
        public const string SelectAllCommandName = "SelectAll";
        public const string UnselectAllCommandName = "UnselectAll";

        /// <summary>
        /// Context-menu items located inside XAML resources by InitializeContextMenus. They must be
        /// assigned before InitializeCommands registers each of them together with its toolbar
        /// button.
        /// </summary>
        private MenuItem _mnuNegate;
        private MenuItem _mnuRemove;
        private MenuItem _mnuRemoveAll;

        /// <summary>
        /// Starting condition collection handed to conditionBuilder in the constructor; it is empty
        /// unless replaced before then.
        /// </summary>
        public ActionSearchConditionCollection Conditions { get; set; } = new ActionSearchConditionCollection();

        public ShortcutManager CommandManager = new ShortcutManager();

        /// <summary>
        /// Result sets from the last Find, holding only modules that produced at least one action.
        /// Find clears and refills this list, then assigns it as the module list's items source.
        /// </summary>
        private readonly List<ModuleActionSet> _results = new List<ModuleActionSet>();
        /// <summary>
        /// These hold the conditions-row height and the modules-column width while those areas are
        /// collapsed. Their values are restored when the areas reappear and saved to settings while
        /// they are hidden.
        /// </summary>
        private string _savedConditionsAreaHeight = string.Empty;
        private string _savedModulesAreaWidth = string.Empty;

        public FindActionsWindow(string columnName)
        {
            // Order matters here. The list columns must exist before ReadSettings applies saved
            // column widths, and the context-menu fields must be filled before InitializeCommands
            // registers them.
            InitializeComponent();
            InitializeListView();
            ReadSettings();
            conditionBuilder.SetConditions(Conditions);
            InitializeContextMenus();
            InitializeCommands();
            // Selecting the first quick filter here does not start a search, because
            // tsQuickFilters_SelectedIndexChanged ignores changes made before the window is
            // loaded.
            tsQuickFilters.SelectedIndex = 0;

            // A column name forces advanced mode with one column condition and searches at once.
            // Advanced mode without a column shows a prompt, because the builder starts out
            // holding only the initial Conditions. Quick mode searches with the current quick
            // filter.
            if (!string.IsNullOrEmpty(columnName))
            {
                AdvancedMode = true;
                conditionBuilder.AddCondition(new ActionSearchConditionCreatesUsesColumn(columnName));
                Find();
            }
            else if (AdvancedMode)
            {
                ShowMessage(ResourceStrings.ResolveString(548448628));
            }
            else
            {
                FindQuick();
            }

            // These run after the mode is settled, so the visible panels, row sizes and button
            // text all match the branch taken above.
            SetAvailabilityOfControls();
            SetLayout();
            SetSelectedButtonText();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Layout rounding is switched off only for resizable windows; for fixed-size windows
            // the XAML value is kept.
            if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                UseLayoutRounding = false;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Settings are saved before the base close logic runs, while the grid rows, columns
            // and list view still hold their final sizes.
            SaveSettings();
            base.OnClosed(e);
        }

        private void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps at least 200 pixels of height for the results. For example, a 600-pixel-tall
            // window caps the conditions row at 400, and a row currently 450 tall is snapped down
            // to 400.
            double maxConditionsHeight = e.NewSize.Height - 200d;
            rowConditions.MaxHeight = maxConditionsHeight;
            if (rowConditions.ActualHeight > maxConditionsHeight)
            {
                rowConditions.Height = new GridLength(maxConditionsHeight);
            }

            // The modules column may grow only as far as the window width minus the splitter, the
            // list's minimum width and the two margins. It is resized only once the window gets
            // narrower than the column, the splitter and the list's minimum width put together.
            double maxModulesWidth = e.NewSize.Width - colSplitterModules.ActualWidth - colList.MinWidth - bdrItems.Margin.Right - lstModules.Margin.Left;
            colModules.MaxWidth = maxModulesWidth;
            if (e.NewSize.Width < colModules.ActualWidth + colSplitterModules.ActualWidth + colList.MinWidth)
            {
                colModules.Width = new GridLength(maxModulesWidth);
            }
        }

        private void InitializeCommands()
        {
            // Each command is registered under its resolved name with the element or elements that
            // trigger it. Negate, Remove and RemoveAll pair a toolbar button with a context-menu
            // item, so both share one enabled state.
            CommandManager.Register(ResourceStrings.ResolveString(548611425), rsMode, null);
            CommandManager.Register(ResourceStrings.ResolveString(548448468), btnRecent, null);
            CommandManager.Register(ResourceStrings.ResolveString(548578015), new UIElement[] { btnNegate, _mnuNegate });
            CommandManager.Register(ResourceStrings.ResolveString(548612714), new UIElement[] { btnRemove, _mnuRemove });
            CommandManager.Register(ResourceStrings.ResolveString(548448455), new UIElement[] { btnRemoveAll, _mnuRemoveAll });
            CommandManager.Register(ResourceStrings.ResolveString(548655591), btnFind, null);
            CommandManager.Register(ResourceStrings.ResolveString(548583408), chkAllModules, null);
            CommandManager.Register(ResourceStrings.ResolveString(548448503), btnNavigate, null);
            CommandManager.Register(ResourceStrings.ResolveString(548612810), mnuEnable, null);
            CommandManager.Register(ResourceStrings.ResolveString(548612824), mnuDisable, null);
            CommandManager.Register(ResourceStrings.ResolveString(548448488), mnuEnableTemporarily, null);
            CommandManager.Register(ResourceStrings.ResolveString(548448399), mnuDisableTemporarily, null);
            CommandManager.Register(ResourceStrings.ResolveString(548448437), mnuRemoveAnnotation, null);
            CommandManager.Register(ResourceStrings.ResolveString(548573126), lnkSelectAll, null);
            CommandManager.Register(ResourceStrings.ResolveString(548573174), lnkUnselectAll, null);

            // The host element and the three handlers must be set before UpdateCommands, which
            // queries every registered command once so the initial states are correct.
            CommandManager.SetHostElement(this);
            CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
            CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));
            UpdateCommands();
        }

        public void UpdateCommands()
        {
            // Asks the manager to re-run the availability and visibility handlers for all
            // registered commands. It is called after any change to the mode, the selection or the
            // conditions.
            CommandManager.RequestAll();
        }

        /// <summary>
        /// Decides whether each command is enabled by comparing its name with the resolved resource
        /// strings. The condition-editing commands, Recent and Find need advanced mode. Any
        /// unmatched name is enabled.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            string commandName = e.GetMessage();

            // The mode switch is enabled in every state.
            if (commandName == ResourceStrings.ResolveString(548611425))
                e.SetIsHandled(true);
            else if (commandName == ResourceStrings.ResolveString(548448468))
                e.SetIsHandled(AdvancedMode && RecentSearchesManager.Instance.HasItems);
            else if (commandName == ResourceStrings.ResolveString(548578015))
                e.SetIsHandled(AdvancedMode && conditionBuilder.CanNegate);
            else if (commandName == ResourceStrings.ResolveString(548612714))
                e.SetIsHandled(AdvancedMode && conditionBuilder.CanRemove);
            else if (commandName == ResourceStrings.ResolveString(548448455))
                e.SetIsHandled(AdvancedMode && conditionBuilder.CanRemoveAll);
            else if (commandName == ResourceStrings.ResolveString(548655591))
                e.SetIsHandled(AdvancedMode && CanFind);
            else if (commandName == ResourceStrings.ResolveString(548583408))
                e.SetIsHandled(ProjectHasMultipleModules);
            else if (commandName == ResourceStrings.ResolveString(548448503))
                e.SetIsHandled(CanNavigate);
            else if (commandName == ResourceStrings.ResolveString(548612810))
                e.SetIsHandled(CanEnable);
            else if (commandName == ResourceStrings.ResolveString(548612824))
                e.SetIsHandled(CanDisable);
            else if (commandName == ResourceStrings.ResolveString(548448488))
                e.SetIsHandled(CanEnableTemporarily);
            else if (commandName == ResourceStrings.ResolveString(548448399))
                e.SetIsHandled(CanDisableTemporarily);
            else if (commandName == ResourceStrings.ResolveString(548448437))
                e.SetIsHandled(Global.WorkArea.CanRemoveAnnotations(SelectedActions));
            else
                e.SetIsHandled(true);
        }

        /// <summary>
        /// Only two commands can be hidden. Find is visible only in advanced mode, and the
        /// all-modules checkbox is visible only when the project has more than one module.
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            string commandName = e.GetMessage();

            if (commandName == ResourceStrings.ResolveString(548655591))
                e.SetProceed(AdvancedMode);
            else if (commandName == ResourceStrings.ResolveString(548583408))
                e.SetProceed(ProjectHasMultipleModules);
            else
                e.SetProceed(true);
        }

        /// <summary>
        /// Runs the command whose name matches. Both the Find command and the all-modules checkbox
        /// call Find, so changing the search scope refreshes the results straight away. Unmatched
        /// names do nothing.
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            string commandName = e.GetName();

            if (commandName == ResourceStrings.ResolveString(548611425))
                ChangeMode();
            else if (commandName == ResourceStrings.ResolveString(548448468))
                SelectRecentSearches();
            else if (commandName == ResourceStrings.ResolveString(548578015))
                conditionBuilder.Negate();
            else if (commandName == ResourceStrings.ResolveString(548612714))
                conditionBuilder.Remove();
            else if (commandName == ResourceStrings.ResolveString(548448455))
                conditionBuilder.RemoveAll();
            else if (commandName == ResourceStrings.ResolveString(548655591))
                Find();
            else if (commandName == ResourceStrings.ResolveString(548583408))
                Find();
            else if (commandName == ResourceStrings.ResolveString(548448503))
                Navigate();
            else if (commandName == ResourceStrings.ResolveString(548612810))
                EnableActions();
            else if (commandName == ResourceStrings.ResolveString(548612824))
                DisableActions();
            else if (commandName == ResourceStrings.ResolveString(548448488))
                EnableActionsTemporarily();
            else if (commandName == ResourceStrings.ResolveString(548448399))
                DisableActionsTemporarily();
            else if (commandName == ResourceStrings.ResolveString(548448437))
                RemoveAnnotation();
            else if (commandName == ResourceStrings.ResolveString(548573126))
                SelectAll();
            else if (commandName == ResourceStrings.ResolveString(548573174))
                UnselectAll();
        }

        private void InitializeContextMenus()
        {
            // The condition menu becomes the context menu of each individual condition, while the
            // builder menu becomes the context menu of the builder as a whole.
            ContextMenu conditionMenu = (ContextMenu)FindResource(ResourceStrings.ResolveString(548448350));
            conditionBuilder.ConditionContextMenu = conditionMenu;
            _mnuNegate = (MenuItem)LogicalTreeHelper.FindLogicalNode(conditionMenu, ResourceStrings.ResolveString(548448330));
            _mnuRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(conditionMenu, ResourceStrings.ResolveString(548496891));

            ContextMenu builderMenu = (ContextMenu)FindResource(ResourceStrings.ResolveString(548448378));
            conditionBuilder.ContextMenu = builderMenu;
            _mnuRemoveAll = (MenuItem)LogicalTreeHelper.FindLogicalNode(builderMenu, ResourceStrings.ResolveString(548504013));
        }

        private void cmnuCondition_Opened(object sender, RoutedEventArgs e)
        {
            // Command states are refreshed when a menu opens, so its items reflect the condition
            // selected at that moment.
            UpdateCommands();
        }

        private void cmnuConditionBuilder_Opened(object sender, RoutedEventArgs e)
        {
            UpdateCommands();
        }

        /// <summary>
        /// Shows either the advanced grid or the quick-filter strip, enables the splitter only in
        /// advanced mode, and enables the Selected button only when list rows are selected. It ends
        /// by refreshing all command states.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(AdvancedMode, new UIElement[] { gridAdvanced });
            WpfUtil.SetVisibility(!AdvancedMode, new UIElement[] { bdrQuickFilters });
            WpfUtil.EnableControls(AdvancedMode, new UIElement[] { splitterConditions });
            WpfUtil.EnableControls(!CollectionUtil.IsListNullOrEmpty(SelectedActions), new UIElement[] { btnSelected });
            UpdateCommands();
        }

        private void SetLayout()
        {
            // Before entering quick mode the current height is stored, then the row collapses to
            // Auto with no minimum. Advanced mode restores the stored height and enforces a
            // 100-pixel minimum. The splitter's zero height hides it in quick mode.
            if (!AdvancedMode)
            {
                _savedConditionsAreaHeight = ConditionsAreaHeight;
                rowConditions.Height = GridLength.Auto;
                rowConditions.MinHeight = 0d;
            }
            else
            {
                ConditionsAreaHeight = _savedConditionsAreaHeight;
                rowConditions.MinHeight = 100d;
            }
            splitterConditions.Height = AdvancedMode ? 5 : 0;
        }

        /// <summary>
        /// Without a column name the window is only shown. With one, the conditions are replaced by
        /// a single column condition and the search runs in advanced mode.
        /// </summary>
        public void ShowAndFind(string columnName)
        {
            Show();
            if (!string.IsNullOrEmpty(columnName))
            {
                // Previous conditions are discarded. The mode and layout are switched only when
                // the window is in quick mode, and they are applied before Find so the results
                // show in the advanced layout.
                conditionBuilder.Clear();
                conditionBuilder.AddCondition(new ActionSearchConditionCreatesUsesColumn(columnName));
                if (!AdvancedMode)
                {
                    AdvancedMode = true;
                    SetAvailabilityOfControls();
                    SetLayout();
                }
                Find();
            }
        }

        private void AddCondition(Type type)
        {
            // The condition is created through the base class factory from the type's simple name
            // rather than its full name.
            ActionSearchConditionBase condition = ActionSearchConditionBase.Create(type.Name);
            conditionBuilder.AddCondition(condition);
        }

        private void splitterConditions_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The new size is recorded after every drag, so it survives a collapse and is the
            // value written to settings.
            _savedConditionsAreaHeight = ConditionsAreaHeight;
        }

        private void splitterModules_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Same as above, for the modules column width after a drag.
            _savedModulesAreaWidth = ModulesAreaWidth;
        }

        private void ChangeMode()
        {
            // AdvancedMode reads rsMode, so it reflects whatever mode the control holds when the
            // command fires. Because FindQuick writes its filter into the builder, switching to
            // advanced mode starts from the quick filter's condition.
            SetAvailabilityOfControls();
            SetLayout();
            if (AdvancedMode)
            {
                Find();
                return;
            }
            FindQuick();
        }

        private void tsQuickFilters_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The IsLoaded check skips the change made in the constructor, so no search runs
            // before the window is shown.
            if (IsLoaded)
            {
                FindQuick();
            }
        }

        private void mnuAdd_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the FieldMapping that InitializeAddMenu attached to this item.
            FieldMapping conditionType = (FieldMapping)((MenuItem)sender).Tag;
            AddCondition(conditionType.GetSourceType());
        }

        private void conditionBuilder_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void conditionBuilder_ModelChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnAdd_MenuOpening(object sender, CancelEventArgs e)
        {
            // The add menu is rebuilt every time it opens, so its enabled items match the
            // conditions present at that moment.
            InitializeAddMenu(btnAdd.Menu.Items);
        }

        private void mnuAdd_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            InitializeAddMenu(menuItem.Items);
        }

        private void EnableActions()
        {
            // Each selected action is tested on its own, so a mixed selection changes only the
            // eligible actions. Find then re-runs to show the updated state; note that it also
            // adds the search to the recent list again.
            Global.WorkArea.DisableEnableActions(SelectedActions.Where(action => WorkAreaControl.CanEnableActions(new List<ActionBase> { action })).ToList(), ActionEnabledState.Enabled);
            Find();
        }

        private void DisableActions()
        {
            Global.WorkArea.DisableEnableActions(SelectedActions.Where(action => WorkAreaControl.CanDisableActions(new List<ActionBase> { action })).ToList(), ActionEnabledState.Disabled);
            Find();
        }

        private void EnableActionsTemporarily()
        {
            Global.WorkArea.DisableEnableActions(SelectedActions.Where(action => WorkAreaControl.CanEnableActionsTemporarily(new List<ActionBase> { action })).ToList(), ActionEnabledState.EnabledTemporarily);
            Find();
        }

        private void DisableActionsTemporarily()
        {
            Global.WorkArea.DisableEnableActions(SelectedActions.Where(action => WorkAreaControl.CanDisableActionsTemporarily(new List<ActionBase> { action })).ToList(), ActionEnabledState.DisabledTemporarily);
            Find();
        }

        private void RemoveAnnotation()
        {
            // All selected actions are passed without filtering; the command was enabled only if
            // the work area reported them removable.
            Global.WorkArea.RemoveAnnotations(SelectedActions);
            Find();
        }

        private void lstModules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowActionsInSelectedModule();
        }

        /// <summary>
        /// Wired through SetEmptyAction in InitializeListView; it keeps the Selected button text
        /// and the command states in step with the list selection.
        /// </summary>
        private void lvwItems_SelectionChanged()
        {
            SetSelectedButtonText();
            SetAvailabilityOfControls();
        }

        private void lvwItems_ItemDoubleClick(int index)
        {
            // The index is ignored; Navigate works from the list's selected item.
            Navigate();
        }

        private void lvwItems_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Navigate();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Maps the quick-filter tab index to a single condition; for example, index 6 selects
        /// disabled actions. Any index outside 0 to 7 yields an empty collection, so CanFind is
        /// false and Find does nothing.
        /// </summary>
        private ActionSearchConditionCollection GetQuickFilterConditions()
        {
            ActionSearchConditionCollection conditions = new ActionSearchConditionCollection();
            switch (tsQuickFilters.SelectedIndex)
            {
                case 0:
                    conditions.Add(new ActionSearchConditionCreatedModified(CreatedModifiedMode.CreatedOrModified));
                    break;
                case 1:
                    conditions.Add(new ActionSearchConditionCreatedModified(CreatedModifiedMode.Modified));
                    break;
                case 2:
                    conditions.Add(new ActionSearchConditionCategory(ResourceStrings.ResolveString(548612981)));
                    break;
                case 3:
                    conditions.Add(new ActionSearchConditionCategory(ResourceStrings.ResolveString(548612968)));
                    break;
                case 4:
                    conditions.Add(new ActionSearchConditionCategory(ResourceStrings.ResolveString(548657065), ResourceStrings.ResolveString(548612891)));
                    break;
                case 5:
                    conditions.Add(new ActionSearchConditionCategory(ResourceStrings.ResolveString(548498969), ResourceStrings.ResolveString(548549271)));
                    break;
                case 6:
                    conditions.Add(new ActionSearchConditionIsDisabled());
                    break;
                case 7:
                    conditions.Add(new ActionSearchConditionIsOfType(ResourceStrings.ResolveString(548448287)));
                    break;
            }
            return conditions;
        }

        private void ShowMessage(string msg)
        {
            // The message replaces the result grid and the selection panel in the same area;
            // HideMessage reverses the swap.
            WpfUtil.SetVisibility(false, new UIElement[] { grdItems, pnlSelect });
            WpfUtil.SetVisibility(true, new UIElement[] { bdrMessage });
            tbMessage.Text = msg;
        }

        private void HideMessage()
        {
            WpfUtil.SetVisibility(true, new UIElement[] { grdItems, pnlSelect });
            WpfUtil.SetVisibility(false, new UIElement[] { bdrMessage });
        }

        private void SelectAll()
        {
            lvwItems.RefreshRows();
            lvwItems.InvalidateLayout();
            SetSelectedButtonText();
        }

        private void UnselectAll()
        {
            lvwItems.SelectAllRows();
            lvwItems.InvalidateLayout();
            SetSelectedButtonText();
        }

        /// <summary>
        /// With nothing selected the button shows a fixed resource string; otherwise it shows the
        /// count followed by a resource string. For example, three selected rows give text that
        /// starts with "3". A further resource string is always appended.
        /// </summary>
        private void SetSelectedButtonText()
        {
            string text;
            if (lvwItems.GetSelectedItems().Count <= 0)
            {
                text = ResourceStrings.ResolveString(548448270);
            }
            else
            {
                text = $"{lvwItems.GetSelectedItems().Count}{ResourceStrings.ResolveString(548604189)}";
            }
            btnSelected.Text = text + ResourceStrings.ResolveString(548448261);
        }

        /// <summary>
        /// Rebuilds the menu from the condition registry. Required types get a header suffix and
        /// stay enabled. Every other type is disabled once the builder already holds a condition of
        /// that type, so it can be added only once.
        /// </summary>
        private void InitializeAddMenu(ItemCollection items)
        {
            items.Clear();
            foreach (FieldMapping conditionType in ActionSearchConditions.GetRegistry())
            {
                string header = conditionType.Name;
                if (conditionType.IsRequired())
                {
                    header += ResourceStrings.ResolveString(548649224);
                }
                MenuItem menuItem = ControlFactory.CreateMenuItem(header, new RoutedEventHandler(mnuAdd_Click), conditionType, null, null);
                items.Add(menuItem);
                WpfUtil.EnableControls(conditionType.IsRequired() || !conditionBuilder.HasConditionOfType(conditionType.GetSourceType()), new UIElement[] { menuItem });
            }
        }

        private GridHost InitializeListView()
        {
            // Columns are 300, 100 and 150 pixels wide before ReadSettings applies any saved
            // widths. One column is hidden and one is pinned, both identified by resource names.
            lvwItems.SetItemType(typeof(FindActionsListItem));
            lvwItems.AddColumn(ResourceStrings.ResolveString(548536731), ResourceStrings.ResolveString(548536731), 300);
            lvwItems.AddColumn(ResourceStrings.ResolveString(548647704), ResourceStrings.ResolveString(548610962), 100);
            lvwItems.AddColumn(ResourceStrings.ResolveString(548646644), ResourceStrings.ResolveString(548574720), 150);
            lvwItems.SetHiddenColumns(new string[] { ResourceStrings.ResolveString(548656417) });
            lvwItems.SetPinnedColumns(new string[] { ResourceStrings.ResolveString(548448310) });
            lvwItems.KeyDown += lvwItems_KeyDown;
            lvwItems.SetEmptyAction(new Action(lvwItems_SelectionChanged));
            lvwItems.SetRowClickHandler(new Action<int>(lvwItems_ItemDoubleClick));
            return lvwItems;
        }

        /// <summary>
        /// A search needs at least one condition in the builder.
        /// </summary>
        private bool CanFind
        {
            get { return !CollectionUtil.IsListNullOrEmpty(conditionBuilder.Conditions); }
        }

        private bool CanDisable
        {
            // Enabled when at least one selected action qualifies, using the same per-action test
            // that DisableActions uses to filter.
            get { return SelectedActions.Any(action => WorkAreaControl.CanDisableActions(new List<ActionBase> { action })); }
        }

        private bool CanEnable
        {
            get { return SelectedActions.Any(action => WorkAreaControl.CanEnableActions(new List<ActionBase> { action })); }
        }

        private bool CanDisableTemporarily
        {
            get { return SelectedActions.Any(action => WorkAreaControl.CanDisableActionsTemporarily(new List<ActionBase> { action })); }
        }

        private bool CanEnableTemporarily
        {
            get { return SelectedActions.Any(action => WorkAreaControl.CanEnableActionsTemporarily(new List<ActionBase> { action })); }
        }

        private bool CanNavigate
        {
            // Navigation needs exactly one selected row.
            get { return lvwItems.GetSelectedItem() != null && lvwItems.GetSelectedItems().Count == 1; }
        }

        private bool HasResults
        {
            get { return !CollectionUtil.IsListNullOrEmpty(_results); }
        }

        /// <summary>
        /// The steps are: validate the conditions, record the search, query each module in scope,
        /// then either show a message or fill the module list and the item list. The item list
        /// selection and command states are reset in both cases.
        /// </summary>
        public void Find()
        {
            if (!CanFind)
            {
                return;
            }
            // If Apply returns false, the search stops before the recent list or the current
            // results are touched.
            if (!conditionBuilder.Apply())
            {
                return;
            }

            // The stored search is built from Clone() of the builder's conditions rather than from
            // the builder's own collection.
            ActionSearch search = new ActionSearch(conditionBuilder.Conditions.Clone());
            RecentSearchesManager.Instance.Add(search);

            // InAllModules picks every project module; otherwise only the current module is
            // searched.
            List<Module> modules = InAllModules ? Global.Project.Modules.ToList() : new List<Module> { Global.Module };

            _results.Clear();
            foreach (Module module in modules)
            {
                ActionBase[] actions = ModelServices.FindActions(new Model(module), search.Conditions).ToArray();
                // Modules with no hits are skipped, so every entry in _results has at least one
                // action.
                if (!CollectionUtil.IsListNullOrEmpty(actions))
                {
                    _results.Add(new ModuleActionSet(module, actions));
                }
            }

            if (!HasResults)
            {
                // With no hits the module list is emptied and the message names the search through
                // its DisplayName.
                lvwItems.SetAutoScrollEnabled(false);
                lstModules.ItemsSource = null;
                ShowMessage(string.Format(ResourceStrings.ResolveString(548448291), search.DisplayName));
            }
            else
            {
                HideMessage();
                // The module list and its splitter appear only when searching all modules. With a
                // single module the column shrinks to zero and the item border takes a 10-pixel
                // left margin in its place.
                WpfUtil.SetVisibility(InAllModules, new UIElement[] { lstModules, splitterModules });
                if (!InAllModules)
                {
                    colModules.MinWidth = 0d;
                    colModules.Width = new GridLength(0d);
                }
                else
                {
                    colModules.MinWidth = 150d;
                    ModulesAreaWidth = _savedModulesAreaWidth;
                }
                bdrItems.Margin = new Thickness(InAllModules ? 0 : 10, 10d, 10d, 10d);

                lstModules.ItemsSource = _results;
                // The handler is detached while the selection is set, so
                // ShowActionsInSelectedModule runs once below instead of on every intermediate
                // change.
                lstModules.SelectionChanged -= lstModules_SelectionChanged;
                if (InAllModules)
                {
                    // The current module's result set is preferred; if that module had no hits,
                    // the first set is selected.
                    lstModules.SelectedItem = _results.SingleOrDefault(result => result.GetModule().Name == Global.Module.Name) ?? _results[0];
                }
                else
                {
                    lstModules.SelectedItem = _results[0];
                }
                if (InAllModules && lstModules.SelectedItem != null)
                {
                    WpfUtil.RefreshItemsControl(lstModules);
                    WpfUtil.FocusListBoxItem(lstModules, lstModules.SelectedItem);
                }
                lstModules.SelectionChanged += lstModules_SelectionChanged;
                ShowActionsInSelectedModule();
            }

            // SelectAllRows is applied after every search, including empty ones, and then control
            // states are recomputed from the resulting selection.
            lvwItems.SelectAllRows();
            SetAvailabilityOfControls();
        }

        private void FindQuick()
        {
            // Replaces the builder's conditions with the quick filter's single condition, so the
            // advanced view later starts from it.
            conditionBuilder.SetConditions(GetQuickFilterConditions());
            Find();
        }

        private void ShowActionsInSelectedModule()
        {
            // A null or non-result selection empties the item list.
            if (lstModules.SelectedItem is ModuleActionSet result)
            {
                ShowActions(result.Actions);
                return;
            }
            ShowActions(null);
        }

        private void ShowActions(ActionBase[] actions)
        {
            // A null or empty array produces an empty list rather than leaving old rows in place.
            List<FindActionsListItem> items = new List<FindActionsListItem>();
            if (!CollectionUtil.IsListNullOrEmpty(actions))
            {
                foreach (ActionBase action in actions)
                {
                    // An action without a table gets a null table name, and in the note one
                    // resource string is replaced with another before display.
                    FindActionsListItem item = new FindActionsListItem(
                        ActionRegistry.GetActionImage(action),
                        WindowHelper.GetOverlayImage(action),
                        action.LongDisplayName,
                        action.Table?.Name,
                        action.Note.Replace(ResourceStrings.ResolveString(548604065), ResourceStrings.ResolveString(548604189)),
                        action);
                    items.Add(item);
                }
            }
            lvwItems.SetItemsSource(items);
        }

        private void SelectRecentSearches()
        {
            // The dialog returns null when nothing is chosen. A chosen search is loaded into the
            // builder and re-run, which adds it to the recent list again.
            ActionSearch search = ActionSearchDialog.SelectAction(RecentSearchesManager.Instance.Items, this);
            if (search != null)
            {
                conditionBuilder.SetConditions(search.Conditions);
                Find();
            }
        }

        private void Navigate()
        {
            // Only the single selected item is used; with no selection nothing happens.
            FindActionsListItem item = (FindActionsListItem)lvwItems.GetSelectedItem();
            if (item != null)
            {
                Global.WorkArea.NavigateToAction(item.Action);
            }
        }

        private List<ActionBase> SelectedActions
        {
            get
            {
                // A new list is built on every access from the rows currently selected, so callers
                // get a snapshot.
                List<ActionBase> actions = new List<ActionBase>();
                foreach (FindActionsListItem item in lvwItems.GetSelectedItems().Cast<FindActionsListItem>())
                {
                    actions.Add(item.Action);
                }
                return actions;
            }
        }

        public bool AdvancedMode
        {
            // The mode has no backing field; index 1 of rsMode means advanced and index 0 means
            // quick.
            get { return rsMode.SelectedIndex == 1; }
            set { rsMode.SelectedIndex = value ? 1 : 0; }
        }

        public bool InAllModules
        {
            // Reads the checkbox directly; IsChecked must hold a value, because .Value on an empty
            // nullable throws.
            get { return chkAllModules.IsChecked.Value; }
            set { chkAllModules.IsChecked = value; }
        }

        private static bool ProjectHasMultipleModules
        {
            // With no project loaded the lifted comparison yields false, so the scope controls
            // stay hidden and disabled.
            get { return Global.Project?.Modules.Count > 1; }
        }

        public string ConditionsAreaHeight
        {
            // Exposes the row height as a string for settings; the setter applies the parsed
            // length through a callback.
            get { return ConfigurationUtil.GridLengthToString(rowConditions.Height); }
            set { ConfigurationUtil.SetGridLengthFromString(value, gridLength => rowConditions.Height = gridLength); }
        }

        public string ModulesAreaWidth
        {
            get { return ConfigurationUtil.GridLengthToString(colModules.Width); }
            set { ConfigurationUtil.SetGridLengthFromString(value, gridLength => colModules.Width = gridLength); }
        }

        private void ReadSettings()
        {
            // The generic settings fields carry this window's values: the caption holds the
            // conditions height, the note holds the modules width, pinned holds advanced mode, and
            // locked holds all-modules scope.
            LayoutSettings settings = Global.Configuration.FindActionsWindowConfiguration;
            ConfigurationUtil.ReadWindowLocationAndSize(this, settings.GetLocation());
            ColumnWidthConfiguration.ApplyColumnWidths(lvwItems, settings.GetIntList());
            ConditionsAreaHeight = settings.GetCaption();
            ModulesAreaWidth = settings.GetNote();
            // The saved copies start from the stored sizes, so a collapsed area reopens at its
            // previous size.
            _savedConditionsAreaHeight = ConditionsAreaHeight;
            _savedModulesAreaWidth = ModulesAreaWidth;
            AdvancedMode = settings.GetIsPinned();
            InAllModules = settings.GetIsLocked();
        }

        private void SaveSettings()
        {
            LayoutSettings settings = Global.Configuration.FindActionsWindowConfiguration;
            ConfigurationUtil.SaveWindowLocationAndSize(this, settings.GetLocation());
            ColumnWidthConfiguration.SaveColumnWidths(lvwItems, settings.GetIntList());
            // When an area is collapsed its remembered size is stored instead of the current one.
            // In quick mode the row height is Auto, so the saved height is written.
            settings.SetCaption(AdvancedMode ? ConditionsAreaHeight : _savedConditionsAreaHeight);
            settings.SetNote(InAllModules ? ModulesAreaWidth : _savedModulesAreaWidth);
            settings.SetIsPinned(AdvancedMode);
            settings.SetIsLocked(InAllModules);
        }
    }
}
