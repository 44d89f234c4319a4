/*
 * Edits a calculated parameter through an expression editor and a number-format combo box.
 * ShowProperties copies the parameter's Value and NumberFormat into the controls, and Apply writes
 * them back to the same parameter, which is re-fetched through GetParameter on each access. Each
 * expression edit is reparsed, any parse error is shown, the control is resized to fit, and then
 * Changed is raised. Setting Parameters passes the collection's names to the editor.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.Engine.Expressions;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Parameters;

/// <summary>
/// Control for configuring calculated parameters.
/// </summary>
internal partial class CalculatedParameterControl
{
    /// <summary>
    /// When onlyValue is true, the value label, format label and combo are hidden, and the editor's
    /// margin is removed so only the expression editor shows.
    /// </summary>
    public CalculatedParameterControl(bool onlyValue = false)
    {
        this.InitializeComponent();

        // The lookup reads Parameters on every call, so it follows later reassignments; a null
        // collection yields null.
        this.etbValue.SetParameterFactory(name => this.Parameters?.FindByName(name));
        this.cboNumberFormat.ItemsSource = ColumnFormatComboBox.FormatNames;

        WpfUtil.SetVisibility(!onlyValue, this.tbValue, this.tbNumberFormat, this.cboNumberFormat);
        etbValue.Margin = onlyValue ? new Thickness(0) : new Thickness(0, 5, 0, 5);
    }

    Morph.CSContracts.Parameters.CalculatedParameter CastedParameter => this.GetParameter() as CalculatedParameter;

    /// <summary>
    /// Shows the properties of the current parameter in the view
    /// </summary>
    public override void ShowProperties()
    {
        this.Value = CastedParameter.Value;
        this.NumberFormat = CastedParameter.NumberFormat;
    }

    /// <summary>
    /// Applies the configuration in the dialog to the parameter
    /// </summary>
    public override void Apply()
    {
        CastedParameter.Value = this.Value;
        CastedParameter.NumberFormat = this.NumberFormat;
    }


    /// <summary>
    /// Beyond the base check, only NumberFormat is compared, and only when savedParameter is a
    /// CalculatedParameter.
    /// </summary>
    public override bool HasChanges(ParameterBase savedParameter)
    {
        if (base.HasChanges(savedParameter))
            return true;

        var cp = savedParameter as CalculatedParameter;
        if (cp != null)
        {
            if (cp.NumberFormat != this.NumberFormat)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The parameter value. 
    /// </summary>
    public override string Value
    {
        get => etbValue.Expression;
        set => etbValue.Expression = value;
    }

    public ColumnFormat NumberFormat
    {
        // The combo index is cast straight to ColumnFormat, so FormatNames order must match the
        // enum's numeric order.
        get => (ColumnFormat)cboNumberFormat.SelectedIndex;
        set => cboNumberFormat.SelectedIndex = (int)value;
    }

    #region Parameters

    public override ParameterCollection Parameters
    {
        get => base.Parameters;
        set
        {
            base.Parameters = value;

            etbValue.SetColumnNames(value?.Names);
        }
    }

    public override string CurrentParameterName
    {
        get => etbValue.GetCaption(); 
        set
        {
            etbValue.SetCaption(value);
            etbValue.ValueTypeName = value;
        }
    }

    #endregion Parameters

    private void etbValue_ExpressionChanged(object sender, EventArgs e)
    {
        HandleExpressionChange();
        OnChanged(e);
    }

    private void HandleExpressionChange()
    {
        // A null result means the expression parsed without error.
        var error = Morph.Engine.Expressions.Formula.getParseError(etbValue.Expression)?.Value;
        WpfUtil.SetVisibility(error != null, tbError);
        if (error != null)
            tbError.Text = error.Error;

        // Measuring with unbounded space gives the grid's natural height after the error text is
        // shown or hidden, and the control takes that height.
        grid.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
        Height = grid.DesiredSize.Height;
    }
}
