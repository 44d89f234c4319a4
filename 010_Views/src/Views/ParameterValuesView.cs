/*
 * Read-only view of an action call's parameter values inside a scrollable panel. LoadCall builds
 * one read-only ParameterControl per call parameter, bound to a clone of the action's parameter
 * collection. If the call has no parameters, it shows placeholder text instead. UpdateValues then
 * fills each control from either a dataset cell or a module parameter, so it must run after
 * LoadCall.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Parameters;

namespace Views;

internal sealed class ParameterValuesView : UserControl
{
    /// <summary>
    /// Holds either parametersPanel or placeholderText, swapped by LoadCall.
    /// </summary>
    private readonly EmptyStatePanel container;
    private readonly StackPanel parametersPanel;
    private readonly TextBlock placeholderText;

    private ActionCall? call;
    /// <summary>
    /// Clone made in LoadCall; UpdateValues finds controls by comparing their Parameter with
    /// entries of this collection.
    /// </summary>
    private ParameterCollection? parameters;

    public ParameterValuesView()
    {
        this.parametersPanel = ControlFactory.pro(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

        this.placeholderText = ControlFactory.pre("Select an action from the left pane to view its parameters.", new Thickness(10), HorizontalAlignment.Center, VerticalAlignment.Top, true, false, false, null, null);

        // FindResource throws if the brush key is not defined in any reachable resource
        // dictionary.
        Brush background = (Brush)this.FindResource(StyleResources.ContainerBackgroundBrushKey);
        // Vertical scrolling is automatic and horizontal scrolling is disabled, so wide controls
        // are clipped instead of scrolled.
        this.container = ControlFactory.prh(null, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, background);
        this.Content = this.container;
    }

    public void LoadCall(ActionCall call)
    {
        this.call = call;

        // Clearing first stops controls from piling up when LoadCall is called again.
        this.parametersPanel.Children.Clear();
        // When the list is null or empty, the parameters field keeps whatever an earlier load set.
        if (!CollectionUtil.IsListNullOrEmpty(this.call.dmu()))
        {
            ParameterCollection parametersOfAction = this.call.dnj();
            // Controls receive the cloned instances, not the ones in the collection returned by
            // dnj().
            this.parameters = parametersOfAction.Clone();

            foreach (CallParameter callParameter in this.call.dmu())
            {
                // A call parameter missing from the action stops the load, leaving the controls
                // added so far in the panel.
                ParameterBase parameter = this.parameters.GetByName(callParameter.ParameterName) ?? throw new Exception($"Action call parameter '{callParameter.ParameterName}' is not defined in action parameters.");

                ParameterControl valueControl = ParameterValuesControl.CreateForParameter(parameter, this.parameters);
                valueControl.Margin = new Thickness(5, 5, 5, 10);
                this.parametersPanel.Children.Add(valueControl);

                // This reference is the key UpdateValues uses to find the control again.
                valueControl.Parameter = parameter;
                valueControl.IsReadOnly = true;
                valueControl.__nc77ff44b36ccbc8476937430((Brush)this.FindResource(StyleResources.ParameterNameLabelOnContainerBackgroundBrushKey));
            }

            this.container.Content = this.parametersPanel;
        }
        else
        {
            this.container.Content = this.placeholderText;
        }
    }

    public void UpdateValues(Dataset inputData, int selectedRowIndex)
    {
        foreach (CallParameter callParameter in this.call.dmu())
        {
            ParameterBase parameter = this.parameters.GetByName(callParameter.ParameterName) ?? throw new Exception($"Action call parameter '{callParameter.ParameterName}' is not defined in action parameters.");
            // Matched with ==; the value is then set without a null check, so every call parameter
            // needs its control.
            ParameterControl complexParameterControl = this.parametersPanel.Children.OfType<ParameterControl>().FirstOrDefault(c => c.Parameter == parameter);

            // A column value names a dataset field; for example, "Price" with row 3 shows field
            // Price's cell text for row 3, formatted with the default ColumnFormat.
            if (callParameter.Value.Type == TypifiedTextType.Column)
            {
                int fieldIndex = inputData.GetFieldIndex(callParameter.Value.Value);
                string cellText = ContractsUtil.GetCellText(ContractsUtil.GetCell(inputData, fieldIndex, selectedRowIndex), default(ColumnFormat), null);
                complexParameterControl.Value = cellText;
            }
            else if (callParameter.Value.Type == TypifiedTextType.Parameter)
            {
                var var = Global.Module.Parameters.GetByName(callParameter.Value.Value) ?? throw new Exception($"Action call parameter '{callParameter.Value.Value}' is not defined in nested actions.");
                complexParameterControl.Value = var.EvaluatedValueToString();
            }
        }
    }

    /// <summary>
    /// Only the controls are removed; the container still shows the now-empty panel, and call and
    /// parameters are kept.
    /// </summary>
    public void ClearParameters() => this.parametersPanel.Children.Clear();
}
