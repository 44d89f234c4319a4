/*
 * Edits one AssetParameter in one of three views (full editor, summary or details), showing
 * exactly one of three panels at a time. In the full editor a type selector picks where the value
 * comes from: an explicit value typed into an editor control chosen by parameter kind, an entry
 * from a list box, or a column name from the metadataset's known columns. The last value picked
 * for each source type is kept in its own field, so switching the selector back to a type restores
 * what was chosen there before. Every edit is written straight into the asset parameter and raises
 * the value-changed event, while the action button raises a separate action-requested event.
 * Column lists and column editors read whatever metadataset is held when ShowParameter runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views;

sealed partial class AssetParameterEditor : UserControl
{
    /// <summary>
    /// The explicit-value editor currently placed in ValueGrid, or null while the selected type is
    /// not Explicit.
    /// </summary>
    private ParameterEditorBase2 _val;
    private AssetParameter _assetParameter;
    private MetaDataset _metaDataset;
    private ParameterBase _parameter;
    private EventHandler _valueChanged;
    private EventHandler _actionRequested;
    /// <summary>
    /// Remembered values for each source type, copied back into the asset parameter on a type
    /// switch; they start empty, so switching to a type not yet edited sets Value to an empty
    /// string.
    /// </summary>
    private string _fixedValue = string.Empty;
    private string _listValue = string.Empty;
    private string _columnValue = string.Empty;

    public AssetParameterEditor()
    {
        InitializeComponent();
    }

    public AssetParameter GetAssetParameter()
    {
        return _assetParameter;
    }

    private void SetAssetParameter(AssetParameter assetParameter)
    {
        _assetParameter = assetParameter;
    }

    public MetaDataset GetMetaDataset()
    {
        return _metaDataset;
    }

    public void SetMetaDataset(MetaDataset metaDataset)
    {
        _metaDataset = metaDataset;
    }

    public void ShowParameter(AssetParameter assetParameter, ParameterBase parameter)
    {
        WpfUtil.SetVisibility(true, FixedValueGrid);
        WpfUtil.SetVisibility(false, AssetSummaryBorder, AssetDetailsBorder);
        SetAssetParameter(assetParameter);
        // Kept so AddValueControl can choose the editor kind for the explicit value.
        _parameter = parameter;
        ParameterNameText.Text = _parameter.Name;
        // The type is pushed into the selector first because UpdateValueControls reads the type
        // back from the selector, not from the asset parameter.
        SetValueType(GetAssetParameter().Type);
        UpdateValueControls();
    }

    public void ShowAssetSummary(AssetParameter assetParameter)
    {
        WpfUtil.SetVisibility(true, AssetSummaryBorder);
        WpfUtil.SetVisibility(false, FixedValueGrid, AssetDetailsBorder);
        SetAssetParameter(assetParameter);
        // Summary and details views have no editable parameter, so the field is cleared.
        _parameter = null;
        AssetNameText.Text = assetParameter.Name + ResourceStrings.ResolveString(548610049);
        AssetValueText.Text = assetParameter.DisplayValue;
    }

    public void ShowAssetDetails(AssetParameter assetParameter)
    {
        WpfUtil.SetVisibility(true, AssetDetailsBorder);
        WpfUtil.SetVisibility(false, FixedValueGrid, AssetSummaryBorder);
        SetAssetParameter(assetParameter);
        _parameter = null;
        AssetDetailsNameText.Text = assetParameter.Name + ResourceStrings.ResolveString(548610049);
        AssetDetailsValueText.Text = assetParameter.DisplayValue;
    }

    private void TypeSelector_SelectionChanged(object sender, EventArgs e)
    {
        // The new type is written first, then the value remembered for that type replaces Value;
        // for example, typing "abc" as Explicit, picking a list entry, then switching back to
        // Explicit sets Value to "abc" again. Types other than these three leave Value unchanged.
        GetAssetParameter().Type = GetValueType();

        if (GetAssetParameter().Type == AssetParameterType.Explicit)
        {
            GetAssetParameter().Value = _fixedValue;
        }
        else if (GetAssetParameter().Type == AssetParameterType.Parameter)
        {
            GetAssetParameter().Value = _listValue;
        }
        else if (GetAssetParameter().Type == AssetParameterType.FirstValue)
        {
            GetAssetParameter().Value = _columnValue;
        }

        UpdateValueControls();
        OnValueChanged(EventArgs.Empty);
    }

    public AssetParameterType GetValueType()
    {
        // Option indices map directly onto AssetParameterType values, so the selector's option
        // order must match the enum order.
        return (AssetParameterType)TypeSelector.SelectedOptionIndex;
    }

    public void SetValueType(AssetParameterType valueType)
    {
        TypeSelector.SelectedOptionIndex = (int)valueType;
    }

    private void UpdateValueControls()
    {
        WpfUtil.SetVisibility(GetValueType() != AssetParameterType.Explicit, TypeDescriptionText);
        // Non-explicit types get the enum's description text instead of an editor.
        TypeDescriptionText.Text = GetValueType() != AssetParameterType.Explicit ? EnumUtil.GetEnumDescription(GetValueType()) : string.Empty;

        if (GetValueType() == AssetParameterType.Explicit)
        {
            // The editor is rebuilt for each refresh and then loaded with the current value.
            AddValueControl();
            _val.Value = GetAssetParameter().Value;
        }
        else
        {
            RemoveValueControl();
        }

        if (GetValueType() == AssetParameterType.Parameter)
        {
            ListValueBox.SelectedValue = GetAssetParameter().Value;
        }

        if (GetValueType() == AssetParameterType.FirstValue)
        {
            // For FirstValue the current value is passed to the column lookup and preselected;
            // otherwise the list is reloaded with no selection, so a stale column is not shown as
            // chosen.
            IEnumerable<string> columnNames = MetaDataset.GetKnownColumnNames(GetMetaDataset(), GetAssetParameter().Value);
            ColumnValueSelector.LoadItemsFromStrings(columnNames, GetAssetParameter().Value, false);
        }
        else
        {
            ColumnValueSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(GetMetaDataset(), string.Empty), null, false);
        }

        WpfUtil.SetVisibility(GetValueType() == AssetParameterType.Parameter, ListValueBox);
        WpfUtil.SetVisibility(GetValueType() == AssetParameterType.FirstValue, ColumnValueSelector);
    }

    private void AddValueControl()
    {
        // Removing first detaches the old handler and takes the old editor out of ValueGrid;
        // without it two editors would stack in the grid and the old one would still fire
        // ValueControl_Changed.
        RemoveValueControl();

        if (_parameter != null)
        {
            // allowFileUploads is false here, so a FileUploadsParameter gets a plain text editor.
            _val = CreateValueControl(_parameter, GetMetaDataset(), false);
            _val.Parameter = _parameter;
            _val.HideHeader();
            _val.AddChangedHandler(ValueControl_Changed);
            WpfUtil.AddToGrid(_val, ValueGrid, 1, 0, 1, 1);
        }

        if (_val == null)
        {
            _val = new TextParameterEditor2
            {
                IsEnabled = false,
                Margin = new Thickness(5)
            };

            if (GetAssetParameter() != null)
            {
                _val.RefreshDisplayedData(_parameter.DisplayName);
            }
        }
    }

    private void RemoveValueControl()
    {
        if (_val != null)
        {
            _val.RemoveChangedHandler(ValueControl_Changed);
            ValueGrid.Children.Remove(_val);
            _val = null;
        }
    }

    private void ValueControl_Changed(object sender, EventArgs e)
    {
        if (GetAssetParameter() != null)
        {
            // The editor's value goes both into the asset parameter and into the Explicit memory,
            // so a later type switch can restore it.
            GetAssetParameter().Value = _val.Value;
            _fixedValue = _val.Value;
            OnValueChanged(EventArgs.Empty);
        }
    }

    private void ListValueBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Same pattern as the explicit editor: the selection is written to the parameter and
        // remembered for the Parameter type.
        GetAssetParameter().Value = ListValueBox.SelectedValue;
        _listValue = ListValueBox.SelectedValue;
        OnValueChanged(EventArgs.Empty);
    }

    private void ColumnValueSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The chosen column is written to the parameter and remembered for the FirstValue type.
        GetAssetParameter().Value = ColumnValueSelector.SelectedValue;
        _columnValue = ColumnValueSelector.SelectedValue;
        OnValueChanged(EventArgs.Empty);
    }

    private void ActionButton_Click(object sender, RoutedEventArgs e)
    {
        OnActionRequested(EventArgs.Empty);
    }

    public void AddValueChangedHandler(EventHandler handler)
    {
        _valueChanged += handler;
    }

    public void RemoveValueChangedHandler(EventHandler handler)
    {
        _valueChanged -= handler;
    }

    public void AddActionRequestedHandler(EventHandler handler)
    {
        _actionRequested += handler;
    }

    public void RemoveActionRequestedHandler(EventHandler handler)
    {
        _actionRequested -= handler;
    }

    protected void OnValueChanged(EventArgs e)
    {
        _valueChanged?.Invoke(this, e);
    }

    protected void OnActionRequested(EventArgs e)
    {
        _actionRequested?.Invoke(this, e);
    }

    /// <summary>
    /// Types are tested in order and the first match wins, so a parameter matching an earlier check
    /// gets that editor. A null parameter, unmatched types and FileUploadsParameter without
    /// allowFileUploads all fall through to a text editor.
    /// </summary>
    public static ParameterEditorBase2 CreateValueControl(ParameterBase parameter, MetaDataset metaDataset, bool allowFileUploads)
    {
        if (parameter is TextParameter)
        {
            return new TextParameterEditor2();
        }
        if (parameter is FilePathParameter)
        {
            return new LookupTextBoxParameter();
        }
        if (parameter is FolderPathParameter)
        {
            return new TextParameterControl();
        }
        if (parameter is DateParameter)
        {
            return new DateParameterEditor();
        }
        if (parameter is CheckBoxParameter)
        {
            return new CheckBoxParameterEditor();
        }
        if (parameter is FixedListParameter)
        {
            return new FixedListParameterValueControl();
        }
        if (parameter is MultipleChoiceParameter)
        {
            return new MultipleChoiceParameterValueControl();
        }
        if (parameter is ColumnSelectorParameter)
        {
            return new ColumnSelectorEditor(metaDataset);
        }
        if (parameter is FileUploadsParameter && allowFileUploads)
        {
            return new FileUploadsEditor();
        }
        return new TextParameterEditor2();
    }
}
