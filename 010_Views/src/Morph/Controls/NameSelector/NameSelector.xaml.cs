/*
 * Presents a list of names the user can select, filter, sort, copy and paste, with two
 * interchangeable back ends: ctlItems for the normal list and ctlLimited when LimitedMode is set,
 * and nearly every public operation branches on _limitedMode to pick one. Named commands are bound
 * to menu items and links in a ShortcutManager when the control loads. Four handlers then answer
 * the manager's requests about each command's enabled, visible and toggled state and carry out the
 * command. Callers set the mode and Allow flags, call one of the Initialize methods to load items,
 * and read SelectedItems, SelectedTags or SelectedOrdinals or call Validate. Selection changes
 * from either back end refresh the count text and are re-raised as SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Controls.NameSelector
{
    /// <summary>
    /// Interaction logic for NameSelector.xaml
    /// </summary>
    internal partial class NameSelector
    {
        /// <summary>
        /// Label handed to EnsureSelectionMade in Validate; it starts empty rather than null.
        /// </summary>
        public string FieldName { get; set; } = string.Empty;

        /// <summary>
        /// Each command name below is the key used both to register UI elements in
        /// InitializeCommands and to pick a branch in every handler switch, so a renamed constant
        /// changes both sides together.
        /// </summary>
        public const string FilterCommandName = "Filter";
        public const string SelectAllCommandName = "SelectAll";
        public const string UnselectAllCommandName = "UnselectAll";
        public const string SortAscCommandName = "SortAsc";
        public const string SortDescCommandName = "SortDesc";
        public const string ShowAllCommandName = "ShowAll";
        public const string ShowSelectedCommandName = "ShowSelected";
        public const string ShowNotSelectedCommandName = "ShowNotSelected";
        public const string ShowMissingCommandName = "ShowMissing";
        public const string CopyAllCommandName = "CopyAll";
        public const string CopySelectedCommandName = "CopySelected";
        public const string InvertSelectionCommandName = "InvertSelection";
        public const string PasteSelectionCommandName = "PasteSelection";
        /// <summary>
        /// Filled in InitializeCommands on Loaded and cleared with Clear3 on Unloaded, so the
        /// command bindings exist only while the control is in the visual tree.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        /// <summary>
        /// Chooses which child control every operation below is routed to: ctlLimited when true,
        /// ctlItems when false.
        /// </summary>
        private bool _limitedMode;
        private bool _allowSelectUnselect = true;
        private bool _allowSort = true;
        private bool _allowFilter = true;
        private bool _allowCount;
        private bool _allowPaste;
        private bool _sort;
        /// <summary>
        /// Current row filter for ctlItems; only ctlItems.ApplyFilter receives it, and ctlLimited
        /// never does.
        /// </summary>
        private CellViewMode _viewMode;
        private bool _isReadOnly;

        public NameSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool AreItemsInitialized { get; set; }

        /// <summary>
        /// ロードイベントを処理する
        /// </summary>
        /// <param name="sender">ソース</param>
        /// <param name="e">イベント</param>
        private void control_Loaded(
            object sender,
            RoutedEventArgs e)
        {
            // Runs on every Loaded, so a control that is unloaded and loaded again registers its
            // commands anew.
            InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.Clear3();
        }

        /// <summary>
        /// コマンドを初期化する
        /// </summary>
        private void InitializeCommands()
        {
            // Reset is called first, so this method begins its registrations from a reset manager
            // each time the control loads.
            CommandManager.Reset();

            CommandManager.Register(FilterCommandName, ctlFilter, null);
            // SelectAll is bound to two elements, the link and tbSelect, so both follow the same
            // visibility and enabled state.
            CommandManager.Register(SelectAllCommandName, new UIElement[] { lnkSelectAll, tbSelect });
            CommandManager.Register(UnselectAllCommandName, lnkUnselectAll, null);
            CommandManager.Register(SortAscCommandName, mnuSortAsc, null);
            CommandManager.Register(SortDescCommandName, new UIElement[] { mnuSortNone, sepSort });
            CommandManager.Register(ShowAllCommandName, mnuShowAll, null);
            CommandManager.Register(ShowSelectedCommandName, mnuShowSelected, null);
            CommandManager.Register(ShowNotSelectedCommandName, mnuShowNotSelected, null);
            CommandManager.Register(ShowMissingCommandName, mnuShowMissing, null);
            CommandManager.Register(CopyAllCommandName, mnuCopyAll, null);
            CommandManager.Register(CopySelectedCommandName, mnuCopySelected, null);
            CommandManager.Register(InvertSelectionCommandName, mnuInvertSelection, null);
            CommandManager.Register(PasteSelectionCommandName, mnuPasteSelection, null);

            // The host element and the four handlers are attached only after all registrations,
            // and the single UpdateCommands at the end asks for the state of every registered
            // command at once.
            CommandManager.SetHostElement(this);

            // The handler named commandManager_CommandCanExecute is attached through
            // AddDiagramRequestedHandler, the visibility handler through
            // AddDependencyRequestedHandler, the toggle handler through AddLayoutRequestedHandler,
            // and the executor through AddTriggeredHandler.
            CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
            CommandManager.AddDependencyRequestedHandler(commandManager_CommandIsVisible);
            CommandManager.AddLayoutRequestedHandler(commandManager_CommandIsToggled);
            CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

            UpdateCommands();
        }

        /// <summary>
        /// Updates the commands.
        /// </summary>
        public void UpdateCommands()
        {
            // Called by most Allow and state setters and on menu open, so each handler's answer is
            // recomputed from the current flags and contents.
            CommandManager.RequestAll();
        }

        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            // Answers through SetIsHandled with the mode-specific test; in limited mode the copy
            // and invert checks ask ctlLimited, otherwise they look at the visible or selected
            // rows of ctlItems.
            switch (e.GetMessage())
            {
                case CopyAllCommandName:
                    e.SetIsHandled(_limitedMode ?
                      ctlLimited.HasItems() :
                      ctlItems.HasVisibleItems());
                    break;

                case CopySelectedCommandName:
                    e.SetIsHandled(_limitedMode ?
                      ctlLimited.HasSelectedItems() :
                      ctlItems.HasSelectedVisible());
                    break;

                case ShowAllCommandName:
                case ShowSelectedCommandName:
                case ShowNotSelectedCommandName:
                // The four view-mode commands only apply to ctlItems, so they are turned off
                // whenever limited mode is on.
                case ShowMissingCommandName:
                    e.SetIsHandled(!_limitedMode);
                    break;
                case InvertSelectionCommandName:
                    e.SetIsHandled(_limitedMode ?
                      ctlLimited.HasItems() :
                      ctlItems.HasItems());
                    break;
                case PasteSelectionCommandName:
                    // Paste needs all three: normal mode, AllowPaste set, and content on the
                    // clipboard that SelectionListControl reports it can paste.
                    e.SetIsHandled(!_limitedMode && AllowPaste && SelectionListControl.CanPasteFromClipboard());
                    break;
                default:
                    // Filter, select, unselect and both sort commands fall through here and always
                    // answer true.
                    e.SetIsHandled(true);
                    return;
            }
        }

        /// <summary>
        /// Commands the manager command is toggled.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MessageEventArgs"/> instance containing the event data.</param>
        private void commandManager_CommandIsToggled(
          object sender,
          MessageEventArgs e)
        {
            // Sort Asc and Sort Desc answer opposite values of Sort, so only one of them is on.
            // The four show commands compare against ViewMode, so at most one is on. Any other
            // command is left unanswered.
            switch (e.GetMessage())
            {
                case SortAscCommandName:
                    e.SetHandled(Sort);
                    break;
                case SortDescCommandName:
                    e.SetHandled(!Sort);
                    break;
                case ShowAllCommandName:
                    e.SetHandled(ViewMode == CellViewMode.All);
                    break;
                case ShowSelectedCommandName:
                    e.SetHandled(ViewMode == CellViewMode.Selected);
                    break;
                case ShowNotSelectedCommandName:
                    e.SetHandled(ViewMode == CellViewMode.NotSelected);
                    break;
                case ShowMissingCommandName:
                    e.SetHandled(ViewMode == CellViewMode.Missing);
                    break;
            }
        }

        /// <summary>
        /// Commands the manager command is visible.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MessageEventArgs2"/> instance containing the event data.</param>
        private void commandManager_CommandIsVisible(
          object sender,
          MessageEventArgs2 e)
        {
            // Visibility follows the Allow flags; commands not named here never get SetProceed
            // called.
            switch (e.GetMessage())
            {
                case FilterCommandName:
                    e.SetProceed(AllowFilter);
                    break;
                case SelectAllCommandName:
                case UnselectAllCommandName:
                    e.SetProceed(AllowSelectUnselect);
                    break;
                case SortAscCommandName:
                case SortDescCommandName:
                    e.SetProceed(AllowSort);
                    break;
                case PasteSelectionCommandName:
                    e.SetProceed(AllowPaste);
                    break;
            }
        }

        /// <summary>
        /// Commands the manager command executed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NamedValueEventArgs"/> instance containing the event data.</param>
        private void commandManager_CommandExecuted(
          object sender,
          NamedValueEventArgs e)
        {
            // Carries out the command named in the event by calling the matching private method or
            // the active child control.
            switch (e.GetName())
            {
                case FilterCommandName:
                    ApplyFilter();
                    break;
                case SelectAllCommandName:
                    SelectAll();
                    break;
                case UnselectAllCommandName:
                    UnselectAll();
                    break;
                case SortAscCommandName:
                    SetSort(true);
                    break;
                case SortDescCommandName:
                    SetSort(false);
                    break;
                case ShowAllCommandName:
                    SetViewMode(CellViewMode.All);
                    break;
                case ShowSelectedCommandName:
                    SetViewMode(CellViewMode.Selected);
                    break;
                case ShowNotSelectedCommandName:
                    SetViewMode(CellViewMode.NotSelected);
                    break;
                case ShowMissingCommandName:
                    SetViewMode(CellViewMode.Missing);
                    break;
                case CopyAllCommandName:
                    CopyAll();
                    break;
                case CopySelectedCommandName:
                    CopySelected();
                    break;
                case InvertSelectionCommandName:
                    if (_limitedMode)
                    {
                        ctlLimited.InvertSelection();
                    }
                    else
                    {
                        ctlItems.InvertSelection();
                        // After inverting, the filter is applied again with the current text, sort
                        // and view mode; in the Selected or NotSelected views this recomputes
                        // which rows are visible under the new selection.
                        ctlItems.ApplyFilter(FilterText, Sort, ViewMode);
                    }

                    break;
                case PasteSelectionCommandName:
                    // Only ctlItems can paste; CanExecute already turns this command off in
                    // limited mode.
                    ctlItems.PasteFromClipboard();
                    break;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="items"></param>
        /// <param name="selectedItems"></param>
        /// <param name="sort"></param>
        public void Initialize(
          IEnumerable<string> items,
          IEnumerable<string> selectedItems,
          bool sort)
        {
            // Sort and ViewMode go through their setters, so each also refreshes command state;
            // ViewMode is always reset to All on load.
            Sort = sort;
            ViewMode = CellViewMode.All;

            // The filter box is emptied before loading, so later ApplyFilter calls start from an
            // empty filter text.
            ctlFilter.Clear();
            if (_limitedMode)
            {
                // In limited mode only selectedItems are loaded and items is ignored.
                ctlLimited.LoadItems(selectedItems, sort);
            }
            else
            {
                ctlItems.LoadItems(items, selectedItems, sort);
            }

            // The count is refreshed after loading so it reflects the new selection, and only then
            // is the control marked initialized.
            ShowCount();

            AreItemsInitialized = true;
        }

        /// <summary>
        /// Initializes the with tags.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="selectedItems">The selected items.</param>
        /// <param name="sort">if set to <c>true</c> [sort].</param>
        public void InitializeWithTags(
          IEnumerable<Tuple<string, object>> items,
          IEnumerable<Tuple<string, object>> selectedItems,
          bool sort)
        {
            // Same sequence as Initialize, but each entry is a display string paired with a tag
            // object that SelectedTags returns later.
            Sort = sort;
            ViewMode = CellViewMode.All;

            ctlFilter.Clear();
            if (_limitedMode)
            {
                ctlLimited.LoadItems(selectedItems, sort);
            }
            else
            {
                ctlItems.LoadItems(items, selectedItems, sort);
            }

            ShowCount();

            AreItemsInitialized = true;
        }

        /// <summary>
        /// Initializes the with tags and strings.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="selectedItems">The selected items.</param>
        /// <param name="sort">if set to <c>true</c> [sort].</param>
        public void InitializeWithTagsAndStrings(
            IEnumerable<Tuple<string, object>> items,
            IEnumerable<string> selectedItems,
            bool sort,
            bool hasImages = false)
        {
            Sort = sort;
            ViewMode = CellViewMode.All;

            // Selected items arrive as plain strings here while items carry tags; hasImages is
            // passed only to ctlItems, and the limited branch ignores it.
            ctlFilter.Clear();
            if (_limitedMode)
            {
                ctlLimited.LoadItems(selectedItems, sort);
            }
            else
            {
                ctlItems.LoadItems(items, selectedItems, sort, hasImages);
            }

            ShowCount();

            AreItemsInitialized = true;
        }

        /// <summary>
        /// Initializes the with ordinals.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="selectedItems">The selected items.</param>
        public void InitializeWithOrdinals(
          IEnumerable<int> items,
          IEnumerable<int> selectedItems)
        {
            // Each number becomes a pair of its ToOrdinal text and the boxed int as tag, so
            // SelectedOrdinals can turn tags back into numbers.
            var itemsAsTags =
              items.
                Select(i => new Tuple<string, object>(i.ToOrdinal(), i)).
                ToList();
            var selectedItemsAsTags =
              selectedItems.
                Select(i => new Tuple<string, object>(i.ToOrdinal(), i)).
                ToList();

            // Ordering by the int tag keeps numeric order; for example 10, 2, 1 become 1, 2, 10,
            // whereas a text sort could put 10 ahead of 2. For that reason sort is passed as
            // false. Only the full list is reordered; the selected list keeps its input order.
            itemsAsTags = itemsAsTags.OrderBy(t => t.Item2).ToList();

            InitializeWithTags(itemsAsTags, selectedItemsAsTags, false);
        }

        /// <summary>
        /// Copies all.
        /// </summary>
        private void CopyAll()
        {
            // Names are joined one per line with Environment.NewLine, so items a, b and c become
            // three lines. The clipboard is written only when the joined text is not empty, which
            // leaves it untouched when there is nothing to copy.
            var str = string.Empty;

            if (_limitedMode)
            {
                if (ctlLimited.HasItems())
                {
                    str = string.Join(Environment.NewLine, ctlLimited.GetItems());
                }
            }
            else if (ctlItems.HasVisibleItems())
            {
                // In normal mode only rows that are currently visible are copied, so an active
                // filter or view mode limits what goes to the clipboard.
                str = string.Join(Environment.NewLine, ctlItems.GetVisibleNames());
            }

            if (!string.IsNullOrEmpty(str))
            {
                ClipboardHelper.Copy(str, this);
            }
        }

        /// <summary>
        /// Copies the selected.
        /// </summary>
        private void CopySelected()
        {
            // Same pattern as CopyAll but limited to selected entries; in normal mode these must
            // also be visible.
            var str = string.Empty;

            if (_limitedMode)
            {
                if (ctlLimited.HasSelectedItems())
                {
                    str = string.Join(Environment.NewLine, ctlLimited.GetSelectedItems());
                }
            }
            else if (ctlItems.HasSelectedVisible())
            {
                str = string.Join(Environment.NewLine, ctlItems.GetSelectedVisibleNames());
            }

            if (!string.IsNullOrEmpty(str))
            {
                ClipboardHelper.Copy(str, this);
            }
        }

        /// <summary>
        /// 指定したコントロールにフォーカスする
        /// </summary>
        public void Focus()
        {
            // Focus goes to the limited input first; in normal mode it goes to the list only when
            // it has items, otherwise to the select-all link.
            if (_limitedMode)
            {
                ctlLimited.FocusInput();
            }
            else if (ctlItems.HasItems())
            {
                ctlItems.FocusList();
            }
            else
            {
                lnkSelectAll.FocusLink();
            }
        }

        #region プロパティ

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool LimitedMode
        {
            get
            {
                return _limitedMode;
            }

            set
            {
                // Only swaps which panel is shown; items are not moved between the two child
                // controls. Set this before calling an Initialize method, so the data is loaded
                // into the control that will be visible.
                _limitedMode = value;
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool AllowSelectUnselect
        {
            get
            {
                return _allowSelectUnselect;
            }

            set
            {
                // Only command state is refreshed here. gridControls visibility and the border
                // styling also depend on this flag through ShowControls, but they are recomputed
                // only when SetAvailabilityOfControls or the IsReadOnly setter runs.
                _allowSelectUnselect = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool AllowSort
        {
            get
            {
                return _allowSort;
            }

            set
            {
                // Refreshes command visibility only; the list is not re-sorted.
                _allowSort = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool AllowFilter
        {
            get
            {
                return _allowFilter;
            }

            set
            {
                // Like AllowSelectUnselect, this feeds ShowControls, but the panel layout is not
                // recomputed here.
                _allowFilter = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool AllowCount
        {
            get
            {
                return _allowCount;
            }

            set
            {
                // Count visibility and its text both depend on this flag, so the layout and the
                // text are refreshed together.
                _allowCount = value;
                SetAvailabilityOfControls();
                ShowCount();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow paste].
        /// </summary>
        /// <value><c>true</c> if [allow paste]; otherwise, <c>false</c>.</value>
        public bool AllowPaste
        {
            get
            {
                return _allowPaste;
            }

            set
            {
                // Paste depends on this flag in both the visibility and the enabled handlers, so
                // refreshing commands updates both.
                _allowPaste = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool Sort
        {
            get
            {
                return _sort;
            }

            set
            {
                // Setting this only refreshes the checked state of the sort menu items; SetSort is
                // what also reorders the lists.
                _sort = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public CellViewMode ViewMode
        {
            get
            {
                return _viewMode;
            }

            set
            {
                // Like Sort, this only updates the toggle state; SetViewMode also applies the new
                // filter.
                _viewMode = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        private string FilterText
        {
            get
            {
                // Read-only view of the filter box text, passed to every ApplyFilter call.
                return ctlFilter.Text;
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public List<string> SelectedItems
        {
            get
            {
                // In limited mode every item in ctlLimited is returned, because that control is
                // loaded only with the selected items; in normal mode only the selected names are
                // returned.
                return _limitedMode ?
                  ctlLimited.GetItems() :
                  ctlItems.GetSelectedNames();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public List<object> SelectedTags
        {
            get
            {
                return _limitedMode ?
                  ctlLimited.GetSelectedTags() :
                  ctlItems.GetSelectedTags();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public List<int> SelectedOrdinals
        {
            get
            {
                // In normal mode each selected tag goes through Convert.ToInt32, which matches the
                // boxed ints stored by InitializeWithOrdinals.
                return _limitedMode ?
                  ctlLimited.GetSelectedOrdinals() :
                  ctlItems.GetSelectedTags().Select(Convert.ToInt32).ToList();
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool HasImages
        {
            get
            {
                // Image settings are forwarded to ctlItems only; ctlLimited never receives them.
                return ctlItems.GetHasImages();
            }

            set
            {
                ctlItems.SetHasImages(value);
            }
        }

        /// <summary>
        /// Gets or sets the external get item image callback.
        /// </summary>
        /// <value>The external get item image callback.</value>
        public Func<object, System.Windows.Media.ImageSource> ExternalGetItemImageCallback
        {
            get
            {
                return ctlItems.GetIconSelector();
            }

            set
            {
                ctlItems.SetIconSelector(value);
            }
        }

        /// <summary>
        /// Gets or sets the external get item image tool tip callback.
        /// </summary>
        /// <value>The external get item image tool tip callback.</value>
        public Func<object, string> ExternalGetItemImageToolTipCallback
        {
            get
            {
                return ctlItems.GetLabelSelector();
            }

            set
            {
                ctlItems.SetLabelSelector(value);
            }
        }

        #endregion

        /// <summary>
        /// Validates the current value.
        /// </summary>
        /// <param name="beforeMessageCallback">The before message callback.</param>
        public bool Validate(Action beforeMessageCallback = null)
        {
            // FieldName and the optional callback are passed unchanged to whichever control is
            // active; its result is returned as is.
            return _limitedMode ?
                ctlLimited.EnsureSelectionMade(FieldName, beforeMessageCallback) :
                ctlItems.EnsureSelectionMade(FieldName, beforeMessageCallback);
        }

        /// <summary>
        /// Clears the value.
        /// </summary>
        public void Clear()
        {
            // Only the active child control is reset, and AreItemsInitialized goes back to false.
            // The filter text, Sort and ViewMode keep their values.
            if (_limitedMode)
            {
                ctlLimited.ResetItems();
            }
            else
            {
                ctlItems.ResetItems();
            }

            AreItemsInitialized = false;
        }

        private void cmnuMore_Opened(object sender, RoutedEventArgs e)
        {
            // Command state is refreshed each time the menu opens, so the paste check sees the
            // clipboard as it is at that moment.
            UpdateCommands();
        }

        private void ctlItems_SelectionChanged(object sender, EventArgs e)
        {
            // Count and command state are updated before SelectionChanged is raised, so listeners
            // see the control already refreshed.
            ShowCount();
            UpdateCommands();
            OnSelectionChanged(e);
        }

        /// <summary>
        /// Controls the items selection pasted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ObjectEventArgs{System.Collections.Generic.List{System.String}}"/> instance containing the event data.</param>
        private void ctlItems_SelectionPasted(
          object sender,
          ObjectEventArgs<List<string>> e)
        {
            // The pasted names are passed unchanged to SelectionPasted subscribers.
            OnSelectionPasted(e);
        }

        private void ctlLimited_PropertyChanged(object sender, EventArgs e)
        {
            // Unlike the ctlItems path, this does not refresh commands; ShowCount clears the count
            // text in limited mode.
            ShowCount();
            OnSelectionChanged(e);
        }

        private void SetSort(bool sort)
        {
            // Sort is stored through its setter first, so the reordering below uses the new value.
            Sort = sort;

            if (_limitedMode)
            {
                // In limited mode the new sort goes straight to ctlLimited; in normal mode the
                // filter is applied again with the new sort and the current text and view mode.
                ctlLimited.SetSort(Sort);
            }
            else
            {
                ctlItems.ApplyFilter(FilterText, Sort, ViewMode);
            }
        }

        private void SetViewMode(CellViewMode viewMode)
        {
            ViewMode = viewMode;
            // Always applied to ctlItems; these commands are disabled in limited mode, so the call
            // only runs in normal mode.
            ctlItems.ApplyFilter(FilterText, Sort, ViewMode);
        }

        private void ApplyFilter()
        {
            if (_limitedMode)
            {
                // ctlLimited's filter takes no view mode; normal mode passes all three values.
                ctlLimited.ApplyFilter(FilterText, Sort);
            }
            else
            {
                ctlItems.ApplyFilter(FilterText, Sort, ViewMode);
            }
        }

        private void SetAvailabilityOfControls()
        {
            // Exactly one of bdrNormal and ctlLimited is visible at a time; the count is shown
            // only in normal mode with AllowCount.
            WpfUtil.SetVisibility(
              !_limitedMode,
              bdrNormal);

            WpfUtil.SetVisibility(
              _limitedMode,
              ctlLimited);

            WpfUtil.SetVisibility(
              !_limitedMode && _allowCount,
              tbCount);

            // The controls grid is shown only when the selector is editable and either
            // select/unselect or filtering is allowed.
            WpfUtil.SetVisibility(
              !IsReadOnly && ShowControls,
              gridControls);

            // Both brushes are looked up by resource key, so they must be defined somewhere in the
            // control's resource scope.
            var trueBrush = (System.Windows.Media.Brush)FindResource("NameSelectorBorderThemeBrush");
            var falseBrush = (System.Windows.Media.Brush)FindResource("DisabledControlFontBrush");

            // When ShowControls is false, the outline uses the disabled brush and the outer border
            // drops its thickness, padding and background. This overwrites whatever ShowBorder set
            // earlier.
            bdrNormal.BorderBrush = ShowControls ? trueBrush : falseBrush;
            ctlLimited.Border = ShowControls ? trueBrush : falseBrush;
            border.BorderThickness = ShowControls ? new Thickness(1) : new Thickness(0);
            border.Padding = ShowControls ? new Thickness(3) : new Thickness(0);
            border.Background = ShowControls ? (System.Windows.Media.Brush)FindResource("NameSelectorBackgroundThemeColor") : System.Windows.Media.Brushes.Transparent;
        }

        private void ShowCount()
        {
            // Counts only selected names in ctlItems; limited mode or AllowCount off leaves the
            // text empty.
            if (!_limitedMode && _allowCount)
            {
                var count = ctlItems.GetSelectedNames().Count;

                // Zero shows a bare 0 with no suffix; any other count shows the QuantityString
                // result followed by the fixed suffix.
                tbCount.Text = count == 0 ? "0" : count.QuantityString("件") + "選択中";
            }
            else
            {
                tbCount.Text = string.Empty;
            }
        }

        /// <summary>
        /// Selects all.
        /// </summary>
        public void SelectAll()
        {
            // Forwards to the active control; command state and the count are refreshed through
            // the selection events these controls raise.
            if (_limitedMode)
            {
                ctlLimited.SelectAll();
            }
            else
            {
                ctlItems.SelectAll();
            }
        }

        /// <summary>
        /// Unselects all.
        /// </summary>
        public void UnselectAll()
        {
            if (_limitedMode)
            {
                ctlLimited.DeselectAll();
            }
            else
            {
                ctlItems.DeselectAll();
            }
        }

        /// <summary>
        /// Selects at.
        /// </summary>
        /// <param name="index">The index.</param>
        public void SelectAt(int index)
        {
            // Always targets ctlItems, whatever the mode.
            ctlItems.SelectItem(index);
        }

        #region プロパティ

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public string RemoveButtonText
        {
            get
            {
                // Forwarded to ctlLimited, so it matters only in limited mode.
                return ctlLimited.GetRemoveButtonText();
            }

            set
            {
                ctlLimited.SetRemoveButtonText(value);
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public string EmptyDisplayName
        {
            get
            {
                return ctlItems.GetMissingText();
            }

            set
            {
                // Written to both controls so the text stays the same after a mode switch, but
                // read back only from ctlItems.
                ctlItems.SetMissingText(value);
                ctlLimited.SetMissingText(value);
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool ShowBorder
        {
            // Write-only; any later SetAvailabilityOfControls call resets thickness and padding
            // from ShowControls.
            set
            {
                border.BorderThickness = value ? new Thickness(1.0) : new Thickness(0);
                border.Padding = value ? new Thickness(3.0) : new Thickness(0);
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool IsRequired
        {
            get
            {
                // Stored on ctlItems only; ctlLimited is not affected.
                return ctlItems.IsRequired;
            }

            set
            {
                ctlItems.IsRequired = value;
            }
        }

        private bool ShowControls
        {
            get
            {
                // True when either select/unselect or filtering is allowed; it drives gridControls
                // visibility and the border style.
                return AllowSelectUnselect || AllowFilter;
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public string PasteDialogTitle
        {
            get
            {
                // Paste dialog settings and the validation callback are stored on ctlItems, the
                // only control that pastes.
                return ctlItems.GetDialogTitle();
            }

            set
            {
                ctlItems.SetDialogTitle(value);
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public string PasteDialogAddReplaceOptions
        {
            get
            {
                return ctlItems.GetDialogMessage();
            }

            set
            {
                ctlItems.SetDialogMessage(value);
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public Func<string, bool> PastedValueValidationCallback
        {
            get
            {
                return ctlItems.GetPasteFilter();
            }

            set
            {
                ctlItems.SetPasteFilter(value);
            }
        }

        /// <summary>
        /// ゲットまたはセットする値
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }

            set
            {
                // Hides the controls grid and disables ctlItems; ctlLimited stays enabled.
                _isReadOnly = value;

                WpfUtil.SetVisibility(
                    !value && ShowControls,
                    gridControls);
                ctlItems.IsEnabled = !value;
            }
        }

        #endregion

        /// <summary>
        /// プログレス表示状態にする
        /// </summary>
        /// <param name="text">表示する文字列</param>
        public void ShowProgressIndicator(string text = "")
        {
            // Asks ctlProgress to show the text after a delay of 50, passing border as the only
            // element in the collection.
            ctlProgress.ShowAfterDelay(
                text,
                50,
                [ border ],
                null);
        }

        /// <summary>
        /// プログレスを非表示状態にする
        /// </summary>
        public void HideProgressIndicator()
        {
            // The layout is recomputed after hiding, so visibility and border styling are set
            // again from the current flags.
            ctlProgress.Hide(true);
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// プログレス表示をキャンセルする
        /// </summary>
        public void CancelProgressIndicator()
        {
            // Cancels a display that ShowProgressIndicator scheduled but that has not appeared
            // yet.
            ctlProgress.CancelPending();
        }

        /// <summary>
        /// 選択項目が変更されたときに発生する
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Occurs when [selection pasted].
        /// </summary>
        public event ObjectEventHandler<List<string>> SelectionPasted;

        /// <summary>
        /// Raises the <see cref="E:SelectionChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnSelectionChanged(
          EventArgs e)
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null handler to be invoked.
            var handler = SelectionChanged;
            if (handler != null) { handler(this, e); }
        }

        /// <summary>
        /// Raises the <see cref="E:SelectionPasted"/> event.
        /// </summary>
        /// <param name="e">The <see cref="Morph.CSContracts.ObjectEventArgs{System.Collections.Generic.List{System.String}}"/> instance containing the event data.</param>
        protected virtual void OnSelectionPasted(
          ObjectEventArgs<List<string>> e)
        {
            // Same copy-then-invoke pattern as OnSelectionChanged, with the pasted names as the
            // argument.
            var handler = SelectionPasted;
            if (handler != null) { handler(this, e); }
        }
    }
}
