/*
 * Shows a modal dialog that asks for a 1-based row number and selects that row in a grid host
 * control. The static ShowDialog sets the grid, an optional message and an owner before showing
 * the dialog. On load, the number resets to 1 and the message label is shown only when the message
 * is non-empty. The Go button and the Enter key run the same sequence: validate the input, check
 * it against the grid's row count, then select the row and close.
 */
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;

namespace Morph;

partial class GoToRowDialog
{
    public string Message { get; private set; } = string.Empty;

    public GoToRowDialog() => InitializeComponent();

    public GridHostControl DataGrid { get; private set; }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        numRow.Value = 1;
        lblInfo.Text = Message;
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblInfo.Text), lblInfo);
    }

    private void btnGo_Click(object sender, RoutedEventArgs e) => GoToRow();

    private void numRow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            GoToRow();
            // Marks Enter as handled so the key press goes no further once the row is chosen.
            e.Handled = true;
        }
    }

    private void GoToRow()
    {
        if (!numRow.Validate(LocalizeText(Properties.Resources.RowNumber), null))
            return;
        // Converts the input to a 0-based index and compares it with the last index. For example,
        // with 5 rows an input of 6 gives 5 > 4 and fails. With 0 rows every input fails and the
        // NoRows text is shown instead.
        if (numRow.Value.Value - 1 > (DataGrid.GetRowCount() - 1))
        {
            var msg = DataGrid.GetRowCount() == 0 ? LocalizeText(Properties.Resources.NoRows) :
                string.Format(LocalizeText(Properties.Resources.RowNumberCannotBeGreaterThanStar),
                Morph.CSContracts.Util.ContractsUtil.QuantityString(DataGrid.GetRowCount(), LocalizeText(Properties.Resources.LabelRow)));
            if (!string.IsNullOrEmpty(msg))
            {
                numRow.Focus();
                MessageDialogs.ShowError(msg, this);
                return;
            }
        }
        DataGrid.SelectRange(0, numRow.GetValueAsInt().Value - 1);
        // Setting DialogResult on a window shown with ShowDialog closes it.
        DialogResult = true;
    }

    public static void ShowDialog(GridHostControl dataGrid, string msg = "", Window owner = null)
    {
        var dlg = new GoToRowDialog() { DataGrid = dataGrid , Message = msg, Owner = owner };
        dlg.ShowDialog();
    }
}
