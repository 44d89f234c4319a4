/*
 * Shows a modal dialog for picking one cell value for a condition column. ShowCellValueDialog sets
 * the window's state from its arguments, shows the window, and copies the chosen value and mode
 * back through its ref parameters only when the dialog returns true. On load the window shows the
 * column name and gives the value editor a loader delegate, which asks the caller for data using
 * the condition token and the value-mode flag. Editor events then enable OK, show errors or commit
 * the choice. On closing, the window runs the caller's callback, if there is one, and then
 * disposes the editor.
 */
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace App.Views
{

    /// <summary>
    /// Interaction logic for CellValueWindow.xaml
    /// </summary>
    internal sealed partial class CellValueWindow : DialogWindowBase
    {
        /// <summary>
        /// Supplies rows to the editor from the condition token and the value-mode flag; when it is
        /// null, UpdateValueControl returns at once and the editor is never filled.
        /// </summary>
        private Func<ConditionToken, bool, Task<Dataset>> dataLoader;
        private Action onClosing;
        private ConditionToken conditionToken;
        private ColumnFormat columnFormat;
        private Cell cellValue;
        /// <summary>
        /// Cached copy of the mode combo that is handed to the data loader; only
        /// SetValueModeSelected and OnListInEditingDone refresh it.
        /// </summary>
        private bool valueMode;
        private string errorPrefix = string.Empty;

        public CellValueWindow()
        {
            this.InitializeComponent();

            // Runs after ShowCellValueDialog has set every field, so the condition token is
            // available here; a failure anywhere in the handler is passed to HandleError.
            this.Loaded += delegate
            {
                try
                {
                    WpfUtil.RemoveWindowMinimizeButton(this);
                    WpfUtil.RemoveWindowMaximizeButton(this);

                    columnNameBox.Text = GetConditionToken().Column.Name;

                    UpdateValueControl();
                }
                catch (Exception ex)
                {
                    HandleError(ex, null);
                }
            };
        }

        public Func<ConditionToken, bool, Task<Dataset>> GetDataLoader() { return dataLoader; }
        public void SetDataLoader(Func<ConditionToken, bool, Task<Dataset>> value) { dataLoader = value; }

        public Action GetOnClosing() { return onClosing; }
        public void SetOnClosing(Action value) { onClosing = value; }

        public ConditionToken GetConditionToken() { return conditionToken; }
        public void SetConditionToken(ConditionToken value) { conditionToken = value; }

        public ColumnFormat GetColumnFormat() { return columnFormat; }
        public void SetColumnFormat(ColumnFormat value) { columnFormat = value; }

        public Cell Value
        {
            get { return cellValue; }
            set { cellValue = value; }
        }

        public string GetErrorPrefix() { return errorPrefix; }
        public void SetErrorPrefix(string value) { errorPrefix = value; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The callback runs before the editor is disposed, and exceptions from either call are
            // ignored, so the window closes regardless.
            try { GetOnClosing()?.Invoke(); valueEditor.Dispose(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Passed to the editor as a delegate, not as a Task, so the editor decides when to fetch;
        /// it yields null when no loader is set.
        /// </summary>
        private Task<Dataset> GetData() { return GetDataLoader()?.Invoke(GetConditionToken(), valueMode); }

        private void UpdateValueControl()
        {
            if (GetDataLoader() == null) return;

            try
            {
                // OK stays disabled until the editor raises its list-loaded event, which calls
                // OnListInListLoaded.
                okButton.IsEnabled = false;
                WpfUtil.SetVisibility(false, errorText);
                WpfUtil.SetVisibility(true, valueEditor);
                // The empty-list message is chosen from the combo's current selection, not from
                // the cached valueMode.
                valueEditor.SetNoRowsMessage(IsValueModeSelected() ? StringLookup.Get(-1811169293) : StringLookup.Get(-1811169334));
                valueEditor.SetItems(Value, GetData, GetConditionToken().Column.Name, GetColumnFormat());
            }
            catch (Exception ex) { ShowError(ex.Message); }
        }

        private void OnListInEditingDone(object sender, StringEventArgs e)
        {
            // The combo is read into valueMode before the reload, so the loader receives the newly
            // chosen mode.
            valueMode = IsValueModeSelected();
            UpdateValueControl();
        }

        private void OnValueChosen(object sender, EventArgs e)
        {
            try
            {
                SaveChanges();
            }
            catch (Exception ex) { HandleError(ex, null); }
        }

        private void OnListInListLoaded(object sender, EventArgs e) { okButton.IsEnabled = true; }

        private void OnListInCancelChanges(object sender, StringEventArgs e) { ShowError(e.Value); }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveChanges();
            }
            catch (Exception ex) { HandleError(ex, null); }
        }

        private void ShowError(string message)
        {
            // With a non-empty prefix the message becomes the prefix, a lookup separator and the
            // original text; with an empty prefix it is left unchanged.
            if (!string.IsNullOrEmpty(GetErrorPrefix())) message = GetErrorPrefix() + StringLookup.Get(-1811185763) + message;

            errorText.Text = message;
            WpfUtil.SetVisibility(true, errorText);
            WpfUtil.SetVisibility(false, valueEditor);

            okButton.IsEnabled = false;
        }

        private void SaveChanges()
        {
            // The editor value is copied before DialogResult is set, because setting it closes the
            // window and OnClosing then disposes the editor.
            Value = valueEditor.Value;
            this.DialogResult = true;
        }

        public bool IsValueModeSelected() { return modeCombo.SelectedIndex == 0; }

        public void SetValueModeSelected(bool value)
        {
            // Index 0 stands for value mode and index 1 for the other mode; the cache is updated
            // along with the combo.
            modeCombo.SelectedIndex = (value) ? 0 : 1;
            valueMode = value;
        }

        public static bool ShowCellValueDialog(ConditionToken token, ColumnFormat columnFormat, ref Cell value,
            Func<ConditionToken, bool, Task<Dataset>> dataLoader,
            Action onClosing, string errorPrefix, Window owner, ref bool valueMode)
        {
            CellValueWindow dialog = new CellValueWindow();
            dialog.SetConditionToken(token);
            dialog.SetColumnFormat(columnFormat);
            dialog.Value = value;
            dialog.SetDataLoader(dataLoader);
            dialog.SetOnClosing(onClosing);
            dialog.Owner = owner;
            dialog.SetErrorPrefix(errorPrefix);
            dialog.SetValueModeSelected(valueMode);

            // If the window closes without DialogResult being set, ShowDialog returns false and
            // both ref arguments keep what the caller passed in.
            bool result = dialog.ShowDialog().Value;
            if (result)
            {
                value = dialog.Value;
                valueMode = dialog.IsValueModeSelected();
            }
            return result;
        }
    }
}
