/*
 * A modal dialog for two Power BI filter options: whether a filter takes multiple values, and
 * which separator splits them. The static ShowDialog seeds the controls from the caller's ref
 * arguments and copies the edited values back only when OK was pressed; on cancel the caller's
 * values stay unchanged. The separator combo box and its label are visible only while multiple
 * values is checked, re-evaluated on load and on each checkbox change.
 */
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using static Morph.CSContracts.TextSeparatorType;

namespace Morph.Actions.PowerBi;

/// <summary>
///     Interaction logic for PowerBiFilterOptionsDialog.xaml
/// </summary>
internal partial class PowerBiFilterOptionsDialog
{
    public PowerBiFilterOptionsDialog()
    {
        InitializeComponent();
    }



    //
    //  Initialization
    //

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SizeToContent = SizeToContent.WidthAndHeight;
    }



    //
    // Controls
    //

    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(MultipleValues, cboSeparator, tbSeparator);
    }

    private bool MultipleValues
    {
        get => chkMultipleValues.IsChecked!.Value;
        set => chkMultipleValues.IsChecked = value;
    }

    private TextSeparatorType Separator
    {
        get => cboSeparator.SelectedEnumValue<TextSeparatorType>();
        // The combo box offers only these four separator types.
        set => cboSeparator.Initialize(value, Space, Comma, SemicolonAndComma, Tab);
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult to true closes the modal window and makes ShowDialog return true.
        DialogResult = true;
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        // Applied on load so the checkbox state set in ShowDialog's initializer decides the
        // initial visibility.
        SetAvailabilityOfControls();
    }

    private void chkMultipleValues_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    /// <summary>
    ///     Display Dialog
    /// </summary>
    public static bool ShowDialog(ref bool chkMultipleValues, ref TextSeparatorType cboSeparator, Window owner = null)
    {
        var dialog = new PowerBiFilterOptionsDialog
        {
            MultipleValues = chkMultipleValues,
            Separator = cboSeparator,
            Owner = owner
        };
        // ShowDialog returns a nullable bool; comparing with true treats both false and null as
        // cancel.
        var executeDialog = dialog.ShowDialog() == true;
        if (executeDialog)
        {
            chkMultipleValues = dialog.MultipleValues;
            cboSeparator = dialog.Separator;
        }
        return executeDialog;
    }
}
