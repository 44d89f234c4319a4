/*
 * Shows a clickable summary of an in-list condition and opens the list editor dialog when it is
 * clicked. The link text shows either the bound parameter or the number of listed values.
 * Validation requires a parameter name when the list is parameterized. The dialog edits a clone of
 * the condition token and fetches candidate values through the context builder's callbacks. Only
 * on confirmation are the edited condition and pre-filter values copied back and the changed,
 * validated and refreshed events raised.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Conditions;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;

internal sealed class ConditionInControl : ConditionEditorBase
{
    private readonly Grid _mainGrid;
    private readonly LinkTextBlock _propertiesTextBlock;

    public ConditionInControl(ConditionItemControl conditionItem) : base(conditionItem)
    {
        _mainGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto, MaxWidth = 500d }
            }
        };

        Content = _mainGrid;

        _propertiesTextBlock = ControlFactory.CreateLinkTextBlock(string.Empty, new Thickness(5d),
            PropertiesTextBlock_Click, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, false, false, null);
        WpfUtil.AddToGrid(_propertiesTextBlock, _mainGrid, 0, 0);
    }

    /// <summary>
    /// Any exception from the dialog is reported through the error event instead of escaping the
    /// click handler.
    /// </summary>
    private void PropertiesTextBlock_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            ShowDialog();
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    /// <summary>
    /// Without a context, condition or column, the builder is not asked, and a task wrapping a
    /// null-returning delegate is handed back instead. Otherwise the result comes from the
    /// builder's values callback, and it is null when the builder itself is null.
    /// </summary>
    private Task<Dataset?>? GetConditionInValuesAsync(ConditionToken tokenToFilter,
        bool tokenFilterChanged)
    {
        if (GetContext() is null || GetCondition() is null ||
            GetCondition().Column is null)
        {
            return new Task<Dataset?>(() => null);
        }

        return GetContext().GetBuilder()?.GetValuesCallback.Invoke(tokenToFilter, tokenFilterChanged);
    }

    private void CancelGetConditionInValuesAsync()
    {
        if (GetContext() is null || GetCondition() is null ||
            GetCondition().Column is null)
        {
            return;
        }

        GetContext().GetBuilder()?.CancelGetValuesCallback.Invoke();
    }

    public ConditionIn Condition()
    {
        return (ConditionIn)GetCondition();
    }

    public override void ShowProperties()
    {
        // A parameter list with no name reads 'Out of Parameter List', a value list with no
        // entries reads 'Empty Value List', and a value list with entries shows its quantity
        // string.
        if (Condition().ListType == ConditionListType.Parameter)
            _propertiesTextBlock.LinkText = string.IsNullOrEmpty(Condition().ParameterName)
                ? "Out of Parameter List"
                : ContractsUtil.ParameterName(Condition().ParameterName);
        else
            _propertiesTextBlock.LinkText = Condition().Count == 0
                ? "Empty Value List"
                : ContractsUtil.QuantityString(Condition().Count, "Value");
    }

    public override void ValidateOverride(StringListEx errors)
    {
        if (Condition().ListType == ConditionListType.Parameter && string.IsNullOrWhiteSpace(Condition().ParameterName))
        {
            errors.Add("Condition must have a parameter if it is parameterized");
        }
    }

    private void ShowDialog()
    {
        if (GetContext() is null || GetConditionToken() is null ||
            GetConditionToken().Column is null)
        {
            return;
        }

        var owner = Window.GetWindow(this);
        // Date and DateTime columns are edited in their date format; every other type is edited
        // unformatted, as a string.
        var columnFormat = Morph.CSContracts.DataConnectors.TypeConverter.DbColumnTypeToFormat(Condition().Column.Type);

        // The dialog works on a clone, so cancelling leaves the condition token unchanged.
        var toToken = (ConditionToken)GetConditionToken().Clone();

        var propertiesChanged = false;
        var preFilterValues = GetContext().GetBuilder().PreFilterValues;
        // When the column is missing, the dialog gets no value-loading or cancel callbacks, so it
        // cannot fetch candidate values.
        var confirmed = !GetConditionToken().Column.IsMissing
            ? ConditionInDialog.ShowConditionInDialog(toToken, columnFormat,
                GetContext().GetBuilder().ParametersProvider, GetConditionInValuesAsync,
                CancelGetConditionInValuesAsync,
                GetContext().GetBuilder().GetValuesErrorDescription,
                owner, ref propertiesChanged, ref preFilterValues)
            : ConditionInDialog.ShowConditionInDialog(toToken, columnFormat,
                GetContext().GetBuilder().ParametersProvider, null, null,
                GetContext().GetBuilder().GetValuesErrorDescription,
                owner, ref propertiesChanged, ref preFilterValues);

        if (confirmed)
        {
            // The pre-filter values passed by reference are stored back only on confirmation, so
            // edits made in a cancelled dialog are dropped.
            GetContext().GetBuilder().PreFilterValues = preFilterValues;
            // The condition-changed event is raised before the token is replaced, and the
            // refresh only after validation.
            if (propertiesChanged)
                OnConditionChanged(EventArgs.Empty);
            GetConditionToken().Condition = toToken.Condition;
            ShowProperties();
            OnValidated(EventArgs.Empty);
            if (propertiesChanged)
                OnRefreshed(EventArgs.Empty);
        }
    }
}
