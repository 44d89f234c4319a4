/*
 * Lists function names from FunctionCatalog in a list box, narrows that list by search text, and
 * shows the description of the selected function. The search handlers replace the list's source
 * with a sorted, case-insensitive substring match over the names held in _actions. The user can
 * choose a function by clicking the link or pressing Space on a selection. Either way,
 * FunctionChosen is raised with the name followed by Constants.ActionCallTrennzeichen. Other
 * buttons raise TextInserted with their own content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for ActionsHelpControl.xaml
    /// </summary>
    internal sealed partial class FunctionPicker : UserControl
    {
        /// <summary>
        /// Holds the names that filtering works on. The search handler replaces it with
        /// FunctionCatalog's filtered set, so later text changes filter within that narrower set
        /// rather than the whole catalog.
        /// </summary>
        IEnumerable<string> _actions;
        public FunctionPicker()
        {
            InitializeComponent();
            ColorContrast.Apply<Button>(RootGrid, ResourceStrings.Get(-1197651245), Array.Empty<string>());
            // Must run before ItemsSource is assigned, because GetAllFunctions only returns this
            // field; the initial list keeps catalog order and is not sorted.
            SetAllFunctions(FunctionCatalog.GetNames());
            FunctionList.ItemsSource = GetAllFunctions();
        }

        public IEnumerable<string> GetAllFunctions()
        {
            return _actions;

        }

        public void SetAllFunctions(IEnumerable<string> actions)
        {
            _actions = actions;
        }

        public event StringEventHandler FunctionChosen;
        public event StringEventHandler TextInserted;
        protected void RaiseFunctionChosen(StringEventArgs args)
        {
            FunctionChosen?.Invoke(this, args);
        }
        protected void RaiseFunctionChosen(string action)
        {
            RaiseFunctionChosen(new StringEventArgs(action));
        }

        protected void RaiseTextInserted(StringEventArgs args)
        {
            TextInserted?.Invoke(this, args);
        }
        protected void RaiseTextInserted(string action)
        {
            RaiseTextInserted(new StringEventArgs(action));
        }

        private void CmdSearch_OnSearch(object sender, StringEventArgs e)
        {
            SetAllFunctions(FunctionCatalog.Filter(e.Value));
            // After FunctionCatalog.Filter narrows _actions, the trimmed box text is applied again
            // as a substring filter, and the result is sorted.
            FunctionList.ItemsSource = GetFilteredActions(SearchBox.Text.Trim());
        }

        private void SelActions_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection, the description is cleared and DescriptionText is hidden, so
            // stale text never shows.
            DescriptionRun.Text =
                FunctionList.SelectedValue == null ? string.Empty : FunctionCatalog.GetDescription(FunctionList.SelectedValue.ToString());
            WpfUtil.SetVisibility(FunctionList.SelectedValue != null, DescriptionText);
        }

        private void LinkLabel_OnClick(object sender, ObjectEventArgs e)
        {
            if (FunctionList.SelectedValue != null)
            {
                RaiseFunctionChosen(FunctionList.SelectedValue + Constants.ActionCallTrennzeichen);
            }
        }

        private void SelActions_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Space with a selected item chooses a function; setting Handled keeps the key
            // from being processed further.
            if (e.Key != Key.Space || FunctionList.SelectedValue == null)
            {
                return;
            }
            RaiseFunctionChosen(FunctionList.SelectedValue + Constants.ActionCallTrennzeichen);
            e.Handled = true;
        }

        private void CmdSearch_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            FunctionList.ItemsSource = GetFilteredActions(SearchBox.Text.Trim());
        }

        private IEnumerable<string> GetFilteredActions(string filter)
        {
            var filterString = filter;
            // Example: filter "sum" matches "CheckSum" and "SUMMARY". An empty filter matches
            // every name, because IndexOf returns 0 for an empty string. Names are then ordered
            // with the default string comparer.
            return GetAllFunctions().Where(function => function.IndexOf(filterString, StringComparison.CurrentCultureIgnoreCase) >= 0).OrderBy(s => s);
        }

        private void OpenHelp(object sender, RoutedEventArgs e)
        {
            Morph.Global.OpenFunctionsHelp();
        }

        private void LoadAction(object sender, RoutedEventArgs e)
        {
            // If the button's Content is not a string, the event carries null.
            RaiseTextInserted(((Button)sender).Content as string);
        }

        private void ItemLabel_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, SelectedItem is null and is passed on as is.
            Morph.Global.OpenFunctionHelp(FunctionList.SelectedItem as string);
        }
    }


}
