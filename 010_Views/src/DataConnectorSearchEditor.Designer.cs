using Morph.CSContracts.FindActions;
using Morph.DataConnectors;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Editor for the 'using a data connector' action search condition.
/// </summary>
internal sealed class DataConnectorSearchEditor : SearchConditionRowBase
{
    private Views.ActionTextBox _tbxDataConnectorName;
    private Morph.Controls.CheckBoxEx _tglIsEmbedded;

    public DataConnectorSearchEditor(ActionSearchConditionBase condition) : base(condition)
    {
    }

    public ActionSearchConditionUsesDataConnector GetDataConnectorCondition()
    {
        return GetCondition() as ActionSearchConditionUsesDataConnector;
    }

    protected override void BuildContent()
    {
        AddLabel(GetCondition().Name);

        _tbxDataConnectorName = ControlFactory.CreateActionTextBox(null, 200, 24, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
        _tbxDataConnectorName.ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548448742), ValidateDataConnectorName);
        AddElement(_tbxDataConnectorName);

        _tglIsEmbedded = ControlFactory.CreateCheckBox(ResourceStrings.ResolveString(548429265), false, new Thickness(5), null, HorizontalAlignment.Left, VerticalAlignment.Center, RoutedEventHandler, RoutedEventHandler);
        AddElement(_tglIsEmbedded);
    }
    private void RoutedEventHandler(object sender, RoutedEventArgs e)
    {
        IsDataConnectorNameValid();
    }
    public override void LoadFromCondition()
    {
        DataConnectorName = GetDataConnectorCondition().DataConnectorName;
        IsEmbedded = GetDataConnectorCondition().IsEmbedded;

        IsDataConnectorNameValid();
    }
    public override bool Validate()
    {
        return _tbxDataConnectorName.ValidateInput(ResourceStrings.ResolveString(548551038), false, null, false);
    }
    public override void SaveToCondition()
    {
        GetDataConnectorCondition().DataConnectorName = DataConnectorName;
        GetDataConnectorCondition().IsEmbedded = IsEmbedded;
    }

    #region Getters and Setters

    private string DataConnectorName
    {
        get { return _tbxDataConnectorName.Text.Trim(); }
        set => _tbxDataConnectorName.Text = value;
    }
    private bool IsEmbedded
    {
        get => _tglIsEmbedded.IsChecked.Value;
        set => _tglIsEmbedded.IsChecked = value;
    }

    #endregion

    #region Validation

    private void IsDataConnectorNameValid()
    {
        _tbxDataConnectorName.SetActionEnabled(!Morph.CSContracts.Util.CollectionUtil.IsEnumerableNullOrEmpty(GetDataConnectorNames()));
    }
    private string ValidateDataConnectorName(string value)
    {
        var connectors = GetDataConnectorNames();
        if (!Morph.CSContracts.Util.CollectionUtil.IsEnumerableNullOrEmpty(connectors))
        {
            object o = value;
            if (Views.SelectFromItemsWindow.ShowPicker(connectors, ref o, null, ResourceStrings.ResolveString(548448742), Window.GetWindow(this)))
            {
                return o.ToString();
            }
        }
        return string.Empty;
    }
    private IEnumerable<string>? GetDataConnectorNames()
    {
        IEnumerable<string>? connectors;
        if (IsEmbedded)
        {
            connectors = Morph.Global.Project.DataConnectors?.Names;
        }
        else
        {
            connectors = DataConnectorRepositoryManager.SafeGetDataConnectorCollection()?.Names;
        }
        return connectors;
    }

    #endregion
}
