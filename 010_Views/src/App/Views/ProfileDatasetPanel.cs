/*
 * Hosts a horizontal strip of ProfileFieldButton columns for profiling a Dataset through a
 * ProfileDatasetView, and keeps the buttons, the view's field views and the visible placeholders
 * in step. Public methods and button callbacks add, remove, select, reorder and apply columns;
 * each change that reaches the view goes through a cancellable call, and
 * OperationCanceledException is swallowed so a cancelled change raises no ProfileChanged or
 * FilteredDatasetChanged. The buttons live only in columnPanel's children, which act as the list
 * of columns. SetDataset must bind a dataset and view before column states, selections or filters
 * mean anything, and the cancellation factory and busy action are supplied from outside.
 */
namespace App.Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.FSContracts.Profiling.Views;
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using ViewSelectionMode = Morph.FSContracts.Profiling.Views.SelectionMode;

    internal partial class ProfileDatasetPanel : UserControl
    {
        /// <summary>
        /// Widths used for every column added without saved widths; ApplyFilters instead takes the
        /// widths stored in each filter.
        /// </summary>
        private const int DefaultColumnWidth = 230;
        private const int DefaultValuesColumnWidth = 120;
        private const int DefaultCountColumnWidth = 80;

        /// <summary>
        /// Null whenever dataset is null; SetDataset assigns both fields together and moves the
        /// counts-updated subscription to the new view.
        /// </summary>
        private ProfileDatasetView profileDatasetView;
        /// <summary>
        /// Default text shown in the title label when no dataset is bound; SetDatasetTitle replaces
        /// it.
        /// </summary>
        private string datasetTitle = StringLookup.Get(-1811244129);
        private ContextMenu columnMenu;
        private ContextMenu panelMenu;
        private MenuItem copyMenuItem;
        private MenuItem removeAllMenuItem;
        private Func<bool> copyEnabled;
        private Action copyAction;
        private Dataset dataset;
        /// <summary>
        /// Non-null only while a drop indicator adorner is on this control's adorner layer;
        /// ShowDropIndicator and HideDropIndicator keep at most one.
        /// </summary>
        private DropIndicatorAdorner dropIndicator;
        private DropTargetLabel dropTarget;
        /// <summary>
        /// Invoked once per cancellable operation by GetCancellationToken; while unset, operations
        /// use CancellationToken.None and cannot be cancelled.
        /// </summary>
        private Func<CancellationTokenSource> cancellationSourceFactory;
        private Action busyStartAction;

        /// <summary>
        /// Private events; outside code attaches only through the matching Subscribe and
        /// Unsubscribe methods further down.
        /// </summary>
        private event EventHandler ColumnAdded;
        private event EventHandler ColumnRemoved;
        private event EventHandler AllColumnsRemoved;
        private event EventHandler SelectionChanged;
        private event EventHandler ColumnSortChanged;
        private event EventHandler ColumnValuesChanged;
        private event EventHandler ColumnsReordered;
        private event EventHandler ProfileChanged;
        private event ObjectEventHandler<IDataset> FilteredDatasetChanged;

        /// <summary>
        /// Created in code by InitializeComponent; they are null until it has run, so the
        /// constructor calls it first.
        /// </summary>
        internal Grid contentGrid;
        internal DatasetTitleLabel datasetTitleLabel;
        internal TextBlock emptyMessage;
        internal DropZone dropZone;
        internal StackPanel columnPanel;
        internal DropTargetLabel columnDropTarget;

        /// <summary>
        /// Guards InitializeComponent so a second call does not build the visual tree again.
        /// </summary>
        private bool contentLoaded;

        /// <summary>
        /// InitializeComponent must run before InitializeContextMenu, because that method looks up
        /// the menu resource and items registered there, and before dropZone.Reset, which needs the
        /// drop zone created.
        /// </summary>
        public ProfileDatasetPanel()
        {
            InitializeComponent();
            InitializeContextMenu();
            dropZone.Reset();
        }

        public bool HasNoDataset()
        {
            return this.dataset == null;
        }

        /// <summary>
        /// Leaving the panel with keyboard focus deselects every column; ClearSelection raises
        /// SelectionChanged only if a column was selected.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(
            DependencyPropertyChangedEventArgs eventArgs)
        {
            if (!IsKeyboardFocusWithin)
            {
                ClearSelection();
            }

            base.OnIsKeyboardFocusWithinChanged(eventArgs);
        }

        /// <summary>
        /// Builds a button for the column, wires all of its callbacks, appends it as the last child
        /// of columnPanel and selects it. When a dataset is bound the state is Missing if the
        /// dataset has no field of that name, otherwise Ready; with no dataset the state is left as
        /// the button sets it. It raises no ColumnAdded, so public callers raise that themselves.
        /// The unsubscribe list in RemoveProfileFieldButtonFromClientControl must stay in step with
        /// the subscriptions here.
        /// </summary>
        private ProfileFieldButton AddProfileFieldButtonInternal(
            string columnName, FilterSortColumn sortColumn, SortOrderWithNone sortOrder,
            int requestedFieldCtrlWidth, int requestedFilteredFieldsValuesCtrlWidth, int requestedFilteredFieldsCountCtrlWidth)
        {
            var fieldButton = new ProfileFieldButton(columnName, dataset, profileDatasetView);

            fieldButton.SetSort(sortColumn, sortOrder);
            fieldButton.Width = requestedFieldCtrlWidth;
            fieldButton.SetValuesColumnWidth(requestedFilteredFieldsValuesCtrlWidth);
            fieldButton.SetCountColumnWidth(requestedFilteredFieldsCountCtrlWidth);

            fieldButton.SubscribeRemoveRequested(FieldButton_RemoveFilter);
            fieldButton.SubscribeSelectRequested(FieldButton_SelectRequested);
            fieldButton.SubscribeApplyRequested(FieldButton_ApplyRequested);
            fieldButton.SubscribeSortChanged(FieldButton_SortChanged);
            fieldButton.SubscribeValuesChanged(FieldButton_ValuesChanged);
            fieldButton.SubscribeDragStarted(FieldButton_DragStarted);
            fieldButton.DragLeave += FieldButton_DragLeave;
            fieldButton.DragOver += FieldButton_DragOver;
            fieldButton.Drop += FieldButton_Drop;

            // The button keeps the menu current at creation, so a later SetColumnMenu reaches only
            // buttons added afterwards.
            fieldButton.SetColumnMenu(GetColumnMenu());

            columnPanel.Children.Add(fieldButton);

            if (dataset != null)
            {
                FSharpOption<Field> field = dataset.FindField(columnName);

                fieldButton.SetState(OptionExt.IsNone(field) ? ColumnState.Missing : ColumnState.Ready);
            }

            // Selecting also scrolls the new button into view and may raise SelectionChanged.
            SelectFieldButton(fieldButton);
            UpdateShowHideNoDatasetDialogProfileFieldsPresent();

            return fieldButton;
        }

        /// <summary>
        /// Adds without checking for an existing column of the same name; GetProfileFieldButton
        /// uses SingleOrDefault, which throws once two buttons share a name.
        /// </summary>
        public void AddColumnByName(string columnName)
        {
            AddProfileFieldButtonInternal(
                columnName,
                default(FilterSortColumn),
                default(SortOrderWithNone),
                DefaultColumnWidth,
                DefaultValuesColumnWidth,
                DefaultCountColumnWidth);

            OnColumnAdded(EventArgs.Empty);
        }

        /// <summary>
        /// Unknown names are ignored and raise no event.
        /// </summary>
        public void RemoveColumn(string columnName)
        {
            var profileFieldButton = GetProfileFieldButton(columnName);

            if (profileFieldButton == null)
            {
                return;
            }

            RemoveColumnControl(profileFieldButton);
            OnColumnRemoved(EventArgs.Empty);
        }

        /// <summary>
        /// The button leaves the panel and loses its callbacks before the view is updated, so it is
        /// gone even if the view update is cancelled or there is no view. When the field view
        /// affects the filtered dataset, every remaining non-missing column is marked Pending
        /// before the removal, because the filtered counts are recomputed; FilteredDatasetChanged
        /// is then raised only in that case. ProfileChanged follows a completed removal either way.
        /// </summary>
        protected void RemoveColumnControl(ProfileFieldButton profileFieldButton)
        {
            NotifyBusy();

            RemoveProfileFieldButtonFromClientControl(profileFieldButton);

            if (profileDatasetView != null && profileFieldButton.GetFieldView() != null)
            {
                try
                {
                    var removingLastAppliedFilter =
                        profileFieldButton.GetFieldView().AffectsFilteredDataset();

                    if (removingLastAppliedFilter)
                    {
                        UpdateProfileFieldButtonsFilteredFieldState();
                    }

                    profileDatasetView.RemoveProfileFieldView(
                        profileFieldButton.GetFieldView(), GetCancellationToken());

                    OnProfileChanged(EventArgs.Empty);

                    if (removingLastAppliedFilter)
                    {
                        OnFilteredDatasetChanged(profileDatasetView.FilteredDataset);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Clears the panel first, then asks the view to drop every field view; its return value
        /// says whether any applied filter was removed, which decides whether
        /// FilteredDatasetChanged is raised. AllColumnsRemoved and the visibility update sit
        /// outside the try, so they run even when the view call is cancelled.
        /// </summary>
        public void RemoveAllColumns()
        {
            NotifyBusy();

            RemoveProfileFieldButtonViewsFromClientControl();

            if (profileDatasetView != null)
            {
                try
                {
                    var filterColumnsHaveBeenApplied =
                        profileDatasetView.RemoveAllProfileFieldViews(GetCancellationToken());

                    OnProfileChanged(EventArgs.Empty);

                    if (filterColumnsHaveBeenApplied)
                    {
                        OnFilteredDatasetChanged(profileDatasetView.FilteredDataset);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            UpdateShowHideNoDatasetDialogProfileFieldsPresent();
            OnAllColumnsRemoved(EventArgs.Empty);
        }

        /// <summary>
        /// Copies the buttons with ToList because GetColumns is a live query over
        /// columnPanel.Children, and removing children while enumerating it would throw. Touches
        /// only the UI, not the view's field views, and raises no events.
        /// </summary>
        private void RemoveProfileFieldButtonViewsFromClientControl()
        {
            var fieldButtons = GetColumns().ToList();

            for (int i = fieldButtons.Count - 1; i >= 0; i--)
            {
                RemoveProfileFieldButtonFromClientControl(fieldButtons[i]);
            }
        }

        /// <summary>
        /// Mirrors every subscription made in AddProfileFieldButtonInternal so a removed button can
        /// no longer call back into this panel.
        /// </summary>
        private void RemoveProfileFieldButtonFromClientControl(ProfileFieldButton profileFieldButton)
        {
            columnPanel.Children.Remove(profileFieldButton);

            profileFieldButton.UnsubscribeRemoveRequested(FieldButton_RemoveFilter);
            profileFieldButton.UnsubscribeSelectRequested(FieldButton_SelectRequested);
            profileFieldButton.UnsubscribeApplyRequested(FieldButton_ApplyRequested);
            profileFieldButton.UnsubscribeSortChanged(FieldButton_SortChanged);
            profileFieldButton.UnsubscribeValuesChanged(FieldButton_ValuesChanged);
            profileFieldButton.UnsubscribeDragStarted(FieldButton_DragStarted);
            profileFieldButton.DragLeave -= FieldButton_DragLeave;
            profileFieldButton.DragOver -= FieldButton_DragOver;
            profileFieldButton.Drop -= FieldButton_Drop;
        }

        /// <summary>
        /// Adds the column if absent, which also selects it, and raises ColumnAdded; an existing
        /// column is only selected.
        /// </summary>
        public void ShowColumn(string columnName)
        {
            var fieldButton = GetProfileFieldButton(columnName);

            if (fieldButton == null)
            {
                AddProfileFieldButtonInternal(
                    columnName,
                    default(FilterSortColumn),
                    default(SortOrderWithNone),
                    DefaultColumnWidth,
                    DefaultValuesColumnWidth,
                    DefaultCountColumnWidth);

                OnColumnAdded(EventArgs.Empty);
                return;
            }

            SelectFieldButton(fieldButton);
        }

        /// <summary>
        /// After finding or adding the column, pushes a table-metadata selection built from the
        /// change's selected rows and columns into the button. FilteredDatasetChanged is raised
        /// only when the button reports that the selection applies or removes a filter, and the
        /// dataset passed is null when no view is bound. ProfileChanged is always raised.
        /// </summary>
        public void ShowColumn(ColumnChange change)
        {
            var fieldButton = GetProfileFieldButton(change.ColumnName);

            if (fieldButton == null)
            {
                fieldButton = AddProfileFieldButtonInternal(
                    change.ColumnName,
                    default(FilterSortColumn),
                    default(SortOrderWithNone),
                    DefaultColumnWidth,
                    DefaultValuesColumnWidth,
                    DefaultCountColumnWidth);

                OnColumnAdded(EventArgs.Empty);
            }
            else
            {
                SelectFieldButton(fieldButton);
            }

            fieldButton.SetSelectionMode(ViewSelectionMode.NewTableMetadataSelection(change.GetSelectedRows(), change.GetSelectedColumns()));

            if (fieldButton.ApplyingOrRemovingFilter())
            {
                OnFilteredDatasetChanged(profileDatasetView?.FilteredDataset);
            }

            OnProfileChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing without a view or with a negative row or column. Otherwise ensures the
        /// column exists and hands the view a Select or, for isUnbound, an Unselect: for example
        /// row 3, col 0 with isUnbound true becomes DatasetSelectionMode.NewUnselect(3, 0).
        /// </summary>
        public void SetValueSelection(
            string columnName, int row, int col, bool isUnbound)
        {
            if (profileDatasetView == null || row < 0 || col < 0)
            {
                return;
            }

            var fieldButton = GetProfileFieldButton(columnName);

            if (fieldButton == null)
            {
                fieldButton = AddProfileFieldButtonInternal(
                    columnName,
                    default(FilterSortColumn),
                    default(SortOrderWithNone),
                    DefaultColumnWidth,
                    DefaultValuesColumnWidth,
                    DefaultCountColumnWidth);

                OnColumnAdded(EventArgs.Empty);
            }

            profileDatasetView.Select(isUnbound ? DatasetSelectionMode.NewUnselect(row, col) : DatasetSelectionMode.NewSelect(row, col));

            if (fieldButton.ApplyingOrRemovingFilter())
            {
                OnFilteredDatasetChanged(profileDatasetView.FilteredDataset);
            }

            OnProfileChanged(EventArgs.Empty);
        }

        /// <summary>
        /// False without a view, for a null cell, for an unknown column, or while the column is
        /// Missing or Pending. Otherwise the cell must appear among the field view's applied
        /// selected cells, compared by Contains.
        /// </summary>
        public bool IsCellSelected(string columnName, Cell cell)
        {
            if (profileDatasetView == null || cell == null)
            {
                return false;
            }

            var fieldButton = GetProfileFieldButton(columnName);

            if (fieldButton == null || fieldButton.GetState() != ColumnState.Ready)
            {
                return false;
            }

            var cells = fieldButton.GetFieldView().GetAppliedSelectedCells();

            return !(CollectionUtil.IsListNullOrEmpty(cells)) && cells.Contains(cell);
        }

        /// <summary>
        /// Keeps the rule that at most one button is selected, which GetSelectedColumn depends on
        /// because it uses SingleOrDefault. SelectionChanged is raised only when the selected
        /// button actually changes.
        /// </summary>
        private void SelectFieldButton(ProfileFieldButton profileFieldButton)
        {
            var previouslySelectedTfieldButton = GetSelectedColumn();

            foreach (var fieldButton in GetColumns().Except(new[] { profileFieldButton }))
            {
                fieldButton.IsSelected = false;
            }

            profileFieldButton.IsSelected = true;
            profileFieldButton.BringIntoView();

            if (previouslySelectedTfieldButton != profileFieldButton)
            {
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        public void ClearSelection()
        {
            var profileFieldButton = GetSelectedColumn();

            foreach (var fieldButton in GetColumns())
            {
                fieldButton.IsSelected = false;
            }

            if (profileFieldButton != null)
            {
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// fieldButtons is a snapshot taken before any add, so the removal pass checks only columns
        /// that existed at the start and never removes one just added. Because the snapshot is not
        /// updated, a name listed twice and not yet shown is added twice. Adds raise no
        /// ColumnAdded, while each removal goes through RemoveColumn and raises ColumnRemoved.
        /// </summary>
        public void SyncColumnNames(List<string> columnNames)
        {
            bool changed = false;
            var fieldButtons = GetColumnNames();

            foreach (var columnName in columnNames)
            {
                if (!fieldButtons.Contains(columnName))
                {
                    AddProfileFieldButtonInternal(
                        columnName,
                        default(FilterSortColumn),
                        default(SortOrderWithNone),
                        DefaultColumnWidth,
                        DefaultValuesColumnWidth,
                        DefaultCountColumnWidth);

                    changed = true;
                }
            }

            foreach (var field in fieldButtons)
            {
                if (!columnNames.Contains(field))
                {
                    RemoveColumn(field);
                    changed = true;
                }
            }

            if (changed)
            {
                UpdateShowHideNoDatasetDialogProfileFieldsPresent();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the control's thread and blocks the caller until it
        /// is done, so the view may raise this event from any thread. A field view with no matching
        /// button is ignored; otherwise the button leaves Pending for Ready and redraws its counts.
        /// </summary>
        private void ProfileFieldView_FieldViewCountsUpdated(object sender, ProfileFieldViewEventArgs profileFieldViewEventArgs)
        {
            this.Dispatcher.Invoke(() => {
                var profileFieldButton = GetButton(profileFieldViewEventArgs.ProfileFieldView);

                if (profileFieldButton != null)
                {
                    profileFieldButton.SetState(ColumnState.Ready);
                    profileFieldButton.UpdateCountsImagesOnView();
                }
            });
        }

        /// <summary>
        /// Moves keyboard focus to the selected button, if any, so focus stays inside the panel;
        /// losing it would clear the selection through OnIsKeyboardFocusWithinChanged.
        /// </summary>
        private void ProfileFieldsUI_MouseDown(object sender, MouseButtonEventArgs eventArgs)
        {
            GetSelectedColumn()?.Focus();
        }

        /// <summary>
        /// Opens the panel menu only for a right click on empty areas (the drop zone itself, the
        /// grid or the empty message), not on a column button, which carries its own column menu.
        /// </summary>
        private void ProfileFields_MouseUp(object sender, MouseButtonEventArgs eventArgs)
        {
            if (eventArgs.ChangedButton == MouseButton.Right)
            {
                if (Mouse.DirectlyOver == dropZone ||
                    Mouse.DirectlyOver == contentGrid ||
                    Mouse.DirectlyOver == emptyMessage)
                {
                    panelMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Unlike RemoveColumn this also refreshes the placeholder visibility, and it passes the
        /// button's event args on to ColumnRemoved.
        /// </summary>
        private void FieldButton_RemoveFilter(object sender, EventArgs eventArgs)
        {
            RemoveColumnControl((ProfileFieldButton)sender);
            UpdateShowHideNoDatasetDialogProfileFieldsPresent();
            OnColumnRemoved(eventArgs);
        }

        private void FieldButton_SelectRequested(object sender, EventArgs eventArgs)
        {
            SelectFieldButton((ProfileFieldButton)sender);
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Gathers every non-missing column whose field view has unapplied changes. With more than
        /// one, the user chooses: Cancel reverts them all and stops; ApplyCurrentOnly reverts all
        /// but the sender and applies only it; any other answer applies them all. For example,
        /// changed columns A, B and C with B as sender and ApplyCurrentOnly leave A and C reverted
        /// and apply [B]. NotifyBusy runs before the view check, so it fires even when nothing is
        /// applied.
        /// </summary>
        private void FieldButton_ApplyRequested(object sender, EventArgs eventArgs)
        {
            NotifyBusy();

            var fieldButton = (ProfileFieldButton)sender;

            if (profileDatasetView == null)
            {
                return;
            }

            var changedButtons = GetColumns()
                .Where(fb => fb.GetState() != ColumnState.Missing)
                .Where(fb => fb.GetFieldView().HasChanges())
                .ToList();

            if (CollectionUtil.IsListNullOrEmpty(changedButtons))
            {
                return;
            }

            if (changedButtons.Count > 1)
            {
                var action = SelectionPrompt.Show(Window.GetWindow(this));

                if (action == MultiSelectAction.Cancel)
                {
                    foreach (var button in changedButtons)
                    {
                        button.RevertChanges();
                    }

                    return;
                }

                if (action == MultiSelectAction.ApplyCurrentOnly)
                {
                    foreach (var button in changedButtons.Except(new[] { fieldButton }))
                    {
                        button.RevertChanges();
                    }

                    changedButtons = new List<ProfileFieldButton> { fieldButton };
                }
            }

            // Every non-missing column is shown as Pending while the view recomputes; a false
            // result from Apply puts them back to Ready through ResetColumnStates, otherwise
            // counts-updated events set them Ready one by one.
            UpdateProfileFieldButtonsFilteredFieldState();

            var profileFieldViews = changedButtons.Select(fb => fb.GetFieldView()).ToArray();

            try
            {
                if (profileDatasetView.Apply(profileFieldViews, GetCancellationToken()))
                {
                    OnFilteredDatasetChanged(profileDatasetView.FilteredDataset);
                }
                else
                {
                    ResetColumnStates();
                }

                OnProfileChanged(EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void FieldButton_SortChanged(object sender, EventArgs eventArgs)
        {
            OnColumnSortChanged(eventArgs);
        }

        private void FieldButton_ValuesChanged(object sender, EventArgs eventArgs)
        {
            OnColumnValuesChanged(eventArgs);
        }

        /// <summary>
        /// Missing columns keep their state because they have no field in the dataset to recompute.
        /// </summary>
        private void UpdateProfileFieldButtonsFilteredFieldState()
        {
            foreach (var fieldButton in GetColumns())
            {
                if (fieldButton.GetState() != ColumnState.Missing)
                {
                    fieldButton.SetState(ColumnState.Pending);
                }
            }
        }

        /// <summary>
        /// Counterpart of UpdateProfileFieldButtonsFilteredFieldState: every non-missing column
        /// goes back to Ready and redraws its counts without waiting for counts-updated events.
        /// </summary>
        private void ResetColumnStates()
        {
            foreach (var fieldButton in GetColumns())
            {
                if (fieldButton.GetState() != ColumnState.Missing)
                {
                    fieldButton.SetState(ColumnState.Ready);
                    fieldButton.UpdateCountsImagesOnView();
                }
            }
        }

        /// <summary>
        /// Live, unsorted view of the panel's children in display order, left to right; each call
        /// re-reads the children.
        /// </summary>
        protected IEnumerable<ProfileFieldButton> GetColumns()
        {
            return columnPanel.Children.OfType<ProfileFieldButton>();
        }

        protected ProfileFieldButton GetSelectedColumn()
        {
            return GetColumns().SingleOrDefault(fb => fb.IsSelected);
        }

        /// <summary>
        /// Relies on column names being unique; SingleOrDefault throws if two buttons share one.
        /// </summary>
        private ProfileFieldButton GetProfileFieldButton(string columnName)
        {
            return GetColumns().SingleOrDefault(fb => fb.ColumnName == columnName);
        }

        private ProfileFieldButton GetButton(ProfileFieldView profileFieldView)
        {
            return GetColumns().SingleOrDefault(fb => fb.GetFieldView() == profileFieldView);
        }

        public bool HasColumn(string columnName)
        {
            return GetColumns().Any(fb => fb.ColumnName == columnName);
        }

        public List<string> GetColumnNames()
        {
            return GetColumns().Select(fb => fb.ColumnName).ToList();
        }

        public string GetSelectedColumnName()
        {
            return GetSelectedColumn()?.ColumnName;
        }

        /// <summary>
        /// Buttons without a field view, such as Missing ones cleared by SetDataset, count as
        /// having no applied selection.
        /// </summary>
        public bool HasAppliedSelection()
        {
            return GetColumns().Any(fb => fb.GetFieldView() != null && fb.GetFieldView().HasAppliedSelection);
        }

        /// <summary>
        /// Needs an applied selection somewhere and at least two columns: one column with a
        /// selection gives false, two columns with a selection in either gives true.
        /// </summary>
        public bool CanCombineSelections()
        {
            return HasAppliedSelection() && GetColumns().Count() > 1;
        }

        /// <summary>
        /// One filter per button in panel order, Missing columns included; includePartialFilters is
        /// passed through to each button.
        /// </summary>
        public Morph.CSContracts.FilterCollection GetFilters(bool includePartialFilters)
        {
            var filters = new Morph.CSContracts.FilterCollection();

            foreach (var fieldButton in GetColumns())
            {
                filters.Add(fieldButton.GetFilter(includePartialFilters));
            }

            return filters;
        }

        /// <summary>
        /// Replaces the panel's buttons with one per filter, restoring its sort and widths. Old
        /// buttons leave only the UI; the view's field views are not removed here. A null
        /// collection leaves the panel empty and raises nothing. Only buttons that got a field view
        /// receive their saved values and take part in Apply. If Apply returns false, manual
        /// resizing is cleared and states go back to Ready. FilteredDatasetChanged is raised after
        /// any completed Apply, whatever its result.
        /// </summary>
        public void ApplyFilters(Morph.CSContracts.FilterCollection filters)
        {
            RemoveProfileFieldButtonViewsFromClientControl();

            if (filters == null)
            {
                return;
            }

            var profileFieldViews = new List<ProfileFieldView>();

            foreach (var filter in filters)
            {
                var fieldButton = AddProfileFieldButtonInternal(
                    filter.ColumnName, filter.SortColumn, filter.SortOrder,
                    filter.Width, filter.ValueColumnWidth, filter.CountColumnWidth);

                if (fieldButton.GetFieldView() != null)
                {
                    fieldButton.SetValuesInFilteredFieldsDataGrid(filter.Values);

                    profileFieldViews.Add(fieldButton.GetFieldView());
                }
            }

            UpdateProfileFieldButtonsFilteredFieldState();

            if (profileDatasetView != null)
            {
                try
                {
                    if (!profileDatasetView.Apply(profileFieldViews.ToArray(), GetCancellationToken()))
                    {
                        foreach (var fieldButton in GetColumns())
                        {
                            fieldButton.ClearManualResizeState();
                        }

                        ResetColumnStates();
                    }

                    OnFilteredDatasetChanged(profileDatasetView.FilteredDataset);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Captures the current columns as non-partial filters and rebuilds the buttons from them,
        /// then binds a fresh ProfileDatasetView over the same dataset so SetDataset rebinds each
        /// button, and finally reports the filtered dataset, which is null when no dataset is
        /// bound.
        /// </summary>
        public void Reload()
        {
            ApplyFilters(GetFilters(false));

            if (dataset != null)
            {
                SetDataset(dataset, new ProfileDatasetView(dataset));
            }
            else
            {
                SetDataset(null, null);
            }

            OnFilteredDatasetChanged(profileDatasetView?.FilteredDataset);
        }

        /// <summary>
        /// The title label shows only when no dataset is bound. With a dataset and at least one
        /// column the drop zone shows; with a dataset and no columns the empty message shows
        /// instead; with no dataset both are hidden.
        /// </summary>
        private void UpdateShowHideNoDatasetDialogProfileFieldsPresent()
        {
            WpfUtil.SetVisibility(HasNoDataset(), datasetTitleLabel);

            if (!HasNoDataset())
            {
                var fieldButtonsPresent = !CollectionUtil.IsEnumerableNullOrEmpty(GetColumns());

                WpfUtil.SetVisibility(fieldButtonsPresent, dropZone);
                WpfUtil.SetVisibility(!(fieldButtonsPresent), emptyMessage);
                return;
            }

            WpfUtil.SetVisibility(false, dropZone, emptyMessage);
        }

        public string GetDatasetTitle()
        {
            return datasetTitle;
        }

        /// <summary>
        /// Only stores the text; the label picks it up on the next SetDataset call that leaves no
        /// dataset bound.
        /// </summary>
        public void SetDatasetTitle(string text)
        {
            this.datasetTitle = text;
        }

        public string GetEmptyMessage()
        {
            return emptyMessage.Text;
        }

        public void SetEmptyMessage(string text)
        {
            emptyMessage.Text = text;
        }

        public ContextMenu GetColumnMenu()
        {
            return columnMenu;
        }

        /// <summary>
        /// Affects only buttons created after this call; existing buttons keep the menu they were
        /// given.
        /// </summary>
        public void SetColumnMenu(ContextMenu menu)
        {
            columnMenu = menu;
        }

        public Func<bool> GetCopyEnabled()
        {
            return copyEnabled;
        }

        /// <summary>
        /// The delegate is evaluated each time the panel menu opens; while it is null, Copy stays
        /// disabled.
        /// </summary>
        public void SetCopyEnabled(Func<bool> action)
        {
            copyEnabled = action;
        }

        public Action GetCopyAction()
        {
            return copyAction;
        }

        public void SetCopyAction(Action action)
        {
            copyAction = action;
        }

        /// <summary>
        /// Looks up the menu and its items by the same keys InitializeComponent used for the
        /// resource and the item names, so those keys must stay in step. The panel menu also
        /// becomes the initial column menu.
        /// </summary>
        private void InitializeContextMenu()
        {
            panelMenu = (ContextMenu)FindResource(StringLookup.Get(-1811244160));
            copyMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(panelMenu, StringLookup.Get(-1811244110));
            removeAllMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(panelMenu, StringLookup.Get(-1811244076));

            SetColumnMenu(panelMenu);
        }

        /// <summary>
        /// Copy is enabled only when a delegate is set and returns true; Remove All is enabled only
        /// while at least one column exists.
        /// </summary>
        private void ProfileFieldsUI_ContextMenu_Opened(object sender, RoutedEventArgs eventArgs)
        {
            WpfUtil.EnableControls(
                GetCopyEnabled() != null && GetCopyEnabled()(),
                copyMenuItem);

            WpfUtil.EnableControls(GetColumns().Any(), removeAllMenuItem);
        }

        private void ProfileFieldsUI_ContextMenu_Copy_Click(object sender, RoutedEventArgs eventArgs)
        {
            GetCopyAction()?.Invoke();
        }

        private void ProfileFieldsUI_ContextMenu_RemoveAll_Click(object sender, RoutedEventArgs eventArgs)
        {
            RemoveAllColumns();
        }

        /// <summary>
        /// Unsubscribes from the old view first so a replaced view stops calling back into this
        /// panel. The new view is ignored when the dataset is null, and when the dataset is
        /// non-null the view must be non-null, because it is subscribed to at once. Each existing
        /// column is then checked against the dataset: one without a matching field becomes Missing
        /// and drops its view, and any other becomes Ready and is bound to the new dataset and
        /// view.
        /// </summary>
        public void SetDataset(Dataset newDataset, ProfileDatasetView newProfileDatasetView)
        {
            if (profileDatasetView != null)
            {
                profileDatasetView.ProfileFieldViewCountsUpdated -= ProfileFieldView_FieldViewCountsUpdated;
            }

            dataset = newDataset;

            if (dataset != null)
            {
                profileDatasetView = newProfileDatasetView;
                profileDatasetView.ProfileFieldViewCountsUpdated += ProfileFieldView_FieldViewCountsUpdated;
            }
            else
            {
                profileDatasetView = null;
            }

            if (HasNoDataset())
            {
                datasetTitleLabel.Text = GetDatasetTitle();
            }
            else
            {
                foreach (var fieldButton in GetColumns())
                {
                    if (OptionExt.IsNone(dataset.FindField(fieldButton.ColumnName)))
                    {
                        fieldButton.SetState(ColumnState.Missing);
                        fieldButton.ClearView();
                    }
                    else
                    {
                        fieldButton.SetState(ColumnState.Ready);
                        fieldButton.Bind(fieldButton.ColumnName, dataset, profileDatasetView);
                    }
                }
            }

            UpdateShowHideNoDatasetDialogProfileFieldsPresent();
        }

        protected override void OnDragEnter(DragEventArgs dragEventArgs)
        {
            dropZone.BeginDragHighlight();
            base.OnDragEnter(dragEventArgs);
        }

        protected override void OnDragLeave(DragEventArgs dragEventArgs)
        {
            dropZone.EndDragHighlight();
            base.OnDragLeave(dragEventArgs);
        }

        /// <summary>
        /// Only drags whose data holds a Filter are accepted, which is what FieldButton_DragStarted
        /// puts on the drag; other drags show no drop effect.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs dragEventArgs)
        {
            if (!dragEventArgs.Data.GetDataPresent(typeof(Morph.CSContracts.Filter)))
            {
                dragEventArgs.Effects = DragDropEffects.None;
                return;
            }

            dropZone.UpdateDragEffects(dragEventArgs);
            base.OnPreviewDragOver(dragEventArgs);
        }

        /// <summary>
        /// DragDrop.DoDragDrop blocks until the drag ends, so the external drop target is shown
        /// only for the length of the drag and hidden after a drop or a cancel. The payload is the
        /// button's non-partial filter with a Move effect.
        /// </summary>
        private void FieldButton_DragStarted(object sender, EventArgs eventArgs)
        {
            var fieldButton = (ProfileFieldButton)sender;

            ShowDropTarget();

            DragDrop.DoDragDrop(fieldButton, fieldButton.GetFilter(false), DragDropEffects.Move);

            HideDropTarget();
        }

        private void FieldButton_DragOver(object sender, DragEventArgs dragEventArgs)
        {
            DragOverHandler((ProfileFieldButton)sender, dragEventArgs);
        }

        private void FieldButton_DragLeave(object sender, DragEventArgs dragEventArgs)
        {
            HideDropIndicator();
        }

        private void FieldButton_Drop(object sender, DragEventArgs dragEventArgs)
        {
            DropDownHandler((ProfileFieldButton)sender, dragEventArgs);
        }

        /// <summary>
        /// position is a child index in columnPanel. The call fails if the button is not in the
        /// panel or position is past the last index. For three columns [A, B, C], moving A to 2
        /// removes it to give [B, C] and inserts at 2 to give [B, C, A]. ColumnsReordered is raised
        /// on every successful move, even one back to the same index.
        /// </summary>
        public bool MoveColumn(ProfileFieldButton fieldButton, int position)
        {
            var currentPosition = columnPanel.Children.IndexOf(fieldButton);

            if (currentPosition == -1 || position > (columnPanel.Children.Count - 1))
            {
                return false;
            }

            columnPanel.Children.RemoveAt(currentPosition);
            columnPanel.Children.Insert(position, fieldButton);

            OnColumnsReordered(EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Only one indicator exists at a time; while one is shown, further calls are ignored, so a
        /// caller must hide the old indicator before showing it for another button or side.
        /// </summary>
        public void ShowDropIndicator(ProfileFieldButton fieldButton, bool isAfter)
        {
            if (dropIndicator == null)
            {
                dropIndicator = new DropIndicatorAdorner(fieldButton, isAfter, 0d, null);
                fieldButton.BringIntoView();

                var layer = AdornerLayer.GetAdornerLayer(this);
                layer.Add(dropIndicator);
            }
        }

        /// <summary>
        /// Removes the adorner and clears the field so the next ShowDropIndicator can create a new
        /// one.
        /// </summary>
        public void HideDropIndicator()
        {
            if (dropIndicator != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                layer.Remove(dropIndicator);

                dropIndicator = null;
            }
        }

        /// <summary>
        /// A drag over the bare drop zone, past the last button, is handled as a drag over the last
        /// column, which is null when there are no columns. Elsewhere in the grid, non-Filter data
        /// is refused and marked handled.
        /// </summary>
        private void Configuration_DragOver(object sender, DragEventArgs dragEventArgs)
        {
            if (WpfUtil.ObjectFromPoint(this, dragEventArgs.GetPosition(this)) == dropZone)
            {
                var last = GetColumns().LastOrDefault();

                DragOverHandler(last, dragEventArgs);
                return;
            }

            if (!dragEventArgs.Data.GetDataPresent(typeof(Morph.CSContracts.Filter)))
            {
                dragEventArgs.Effects = DragDropEffects.None;
                dragEventArgs.Handled = true;
            }
        }

        private void Configuration_DragLeave(object sender, DragEventArgs dragEventArgs)
        {
            HideDropIndicator();
        }

        /// <summary>
        /// A drop reaching the grid is treated as a drop on the last column, null when the panel is
        /// empty.
        /// </summary>
        private void Configuration_DragDrop(object sender, DragEventArgs dragEventArgs)
        {
            var last = GetColumns().LastOrDefault();

            DropDownHandler(last, dragEventArgs);
        }

        /// <summary>
        /// The text depends on isReplacing; the empty message is hidden so the hint is not covered,
        /// and HideColumnDropHint restores normal visibility.
        /// </summary>
        public void ShowColumnDropHint(bool isReplacing)
        {
            columnDropTarget.Text = isReplacing ? StringLookup.Get(-1811244048) : StringLookup.Get(-1811244089);
            columnDropTarget.SetHighlighted(false);
            WpfUtil.SetVisibility(true, columnDropTarget);
            WpfUtil.SetVisibility(false, emptyMessage);
            Panel.SetZIndex(columnDropTarget, 0);
        }

        public void HideColumnDropHint()
        {
            WpfUtil.SetVisibility(false, columnDropTarget);
            UpdateShowHideNoDatasetDialogProfileFieldsPresent();
        }

        private void SetFilterExpressionPlaceholderBorderForPendingValidFilter(bool highlighted)
        {
            columnDropTarget.SetHighlighted(highlighted);
        }

        private void PlaceHolderViewModel_DragEnter(object sender, DragEventArgs eventArgs)
        {
            if (IsDragFilterHaveValidDataType(sender, eventArgs))
            {
                SetFilterExpressionPlaceholderBorderForPendingValidFilter(true);
            }
        }

        private void PlaceHolderViewModel_DragLeave(object sender, DragEventArgs eventArgs)
        {
            SetFilterExpressionPlaceholderBorderForPendingValidFilter(false);
        }

        /// <summary>
        /// Marked handled so the drag does not bubble up to contentGrid's own DragOver handler.
        /// </summary>
        private void PlaceHolderViewModel_DragOver(object sender, DragEventArgs eventArgs)
        {
            IsDragFilterHaveValidDataType(sender, eventArgs);
            eventArgs.Handled = true;
        }

        public DropTargetLabel GetDropTarget()
        {
            return dropTarget;
        }

        /// <summary>
        /// Moves the four drag handlers from the old label to the new one so only one label reports
        /// to this panel. A new label gets its text and stays hidden until a column drag starts.
        /// </summary>
        public void SetDropTarget(DropTargetLabel target)
        {
            if (dropTarget != null)
            {
                dropTarget.DragEnter -= DropTarget_DragEnter;
                dropTarget.DragLeave -= DropTarget_DragLeave;
                dropTarget.DragOver -= DropTarget_DragOver;
                dropTarget.Drop -= DropTarget_Drop;
            }

            dropTarget = target;

            if (dropTarget != null)
            {
                dropTarget.DragEnter += DropTarget_DragEnter;
                dropTarget.DragLeave += DropTarget_DragLeave;
                dropTarget.DragOver += DropTarget_DragOver;
                dropTarget.Drop += DropTarget_Drop;
                dropTarget.Text = StringLookup.Get(-1811244164);
                WpfUtil.SetVisibility(false, dropTarget);
            }
        }

        /// <summary>
        /// Inside a Grid, z-index 1 draws the label above siblings at the default 0, which is also
        /// the value ShowColumnDropHint gives columnDropTarget.
        /// </summary>
        public void ShowDropTarget()
        {
            if (dropTarget != null)
            {
                dropTarget.SetHighlighted(false);
                WpfUtil.SetVisibility(true, dropTarget);

                if (dropTarget.Parent is Grid)
                {
                    Panel.SetZIndex(dropTarget, 1);
                }
            }
        }

        public void HideDropTarget()
        {
            if (dropTarget != null)
            {
                WpfUtil.SetVisibility(false, dropTarget);
            }
        }

        private void SetDropTargetHighlighted(bool highlighted)
        {
            if (dropTarget != null)
            {
                dropTarget.SetHighlighted(highlighted);
            }
        }

        private void DropTarget_DragEnter(object sender, DragEventArgs eventArgs)
        {
            if (IsValidDropTargetDrag(sender, eventArgs))
            {
                SetDropTargetHighlighted(true);
            }
        }

        private void DropTarget_DragLeave(object sender, DragEventArgs eventArgs)
        {
            SetDropTargetHighlighted(false);
        }

        /// <summary>
        /// Marked handled so the drag over the label does not reach handlers further up the tree.
        /// </summary>
        private void DropTarget_DragOver(object sender, DragEventArgs eventArgs)
        {
            IsValidDropTargetDrag(sender, eventArgs);
            eventArgs.Handled = true;
        }

        public Func<CancellationTokenSource> GetCancellationSourceFactory()
        {
            return cancellationSourceFactory;
        }

        public void SetCancellationSourceFactory(Func<CancellationTokenSource> factory)
        {
            cancellationSourceFactory = factory;
        }

        public Action GetBusyStartAction()
        {
            return busyStartAction;
        }

        public void SetBusyStartAction(Action action)
        {
            busyStartAction = action;
        }

        /// <summary>
        /// Calls the factory on every cancellable operation, so each operation uses the token of
        /// whatever source the factory returns at that moment.
        /// </summary>
        private CancellationToken GetCancellationToken()
        {
            if (GetCancellationSourceFactory() != null)
            {
                return GetCancellationSourceFactory()().Token;
            }

            return CancellationToken.None;
        }

        /// <summary>
        /// Called before removals and applies so the host can show a busy state; nothing happens
        /// while no action is set.
        /// </summary>
        public void NotifyBusy()
        {
            GetBusyStartAction()?.Invoke();
        }

        public void SubscribeColumnAdded(EventHandler handler)
        {
            ColumnAdded += handler;
        }

        public void UnsubscribeColumnAdded(EventHandler handler)
        {
            ColumnAdded -= handler;
        }

        public void SubscribeColumnRemoved(EventHandler handler)
        {
            ColumnRemoved += handler;
        }

        public void UnsubscribeColumnRemoved(EventHandler handler)
        {
            ColumnRemoved -= handler;
        }

        public void SubscribeAllColumnsRemoved(EventHandler handler)
        {
            AllColumnsRemoved += handler;
        }

        public void UnsubscribeAllColumnsRemoved(EventHandler handler)
        {
            AllColumnsRemoved -= handler;
        }

        public void SubscribeSelectionChanged(EventHandler handler)
        {
            SelectionChanged += handler;
        }

        public void UnsubscribeSelectionChanged(EventHandler handler)
        {
            SelectionChanged -= handler;
        }

        public void SubscribeColumnSortChanged(EventHandler handler)
        {
            ColumnSortChanged += handler;
        }

        public void UnsubscribeColumnSortChanged(EventHandler handler)
        {
            ColumnSortChanged -= handler;
        }

        public void SubscribeColumnValuesChanged(EventHandler handler)
        {
            ColumnValuesChanged += handler;
        }

        public void UnsubscribeColumnValuesChanged(EventHandler handler)
        {
            ColumnValuesChanged -= handler;
        }

        public void SubscribeColumnsReordered(EventHandler handler)
        {
            ColumnsReordered += handler;
        }

        public void UnsubscribeColumnsReordered(EventHandler handler)
        {
            ColumnsReordered -= handler;
        }

        public void SubscribeProfileChanged(EventHandler handler)
        {
            ProfileChanged += handler;
        }

        public void UnsubscribeProfileChanged(EventHandler handler)
        {
            ProfileChanged -= handler;
        }

        public void SubscribeFilteredDatasetChanged(ObjectEventHandler<IDataset> handler)
        {
            FilteredDatasetChanged += handler;
        }

        public void UnsubscribeFilteredDatasetChanged(ObjectEventHandler<IDataset> handler)
        {
            FilteredDatasetChanged -= handler;
        }

        /// <summary>
        /// Raise helpers; the null-conditional call makes raising with no subscribers a no-op, and
        /// derived classes may override them.
        /// </summary>
        protected virtual void OnColumnAdded(EventArgs eventArgs)
        {
            ColumnAdded?.Invoke(this, eventArgs);
        }

        protected virtual void OnColumnRemoved(EventArgs eventArgs)
        {
            ColumnRemoved?.Invoke(this, eventArgs);
        }

        protected virtual void OnAllColumnsRemoved(EventArgs eventArgs)
        {
            AllColumnsRemoved?.Invoke(this, eventArgs);
        }

        protected virtual void OnSelectionChanged(EventArgs eventArgs)
        {
            SelectionChanged?.Invoke(this, eventArgs);
        }

        protected virtual void OnColumnSortChanged(EventArgs eventArgs)
        {
            ColumnSortChanged?.Invoke(this, eventArgs);
        }

        protected virtual void OnColumnValuesChanged(EventArgs eventArgs)
        {
            ColumnValuesChanged?.Invoke(this, eventArgs);
        }

        protected virtual void OnColumnsReordered(EventArgs eventArgs)
        {
            ColumnsReordered?.Invoke(this, eventArgs);
        }

        protected virtual void OnProfileChanged(EventArgs eventArgs)
        {
            ProfileChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Wraps the filtered dataset, which may be null, in ObjectEventArgs for subscribers.
        /// </summary>
        protected virtual void OnFilteredDatasetChanged(IDataset filteredDataset)
        {
            FilteredDatasetChanged?.Invoke(this, new ObjectEventArgs<IDataset>(filteredDataset));
        }

        /// <summary>
        /// A null result from Localizer becomes an empty string, so callers always get a string.
        /// </summary>
        protected string Localize(string text)
        {
            return Localizer.Localize(this, text) ?? string.Empty;
        }

        /// <summary>
        /// Builds the whole visual tree in code: a panel context menu registered as a resource, a
        /// drop-enabled grid holding the title label, the empty message, a drop zone wrapping the
        /// horizontal column panel, and the column drop hint label. The menu item names and
        /// resource key use the same lookups InitializeContextMenu searches for. The contentLoaded
        /// guard makes later calls return at once.
        /// </summary>
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;

            var contextMenu = new ContextMenu();
            contextMenu.Opened += ProfileFieldsUI_ContextMenu_Opened;

            var copyItem = new MenuItem { Name = StringLookup.Get(-1811244110) };
            copyItem.Click += ProfileFieldsUI_ContextMenu_Copy_Click;
            contextMenu.Items.Add(copyItem);

            var removeAllItem = new MenuItem { Name = StringLookup.Get(-1811244076) };
            removeAllItem.Click += ProfileFieldsUI_ContextMenu_RemoveAll_Click;
            contextMenu.Items.Add(removeAllItem);

            Resources.Add(StringLookup.Get(-1811244160), contextMenu);

            contentGrid = new Grid { AllowDrop = true };
            contentGrid.DragOver += Configuration_DragOver;
            contentGrid.DragLeave += Configuration_DragLeave;
            contentGrid.Drop += Configuration_DragDrop;
            contentGrid.MouseDown += ProfileFieldsUI_MouseDown;
            contentGrid.MouseUp += ProfileFields_MouseUp;

            datasetTitleLabel = new DatasetTitleLabel();
            contentGrid.Children.Add(datasetTitleLabel);

            emptyMessage = new TextBlock();
            contentGrid.Children.Add(emptyMessage);

            columnPanel = new StackPanel { Orientation = Orientation.Horizontal };

            dropZone = new DropZone();
            dropZone.Content = columnPanel;
            contentGrid.Children.Add(dropZone);

            columnDropTarget = new DropTargetLabel();
            columnDropTarget.DragEnter += PlaceHolderViewModel_DragEnter;
            columnDropTarget.DragLeave += PlaceHolderViewModel_DragLeave;
            columnDropTarget.DragOver += PlaceHolderViewModel_DragOver;
            contentGrid.Children.Add(columnDropTarget);

            Content = contentGrid;
        }
    }
}
