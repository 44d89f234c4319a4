/*
 * A WPF user control that edits where an AddReplaceColumn transformation puts its result. Two
 * radio buttons choose between a new column, named in NewColumnNameBox, and an existing column,
 * picked in ExistingColumnBox. Load stores the transformation and dataset, and Populate copies
 * their state into the controls. Callers then use ValidateColumnName, RecordChanges (which logs
 * differences into a ChangeList) and ApplyChanges, and all of them read the same ColumnName and
 * radio state. Changed is raised when the mode switches, and the name-changed handlers fire from
 * OnNewColumnNameChanged.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
namespace Views
{
    sealed partial class ColumnNameEditor : System.Windows.Controls.UserControl
    {
        private Morph.CSContracts.Transformations.AddReplaceColumn transformation;
        private Morph.CSContracts.MetaDataset dataset;
        private System.EventHandler changed;
        private SelectionChangedHandler nameChanged;
        /// <summary>
        /// Add and remove retry Delegate.Combine or Delegate.Remove until CompareExchange finds the
        /// field still holding the delegate they read, so two concurrent subscribers cannot
        /// overwrite each other's update.
        /// </summary>
        public event System.EventHandler Changed
        {
            add
            {
                System.EventHandler eventHandler = this.changed;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                System.EventHandler eventHandler = this.changed;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }
        public ColumnNameEditor()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Must run before Populate, RecordChanges, ApplyChanges or ValidateColumnName, since all
        /// of them dereference transformation or dataset.
        /// </summary>
        public void Load(Morph.CSContracts.Transformations.AddReplaceColumn transformation, Morph.CSContracts.MetaDataset dataset)
        {
            this.transformation = transformation;
            this.dataset = dataset;
            this.Populate();
        }
        public void Populate()
        {
            // The mode is set first because the ColumnName setter on the last line writes into
            // whichever box the checked radio selects; swapping the order would put the name in
            // the wrong box.
            this.SetNewColumnMode(this.transformation.IsNewColumn);
            // When IsCalculated is false, the name box is read-only and both radios are disabled,
            // so the user cannot leave the mode loaded from the transformation.
            this.NewColumnNameBox.IsReadOnly = !Morph.CSContracts.MetaDataset.IsCalculated(this.dataset);
            this.NewColumnRadio.IsEnabled = Morph.CSContracts.MetaDataset.IsCalculated(this.dataset);
            this.ExistingColumnRadio.IsEnabled = Morph.CSContracts.MetaDataset.IsCalculated(this.dataset);
            this.ExistingColumnBox.Initialize(CellFormatter.byz(this.dataset, this.transformation.ColumnName), this.transformation.ColumnName);
            // Assigned last, after SetNewColumnMode has changed IsChecked, which can run the
            // Checked handlers that empty the name.
            this.ColumnName = this.transformation.ColumnName;
        }
        /// <summary>
        /// Each property is recorded only when it differs, old value before new, so a control left
        /// unchanged adds nothing to changes.
        /// </summary>
        public void RecordChanges(ChangeList changes)
        {
            if (this.IsNewColumnSelected() != this.transformation.IsNewColumn)
            {
                changes.atr(this.transformation, StringTable.fsk(-891087440), (object)this.transformation.IsNewColumn, (object)this.IsNewColumnSelected());
            }
            if (this.ColumnName != this.transformation.ColumnName)
            {
                changes.atr(this.transformation, StringTable.fsk(-891079613), this.transformation.ColumnName, this.ColumnName);
            }
        }
        /// <summary>
        /// Writes both values unconditionally and does no checking; ValidateColumnName is a
        /// separate call.
        /// </summary>
        public void ApplyChanges()
        {
            this.transformation.IsNewColumn = this.IsNewColumnSelected();
            this.transformation.ColumnName = this.ColumnName;
        }
        /// <summary>
        /// Returns false at the first failing check and skips the rest. New mode runs three
        /// InputValidator checks, the last comparing the trimmed name against the dataset and
        /// originalName; existing mode runs only ExistingColumnBox.peh.
        /// </summary>
        public bool ValidateColumnName(string originalName)
        {
            bool result;
            if (this.IsNewColumnSelected())
            {
                if (!InputValidator.ail(this.NewColumnNameBox, StringTable.fsk(-891079475), false, null))
                {
                    result = false;
                    return result;
                }
                if (!InputValidator.ain(this.NewColumnNameBox, StringTable.fsk(-891079475)))
                {
                    result = false;
                    return result;
                }
                if (!InputValidator.aiq(this.NewColumnNameBox, this.dataset, this.ColumnName, originalName))
                {
                    result = false;
                    return result;
                }
            }
            else if (!this.ExistingColumnBox.peh(StringTable.fsk(-891087486), null))
            {
                result = false;
                return result;
            }
            result = true;
            return result;
        }
        /// <summary>
        /// The getter trims and the setter does not: setting "  Total " and reading back gives
        /// "Total", which is the value RecordChanges compares and ApplyChanges stores.
        /// </summary>
        public string ColumnName
        {
            get
            {
                string result;
                if (this.IsNewColumnSelected())
                {
                    result = this.NewColumnNameBox.Text.Trim();
                }
                else
                {
                    result = this.ExistingColumnBox.SelectedValue;
                }
                return result;
            }
            set
            {
                if (this.IsNewColumnSelected())
                {
                    this.NewColumnNameBox.Text = value;
                }
                else
                {
                    this.ExistingColumnBox.SelectedValue = value;
                }
            }
        }
        public bool IsNewColumnSelected()
        {
            // IsChecked is a bool?, and Value throws InvalidOperationException when it is null;
            // SetNewColumnMode only ever assigns true or false.
            return this.NewColumnRadio.IsChecked.Value;
        }
        public void SetNewColumnMode(bool isNew)
        {
            this.NewColumnRadio.IsChecked = new bool?(isNew);
            this.ExistingColumnRadio.IsChecked = new bool?(!isNew);
            // The two boxes get opposite visibility, so exactly one input shows for the current
            // mode.
            WpfUtil.SetVisibility(isNew, new UIElement[]
            {
                this.NewColumnNameBox
            });
            WpfUtil.SetVisibility(!isNew, new UIElement[]
            {
                this.ExistingColumnBox
            });
        }
        private void OnNewColumnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // By the time Checked fires, NewColumnRadio.IsChecked is already true, so the setter
            // empties the new-name box rather than the one being left.
            this.ColumnName = string.Empty;
            this.SetNewColumnMode(true);
            this.RaiseChanged(System.EventArgs.Empty);
        }
        private void OnExistingColumnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Here ExistingColumnRadio is already checked, so the setter clears the
            // existing-column selection.
            this.ColumnName = string.Empty;
            this.SetNewColumnMode(false);
            this.RaiseChanged(System.EventArgs.Empty);
        }
        private void OnNewColumnNameChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Passes the trimmed current name, not the raw text from the event.
            this.RaiseNameChanged(new ConnectorErrorEventArgs(this.ColumnName));
        }
        public void FocusInput()
        {
            // Focus goes to the radio button, not to the name box.
            this.NewColumnRadio.Focus();
        }
        /// <summary>
        /// Uses the same compare-exchange retry loop as the Changed event, so concurrent additions
        /// are not lost.
        /// </summary>
        public void AddNameChangedHandler(SelectionChangedHandler handler)
        {
            SelectionChangedHandler current = this.nameChanged;
            SelectionChangedHandler previous;
            do
            {
                previous = current;
                SelectionChangedHandler combined = (SelectionChangedHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<SelectionChangedHandler>(ref this.nameChanged, combined, previous);
            }
            while (current != previous);
        }
        public void RemoveNameChangedHandler(SelectionChangedHandler handler)
        {
            SelectionChangedHandler current = this.nameChanged;
            SelectionChangedHandler previous;
            do
            {
                previous = current;
                SelectionChangedHandler remaining = (SelectionChangedHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<SelectionChangedHandler>(ref this.nameChanged, remaining, previous);
            }
            while (current != previous);
        }
        private void RaiseChanged(System.EventArgs e)
        {
            // The delegate is copied into a local first, so an unsubscribe between the null check
            // and the call cannot make it invoke null.
            System.EventHandler eventHandler = this.changed;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }
        private void RaiseNameChanged(ConnectorErrorEventArgs e)
        {
            // Same local-copy pattern as RaiseChanged, guarding against a handler being removed
            // concurrently.
            SelectionChangedHandler handler = this.nameChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
