/*
 * Edits an ordered list of field names as one row per entry, each row holding a field combo and a
 * remove button, with an add button and an edit-list button around them. The StringCollection in
 * fields is the shared state: row i in panelFields always stands for entry i, and every handler
 * finds its entry by the row's position. Changes from outside reach the view through
 * Fields_CollectionChanged, which rebuilds all rows, while the editor's own handlers unhook that
 * handler, change the collection and the rows in step, then hook it again. Two notifications
 * exist: itemsChanged for selection, SetValues and list-dialog edits, and Changed for add, remove
 * and clear. SetMetaDataset should come before SetValues, since rows and button states read the
 * dataset.
 */
using System.Linq;

namespace Editors {
    internal sealed class FieldListEditor : System.Windows.Controls.UserControl {
        private Morph.CSContracts.MetaDataset dataset;
        /// <summary>
        /// Holds only the per-entry DockPanel rows, so a row's index here is the index into fields.
        /// </summary>
        private System.Windows.Controls.StackPanel panelFields = new System.Windows.Controls.StackPanel();
        private Morph.CSContracts.StringCollection fields = new Morph.CSContracts.StringCollection();
        private System.Windows.Controls.Grid grid;
        private Morph.Controls.ImageButton editListButton;
        private CommitButton addFieldButton;
        private System.Windows.Controls.TextBlock txtEmptyList;
        /// <summary>
        /// Raised through AddItemsChangedHandler and RemoveItemsChangedHandler rather than a public
        /// event.
        /// </summary>
        private System.EventHandler itemsChanged;
        private bool isEditable = true;
        public FieldListEditor() {
            grid = new System.Windows.Controls.Grid();
            // Three auto-height rows: the caption with the edit-list button, the field rows, then
            // the add button.
            Morph.CSContracts.Util.WpfUtil.AddGridRows(grid, new System.Windows.GridLength[] { System.Windows.GridLength.Auto, System.Windows.GridLength.Auto, System.Windows.GridLength.Auto });
            Content = grid;
            System.Windows.Controls.DockPanel emptyFieldsList = new System.Windows.Controls.DockPanel();
            emptyFieldsList.LastChildFill = true;
            editListButton = ControlFactory.eox(ImageSourceLoader.ieh(ResourceLookup.aus(167762579)), ResourceLookup.aus(167708700), 24, 24, 16, 16, null, new System.Windows.Thickness(0d), System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, null, EditListButton_Click);
            System.Windows.Controls.DockPanel.SetDock(editListButton, System.Windows.Controls.Dock.Right);
            emptyFieldsList.Children.Add(editListButton);
            txtEmptyList = ControlFactory.epa(ResourceLookup.aus(167708865), null, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, null);
            emptyFieldsList.Children.Add(txtEmptyList);
            Morph.CSContracts.Util.WpfUtil.AddToGrid(emptyFieldsList, grid, 0, 0, 1, 1);
            Morph.CSContracts.Util.WpfUtil.AddToGrid(panelFields, grid, 0, 1, 1, 1);
            addFieldButton = ControlFactory.eow(ResourceLookup.aus(167762573), ImageSourceLoader.ieh(ResourceLookup.aus(167745314)), null, 25, 16, 16, new System.Windows.Thickness(0d, 5d, 0d, 5d), System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, null, AddFieldButton_Click);
            Morph.CSContracts.Util.WpfUtil.AddToGrid(addFieldButton, grid, 0, 2, 1, 1);
            // Runs with the empty initial collection so the buttons start in a consistent enabled
            // state.
            RebuildRows();
        }
        public Morph.CSContracts.MetaDataset GetMetaDataset() {
            return dataset;
        }
        public void SetMetaDataset(Morph.CSContracts.MetaDataset metaDataset) {
            dataset = metaDataset;
        }
        public bool IsEditable {
            get {
                return isEditable;
            }
            set {
                isEditable = value;
            }
        }
        /// <summary>
        /// Writes the new selection into the entry matching this row's position; unhooking first
        /// keeps RebuildRows from recreating the combo the user is changing.
        /// </summary>
        private void FieldCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            fields.CollectionChanged -= Fields_CollectionChanged;
            dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd fieldCombo = (dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd)sender;
            System.Windows.Controls.DockPanel dockPanelField = (System.Windows.Controls.DockPanel)fieldCombo.Parent;
            // IndexOf compares references, so the row is found by identity, not by its field name.
            int fieldIndex = panelFields.Children.OfType<System.Windows.Controls.DockPanel>().ToList().IndexOf(dockPanelField);
            fields[fieldIndex] = fieldCombo.SelectedValue;
            fields.CollectionChanged += Fields_CollectionChanged;
            OnItemsChanged(System.EventArgs.Empty);
        }
        /// <summary>
        /// Adds the entry and a single row directly, in that order, so indexes stay aligned without
        /// a full rebuild.
        /// </summary>
        private void AddFieldButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            fields.CollectionChanged -= Fields_CollectionChanged;
            fields.Add(string.Empty);
            AddFieldControl(string.Empty);
            fields.CollectionChanged += Fields_CollectionChanged;
            RefreshAddRemoveButtomStatus();
            OnChanged(System.EventArgs.Empty);
        }
        /// <summary>
        /// Removes the entry and its row at the same index, keeping the row/entry pairing for the
        /// rows after it.
        /// </summary>
        private void RemoveFieldButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            fields.CollectionChanged -= Fields_CollectionChanged;
            System.Windows.Controls.DockPanel dockpanelField = (System.Windows.Controls.DockPanel)((Morph.Controls.ImageButton)sender).Parent;
            int index = panelFields.Children.OfType<System.Windows.Controls.DockPanel>().ToList().IndexOf(dockpanelField);
            GetValues().RemoveAt(index);
            panelFields.Children.Remove(dockpanelField);
            fields.CollectionChanged += Fields_CollectionChanged;
            RefreshAddRemoveButtomStatus();
            OnChanged(System.EventArgs.Empty);
        }
        /// <summary>
        /// Any change made outside this editor rebuilds every row from the collection.
        /// </summary>
        private void Fields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            RebuildRows();
        }
        private void EditListButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            EditList();
        }
        public Morph.CSContracts.StringCollection GetValues() {
            return fields;
        }
        /// <summary>
        /// Moves the subscription from the old collection to the new one; a null collection is
        /// allowed and leaves no rows, counting as zero entries.
        /// </summary>
        public void SetValues(Morph.CSContracts.StringCollection fieldNames) {
            if (fields != null) {
                fields.CollectionChanged -= Fields_CollectionChanged;
            }
            fields = fieldNames;
            RebuildRows();
            if (fields != null) {
                fields.CollectionChanged += Fields_CollectionChanged;
            }
            OnItemsChanged(System.EventArgs.Empty);
        }
        /// <summary>
        /// Duplicate names produce duplicate rows; the remove-button state is refreshed after the
        /// rows exist.
        /// </summary>
        public void RebuildRows() {
            panelFields.Children.Clear();
            if (fields != null) {
                foreach (string fieldName in fields) {
                    AddFieldControl(fieldName);
                }
            }
            RefreshAddRemoveButtomStatus();
        }
        private void AddFieldControl(string fieldName) {
            System.Windows.Controls.DockPanel dockpanelField = new System.Windows.Controls.DockPanel();
            dockpanelField.LastChildFill = true;
            dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd comboField = new dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd();
            comboField.Height = 24;
            comboField.Margin = new System.Windows.Thickness(0, 3, 0, 3);
            comboField.yes(GridMath.bma(GetMetaDataset(), fieldName), fieldName, false);
            comboField.dje_zXC8BHCS8_ejd += FieldCombo_SelectionChanged;
            Morph.Controls.ImageButton removeFieldButton = ControlFactory.eox(ImageSourceLoader.ieh(ResourceLookup.aus(167736912)), ResourceLookup.aus(167736912), 24, 24, 16, 16, null, null, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null, RemoveFieldButton_Click);
            removeFieldButton.ImageMargin = 2;
            System.Windows.Controls.DockPanel.SetDock(comboField, System.Windows.Controls.Dock.Left);
            System.Windows.Controls.DockPanel.SetDock(removeFieldButton, System.Windows.Controls.Dock.Right);
            // The remove button is added first so the combo is the last child and fills the space
            // left of it.
            dockpanelField.Children.Add(removeFieldButton);
            dockpanelField.Children.Add(comboField);
            panelFields.Children.Add(dockpanelField);
            comboField.fdm();
        }
        /// <summary>
        /// Add is enabled only for a calculated dataset with fewer entries than dataset fields,
        /// e.g. 3 fields and 3 entries disables it.
        /// </summary>
        private void RefreshAddRemoveButtomStatus() {
            int count = GetValues() != null ? GetValues().Count : 0;
            addFieldButton.IsEnabled = Morph.CSContracts.MetaDataset.IsCalculated(GetMetaDataset()) && count < GetMetaDataset().Dataset.Fields.Count();
            // With 0 or 1 entries the edit-list button is disabled.
            editListButton.IsEnabled = count > 1;
            System.Windows.Controls.DockPanel dockpanelField = panelFields.Children.OfType<System.Windows.Controls.DockPanel>().FirstOrDefault();
            // Only the first row's remove button is switched: with one entry it is disabled so the
            // last row cannot be removed, and with two it is enabled again.
            if (IsEditable && dockpanelField != null) {
                Morph.Controls.ImageButton btnRemove = dockpanelField.Children.OfType<Morph.Controls.ImageButton>().FirstOrDefault();
                if (btnRemove != null) {
                    Morph.CSContracts.Util.WpfUtil.EnableControls(count > 1, new System.Windows.UIElement[] { btnRemove });
                }
            }
        }
        /// <summary>
        /// The CollectionChanged subscription stays in place here, unlike the button handlers.
        /// </summary>
        private void ClearValues() {
            GetValues().Clear();
            OnChanged(System.EventArgs.Empty);
        }
        private void EditList() {
            // The dialog gets the live collection; itemsChanged is raised only when bhu returns
            // true.
            if (InputDialog<string>.bhu(GetValues(), string.Empty, ResourceLookup.aus(167762678), ResourceLookup.aus(167762660), null, null, System.Windows.Window.GetWindow(this))) {
                OnItemsChanged(System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Returns the first row whose selected value equals the name by ordinal comparison, or
        /// null when none does.
        /// </summary>
        private dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd GetFieldControlByValue(string fieldName) {
            foreach (System.Windows.Controls.DockPanel dockpanelField in panelFields.Children.OfType<System.Windows.Controls.DockPanel>()) {
                dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd fieldCombo = dockpanelField.Children.OfType<dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd>().FirstOrDefault();
                if (fieldCombo != null && fieldCombo.SelectedValue == fieldName) {
                    return fieldCombo;
                }
            }
            return null;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure: an empty list while editable, then
        /// any row with a blank selection, then ValidationHelper.epw. Each failure calls
        /// focusComponent first, then focuses a control inside this editor.
        /// </summary>
        public bool Validate(System.Action focusComponent) {
            // When not editable an empty list passes this check.
            if (IsEditable && Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(fields)) {
                if (focusComponent != null) {
                    focusComponent();
                }
                addFieldButton.Focus();
                MessageService.gvs(ResourceLookup.aus(167734672), this);
                return false;
            }
            foreach (System.Windows.Controls.DockPanel dockpanelField in panelFields.Children.OfType<System.Windows.Controls.DockPanel>()) {
                dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd dropdownFields = dockpanelField.Children.OfType<dje_zSXJCRXB7SDPFC8KTERD5Y28S8HPA_ejd>().FirstOrDefault();
                if (dropdownFields != null && string.IsNullOrWhiteSpace(dropdownFields.SelectedValue)) {
                    if (focusComponent != null) {
                        focusComponent();
                    }
                    dropdownFields.fdm();
                    MessageService.gvs(ResourceLookup.aus(167736013), this);
                    return false;
                }
            }
            // GetFieldControlByValue lets epw reach the row control that belongs to a name in
            // fields.
            if (!ValidationHelper.epw(fields, new System.Func<string, System.Windows.Controls.Control>(GetFieldControlByValue), ResourceLookup.aus(167735737), ResourceLookup.aus(167731291), focusComponent)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The caption is the text beside the edit-list button in the top row.
        /// </summary>
        public string Caption {
            get {
                return txtEmptyList.Text;
            }
            set {
                txtEmptyList.Text = value;
            }
        }
        public void AddItemsChangedHandler(System.EventHandler handler) {
            itemsChanged += handler;
        }
        public void RemoveItemsChangedHandler(System.EventHandler handler) {
            itemsChanged -= handler;
        }
        public event System.EventHandler Changed;
        protected void OnItemsChanged(System.EventArgs e) {
            if (itemsChanged != null) {
                itemsChanged(this, e);
            }
        }
        protected void OnChanged(System.EventArgs e) {
            if (Changed != null) {
                Changed(this, e);
            }
        }
    }
}
