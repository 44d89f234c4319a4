/*
 * Edits the column list and group columns of a concatenate-text action's row settings, and keeps
 * those edits apart from the action until they are applied. RefreshFromAction binds a clone of the
 * saved columns to columnsList and sets up the group-column picker. The picker runs in limited
 * mode when the action's first input is not calculated. CollectPropertyChanges records each
 * difference for undo, and ApplyChanges writes the edited values back. Edits made inside the
 * control reach listeners through OnChanged, whose handler list is swapped in compare-and-swap
 * loops.
 */
#pragma warning disable 1591

namespace Views
{
    /// <summary>
    /// ConcatenateTextWithColumns
    /// </summary>
    internal sealed class ConcatenateTextWithColumns : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        
        /// <summary>
        /// The action being edited. It must be set before RefreshFromAction, GetSettings or the
        /// generator callback run, because each of them dereferences it.
        /// </summary>
        private global::Morph.CSContracts.Actions.ConcatenateTextAction _action;
        
        /// <summary>
        /// Container that hosts this control. It is resized after a row is added or deleted, so it
        /// must be set before those buttons are used.
        /// </summary>
        private global::Morph.Actions.ActionContainer _container;
        
        /// <summary>
        /// Multicast delegate of change listeners. AddChangedHandler and RemoveChangedHandler
        /// replace it as a whole instead of changing it in place.
        /// </summary>
        private global::System.EventHandler _changed;
        
        internal global::System.Windows.Controls.HeaderedItemsControl columnsList;
        
        internal global::Morph.Controls.ImageButton DeleteAllClear;
        
        internal global::Views.IconLabel GroupSelector;
        
        internal global::Views.LinearColumnsControl GroupColumnsByLinear;
        
        /// <summary>
        /// Set once the markup has loaded, so InitializeComponent loads it at most once.
        /// </summary>
        private bool _contentLoaded;
        
        public ConcatenateTextWithColumns()
        {
            // Must run before the subscriptions below, because columnsList stays null until the
            // markup connects it (Connect id 1).
            this.InitializeComponent();
            // Row controls exist only after the generator has produced containers, so the per-row
            // setup waits for ContainersGenerated. It runs again on each regeneration, for example
            // after SetConcatenateColumns resets the source.
            this.columnsList.ItemContainerGenerator.StatusChanged += new global::System.EventHandler((object sender, global::System.EventArgs e) =>
            {
                if ((this.columnsList.ItemContainerGenerator.Status == global::System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated))
                {
                    foreach (global::Morph.CSContracts.Actions.ConcatenateTextColumn column in this.columnsList.Items)
                    {
                        global::Views.MissableItemComboBox knownName = global::Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<global::Views.MissableItemComboBox>(this.columnsList, column, "KnownColumnNames", true);
                        // Fills the row's combo box with the names that the first input's metadata
                        // knows for this column, passing the current ColumnName as well. The cast
                        // assumes FirstInput is a MetaDataset.
                        knownName.LoadItemsFromStrings(global::Morph.CSContracts.MetaDataset.GetKnownColumnNames(((global::Morph.CSContracts.MetaDataset)(this.Action.FirstInput)), column.ColumnName), column.ColumnName, false);
                        global::Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<global::Views.TextSeparatorEditor>(this.columnsList, column, "SelectColumn", false);
                    }
                }
            });
            ((global::System.Collections.Specialized.INotifyCollectionChanged)(this.columnsList.Items)).CollectionChanged += new global::System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnConcatenateColumns_CollectionChanged);
        }
        
        /// <summary>
        /// Gets or sets Action.
        /// </summary>
        public global::Morph.CSContracts.Actions.ConcatenateTextAction Action
        {
            get
            {
                return this._action;
            }
            set
            {
                this._action = value;
            }
        }
        
        /// <summary>
        /// All edited values are read from and written to the action's row settings object. A null
        /// Action throws here.
        /// </summary>
        public global::Morph.CSContracts.Actions.ConcatenateRowsSettings GetSettings()
        {
            return this.Action.ConcatenateRowsSettings;
        }
        
        public global::Morph.Actions.ActionContainer GetActionContainer()
        {
            return this._container;
        }

        public void SetActionContainer(global::Morph.Actions.ActionContainer value)
        {
            this._container = value;
        }
        
        /// <summary>
        /// Configures action configuration along with the user control.
        /// </summary>
        public void RefreshFromAction()
        {
            // Without a calculated first input there are no field names to offer, so the picker
            // gets null names and limited mode. It still receives the saved group columns.
            if ((this.Action.IsFirstInputCalculated == false))
            {
                this.GroupColumnsByLinear.LimitedMode = true;
                this.GroupColumnsByLinear.Initialize(null, this.GetSettings().GroupColumns, true);
            }
            else
            {
                this.GroupColumnsByLinear.LimitedMode = false;
                this.GroupColumnsByLinear.Initialize(((global::Morph.CSContracts.MetaDataset)(this.Action.FirstInput)).Dataset.FieldNames, this.GetSettings().GroupColumns, true);
            }
            // Binds a clone, so row edits stay off the settings until ApplyChanges.
            // CollectPropertyChanges depends on this to compare the edited list with the saved
            // one.
            this.SetConcatenateColumns(this.GetSettings().Columns.Clone());
            // Runs after binding, so the delete-all state reflects the new row count.
            this.ButtonsEnable();
        }
        
        public void FocusNextEditor()
        {
            // Moves focus to the first row's known-column editor when rows exist, and to the group
            // selector otherwise.
            if ((global::Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.ConcatenateColumnsList) == false))
            {
                global::WpfHelpers.InitializeItemControl(this.columnsList, 0, "KnownColumnNames");
            }
            else
            {
                this.GroupSelector.Focus();
            }
        }
        
        /// <summary>
        /// Gets the changes to the action to set the undo.
        /// </summary>
        public void CollectPropertyChanges(global::NamedItemCollection p)
        {
            // Compares the columns in order with ConcatenateTextColumnComparer, so a reordering
            // also counts as a change. Each recorded entry carries the old and the new value for
            // undo.
            if ((global::System.Linq.Enumerable.SequenceEqual(this.ConcatenateColumnsList, this.GetSettings().Columns, new global::Morph.CSContracts.Actions.ConcatenateTextColumnComparer()) == false))
            {
                p.AddItem(this.GetSettings(), "Columns", this.GetSettings().Columns, this.ConcatenateColumnsList);
            }
            // Group columns are compared as sets, so only membership matters. For example, A,B
            // against B,A records nothing.
            if ((global::Morph.CSContracts.Util.CollectionUtil.AreSetsEqual(this.GetSettings().GroupColumns, this.GroupColumnsByLinear.SelectedItems, null) == false))
            {
                p.AddItem(this.GetSettings(), "GroupColumns", this.GetSettings().GroupColumns, new global::Morph.CSContracts.StringCollection(this.GroupColumnsByLinear.SelectedItems));
            }
        }
        
        /// <summary>
        /// Applies the changes to the action for execution.
        /// </summary>
        public void ApplyChanges()
        {
            // Assigns a copy of the edited list, so later edits in the list do not change the
            // settings until they are applied.
            this.GetSettings().Columns = this.ConcatenateColumnsList.Clone();
            // Wraps the picker's selection in the StringCollection type that the settings hold.
            this.GetSettings().GroupColumns = new global::Morph.CSContracts.StringCollection(this.GroupColumnsByLinear.SelectedItems);
        }
        
        /// <summary>
        /// The group selector needs a calculated first input. Delete-all needs at least two rows:
        /// one row disables it and two rows enable it.
        /// </summary>
        private void ButtonsEnable()
        {
            this.GroupSelector.IsEnabled = this.Action.IsFirstInputCalculated;
            this.DeleteAllClear.IsEnabled = (this.columnsList.Items.Count > 1);
        }
        
        /// <summary>
        /// Only Add and Remove notifications refresh the button state. Other collection actions
        /// leave it unchanged.
        /// </summary>
        private void OnConcatenateColumns_CollectionChanged(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (((e.Action == global::System.Collections.Specialized.NotifyCollectionChangedAction.Add) 
                        || (e.Action == global::System.Collections.Specialized.NotifyCollectionChangedAction.Remove)))
            {
                this.ButtonsEnable();
            }
        }
        
        /// <summary>
        /// Each handler below is wired from the markup and forwards to OnChanged with empty
        /// arguments.
        /// </summary>
        private void GroupingMethodLinear_ValueChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.OnChanged(global::System.EventArgs.Empty);
        }
        
        private void GroupColumnsByLinear_LinearValueChanged(object sender, global::System.Windows.RoutedEventArgs e)
        {
            this.OnChanged(global::System.EventArgs.Empty);
        }
        
        private void ConcatenateColumnsSingle_ConcatenateStringChanged(object sender, global::System.Windows.RoutedEventArgs e)
        {
            this.OnChanged(global::System.EventArgs.Empty);
        }
        
        private void ConcatenateColumnsSingle_Handler(object sender, global::System.EventArgs e)
        {
            this.OnChanged(global::System.EventArgs.Empty);
        }
        
        private void ConcatenateColumnsAdd_Click(object sender, global::System.Windows.RoutedEventArgs e)
        {
            // Adding to the bound collection creates a new row through the binding. The container
            // then resizes to fit it.
            this.ConcatenateColumnsList.Add(new global::Morph.CSContracts.Actions.ConcatenateTextColumn());
            this.GetActionContainer().Resize();
        }
        
        private void ConcatenateColumnsDelete_Click(object sender, global::System.Windows.RoutedEventArgs e)
        {
            // Each row's delete button carries its column in Tag, and that column identifies the
            // item to remove.
            global::Morph.Controls.ImageButton imageButton = ((global::Morph.Controls.ImageButton)(sender));
            this.ConcatenateColumnsList.Remove(((global::Morph.CSContracts.Actions.ConcatenateTextColumn)(imageButton.Tag)));
            this.GetActionContainer().Resize();
        }
        
        private void ImageButtonDeleteAllClear_Click(object sender, global::System.Windows.RoutedEventArgs e)
        {
            // Hands delete-all to ListReorderDialog, working on the bound working copy, with this
            // control's window as the owner.
            global::ListReorderDialog<global::Morph.CSContracts.Actions.ConcatenateTextColumn>.DeleteAllClearButton(this.ConcatenateColumnsList, "ConcatenateColumnAction", null, global::Morph.CSContracts.Localization.Localizer.Localize("Columns to Remove"), null, null, global::System.Windows.Window.GetWindow(this));
        }
        
        /// <summary>
        /// The bound ItemsSource is the working copy of the columns. It is null until
        /// SetConcatenateColumns runs.
        /// </summary>
        private global::Morph.CSContracts.Actions.ConcatenateTextColumnCollection ConcatenateColumnsList
        {
            get
            {
                return ((global::Morph.CSContracts.Actions.ConcatenateTextColumnCollection)(this.columnsList.ItemsSource));
            }
        }
        
        private void SetConcatenateColumns(global::Morph.CSContracts.Actions.ConcatenateTextColumnCollection value)
        {
            // Clearing the source first forces the rows to regenerate, even when the same
            // collection instance is assigned again.
            this.columnsList.ItemsSource = null;
            this.columnsList.ItemsSource = value;
        }
        
        /// <summary>
        /// Lock-free add: combine the snapshot with the new handler and publish the result only if
        /// _changed still equals the snapshot. Otherwise, retry with the value that CompareExchange
        /// returned.
        /// </summary>
        public void AddChangedHandler(global::System.EventHandler value)
        {
            global::System.EventHandler previousHandler;
            global::System.EventHandler currentHandler = this._changed;
            do
            {
                previousHandler = currentHandler;
                global::System.EventHandler newHandler = ((global::System.EventHandler)(global::System.Delegate.Combine(previousHandler, value)));
                currentHandler = global::System.Threading.Interlocked.CompareExchange(ref this._changed, newHandler, previousHandler);
            }
            while ((currentHandler != previousHandler));
        }
        
        /// <summary>
        /// Same retry loop as AddChangedHandler. Removing a handler that is not in the list leaves
        /// the list unchanged.
        /// </summary>
        public void RemoveChangedHandler(global::System.EventHandler value)
        {
            global::System.EventHandler previousHandler;
            global::System.EventHandler currentHandler = this._changed;
            do
            {
                previousHandler = currentHandler;
                global::System.EventHandler newHandler = ((global::System.EventHandler)(global::System.Delegate.Remove(previousHandler, value)));
                currentHandler = global::System.Threading.Interlocked.CompareExchange(ref this._changed, newHandler, previousHandler);
            }
            while ((currentHandler != previousHandler));
        }
        
        /// <summary>
        /// Raises the change with this control as the sender. Nothing happens when no handler is
        /// attached.
        /// </summary>
        protected void OnChanged(global::System.EventArgs e)
        {
            if ((this._changed != null))
            {
                this._changed(this, e);
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/Workflow.Actions.Server;component/actions/dje_zJVAGR8AYE46XMYNBYUZ3KB8WHZVVK4ASW82BLBYZ_ejd.xaml", global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Binds a handler method, looked up by name on this instance, to the requested delegate
        /// type.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal global::System.Delegate ResolveHandler(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Stores each connected markup element in its field: ids 1 to 4 each assign one field
            // and return.
            switch (connectionId)
            {
            case 1:
            this.columnsList = ((global::System.Windows.Controls.HeaderedItemsControl)(target));
            return;
            case 2:
            this.DeleteAllClear = ((global::Morph.Controls.ImageButton)(target));
            return;
            case 3:
            this.GroupSelector = ((global::Views.IconLabel)(target));
            return;
            case 4:
            this.GroupColumnsByLinear = ((global::Views.LinearColumnsControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
#pragma warning restore 1591
