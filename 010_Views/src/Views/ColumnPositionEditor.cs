/*
 * A WPF user control that edits a column-position rule against a dataset. Load stores the rule and
 * dataset and fills a position enum box and an after-column box, and it must run before the other
 * public methods, which all read _rule. Edits stay in the controls until ApplyToRule copies them
 * back, while ReportDifferences records each control value that differs from the rule in a
 * ChangeList. Selection changes show the after-column box only for the AfterColumn position and
 * notify listeners registered through lock-free add and remove.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class ColumnPositionEditor : UserControl
    {
        private ColumnPositionRule _rule;
        private MetaDataset _dataset;
        private EventHandler _changed;
        public ColumnPositionEditor()
        {
            InitializeComponent();
        }
        public void Load(ColumnPositionRule rule, MetaDataset dataset)
        {
            _rule = rule;
            _dataset = dataset;
            RefreshItems();
        }
        public void RefreshItems()
        {
            PositionBox.Initialize<ColumnPosition>(_rule.Position);
            // The header list is built from the dataset with the rule's current after-column name
            // passed in, and that name is also the initial selection.
            AfterColumnBox.Initialize(CellFormatter.GetColumnHeaders(_dataset, _rule.AfterColumnName), _rule.AfterColumnName);
        }
        public void ReportDifferences(ChangeList changes)
        {
            if (GetPosition() != _rule.Position)
                changes.AddEdit(_rule, StringTable.GetString(-891088794), _rule.Position, GetPosition());
            if (_rule.Position == ColumnPosition.AfterColumn && AfterColumnName != _rule.AfterColumnName)
                changes.AddEdit(_rule, StringTable.GetString(-891088779), _rule.AfterColumnName, AfterColumnName);
        }
        public void ApplyToRule()
        {
            _rule.Position = GetPosition();
            // The after-column name is written only for the AfterColumn position, so any other
            // position leaves the rule's stored name as it was.
            if (_rule.Position == ColumnPosition.AfterColumn)
                _rule.AfterColumnName = AfterColumnName;
        }
        public bool IsValid()
        {
            // The after-column box is checked only when AfterColumn is selected, so every other
            // position is valid.
            if (GetPosition() == ColumnPosition.AfterColumn)
            {
                if (AfterColumnBox.GetErrors(StringTable.GetString(-891087486), null) == false)
                    return false;
            }
            return true;
        }
        private ColumnPosition GetPosition()
        {
            return PositionBox.SelectedEnumValue<ColumnPosition>();
        }
        public string AfterColumnName
        {
            get
            {
                return AfterColumnBox.SelectedValue;
            }
            set
            {
                AfterColumnBox.SelectedValue = value;
            }
        }
        private void AnyControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Visibility follows the selected position, and listeners are notified on every
            // change.
            WpfUtil.SetVisibility(GetPosition() == ColumnPosition.AfterColumn, AfterColumnBox);
            RaiseChanged(EventArgs.Empty);
        }
        private void AfterColumnBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseChanged(EventArgs.Empty);
        }
        public void AddPositionChangedListener(EventHandler listener)
        {
            EventHandler current = _changed;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Combine(original, listener);
                // The swap succeeds only if _changed still holds the delegate read earlier; if
                // another thread changed it, the loop retries with that newer value, so no
                // concurrent addition is lost.
                current = Interlocked.CompareExchange(ref _changed, combined, original);
            } while (current != original);
        }
        public void RemovePositionChangedListener(EventHandler listener)
        {
            EventHandler current = _changed;
            EventHandler original;
            do
            {
                original = current;
                // Removing a listener that was never added leaves the delegate as it was.
                EventHandler reduced = (EventHandler)Delegate.Remove(original, listener);
                current = Interlocked.CompareExchange(ref _changed, reduced, original);
            } while (current != original);
        }
        protected void RaiseChanged(EventArgs e)
        {
            // The delegate is null until a listener has been added, so raising with none
            // registered does nothing.
            _changed?.Invoke(this, e);
        }
    }
}
