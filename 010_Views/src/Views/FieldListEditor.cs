/*
 * Edits an ordered list of column names as a stack of rows, each row holding a selector of the
 * dataset's known columns and a remove button. The rows sit under a title row with a list-edit
 * button and above an add button. The StringCollection in _ColumnNames is the model, and the
 * DockPanels in UiStackPanel mirror it one to one in the same order, so a row's position in the
 * panel is the index of its name. The add, remove and selection handlers detach CollectionChanged
 * while they change the list and the panel together, then reattach it, and any other change to the
 * attached list rebuilds every row. ItemsChanged is raised when a row is added or removed;
 * ValueChanged is raised when a selection changes, the whole list is replaced, or the list dialog
 * reports a change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Views {
    internal sealed class FieldListEditor : UserControl {
        /// <summary>
        /// Dataset whose known column names fill each row's selector and whose calculated flag and
        /// field count limit adding. Setting it does not refresh existing rows; it is read only
        /// when a row is created and when button states are updated.
        /// </summary>
        private MetaDataset _dataset;

        private readonly Grid TitleButtonGrid;
        private readonly TextBlock UiTitleTextBlock;
        private readonly IconLabel UiButtonAddModel;
        private readonly ImageButton UiButtonEditList;

        /// <summary>
        /// Backing delegates for the two notifications; callers subscribe through the Add/Remove
        /// handler methods below.
        /// </summary>
        private EventHandler _valueChanged;
        private EventHandler _itemsChanged;

        /// <summary>
        /// Live model list. GetFieldNames hands out this same instance, so changes a caller makes
        /// to it reach the rows through ColumnNames_CollectionChanged once the handler is attached.
        /// It can become null through SetFieldNames.
        /// </summary>
        private StringCollection _ColumnNames = new StringCollection();
        private readonly StackPanel UiStackPanel = new StackPanel();
        /// <summary>
        /// When true, Validate rejects an empty list and the first row's remove button is disabled
        /// while only one name remains.
        /// </summary>
        private bool _isRequired = true;


        public FieldListEditor() {
            TitleButtonGrid = new Grid();
            // Three auto-height rows: row 0 holds the title and the list-edit button, row 1 the
            // field rows, and row 2 the add button.
            WpfUtil.AddGridRows(TitleButtonGrid, GridLength.Auto, GridLength.Auto, GridLength.Auto);

            Content = TitleButtonGrid;

            DockPanel titleRow = ControlFactory.CreateDockPanel(true, null, null);
            {
                UiButtonEditList = ControlFactory.CreateImageButton(ResourceLoader.GetImage("Actions.DeletedTagIcon"),
                    "ODataTriggerControl.ButtonEditList", 24, 24, 16, 16,
                    new Thickness(5, 0, 0, 0), new Thickness(0), null, true, HorizontalAlignment.Center,
                    VerticalAlignment.Center, null, null, UiButtonModel_Click);
                // The button is docked right and added before the title, so it claims the right
                // edge and the title takes the space to its left.
                DockPanel.SetDock(UiButtonEditList, Dock.Right);
                titleRow.Children.Add(UiButtonEditList);

                UiTitleTextBlock = ControlFactory.CreateTextBlock("ODataTriggerControl.ButtonTitle", null,
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
                titleRow.Children.Add(UiTitleTextBlock);
            }

            WpfUtil.AddToGrid(titleRow, TitleButtonGrid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(UiStackPanel, TitleButtonGrid, 0, 1, 1, 1);

            UiButtonAddModel = ControlFactory.CreateImageTextButton("ODataTriggerControl.ButtonNewTrigger",
                ResourceLoader.GetImage("Actions.AddIcon"), null, 25, 16, 16, new Thickness(0, 5, 0, 5), null,
                HorizontalAlignment.Center, VerticalAlignment.Center, null, Orientation.Horizontal, null,
                UiButtonNew_Click);
            WpfUtil.AddToGrid(UiButtonAddModel, TitleButtonGrid, 0, 2, 1, 1);

            // The initial list is empty, so this creates no rows and only sets the button states.
            RebuildRows();
        }

        public MetaDataset GetDataset() {
            return _dataset;
        }

        public void SetDataset(MetaDataset dataset) {
            _dataset = dataset;
        }

        public bool IsRequired {
            get { return _isRequired; }
            set { _isRequired = value; }
        }

        /// <summary>
        /// Writes the selector's new value into the list slot matching its row, where the row's
        /// position among the panel's DockPanels is the list index. The handler is detached during
        /// the write because a rebuild would replace the very selector raising this event.
        /// </summary>
        void ControlCtrl_OnSimpleSelectionChanged(object sender, SelectionChangedEventArgs e) {
            _ColumnNames.CollectionChanged -= ColumnNames_CollectionChanged;

            FilterSortHost control = (FilterSortHost)sender;
            DockPanel titleButtonPanel = (DockPanel)control.Parent;
            int index = UiStackPanel.Children.OfType<DockPanel>().ToList().IndexOf(titleButtonPanel);

            _ColumnNames[index] = control.SelectedValue;

            _ColumnNames.CollectionChanged += ColumnNames_CollectionChanged;

            OnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Appends an empty name and a matching empty row together so list and panel stay aligned.
        /// The empty name stays until a column is chosen, and Validate rejects it until then.
        /// </summary>
        void UiButtonNew_Click(object sender, RoutedEventArgs e) {
            _ColumnNames.CollectionChanged -= ColumnNames_CollectionChanged;

            // add field
            _ColumnNames.Add(string.Empty);

            // add ui
            AddViewModelToUi(string.Empty);

            _ColumnNames.CollectionChanged += ColumnNames_CollectionChanged;

            UpdateAddTriggerButtonEnabled();

            OnItemsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Removes the clicked row and the name at the same index. For example, with names [A, B,
        /// C], the button in B's row finds its DockPanel at index 1, RemoveAt(1) leaves [A, C], and
        /// only B's row leaves the panel, so the other selectors keep their state.
        /// </summary>
        void UiButtonRemove_Click(object sender, RoutedEventArgs e) {
            _ColumnNames.CollectionChanged -= ColumnNames_CollectionChanged;

            ImageButton button = (ImageButton)sender;
            DockPanel titleButtonPanel = (DockPanel)button.Parent;
            int index = UiStackPanel.Children.OfType<DockPanel>().ToList().IndexOf(titleButtonPanel);

            GetFieldNames().RemoveAt(index);

            UiStackPanel.Children.Remove(titleButtonPanel);

            _ColumnNames.CollectionChanged += ColumnNames_CollectionChanged;

            UpdateAddTriggerButtonEnabled();

            OnItemsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Any change made to the attached list outside the detached handlers lands here and
        /// discards and recreates all rows.
        /// </summary>
        void ColumnNames_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            RebuildRows();
        }

        void UiButtonModel_Click(object sender, RoutedEventArgs e) {
            EditColumnNames();
        }

        public StringCollection GetFieldNames() {
            return _ColumnNames;
        }

        /// <summary>
        /// Moves the rebuild subscription from the old list to the new one, so the old list no
        /// longer drives this editor. A null value clears all rows and counts as zero names.
        /// ValueChanged is raised even when the same list is passed again.
        /// </summary>
        public void SetFieldNames(StringCollection value) {
            if (_ColumnNames != null) {
                _ColumnNames.CollectionChanged -= ColumnNames_CollectionChanged;
            }

            _ColumnNames = value;
            RebuildRows();

            if (_ColumnNames != null) {
                _ColumnNames.CollectionChanged += ColumnNames_CollectionChanged;
            }

            OnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Recreates every row from the current list. Row options are read from the dataset only
        /// here and in AddViewModelToUi, so a dataset change shows in the rows only after this
        /// runs.
        /// </summary>
        public void RebuildRows() {
            UiStackPanel.Children.Clear();

            if (_ColumnNames != null) {
                foreach (string modelName in _ColumnNames) {
                    AddViewModelToUi(modelName);
                }
            }

            UpdateAddTriggerButtonEnabled();
        }

        /// <summary>
        /// Builds one row whose selector lists the dataset's known column names for the given name,
        /// with that name selected. The remove button is added before the selector so the button
        /// keeps its right-docked slot. The row is appended at the end, so callers must add the
        /// name at the same list position. Focus moves to the new row, so after RebuildRows the
        /// last row ends up focused.
        /// </summary>
        private void AddViewModelToUi(string triggerName) {
            DockPanel dockPanel = ControlFactory.CreateDockPanel(true, null, null);

            FilterSortHost controlRow = new FilterSortHost() { Height = 24, Margin = new Thickness(0, 3, 0, 3) };
            controlRow.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(GetDataset(), triggerName), triggerName, false);

            controlRow.SelectionChanged += ControlCtrl_OnSimpleSelectionChanged;

            ImageButton button = ControlFactory.CreateImageButton(ResourceLoader.GetImage("Actions.DeletedTagIcon"),
                "Actions.DeletedTagIcon", 24, 24, 16, 16, new Thickness(5, 0, 0, 0), null, null, true,
                HorizontalAlignment.Left, VerticalAlignment.Center, null, null, UiButtonRemove_Click);
            button.ImageMargin = 2;
            DockPanel.SetDock(controlRow, Dock.Left);
            DockPanel.SetDock(button, Dock.Right);
            dockPanel.Children.Add(button);
            dockPanel.Children.Add(controlRow);

            UiStackPanel.Children.Add(dockPanel);

            controlRow.Focus();
        }

        private void UpdateAddTriggerButtonEnabled() {
            int count = _ColumnNames != null ? _ColumnNames.Count : 0;
            // Adding is allowed only for a calculated dataset and while there are fewer names than
            // dataset fields; with 3 fields and 3 names, for example, the add button is disabled.
            // Reordering needs at least two names.
            UiButtonAddModel.IsEnabled = MetaDataset.IsCalculated(GetDataset()) && count < GetDataset().Dataset.Fields.Count();
            UiButtonEditList.IsEnabled = count > 1;

            // Only the first row's remove button is touched. While a required list holds one name
            // that button is disabled, so clicking cannot empty the list; at two or more names it
            // is enabled again.
            DockPanel dp = UiStackPanel.Children.OfType<DockPanel>().FirstOrDefault();
            if (IsRequired && dp != null) {
                ImageButton button = dp.Children.OfType<ImageButton>().FirstOrDefault();
                if (button != null) {
                    WpfUtil.EnableControls(count > 1, button);
                }
            }
        }

        /// <summary>
        /// The live list is passed to the dialog, so any changes it makes reach the rows through
        /// ColumnNames_CollectionChanged. ValueChanged is raised only when the dialog returns true.
        /// </summary>
        private void EditColumnNames() {
            if (ListReorderDialog<string>.EditList(GetFieldNames(), string.Empty,
                "[Translate[/ODataActionConfigurations/ODataUnionConfig/TraTriggers]Triggers",
                "Morph.Presentation.Wpf.Data.Help.Actions.ODataUnionConfig.xhtml", null, null, Window.GetWindow(this))) {
                OnValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the selector of the first row whose selected value equals the name, or null if
        /// none does; with duplicates the first match wins. It is handed to
        /// ValidationHelper.ValidateUnique as the row lookup.
        /// </summary>
        private FilterSortHost FindRow(string columnName) {
            foreach (DockPanel dp in UiStackPanel.Children.OfType<DockPanel>()) {
                FilterSortHost control = dp.Children.OfType<FilterSortHost>().FirstOrDefault();

                if (control != null && control.SelectedValue == columnName) {
                    return control;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so at most one error is shown. A
        /// required list must not be null or empty, and every row must have a non-blank selection;
        /// then the names go to the uniqueness check. In the first two checks, focusAction runs
        /// when given, before the offending control gets focus and the message appears.
        /// </summary>
        public bool Validate(Action focusAction) {
            if (IsRequired && Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(_ColumnNames)) {
                if (focusAction != null) {
                    focusAction();
                }

                UiButtonAddModel.Focus();
                MessageDialogs.ShowError("ODataActionConfigurations.ErrorMessages.Addedic", this);

                return false;
            }

            foreach (DockPanel dp in UiStackPanel.Children.OfType<DockPanel>()) {
                FilterSortHost control = dp.Children.OfType<FilterSortHost>().FirstOrDefault();

                if (control != null && string.IsNullOrWhiteSpace(control.SelectedValue)) {
                    if (focusAction != null) {
                        focusAction();
                    }

                    control.Focus();
                    MessageDialogs.ShowError("ODataActionConfigurations.ErrorMessages.UnionOperatorAction", this);
                    return false;
                }
            }

            if (!ValidationHelper.ValidateUnique(_ColumnNames, FindRow,
            "ODataActionConfigurations.ErrorMessages.EmptyPricateTitle",
            "ODataActionConfigurations.ErrorMessages.EmptyPricateContent",
            focusAction)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Text of the title row, shown to the left of the list-edit button.
        /// </summary>
        public string Title { get { return UiTitleTextBlock.Text; } set { UiTitleTextBlock.Text = value; } }

        /// <summary>
        /// Combining the same handler twice makes it run twice, as with any multicast delegate.
        /// </summary>
        public void AddValueChangedHandler(EventHandler handler) {
            _valueChanged += handler;
        }

        public void RemoveValueChangedHandler(EventHandler handler) {
            _valueChanged -= handler;
        }

        public void AddItemsChangedHandler(EventHandler handler) {
            _itemsChanged += handler;
        }

        public void RemoveItemsChangedHandler(EventHandler handler) {
            _itemsChanged -= handler;
        }

        protected void OnValueChanged(EventArgs e) {
            _valueChanged?.Invoke(this, e);
        }

        protected void OnItemsChanged(EventArgs e) {
            _itemsChanged?.Invoke(this, e);
        }
    }
}
