/*
 * A WPF view for choosing an action type and the data connector it should use, then adding the new
 * action to the selected workspace. Changing the selected action fills connectorTypes from the
 * registry and lists existing connectors of those exact types. ModeState holds the connector
 * source mode as an integer, and GetSourceMode reads it back as ConnectorSourceMode.bji.
 * TryAddAction, run on activation, either references the selected existing connector or opens
 * AddDataConnectorDialog limited to connectorTypes.
 */
using Morph;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ActionViews
{
  internal sealed partial class ActionDataConnectorView : ActionViewBase
  {
    /// <summary>
    /// Filled in OnSelectedActionChanged and read by TryAddAction to filter the connector catalog.
    /// It is null until an action type has been selected, and the filter in TryAddAction checks for
    /// that.
    /// </summary>
    private Type[] connectorTypes;

    public ActionDataConnectorView()
    {
      this.InitializeComponent();
      this.Selector.adcm((System.Windows.Style) this.FindResource((object) "dataConnectorUseTextBlockStyle"));
      this.Selector.adci(ActionUtilities.dan());
      // Runs before any selection event, so the panel and list start hidden and the mode value
      // starts from an empty list.
      this.UpdateVisibility();
      this.UpdateConnectorList();
    }

    public override string GetDisplayName() => StringResources.cyz(-1238821784);

    private void OnSelectedActionChanged(object b, EventArgs d)
    {
      // Clearing first means that when no action is selected the list stays empty, and
      // UpdateConnectorList then hides it.
      this.ConnectorList.ItemsSource = (IEnumerable) null;
      if (this.Selector.adcp() != (Type) null)
      {
        this.connectorTypes = new List<Type>(DataConnectorRegistry.jrj().GetConnectorsByAction(this.Selector.adcp())).ToArray();
        List<DataConnectorComboBoxItem> items = new List<DataConnectorComboBoxItem>();
        foreach (DataConnectorBase dataConnector in DataConnectorRepositoryManager.SafeGetDataConnectorCollection())
        {
          // This matches the exact runtime type only. A connector whose class derives from a
          // registered type is not listed.
          if (((IEnumerable<Type>) this.connectorTypes).Contains<Type>(dataConnector.GetType()))
            items.Add(new DataConnectorComboBoxItem(dataConnector.Name, true));
        }
        // Items are sorted by Location and then by Name. For example, items at Locations B and A
        // come out with A first, and items at the same Location are ordered by Name.
        items = new List<DataConnectorComboBoxItem>((IEnumerable<DataConnectorComboBoxItem>) items.OrderBy<DataConnectorComboBoxItem, string>((Func<DataConnectorComboBoxItem, string>) (x => x.Location)).ThenBy<DataConnectorComboBoxItem, string>((Func<DataConnectorComboBoxItem, string>) (x => x.Name)));
        this.ConnectorList.ItemsSource = (IEnumerable) items;
      }
      this.UpdateVisibility();
      // This must run after UpdateVisibility, because its own SetVisibility call on ConnectorList
      // overrides the mode-based one.
      this.UpdateConnectorList();
    }

    private void OnActionActivated(object b, Morph.CSContracts.ObjectEventArgs d)
    {
      // The event is raised only when the action was actually added. A failed check or a cancelled
      // dialog raises nothing.
      if (!this.TryAddAction())
        return;
      this.__ndb885ecf2706c84bff9535fd(EventArgs.Empty);
    }

    private void OnModeChanged(object b, EventArgs d) => this.UpdateVisibility();

    private void UpdateVisibility()
    {
      WpfUtil.SetVisibility(this.GetSelectedType() != (Type) null, this.ConnectorPanel);
      WpfUtil.SetVisibility(this.GetSourceMode() == ConnectorSourceMode.bji.adh_mof, this.ConnectorList);
    }

    private void UpdateConnectorList()
    {
      // With at least one connector, the first one is preselected and the mode is set to 1. With
      // none, the mode is set to 0. GetSourceMode reads back the value written here.
      bool flag = this.ConnectorList.Items.Count > 0;
      if (flag)
        this.ConnectorList.SelectedIndex = 0;
      WpfUtil.SetVisibility(flag, this.ConnectorList);
      this.ModeState.dje_zLXXM3W5D_ejd = flag ? 1 : 0;
      this.ModeState.ajfv(1, flag);
    }

    public Type GetSelectedType() => this.Selector.adcp();

    public bool TryAddAction()
    {
      if (this.GetSelectedType() == (Type) null)
      {
        DialogService.hlx("missingActionOperation", (System.Windows.DependencyObject) this);
        return false;
      }
      // The action is created from the type's simple Name, not its full name.
      Morph.CSContracts.Actions.ActionBase actionBase = Morph.CSContracts.Actions.ActionBase.Create(this.GetSelectedType().Name);
      // Actions without IActionWithDataConnector skip connector setup and go straight to the
      // workspace.
      if (actionBase is IActionWithDataConnector connectorActionWithDataConnector)
      {
        if (this.GetSourceMode() == ConnectorSourceMode.bji.adh_mof)
        {
          if (this.ConnectorList.SelectedItem is DataConnectorComboBoxItem selectedItem)
          {
            // For items built in OnSelectedActionChanged, IsShared is always true.
            connectorActionWithDataConnector.SetDataConnectorReference(selectedItem.Name, selectedItem.IsShared);
          }
          else
          {
            this.ConnectorList.Focus();
            DialogService.hlx("missingSelectedDataConnector", (System.Windows.DependencyObject) this);
            return false;
          }
        }
        else
        {
          List<DataConnectorInfo> items = new List<DataConnectorInfo>();
          // If connectorTypes is null or empty, every catalog entry is filtered out and the dialog
          // receives an empty list.
          items.AddRange(((IEnumerable<DataConnectorInfo>) DataConnectorCatalog.fac()).Where<DataConnectorInfo>((Func<DataConnectorInfo, bool>) (b => !CollectionUtil.IsListNullOrEmpty((IList) this.connectorTypes) && ((IEnumerable<Type>) this.connectorTypes).Contains<Type>(b.DataConnectorType))));
          DataConnectorBase dataConnectorBase = AddDataConnectorDialog.ShowDialog(items, string.Empty, System.Windows.Window.GetWindow((System.Windows.DependencyObject) this));
          // A newly created connector is always referenced as shared. A null result means the
          // dialog was cancelled, so nothing is added.
          if (dataConnectorBase != null)
            connectorActionWithDataConnector.SetDataConnectorReference(dataConnectorBase.Name, true);
          else
            return false;
        }
      }
      Global.WorkArea.AddTableToSelectedWorkspace(new List<Morph.CSContracts.Actions.ActionBase>()
      {
        actionBase
      });
      return true;
    }

    private ConnectorSourceMode.bji GetSourceMode()
    {
      return (ConnectorSourceMode.bji) this.ModeState.dje_zLXXM3W5D_ejd;
    }
  }
}
