/*
 * Edits an ordered list of strings as one row per value, each row holding a selector filled with
 * the dataset's known column names and a remove button, under a header with a title and an
 * edit-list button and above an add button. The StringCollection in values is the model, and
 * rowsPanel holds one DockPanel per value in the same order, so the handlers find a row's value by
 * its position among the panels. Add, remove and selection changes update both sides themselves
 * and detach OnValuesCollectionChanged meanwhile; any other change to the list rebuilds every row.
 * Row count changes raise ListChanged, and value changes raise ValueChanged.
 */
namespace Views {
    using System.CodeDom.Compiler;
    
    
    internal sealed class StringListEditor : System.Windows.Controls.UserControl {
        /// <summary>
        /// Supplies the column names offered by each row's selector and decides, through
        /// IsCalculated and its field count, whether the add button is enabled.
        /// </summary>
        private Morph.CSContracts.MetaDataset dataset;

        private System.Windows.Controls.Grid layoutGrid;

        /// <summary>
        /// Starts as an empty collection, so a new editor shows no rows. SetValues may replace it
        /// with null, which RebuildRows, UpdateButtons and ValidateInput all allow for.
        /// </summary>
        private Morph.CSContracts.StringCollection values = new Morph.CSContracts.StringCollection();

        private System.Windows.Controls.TextBlock titleTextBlock;

        /// <summary>
        /// Holds one DockPanel per entry in values, in the same order. The index lookups in
        /// OnColumnSelectionChanged and OnRemoveButtonClick depend on this one-to-one order.
        /// </summary>
        private System.Windows.Controls.StackPanel rowsPanel = new System.Windows.Controls.StackPanel();

        private CopyButton addButton;

        private Morph.Controls.ImageButton editListButton;

        /// <summary>
        /// Invocation list for ValueChanged, raised when a row's selected value changes, when the
        /// list is replaced, or after EditList reports a change.
        /// </summary>
        private System.EventHandler valueChanged;

        /// <summary>
        /// Invocation list for ListChanged, raised when the add or remove buttons change the number
        /// of rows.
        /// </summary>
        private System.EventHandler listChanged;

        /// <summary>
        /// A value indicating whether at least one value is required.
        /// </summary>
        private bool isValueRequired = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringListEditor"/> class.
        /// </summary>
        public StringListEditor() {
            // Three auto-sized rows. The AddToGrid calls below pass 0, 1 and 2 for the header, the
            // rows panel and the add button.
            this.layoutGrid = new System.Windows.Controls.Grid();
            Morph.Wpf.Common.Utils.WpfUtil.AddGridRows(this.layoutGrid, new System.Windows.GridLength[] {
                        System.Windows.GridLength.Auto,
                        System.Windows.GridLength.Auto,
                        System.Windows.GridLength.Auto});
            this.Content = this.layoutGrid;
            bool lastChildFill = true;
            System.Nullable<System.Windows.Thickness> margin = default(System.Nullable<System.Windows.Thickness>);
            System.Windows.Controls.DockPanel headerPanel = global::ControlFactory.hvh(lastChildFill, margin, null);
            System.Windows.Media.ImageSource editImage = ImageResources.fkm(global::ResourceStrings.hzz(-1197647833));
            string editText = global::ResourceStrings.hzz(-1197617749);
            System.Nullable<double> buttonWidth = new System.Nullable<double>(((double)(24)));
            System.Nullable<double> buttonHeight = new System.Nullable<double>(((double)(24)));
            double imageWidth = ((double)(16));
            double imageHeight = ((double)(16));
            System.Nullable<System.Windows.Thickness> buttonMargin = new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(5, 0, 0, 0));
            System.Nullable<System.Windows.Thickness> buttonPadding = new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(0));
            System.Windows.RoutedEventHandler clickHandler = new System.Windows.RoutedEventHandler(this.OnEditListButtonClick);
            System.Nullable<double> length = default(System.Nullable<double>);
            // A 24 by 24 button with a 16 by 16 image. UpdateButtons enables it only while the
            // list holds more than one value.
            this.editListButton = global::ControlFactory.hur(editImage, editText, buttonWidth, buttonHeight, imageWidth, imageHeight, buttonMargin, buttonPadding, length, true, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, null, null, clickHandler);
            System.Windows.Controls.DockPanel.SetDock(this.editListButton, System.Windows.Controls.Dock.Right);
            headerPanel.Children.Add(this.editListButton);
            string titleText = global::ResourceStrings.hzz(-1197617674);
            margin = default(System.Nullable<System.Windows.Thickness>);
            System.Nullable<System.Windows.Thickness> titleMargin = margin;
            System.Windows.HorizontalAlignment titleHorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            System.Windows.VerticalAlignment titleVerticalAlignment = System.Windows.VerticalAlignment.Center;
            bool titleFlag1 = false;
            bool titleFlag2 = false;
            bool titleFlag3 = false;
            length = default(System.Nullable<double>);
            this.titleTextBlock = global::ControlFactory.huw(titleText, titleMargin, titleHorizontalAlignment, titleVerticalAlignment, titleFlag1, titleFlag2, titleFlag3, null, length);
            // The title is added last so that, with lastChildFill true, it fills the header width
            // left of the right-docked edit button.
            headerPanel.Children.Add(this.titleTextBlock);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(headerPanel, this.layoutGrid, 0, 0, 1, 1);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.rowsPanel, this.layoutGrid, 0, 1, 1, 1);
            string addText = global::ResourceStrings.hzz(-1197716764);
            System.Windows.Media.ImageSource addImage = ImageResources.fkm(global::ResourceStrings.hzz(-1197668519));
            length = new System.Nullable<double>(((double)(25)));
            margin = new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(0, 5, 0, 5));
            // Detaching the handler keeps Add from triggering RebuildRows, which would clear and
            // recreate every row. Instead one empty value and one matching row are appended
            // together, so list and rows stay aligned by index. The add changes the row count, so
            // ListChanged is raised rather than ValueChanged.
            clickHandler = new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) => {
                        this.values.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
                        this.values.Add(string.Empty);
                        this.AddRow(string.Empty);
                        this.values.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
                        this.UpdateButtons();
                        this.RaiseListChanged(System.EventArgs.Empty);
                    });
            this.addButton = global::ControlFactory.huq(addText, addImage, default(System.Nullable<double>), length, ((double)(16)), ((double)(16)), margin, default(System.Nullable<System.Windows.Thickness>), System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, null, System.Windows.Controls.Orientation.Horizontal, null, clickHandler);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.addButton, this.layoutGrid, 0, 2, 1, 1);
            // Here values is still the empty collection, so this leaves no rows and only sets the
            // buttons' enabled states.
            this.RebuildRows();
        }

        /// <summary>
        /// Gets the dataset.
        /// </summary>
        public Morph.CSContracts.MetaDataset GetDataset() {
            return this.dataset;
        }

        /// <summary>
        /// Sets the dataset.
        /// </summary>
        public void SetDataset(Morph.CSContracts.MetaDataset value) {
            // Does not rebuild rows: existing selectors keep the names they were filled with until
            // the next RebuildRows, and the add button's state is not refreshed until
            // UpdateButtons runs.
            this.dataset = value;
        }

        /// <summary>
        /// Gets or sets whether at least one value is required.
        /// </summary>
        /// <value>true/false.</value>
        public bool IsValueRequired {
            get {
                return this.isValueRequired;
            }
            set {
                // Setting this does not call UpdateButtons, so the first row's remove button
                // changes state only on the next update.
                this.isValueRequired = value;
            }
        }

        /// <summary>
        /// Finds the changed row's index by its panel's position among rowsPanel's DockPanels and
        /// writes the selection to the same index in values. If the third row changes, index is 2
        /// and values[2] is set. The handler is detached first so the indexer set does not trigger
        /// RebuildRows and replace the selector that raised this event.
        /// </summary>
        private void OnColumnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            this.values.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
            dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd selector = ((dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd)(sender));
            System.Windows.Controls.DockPanel rowPanel = ((System.Windows.Controls.DockPanel)(selector.Parent));
            int index = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<System.Windows.Controls.DockPanel>(this.rowsPanel.Children)).IndexOf(rowPanel);
            this.values[index] = selector.SelectedValue;
            this.values.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
            this.RaiseValueChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Uses the same position lookup as OnColumnSelectionChanged, then removes the value and
        /// its panel together so later rows keep matching indices. Removing the second of three
        /// rows shifts the old third value to index 1 along with its panel.
        /// </summary>
        private void OnRemoveButtonClick(object sender, System.Windows.RoutedEventArgs args) {
            this.values.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
            System.Windows.Controls.DockPanel rowPanel = ((System.Windows.Controls.DockPanel)(((Morph.Controls.ImageButton)(sender)).Parent));
            int index = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<System.Windows.Controls.DockPanel>(this.rowsPanel.Children)).IndexOf(rowPanel);
            this.GetValues().RemoveAt(index);
            this.rowsPanel.Children.Remove(rowPanel);
            this.values.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
            this.UpdateButtons();
            this.RaiseListChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Runs only for changes made outside this control's own add, remove and selection
        /// handlers, and rebuilds every row from the list.
        /// </summary>
        private void OnValuesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) {
            this.RebuildRows();
        }

        private void OnEditListButtonClick(object sender, System.Windows.RoutedEventArgs args) {
            this.EditList();
        }

        /// <summary>
        /// Gets the collection of strings.
        /// </summary>
        public Morph.CSContracts.StringCollection GetValues() {
            return this.values;
        }

        /// <summary>
        /// Sets the collection of strings.
        /// </summary>
        public void SetValues(Morph.CSContracts.StringCollection value) {
            // The old list's handler is removed before the list is replaced, so that later edits
            // to a list the caller still holds do not rebuild this editor. A null value skips
            // attaching a handler and leaves no rows.
            if ((this.values != null)) {
                this.values.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
            }
            this.values = value;
            this.RebuildRows();
            if ((this.values != null)) {
                this.values.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnValuesCollectionChanged);
            }
            // Raised on every call, even when the same list is passed again.
            this.RaiseValueChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Refreshes the list of values.
        /// </summary>
        public void RebuildRows() {
            // Clearing first means rows always reflect the list exactly, one row per entry, with
            // duplicates and empty strings each getting their own row.
            this.rowsPanel.Children.Clear();
            if (this.values != null) {
                foreach (string value in this.values) {
                    this.AddRow(value);
                }
            }
            this.UpdateButtons();
        }

        private void AddRow(string value) {
            System.Windows.Controls.DockPanel rowPanel = global::ControlFactory.hvh(true, default(System.Nullable<System.Windows.Thickness>), null);
            dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd selector = new dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd() {
                        Height = ((double)(24)),
                        Margin = new System.Windows.Thickness(0, 3, 0, 3)};
            // The selector's choices come from the dataset's known column names for this row's
            // value, and the value itself is passed along with them.
            selector.uxq(Morph.CSContracts.MetaDataset.GetKnownColumnNames(this.GetDataset(), value), value, false);
            selector.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnColumnSelectionChanged);
            System.Windows.Media.ImageSource removeImage = ImageResources.fkm(global::ResourceStrings.hzz(-1197648657));
            string removeText = global::ResourceStrings.hzz(-1197648657);
            System.Nullable<double> buttonWidth = new System.Nullable<double>(((double)(24)));
            System.Nullable<double> buttonHeight = new System.Nullable<double>(((double)(24)));
            double imageWidth = ((double)(16));
            double imageHeight = ((double)(16));
            System.Nullable<System.Windows.Thickness> buttonMargin = new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(5, 0, 0, 0));
            Morph.Controls.ImageButton removeButton;
            System.Windows.RoutedEventHandler clickHandler = new System.Windows.RoutedEventHandler(this.OnRemoveButtonClick);
            removeButton = global::ControlFactory.hur(removeImage, removeText, buttonWidth, buttonHeight, imageWidth, imageHeight, buttonMargin, default(System.Nullable<System.Windows.Thickness>), default(System.Nullable<double>), true, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null, null, clickHandler);
            removeButton.ImageMargin = ((double)(2));
            // The remove button is docked right and added first. The selector is added last, so it
            // fills the remaining width of the row.
            System.Windows.Controls.DockPanel.SetDock(selector, System.Windows.Controls.Dock.Left);
            System.Windows.Controls.DockPanel.SetDock(removeButton, System.Windows.Controls.Dock.Right);
            rowPanel.Children.Add(removeButton);
            rowPanel.Children.Add(selector);
            this.rowsPanel.Children.Add(rowPanel);
            // Each new row's selector is asked for focus, so after a rebuild the request from the
            // last row is the last one made.
            selector.Focus();
        }

        private void UpdateButtons() {
            // A null list counts as zero values.
            int count = this.values != null ? this.values.Count : 0;
            // Enabled only for a calculated dataset with fewer values than fields. With 3 fields
            // and 3 values it is disabled, and with 2 values it is enabled. The && short-circuits,
            // so Fields is read only when IsCalculated returns true.
            this.addButton.IsEnabled = ((Morph.CSContracts.MetaDataset.IsCalculated(this.GetDataset())) && ((count < System.Linq.Enumerable.Count(this.GetDataset().Dataset.Fields))));
            // Enabled for two or more values, and disabled for zero or one.
            this.editListButton.IsEnabled = (count > 1);
            System.Windows.Controls.DockPanel firstRow = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<System.Windows.Controls.DockPanel>(this.rowsPanel.Children));
            // When a value is required, the first row's remove button is disabled while it is the
            // only value, so remove cannot take the list below one entry. With count 1 it is
            // disabled, and with count 2 it is enabled again. Only the first row's button is
            // touched here.
            if ((this.IsValueRequired && (firstRow != null))) {
                Morph.Controls.ImageButton firstRemoveButton = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<Morph.Controls.ImageButton>(firstRow.Children));
                if ((firstRemoveButton != null)) {
                    Morph.Wpf.Common.Utils.WpfUtil.EnableControls((count > 1), firstRemoveButton);
                }
            }
        }

        private void EditList() {
            // ValueChanged is raised only when this call returns true. The collection handler
            // stays attached during the call, so any CollectionChanged raised by the list
            // meanwhile rebuilds the rows.
            if (ez<string>.efb(this.GetValues(), string.Empty, global::ResourceStrings.hzz(-1197617031), global::ResourceStrings.hzz(-1197617041), null, null, System.Windows.Window.GetWindow(this))) {
                this.RaiseValueChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the first row selector whose selected value equals value under ordinal
        /// string.Equals, or null when no row matches. ValidateInput passes it to ItemHelper.ibf as
        /// a lookup from value to control.
        /// </summary>
        private dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd FindSelector(string value) {
            foreach (System.Windows.Controls.DockPanel rowPanel in System.Linq.Enumerable.OfType<System.Windows.Controls.DockPanel>(this.rowsPanel.Children)) {
                dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd selector = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd>(rowPanel.Children));
                if (((selector != null) && (string.Equals(selector.SelectedValue, value) == true))) {
                    return selector;
                }
            }
            return null;
        }

        /// <summary>
        /// Tests if all columns have been selected.
        /// </summary>
        /// <returns>returns true/false.</returns>
        public bool ValidateInput(System.Action onInvalid) {
            // IsListNullOrEmpty treats a null list and a list of zero values the same. When
            // IsValueRequired is false, an empty list passes this check.
            if ((this.IsValueRequired && (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.values)))) {
                if ((onInvalid != null)) {
                    onInvalid();
                }
                this.addButton.Focus();
                ErrorDisplay.jdc(global::ResourceStrings.hzz(-1197716771), this);
                return false;
            }
            foreach (System.Windows.Controls.DockPanel rowPanel in System.Linq.Enumerable.OfType<System.Windows.Controls.DockPanel>(this.rowsPanel.Children)) {
                dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd selector = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<dje_zTHTERTKESM74L62VG5BQLAY528MA_ejd>(rowPanel.Children));
                // A selection of only whitespace counts as blank, the same as null or empty.
                if (((selector != null) && (string.IsNullOrWhiteSpace(selector.SelectedValue) == true))) {
                    if ((onInvalid != null)) {
                        onInvalid();
                    }
                    selector.Focus();
                    ErrorDisplay.jdc(global::ResourceStrings.hzz(-1197716828), this);
                    return false;
                }
            }
            // Gets the values, FindSelector, two resource strings and onInvalid, and a false
            // result ends validation with false.
            if ((ItemHelper.ibf(this.values, new System.Func<string, System.Windows.Controls.Control>(this.FindSelector), global::ResourceStrings.hzz(-1197716856), global::ResourceStrings.hzz(-1197623899), onInvalid) == false)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets or sets the title text.
        /// </summary>
        /// <value>The title text.</value>
        public string Title {
            get {
                // Reads and writes the header text block directly, so the title has no separate
                // field.
                return this.titleTextBlock.Text;
            }
            set {
                this.titleTextBlock.Text = value;
            }
        }

        /// <summary>
        /// Registers a handler which is called when a value changes.
        /// </summary>
        /// <param name="handler">The handler to register.</param>
        public void AddValueChanged(System.EventHandler handler) {
            // Compare-and-swap loop: it combines the handler into the list read at the start and
            // stores the result only if the field still holds that list. If another thread changed
            // the field in between, it retries with the newer list, so no registration is lost.
            System.EventHandler current = this.valueChanged;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(original, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref this.valueChanged, combined, original);
            } while ((current != original));
        }

        /// <summary>
        /// Unregisters a handler previously registered using AddValueChanged.
        /// </summary>
        /// <param name="handler">The handler to unregister.</param>
        public void RemoveValueChanged(System.EventHandler handler) {
            // Same loop as AddValueChanged, using Delegate.Remove. Removing a handler that was
            // never added leaves the list unchanged.
            System.EventHandler current = this.valueChanged;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(original, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref this.valueChanged, combined, original);
            } while ((current != original));
        }

        /// <summary>
        /// Registers a handler which is called when a row is added or removed.
        /// </summary>
        /// <param name="handler">The handler to register.</param>
        public void AddListChanged(System.EventHandler handler) {
            // Same compare-and-swap registration as AddValueChanged, for the listChanged field.
            System.EventHandler current = this.listChanged;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(original, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref this.listChanged, combined, original);
            } while ((current != original));
        }

        /// <summary>
        /// Unregisters a handler previously registered using AddListChanged.
        /// </summary>
        /// <param name="handler">The handler to unregister.</param>
        public void RemoveListChanged(System.EventHandler handler) {
            // Same compare-and-swap removal as RemoveValueChanged, for the listChanged field.
            System.EventHandler current = this.listChanged;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(original, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref this.listChanged, combined, original);
            } while ((current != original));
        }

        protected void RaiseValueChanged(System.EventArgs e) {
            // Copying the field to a local first means a removal on another thread between the
            // null check and the call cannot make the call run on null.
            System.EventHandler handler = this.valueChanged;
            if ((handler != null)) {
                handler(this, e);
            }
        }

        protected void RaiseListChanged(System.EventArgs e) {
            // Same local copy as RaiseValueChanged, so the null check and the call use one list.
            System.EventHandler handler = this.listChanged;
            if ((handler != null)) {
                handler(this, e);
            }
        }
    }
}
