/*
 * Lets the user pick one cell value for an equals condition on a column, in a modal window. The
 * static entry point builds the window from a condition token, a column format, a starting value,
 * a value-fetch callback and a cancel callback. On load the window shows the column name and hands
 * the value selector a delegate that calls the fetch callback with the current pre-filter choice.
 * OK stays disabled until the selector has loaded, and any fetch error replaces the selector with
 * a message. Accepting with OK or a double-click copies the selector's value back, and only an
 * accepted dialog writes the value and pre-filter choice to the caller's ref arguments.
 */
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Logging;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Views;

namespace Morph.Conditions;

internal partial class ConditionEqualsDialog : DialogWindowBase
{
    /// <summary>
    /// The pre-filter flag passed to the fetch callback; the PreFilterValues setter and
    /// rsPreFilter_SelectionChanged keep it in step with the control, and GetValues reads this
    /// field rather than the control.
    /// </summary>
    private bool _preFilterValues;

    /// <summary>
    /// Shown on its own line above any fetch error in lblMessage; when empty, only the raw message
    /// is shown.
    /// </summary>
    public string GetValuesErrorDescription { get; set; } = string.Empty;

    public ConditionEqualsDialog()
    {
        InitializeComponent();
        // The selector's own Loaded (its values are shown), not the layout event a page attribute would bind.
        ctlValues.Loaded += ctlValues_PrepareAndShowValuesCompleted;
    }

    /// <summary>
    /// Takes the token and the pre-filter flag and returns the candidate values; when null,
    /// ShowValues returns at once and the selector is never given a source.
    /// </summary>
    public Func<ConditionToken, bool, Task<Dataset>>? GetValuesCallback { get; set; }
    public Action? CancelGetValuesCallback { get; set; }

    public ConditionToken ConditionToken { get; set; }
    public ColumnFormat ColumnFormat { get; set; }
    public Cell Value { get; set; }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SizeToContent = SizeToContent.Manual;
        ResizeMode = ResizeMode.NoResize;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        try
        {
            // The cancel callback runs before the selector is disposed; an exception from either
            // is only logged verbosely, and closing goes ahead.
            CancelGetValuesCallback?.Invoke();
            ctlValues.Dispose();
        }
        catch (Exception ex)
        {
            Loggers.App.Verbose(ex, "OnClosing");
        }
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            tbColumn.Text = ConditionToken.Column.Name;
            ShowValues();
        }
        catch (Exception ex)
        {
            DialogWindowBase.ReportError(ex, null);
        }
    }

    /// <summary>
    /// The selector is handed this method itself, so every fetch it starts reads the current
    /// _preFilterValues; it returns null when no callback is set.
    /// </summary>
    private Task<Dataset>? GetValues()
    {
        return GetValuesCallback?.Invoke(ConditionToken, _preFilterValues);
    }

    private void ShowValues()
    {
        if (GetValuesCallback == null)
        {
            return;
        }
        try
        {
            // OK stays off until the selector's Loaded handler enables it, and a message left by
            // an earlier error is hidden again.
            btnOK.IsEnabled = false;
            WpfUtil.SetVisibility(false, lblMessage);
            WpfUtil.SetVisibility(true, ctlValues);
            ctlValues.SetStatusText(PreFilterValues ? ConditionPreFilterDialog.PrefilterProgressText : ConditionPreFilterDialog.NoPrefilterProgressText);
            // Exceptions thrown during setup go to ShowErrorMessage here; errors raised while
            // fetching arrive later through ctlValues_GetDataError.
            ctlValues.SetSource(Value, GetValues, ConditionToken.Column.Name, ColumnFormat);
        }
        catch (Exception ex)
        {
            ShowErrorMessage(ex.Message);
        }
    }

    private void rsPreFilter_SelectionChanged(object sender, StringEventArgs e)
    {
        // The control's choice is copied into the field before refetching, because GetValues reads
        // the field.
        _preFilterValues = PreFilterValues;
        ShowValues();
    }

    private void ctlValues_ItemDoubleClick(object sender, EventArgs e)
    {
        try
        {
            Accept();
        }
        catch (Exception ex)
        {
            DialogWindowBase.ReportError(ex, null);
        }
    }

    private void ctlValues_PrepareAndShowValuesCompleted(object sender, EventArgs e)
    {
        btnOK.IsEnabled = true;
    }

    private void ctlValues_GetDataError(object sender, StringEventArgs e)
    {
        ShowErrorMessage(e.Value);
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Accept();
        }
        catch (Exception ex)
        {
            DialogWindowBase.ReportError(ex, null);
        }
    }

    private void ShowErrorMessage(string msg)
    {
        if (!string.IsNullOrEmpty(GetValuesErrorDescription))
        {
            // For example, the description "Cannot load values" and the message "Timeout" become
            // two lines, "Cannot load values" above "Timeout".
            msg = GetValuesErrorDescription + "\r\n" + msg;
        }
        lblMessage.Text = msg;
        WpfUtil.SetVisibility(true, lblMessage);
        WpfUtil.SetVisibility(false, ctlValues);
        // The selector is hidden and OK disabled, so an error state cannot be accepted.
        btnOK.IsEnabled = false;
    }

    private void Accept()
    {
        // The selector's value is read only here; setting DialogResult ends the modal ShowDialog
        // call with true.
        Value = ctlValues.Value;
        DialogResult = true;
    }

    public bool PreFilterValues
    {
        // Index 0 means pre-filtering is on; any other index means off.
        get => rsPreFilter.SelectedIndex == 0;
        set
        {
            rsPreFilter.SelectedIndex = value ? 0 : 1;
            _preFilterValues = value;
        }
    }

    public static bool ShowConditionEqualsDialog(ConditionToken conditionToken, ColumnFormat columnFormat, ref Cell value, Func<ConditionToken, bool, Task<Dataset>>? getValuesCallback, Action? cancelGetValuesCallback, string getValuesErrorDescription, Window owner, ref bool preFilterValues)
    {
        var dialog = new ConditionEqualsDialog
        {
            ConditionToken = conditionToken,
            ColumnFormat = columnFormat,
            Value = value,
            GetValuesCallback = getValuesCallback,
            CancelGetValuesCallback = cancelGetValuesCallback,
            Owner = owner,
            GetValuesErrorDescription = getValuesErrorDescription,
            PreFilterValues = preFilterValues
        };
        // The ref arguments are overwritten only on a true result, so a cancelled dialog leaves
        // the caller's value and pre-filter flag unchanged.
        var result = dialog.ShowDialog().Value;
        if (result)
        {
            value = dialog.Value;
            preFilterValues = dialog.PreFilterValues;
        }
        return result;
    }
}
