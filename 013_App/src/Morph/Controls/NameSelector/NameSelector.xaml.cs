/*
 * Drives a selection control that shows either a full checkable list (ctlItems) or, in limited
 * mode, a shorter list (ctlLimited), and routes user actions through a named-command manager.
 * Commands are tied to their UI elements when the control loads, and four handlers answer the
 * manager's questions: can each command run, is it visible, is it toggled, and what happens when
 * it runs. The LimitedMode flag is the shared switch, and most methods branch on it to forward
 * work to one child list or the other. Setters for Sort, ViewMode and the Allow flags store the
 * value and then refresh command state, so menu checks and visibility follow the fields. Items are
 * loaded through one of the Initialize methods, which reset sort, view mode and filter text before
 * filling the active list and updating the count.
 */
using Morph.Controls.NameSelector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls.NameSelector;

/// <summary>
/// Interaction logic for NameSelector.xaml
/// </summary>
internal partial class NameSelector
{
	#region Properties

	/// <summary>
	/// Passed to the child list's required check in Validate, so it names this field in any message
	/// raised there; empty by default.
	/// </summary>
	public string FieldName { get; set; } = string.Empty;

	#endregion

	#region Fields

	/// <summary>
	/// Filled in InitializeCommands on Loaded and cleaned up on Unloaded, so commands are wired
	/// only while the control is loaded.
	/// </summary>
	public ShellController CommandManager = new ShellController();

	#region Command Names

	/// <summary>
	/// These keys are used both when registering UI elements and in the handler switches below, so
	/// a name must match in both places to get its own case.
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

	#endregion

	/// <summary>
	/// When true, work goes to ctlLimited and the full list is hidden; otherwise it goes to
	/// ctlItems. Change it through LimitedMode so the visibility of both lists is updated.
	/// </summary>
	bool _limitedMode;
	private bool _allowSelectUnselect = true;
	private bool _allowSort = true;
	private bool _allowFilter = true;
	/// <summary>
	/// Count display and paste start off, while select/unselect, sort and filter start on.
	/// </summary>
	private bool _allowCount;
	private bool _allowPaste;
	private bool _sort;
	private FilterMode _viewMode;
	private bool _isReadOnly;

	#endregion

	#region Construct and Initialize

	public NameSelector()
	{
		this.InitializeComponent();
	}

	public bool AreItemsInitialized { get; set; }

	/// <summary>
	/// Loaded can fire more than once in WPF, pairing with the cleanup done on Unloaded.
	/// </summary>
	private void control_Loaded(object sender, RoutedEventArgs e)
	{
		InitializeCommands();
	}

	private void control_Unloaded(object sender, RoutedEventArgs e)
	{
		this.CommandManager.Cleanup();
	}

	private void InitializeCommands()
	{
		// The manager is initialized first, then each command is tied to its UI element; the third
		// argument is an extra element, a text block or separator, or null.
		CommandManager.Initialize();
		CommandManager.Add(FilterCommandName, ctlFilter, null);
		CommandManager.Add(SelectAllCommandName, lnkSelectAll, tbSelect);
		CommandManager.Add(UnselectAllCommandName, lnkUnselectAll, null);
		CommandManager.Add(SortAscCommandName, mnuSortAsc, null);
		CommandManager.Add(SortDescCommandName, mnuSortNone, sepSort);
		CommandManager.Add(ShowAllCommandName, mnuShowAll, null);
		CommandManager.Add(ShowSelectedCommandName, mnuShowSelected, null);
		CommandManager.Add(ShowNotSelectedCommandName, mnuShowNotSelected, null);
		CommandManager.Add(ShowMissingCommandName, mnuShowMissing, null);
		CommandManager.Add(CopyAllCommandName, mnuCopyAll, null);
		CommandManager.Add(CopySelectedCommandName, mnuCopySelected, null);
		CommandManager.Add(InvertSelectionCommandName, mnuInvertSelection, null);
		CommandManager.Add(PasteSelectionCommandName, mnuPasteSelection, null);
		// Connect and the four subscriptions come after all the Adds, and UpdateCommands runs
		// last, so the first state query already reaches the handlers below.
		CommandManager.Connect(this);
		CommandManager.CommandCanExecute += commandManager_CommandCanExecute;
		CommandManager.CommandIsVisible += commandManager_CommandIsVisible;
		CommandManager.CommandIsToggled += commandManager_CommandIsToggled;
		CommandManager.CommandExecuted += commandManager_CommandExecuted;
		UpdateCommands();
	}

	/// <summary>
	/// Asks the manager to re-query the handlers below; property setters call this so menu and link
	/// states track the current options.
	/// </summary>
	public void UpdateCommands()
	{
		this.CommandManager.Update();
	}

	#endregion

	#region CommandManager Events

	/// <summary>
	/// Enables each command by checking whichever list LimitedMode selects. Example: with
	/// LimitedMode false, CopyAll is enabled only if ctlItems reports visible items. The four Show
	/// commands are disabled in limited mode, and any command without a case here is enabled.
	/// </summary>
	private void commandManager_CommandCanExecute(object? sender, StatusEventArgs e)
	{
		switch (e.Command)
		{
			case CopyAllCommandName:
				e.Value = _limitedMode ? ctlLimited.HasItems() : ctlItems.HasVisibleItems();
				break;
			case CopySelectedCommandName:
				e.Value = _limitedMode ? ctlLimited.HasSelection() : ctlItems.HasNewItems();
				break;
			case ShowAllCommandName:
			case ShowSelectedCommandName:
			case ShowNotSelectedCommandName:
			case ShowMissingCommandName:
				e.Value = !_limitedMode;
				break;
			case InvertSelectionCommandName:
				e.Value = _limitedMode ? ctlLimited.HasItems() : ctlItems.HasAllItems();
				break;
			case PasteSelectionCommandName:
				// Paste needs all three: full mode, AllowPaste set, and text on the clipboard.
				e.Value = _limitedMode == false && this.AllowPaste && CheckListBox.ClipboardHasText();
				break;
			default:
				e.Value = true;
				break;
		}
	}

	/// <summary>
	/// Sets menu check marks: the two sort entries are opposites driven by Sort, and at most one
	/// Show entry matches ViewMode.
	/// </summary>
	private void commandManager_CommandIsToggled(object? sender, TextEventArgs e)
	{
		switch (e.Command)
		{
			case SortAscCommandName:
				e.Value = this.Sort;
				break;
			case SortDescCommandName:
				e.Value = !this.Sort;
				break;
			case ShowAllCommandName:
				e.Value = this.ViewMode == FilterMode.Full;
				break;
			case ShowSelectedCommandName:
				e.Value = this.ViewMode == FilterMode.SelectedOnly;
				break;
			case ShowNotSelectedCommandName:
				e.Value = this.ViewMode == FilterMode.UnselectedOnly;
				break;
			case ShowMissingCommandName:
				e.Value = this.ViewMode == FilterMode.MissingOnly;
				break;
		}
	}

	/// <summary>
	/// Visibility follows the Allow flags; no value is set for commands without a case here.
	/// </summary>
	private void commandManager_CommandIsVisible(object? sender, StateChangeEventArgs e)
	{
		switch (e.Command)
		{
			case FilterCommandName:
				e.Value = AllowFilter;
				break;
			case SelectAllCommandName:
			case UnselectAllCommandName:
				e.Value = AllowSelectUnselect;
				break;
			case SortAscCommandName:
			case SortDescCommandName:
				e.Value = AllowSort;
				break;
			case PasteSelectionCommandName:
				e.Value = AllowPaste;
				break;
		}
	}

	/// <summary>
	/// Runs a command by name, forwarding to the private helpers below or directly to a child list.
	/// </summary>
	private void commandManager_CommandExecuted(object? sender, ValueChangedEventArgs e)
	{
		switch (e.Command)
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
				SetSort(sort: true);
				break;
			case SortDescCommandName:
				SetSort(sort: false);
				break;
			case ShowAllCommandName:
				SetViewMode(FilterMode.Full);
				break;
			case ShowSelectedCommandName:
				SetViewMode(FilterMode.SelectedOnly);
				break;
			case ShowNotSelectedCommandName:
				SetViewMode(FilterMode.UnselectedOnly);
				break;
			case ShowMissingCommandName:
				SetViewMode(FilterMode.MissingOnly);
				break;
			case CopyAllCommandName:
				CopyAll();
				break;
			case CopySelectedCommandName:
				CopySelected();
				break;
			case InvertSelectionCommandName:
				if (_limitedMode)
					ctlLimited.ResetItems();
				else
				{
					// After the reset, the filter, sort and view mode are reapplied so the shown
					// list still matches the current settings.
					ctlItems.ResetVisibleItems();
					ctlItems.ApplyFilter(FilterText, Sort, ViewMode);
				}

				break;
			case PasteSelectionCommandName:
				// There is no limited-mode branch here; CanExecute reports this command disabled
				// in limited mode.
				ctlItems.PasteFromClipboard();
				break;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Use the InitializeWithTags() method if you need to record non-string objects 
	/// (e.g. are using Tag properties).
	/// </summary>
	public void Initialize(IEnumerable<string> items, IEnumerable<string> selectedItems, bool sort)
	{
		// Sort and view mode are reset through the properties, which also refresh commands, and
		// the filter box is cleared so the new items start unfiltered. In limited mode only
		// selectedItems is passed on and items is not used.
		this.Sort = sort;
		this.ViewMode = FilterMode.Full;
		ctlFilter.Clear();

		if (_limitedMode)
			ctlLimited.SetStringItems(selectedItems, sort);
		else
			ctlItems.SetItems(items, selectedItems, sort);

		// The count and AreItemsInitialized are updated only after the list is filled; Clear sets
		// the flag back to false.
		ShowCount();
		this.AreItemsInitialized = true;
	}

	/// <summary>
	/// Availble values: (string, object) Item1 is the name, Item2 is the value, can be null.
	/// 
	/// Use this method if you need to record non-string objects (e.g. are using Tag properties).
	/// </summary>
	public void InitializeWithTags(IEnumerable<Tuple<string, object?>> items, IEnumerable<Tuple<string, object?>> selectedItems, bool sort)
	{
		// Same sequence as Initialize, but with (name, tag) pairs so callers can read the tags
		// back through SelectedTags.
		Sort = sort;
		ViewMode = FilterMode.Full;
		ctlFilter.Clear();
		if (_limitedMode)
			ctlLimited.SetStringItems(selectedItems, sort);
		else
			ctlItems.SetItems(items, selectedItems, sort);

		ShowCount();
		this.AreItemsInitialized = true;
	}

	/// <summary>
	/// Tagged items with plain-string selections; hasImages reaches only the full list, since
	/// limited mode gets just the selected names.
	/// </summary>
	public void InitializeWithTagsAndStrings(IEnumerable<Tuple<string, object?>> items, IEnumerable<string> selectedItems, bool sort, bool hasImages = false)
	{
		Sort = sort;
		ViewMode = FilterMode.Full;
		ctlFilter.Clear();
		if (_limitedMode)
			ctlLimited.SetStringItems(selectedItems, sort);
		else
			ctlItems.SetTaggedItems(items, selectedItems, sort, hasImages);

		ShowCount();
		this.AreItemsInitialized = true;
	}

	public void InitializeWithOrdinals(IEnumerable<int> items, IEnumerable<int> selectedItems)
	{
		// Each number becomes a ("#n", n) pair, for example 7 becomes ("#7", 7); the tag keeps the
		// int so SelectedOrdinals can convert it back.
		var newItems = items.Select(a => new Tuple<string, object?>(string.Format("#{0}", a), a)).ToList();
		var newSelectedItems = selectedItems.Select(a => new Tuple<string, object?>(string.Format("#{0}", a), a)).ToList();

		// Ordered by the numeric tag rather than the text, so #10 follows #9 instead of #1; sort
		// false is then passed so no text sort is requested.
		newItems = newItems.OrderBy(a => a.Item2).ToList();
		InitializeWithTags(newItems, newSelectedItems, sort: false);
	}

	/// <summary>
	/// Joins names one per line. In full mode only visible items are copied, so an active filter
	/// limits what reaches the clipboard. Nothing is copied when the joined text is empty.
	/// </summary>
	private void CopyAll()
	{
		string copyText = string.Empty;

		if (_limitedMode)
		{
			if (ctlLimited.HasItems())
				copyText = string.Join(Environment.NewLine, ctlLimited.GetItemNames());
		}
		else
		{
			if (ctlItems.HasVisibleItems())
				copyText = string.Join(Environment.NewLine, ctlItems.GetVisibleItemTexts());
		}

		if (!string.IsNullOrEmpty(copyText))
			ClipboardHelper.Copy(copyText, this);
	}

	/// <summary>
	/// Same as CopyAll but for selected names; in full mode only checked items that are also
	/// visible are copied.
	/// </summary>
	private void CopySelected()
	{
		string copyText = string.Empty;

		if (_limitedMode)
		{
			if (ctlLimited.HasSelection())
				copyText = string.Join(Environment.NewLine, ctlLimited.GetSelectedNames());
		}
		else
		{
			if (ctlItems.HasVisibleMarkedItems())
				copyText = string.Join(Environment.NewLine, ctlItems.GetVisibleCheckedTexts());
		}

		if (!string.IsNullOrEmpty(copyText))
			ClipboardHelper.Copy(copyText, this);
	}

	/// <summary>
	/// Sets the focus to the NameSelector.
	/// </summary>
	public void Focus()
	{
		// In full mode, focus goes to the list when it has items, otherwise to the Select All
		// link.
		if (_limitedMode)
			ctlLimited.FocusList();
		else
		{
			if (ctlItems.HasAllItems())
				ctlItems.Focus();
			else
				lnkSelectAll.FocusLink();
		}
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Swaps which child list is visible and restyles the frame; items are not moved between the
	/// two lists.
	/// </summary>
	public bool LimitedMode
	{
		get => _limitedMode;
		set
		{
			_limitedMode = value;
			SetAvailabilityOfControls();
		}
	}

	/// <summary>
	/// Also feeds ShowControls, but this setter does not re-evaluate the controls row; that happens
	/// in SetAvailabilityOfControls or IsReadOnly.
	/// </summary>
	public bool AllowSelectUnselect
	{
		get => _allowSelectUnselect;
		set
		{
			_allowSelectUnselect = value;
			UpdateCommands();
		}
	}

	public bool AllowSort
	{
		get => _allowSort;
		set
		{
			_allowSort = value;
			UpdateCommands();
		}
	}

	public bool AllowFilter
	{
		get => _allowFilter;
		set
		{
			_allowFilter = value;
			UpdateCommands();
		}
	}

	/// <summary>
	/// The count label shows only in full mode with this flag on, so both its visibility and its
	/// text are refreshed.
	/// </summary>
	public bool AllowCount
	{
		get => _allowCount;
		set
		{
			_allowCount = value;
			SetAvailabilityOfControls();
			ShowCount();
		}
	}

	public bool AllowPaste
	{
		get => _allowPaste;
		set
		{
			this._allowPaste = value;
			UpdateCommands();
		}
	}

	/// <summary>
	/// Gets whether items are sorted.
	/// Set this value to make it false or true, if desired.
	/// </summary>
	public bool Sort
	{
		get => _sort;
		set
		{
			this._sort = value;
			UpdateCommands();
		}
	}

	/// <summary>
	/// Records the mode and refreshes menu checks only; SetViewMode also reapplies the filter to
	/// the list.
	/// </summary>
	public FilterMode ViewMode
	{
		get => _viewMode;
		set
		{
			this._viewMode = value;
			UpdateCommands();
		}
	}

	/// <summary>
	/// Read from the filter box each time a filter is applied.
	/// </summary>
	private string FilterText => ctlFilter.Text;

	/// <summary>
	/// In limited mode every item in that list is returned as selected, since its item names are
	/// used rather than a selection.
	/// </summary>
	public List<string> SelectedItems => _limitedMode ? ctlLimited.GetItemNames() : ctlItems.GetCheckedItemTexts();
	public List<object?> SelectedTags => _limitedMode ? ctlLimited.GetItemObjects() : ctlItems.GetCheckedItemTags();
	/// <summary>
	/// Each checked tag goes through Convert.ToInt32, which suits items loaded by
	/// InitializeWithOrdinals, where the tags are ints.
	/// </summary>
	public List<int> SelectedOrdinals => _limitedMode ? ctlLimited.GetItemIndexes() : ctlItems.GetCheckedItemTags().Select(Convert.ToInt32).ToList();

	public bool HasImages
	{
		get => ctlItems.HasImages;
		set => ctlItems.SetHasImages(value);
	}

	public Func<object, ImageSource?>? ExternalGetItemImageCallback
	{
		get => ctlItems.GetImageSelector();
		set => ctlItems.SetImageSelector(value);
	}

	public Func<object, string?>? ExternalGetItemImageToolTipCallback
	{
		get => ctlItems.GetTextSelector();
		set => ctlItems.SetTextSelector(value);
	}

	#endregion

	#region Palette Members

	/// <summary>
	/// Returns the active list's required check, passing FieldName and the callback to run before
	/// any message.
	/// </summary>
	public bool Validate(Action? beforeMessageCallback = null)
	{
		return _limitedMode
			? ctlLimited.TryRequireItems(FieldName, beforeMessageCallback)
			: ctlItems.TryRequireSelection(FieldName, beforeMessageCallback);
	}

	/// <summary>
	/// Empties only the active list; the other list and the filter text are left as they are.
	/// </summary>
	public void Clear()
	{
		if (_limitedMode)
			ctlLimited.ClearSource();
		else
			ctlItems.ClearItems();
		
		this.AreItemsInitialized = false;
	}

	#endregion

	#region EventHandlers

	/// <summary>
	/// Refreshes command states when the More menu opens, so paste reflects the current clipboard.
	/// </summary>
	private void cmnuMore_Opened(object sender, RoutedEventArgs e)
	{
		this.UpdateCommands();
	}

	/// <summary>
	/// Count and command states are updated before SelectionChanged is raised, so subscribers see a
	/// current display.
	/// </summary>
	private void ctlItems_SelectionChanged(object? sender, EventArgs e)
	{
		ShowCount();
		this.UpdateCommands();
		OnSelectionChanged(e);
	}

	private void ctlItems_SelectionPasted(object? sender, ObjectEventArgs<List<string>> e)
	{
		OnSelectionPasted(e);
	}

	/// <summary>
	/// Changes in the limited list update the count and raise SelectionChanged, without a command
	/// refresh here.
	/// </summary>
	private void ctlLimited_PropertyChanged(object? sender, EventArgs e)
	{
		ShowCount();
		OnSelectionChanged(e);
	}

	/// <summary>
	/// Limited mode re-sorts its list directly; full mode reapplies filter, sort and view mode
	/// together.
	/// </summary>
	private void SetSort(bool sort)
	{
		this.Sort = sort;
		if (_limitedMode)
			ctlLimited.SortItems(this.Sort);
		else
			ctlItems.ApplyFilter(this.FilterText, this.Sort, this.ViewMode);
	}

	/// <summary>
	/// Always targets ctlItems, since the Show commands are disabled in limited mode.
	/// </summary>
	private void SetViewMode(FilterMode viewMode)
	{
		this.ViewMode = viewMode;
		ctlItems.ApplyFilter(this.FilterText, this.Sort, this.ViewMode);
	}

	private void ApplyFilter()
	{
		if (_limitedMode)
			ctlLimited.FilterItems(this.FilterText, this.Sort);
		else
			ctlItems.ApplyFilter(this.FilterText, this.Sort, this.ViewMode);
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Recomputes visibility and styling from the current flags. With neither select/unselect nor
	/// filter allowed, the frame uses the interior brush, no border or padding and a transparent
	/// background; otherwise it gets a 1-unit border and 3 units of padding.
	/// </summary>
	private void SetAvailabilityOfControls()
	{
		WpfUtil.SetVisibility(!_limitedMode, bdrNormal);
		WpfUtil.SetVisibility(_limitedMode, ctlLimited);
		WpfUtil.SetVisibility(!_limitedMode && _allowCount, tbCount);
		WpfUtil.SetVisibility(!IsReadOnly && ShowControls, gridControls);
		Brush normalBorderBrush = (Brush)this.FindResource(ResN.Color.BackgroundEntry);
		Brush readOnlyBorderBrush = (Brush)this.FindResource(ResN.Color.BackgroundInterior);
		bdrNormal.BorderBrush = ShowControls ? normalBorderBrush : readOnlyBorderBrush;
		ctlLimited.HighlightBrush = ShowControls ? normalBorderBrush : readOnlyBorderBrush;
		border.BorderThickness = ShowControls ? new Thickness(1) : new Thickness(0);
		border.Padding = ShowControls ? new Thickness(3) : new Thickness(0);
		border.Background = ShowControls ? (Brush)this.FindResource(ResN.Color.BackgroundInterior) : Brushes.Transparent;
	}

	private void ShowCount()
	{
		if (!_limitedMode && _allowCount)
		{
			var count = ctlItems.GetCheckedItemTexts().Count;
			// Example: three checked items give the quantity string for 3 followed by " selected";
			// zero gives the fixed no-items text.
			this.tbCount.Text = count == 0 ? "(no items selected)" : ContractsUtil.QuantityString(count, RES.Items) + " selected";
		}
		else
			this.tbCount.Text = string.Empty;
	}

	public void SelectAll()
	{
		if (_limitedMode)
			ctlLimited.SelectAllItems();
		else
			ctlItems.CheckAllVisible();
	}

	public void UnselectAll()
	{
		if (_limitedMode)
			ctlLimited.ClearSelection();
		else
			ctlItems.UncheckAllVisible();
	}

	/// <summary>
	/// Works on the full list only, whatever LimitedMode is.
	/// </summary>
	public void SelectAt(int index)
	{
		ctlItems.MarkItemChecked(index);
	}

	#endregion

	#region Visual Properties

	public string RemoveButtonText
	{
		get => ctlLimited.GetText();
		set => ctlLimited.SetText(value);
	}

	/// <summary>
	/// Sets the placeholder on both lists so either mode shows the same empty text.
	/// </summary>
	public string EmptyDisplayName
	{
		get => ctlItems.GetPlaceholder();
		set
		{
			ctlItems.SetPlaceholder(value);
			ctlLimited.SetDefaultText(value);
		}
	}

	/// <summary>
	/// Write-only; SetAvailabilityOfControls overwrites these values from ShowControls the next
	/// time it runs.
	/// </summary>
	public bool ShowBorder
	{
		set
		{
			border.BorderThickness = value ? new Thickness(1) : new Thickness(0);
			border.Padding = value ? new Thickness(3) : new Thickness(0);
		}
	}

	public bool IsRequired
	{
		get => ctlItems.IsRequired;
		set => ctlItems.IsRequired = value;
	}

	/// <summary>
	/// True when either select/unselect or filtering is allowed; drives the controls row and the
	/// border styling.
	/// </summary>
	private bool ShowControls => AllowSelectUnselect || AllowFilter;

	public string PasteDialogTitle
	{
		get => ctlItems.GetPasteTitle();
		set => ctlItems.SetPasteTitle(value);
	}

	public string PasteDialogAddReplaceOptions
	{
		get => ctlItems.GetPasteMessage();
		set => ctlItems.SetPasteMessage(value);
	}

	/// <summary>
	/// Optional validation of the items pasted in the Paste Selection feature.
	/// </summary>
	public Func<string, bool> PastedValueValidationCallback
	{
		get => ctlItems.GetItemFilter();
		set => ctlItems.SetItemFilter(value);
	}

	public bool IsReadOnly
	{
		get => _isReadOnly;
		set
		{
			_isReadOnly = value;
			// Hides the controls row and disables the full list; the limited list's enabled state
			// is not changed here.
			WpfUtil.SetVisibility(!value && ShowControls, gridControls);
			ctlItems.IsEnabled = !value;
		}
	}

	#endregion
	#region Progress Indicator

	/// <summary>
	/// Displays a modal progress indicator, with or without text above it. 
	/// It also disables interaction.
	/// Must be called on the UI thread.
	/// </summary>
	public void ShowProgressIndicator(string text = "")
	{
		// The loading call is started over the border element and not awaited, so this method
		// returns at once.
		ctlProgress.ShowLoadingAsync(text, 50, [border], null);
	}

	/// <summary>
	/// Hides the progress indictator and reactivates interaction.
	/// Must be called on the UI thread.
	/// </summary>
	public void HideProgressIndicator()
	{
		ctlProgress.SetBusy(true);
		// After the progress control call, visibility and styling are recomputed from the current
		// flags.
		this.SetAvailabilityOfControls();
	}

	/// <summary>
	/// Hides progress indictator and reactivates interaction.
	/// Must be called on the UI thread.
	/// </summary>
	public void CancelProgressIndicator()
	{
		// Unlike HideProgressIndicator, this does not recompute control visibility.
		ctlProgress.CancelLoading();
	}

	#endregion

	#region Event Handling

	/// <summary>
	/// SelectionChanged
	/// </summary>
	public event EventHandler? SelectionChanged;

	/// <summary>
	/// Called to raise the SelectionChanged event.
	/// </summary>
	/// <param name="e">EventArgs</param>
	protected virtual void OnSelectionChanged(EventArgs e)
	{
		// Raised with this control as sender, so subscribers see the selector rather than an inner
		// list.
		SelectionChanged?.Invoke(this, e);
	}

	/// <summary>
	/// SelectionPasted
	/// </summary>
	public event ObjectEventHandler<List<string>>? SelectionPasted;

	/// <summary>
	/// Called to raise the SelectionPasted event.
	/// </summary>
	/// <param name="e">EventArgs</param>
	protected virtual void OnSelectionPasted(ObjectEventArgs<List<string>> e)
	{
		// Passes the pasted-names args from ctlItems on unchanged, with this control as sender.
		SelectionPasted?.Invoke(this, e);
	}
	#endregion
}
