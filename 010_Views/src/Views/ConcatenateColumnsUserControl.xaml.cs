/*
 * Edits the settings of a column-concatenation action through a WPF page. LoadSettings copies the
 * stored settings into the controls, CollectPropertyChanges records each control value that
 * differs from its stored counterpart, and ApplySettings writes the control values back. Every
 * control's change handler raises the single Changed event, which outside code joins through
 * AddChangedHandler. Action must be set before LoadSettings or any settings method, since
 * GetSettings reads through it. The column selector is visible only in the Selected and
 * AllExceptSelected modes, and the container, if any, is resized when that visibility is
 * recomputed.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ConcatenateColumnsPage.xaml
    /// </summary>
    internal sealed partial class ConcatenateColumnsPage : UserControl
    {
        private ConcatenateTextAction _action;
        private ActionContainer _container;

        private event EventHandler Changed;

        public ConcatenateColumnsPage()
        {
            InitializeComponent();
            separatorEditor.SetSeparatorTypes(new[] { TextSeparatorType.LineBreak });
            // CCMode casts SelectedIndex straight to ConcatenateColumnsMode, so the options listed
            // here must appear in the enum's numeric order.
            columnsModeBox.SetEnumOptionsExcept<ConcatenateColumnsMode>(null);
        }

        public ConcatenateTextAction Action { get => _action; set => _action = value; }

        /// <summary>
        /// Dereferences Action without a check, so calling any settings method before Action is set
        /// throws a NullReferenceException.
        /// </summary>
        public ConcatenateColumnsSettings GetSettings() => Action.ConcatenateColumnsSettings;

        public ActionContainer GetActionContainer() => _container;

        public void SetActionContainer(ActionContainer container) => _container = container;

        public void LoadSettings()
        {
            SetNewColumnName(GetSettings().NewColumnName);
            // The editor gets a clone, so CollectPropertyChanges compares the edited separator
            // against a separate stored instance through Equals.
            Separator = GetSettings().Separator.Clone();
            SetRemoveDuplicates(GetSettings().RemoveDuplicates);
            IgnoreEmptyValues = GetSettings().IgnoreEmptyValues;
            SetKeepColumns(GetSettings().DontRemoveConcatenatedColumns);
            CCMode = GetSettings().ColumnsMode;

            // Without a calculated first input there are no field names to offer, so the selector
            // is initialized with a null list and limited mode, keeping only the stored columns.
            if (!this.Action.IsFirstInputCalculated)
            {
                this.columnsSelector.LimitedMode = true;
                this.columnsSelector.Initialize(null, GetSettings().Columns, true);
            }
            else
            {
                this.columnsSelector.LimitedMode = false;
                this.columnsSelector.Initialize
                    (this.Action.FirstInput.Dataset.FieldNames, GetSettings().Columns, true);
            }

            // Runs after CCMode is loaded so the selector's visibility matches the stored mode.
            EnableColumnSelector();
        }

        public void ResetSeparatorEditor()
        {
            separatorEditor.FocusSeparator();
        }

        /// <summary>
        /// Each differing property is added with the settings object, the property name, the stored
        /// value and the new value. Unchanged properties add nothing.
        /// </summary>
        public void CollectPropertyChanges(NamedItemCollection changer)
        {
            // The name is trimmed before comparing, so for a stored "Total", a box holding "Total
            // " adds no change.
            if (GetNewColumnName() != GetSettings().NewColumnName)
                changer.AddItem(GetSettings(), nameof(ConcatenateColumnsSettings.NewColumnName), GetSettings().NewColumnName, GetNewColumnName());

            if (GetRemoveDuplicates() != GetSettings().RemoveDuplicates)
                changer.AddItem(GetSettings(), nameof(ConcatenateColumnsSettings.RemoveDuplicates), GetSettings().RemoveDuplicates, GetRemoveDuplicates());

            if (IgnoreEmptyValues != GetSettings().IgnoreEmptyValues)
                changer.AddItem(GetSettings(), nameof(ConcatenateColumnsSettings.IgnoreEmptyValues), GetSettings().IgnoreEmptyValues, IgnoreEmptyValues);

            if (GetKeepColumns() != GetSettings().DontRemoveConcatenatedColumns)
                changer.AddItem(GetSettings(), nameof(ConcatenateColumnsSettings.DontRemoveConcatenatedColumns),
                    GetSettings().DontRemoveConcatenatedColumns, GetKeepColumns());

            if (!Separator.Equals(GetSettings().Separator))
                changer.AddItem(GetSettings(), nameof(ConcatenateColumnsSettings.Separator), GetSettings().Separator, Separator);

            if (CCMode != GetSettings().ColumnsMode)
                changer.AddItem(GetSettings(), nameof(ConcatenateColumnsSettings.ColumnsMode), GetSettings().ColumnsMode, CCMode);

            // The stored and selected columns are compared with AreSetsEqual rather than element
            // by element. The new value is a fresh StringCollection built from the selection.
            if (!CollectionUtil.AreSetsEqual(GetSettings().Columns, columnsSelector.SelectedItems))
                changer.AddItem(GetSettings(), nameof(ConcatenateColumnsSettings.Columns), GetSettings().Columns, new StringCollection(columnsSelector.SelectedItems));
        }

        public void ApplySettings()
        {
            GetSettings().NewColumnName = GetNewColumnName();
            GetSettings().Separator = Separator;
            GetSettings().RemoveDuplicates = GetRemoveDuplicates();
            GetSettings().IgnoreEmptyValues = IgnoreEmptyValues;
            GetSettings().DontRemoveConcatenatedColumns = GetKeepColumns();
            GetSettings().ColumnsMode = CCMode;

            // Columns are written only for the Selected and AllExceptSelected modes, where the selector
            // is shown; other modes keep the stored list.
            if (CCMode.IsOneOf(
                  ConcatenateColumnsMode.Selected
                , ConcatenateColumnsMode.AllExceptSelected))
                GetSettings().Columns = new StringCollection(columnsSelector.SelectedItems);
        }

        private void NewColumnNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void ColumnsSelector_SelectionChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void RemoveDuplicatesToggle_Click(object sender, RoutedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void IgnoreEmptyToggle_Click(object sender, RoutedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void KeepColumnsToggle_Click(object sender, RoutedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Visibility is recomputed before listeners are notified, so they see the selector in its
        /// new state.
        /// </summary>
        private void ColumnsModeBox_SelectionChanged(object sender, StringEventArgs e)
        {
            EnableColumnSelector();
            OnChanged(EventArgs.Empty);
        }

        private void SeparatorEditor_SeparatorChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void EnableColumnSelector()
        {
            WpfUtil.SetVisibility(
                CCMode.IsOneOf(
                        ConcatenateColumnsMode.Selected
                      , ConcatenateColumnsMode.AllExceptSelected),
                columnsSelector);
            // The container is null until SetActionContainer is called, and in that case no resize
            // happens.
            GetActionContainer()?.Resize();
        }

        public string GetNewColumnName() => newColumnNameBox.Text.Trim();

        public void SetNewColumnName(string value) => newColumnNameBox.Text = value;

        /// <summary>
        /// An unchecked or indeterminate (null) toggle reads as false, and the same holds for the
        /// other toggles.
        /// </summary>
        public bool GetRemoveDuplicates() => removeDuplicatesToggle.IsChecked.GetValueOrDefault();

        public void SetRemoveDuplicates(bool value) => removeDuplicatesToggle.IsChecked = value;

        public bool IgnoreEmptyValues
        {
            get => ignoreEmptyToggle.IsChecked.GetValueOrDefault();
            set => ignoreEmptyToggle.IsChecked = value;
        }

        public bool GetKeepColumns() => keepColumnsToggle.IsChecked.GetValueOrDefault();

        public void SetKeepColumns(bool value) => keepColumnsToggle.IsChecked = value;

        private TextSeparator Separator
        {
            get => separatorEditor.TextSeparator;
            set => separatorEditor.TextSeparator = value;
        }

        private ConcatenateColumnsMode CCMode
        {
            // Index 0 maps to the enum member with value 0, index 1 to value 1, and so on. A
            // SelectedIndex of -1 would give an undefined value.
            get => (ConcatenateColumnsMode)columnsModeBox.SelectedIndex;
            set => columnsModeBox.SelectedIndex = (int)value;
        }

        public void AddChangedHandler(EventHandler handler) => Changed += handler;

        public void RemoveChangedHandler(EventHandler handler) => Changed -= handler;

        protected void OnChanged(EventArgs e)
        {
            // The null-conditional call makes raising the event a no-op when there are no
            // subscribers.
            Changed?.Invoke(this, e);
        }
    }
}
