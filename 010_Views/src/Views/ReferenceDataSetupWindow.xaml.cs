using Morph.Capabilities;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Capabilities.Discovery;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace Views
{
  /// <summary>
  /// Container for the capability selection user control.
  /// </summary>
  internal sealed partial class CapabilityBrowserView : UserControl
  {
    private readonly CapabilityQueryService capabilityQueryService = new CapabilityQueryService();

    //
    // Constructor
    //

    public CapabilityBrowserView()
    {
      InitializeComponent();

      searchBox.SetPlaceholderText("Search capabilities");

      // Fills the capability list before the first visibility pass, so an empty capability set
      // shows the help panel straight away.
      UpdateControlsForNewCapabilityDefinitionOrFilter();
      UpdateControlVisibilities();
    }

    //
    // Events
    //

    private void UiCapabilityFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateControlsForNewCapabilityDefinitionOrFilter();
    }

    private void UiCapabilitySelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // A non-empty systems list clears the actions list rather than loading it, so systems and
      // actions are never listed together for one capability.
      if (!UpdateControlsForNewSystemSelection())
      {
        UpdateControlsForNewActionSelection();
      }
      else
      {
        actionsList.ItemsSource = null;
      }
      // Visibility runs after both lists are refreshed because it reads HasItems and the
      // selections of all three lists.
      UpdateControlVisibilities();
    }

    private void DetailPanel_ChoiceMade(object sender, EventArgs e)
    {
      OnChoiceMade(e);
    }

    public event EventHandler ChoiceMade;
    protected void OnChoiceMade(EventArgs e)
    {
      ChoiceMade?.Invoke(this, e);
    } // OnChoiceMade

    //
    // Private methods
    //

    private void UpdateControlsForNewCapabilityDefinitionOrFilter()
    {
      string filter = GetCapabilityFilter();
      // A blank or whitespace-only filter lists every capability; any other text goes to the
      // keyword search, which cannot be cancelled from here.
      ActionCapability[] capabilitiesMatchingFilter = string.IsNullOrWhiteSpace(filter)
        ? capabilityQueryService.GetAllCapabilities()
        : capabilityQueryService.FindCapabilitiesByKeyword(filter, CancellationToken.None);

      // Items are sorted by display name after wrapping, so the order does not depend on the order
      // the query service returns.
      CapabilityListItem[] capabilityItems = capabilitiesMatchingFilter
        .Select(c => new CapabilityListItem(c))
        .OrderBy(ci => ci.DisplayName)
        .ToArray();


      capabilityList.ItemsSource = capabilityItems;

      UpdateControlVisibilities();
      UpdateCountLabels();
    } // UpdateControlsForNewCapabilityDefinitionOrFilter

    private bool UpdateControlsForNewSystemSelection()
    {
      CapabilityListItem capabilityItem = capabilityList.SelectedItem as CapabilityListItem;
      if (capabilityItem != null)
      {
        KnownSystem[] systemMatchingCapability = capabilityQueryService.GetSystemsByCapability(capabilityItem.Capability);

        CapabilityListItem[] systemItems = systemMatchingCapability
          .Select(c => new CapabilityListItem(c))
          .OrderBy(ci => ci.DisplayName)
          .ToArray();
        systemsList.ItemsSource = systemItems;
      }
      else
      {
        systemsList.ItemsSource = null;
      }
      UpdateCountLabels();

      // Reports whether the capability has any systems; the caller uses this to choose between the
      // systems and actions lists.
      return !CollectionUtil.IsListNullOrEmpty(systemsList.Items);
    }

    private void UpdateControlsForNewActionSelection()
    {
      CapabilityListItem capabilityItem = capabilityList.SelectedItem as CapabilityListItem;
      if (capabilityItem != null)
      {
        var actionsForCapability = capabilityQueryService.GetActionsByCapability(capabilityItem.Capability).ToArray();
        ActionListItem[] actionItems = actionsForCapability
          .Select(at => new ActionListItem(ActionIconResolver.Resolve(at)))
          .OrderBy(ai => ai.DisplayName)
          .ToArray();
        actionsList.ItemsSource = actionItems;
      }
      else
      {
        actionsList.ItemsSource = null;
      }

      UpdateCountLabels();
    }

    private void UpdateCountLabels()
    {
      // Update the capability and System labels with a count of available items
      summaryText.Text = string.IsNullOrEmpty(GetCapabilityFilter()) ? "Actions" : StringUtil.InParentheses(capabilityList.Items.Count.ToString() + " matching");
      systemsCountText.Text = StringUtil.InParentheses(systemsList.Items.Count.ToString());
    } // UpdateCountLabels

    private void UpdateControlVisibilities()
    {
      // Update visibility depending upon the data available.
      if (capabilityList.HasItems)
      {
        // Make the capabilities selection visible and Systems and Actions selections appropriately
        WpfUtil.SetVisibility(false, emptyPanel);
        WpfUtil.SetVisibility(true, listBorder, capabilityList);
        WpfUtil.SetVisibility((GetCurrentCapability() != null) && systemsList.HasItems, systemsBorder, systemsList);
        WpfUtil.SetVisibility((GetCurrentCapability() != null) && actionsList.HasItems, actionsBorder, actionsList);
        // The list column opens to one star only once a capability is selected, and the detail
        // column only once a system or action is selected.
        WpfUtil.SetVisibility(GetCurrentCapability() != null, listSplitter);

        // Adjust the column widths and action separator bar
        if (GetCurrentCapability() != null)
        {
          listColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
        }
        else
        {
          listColumn.Width = new System.Windows.GridLength(0);
        }

        if ((GetCurrentSystem() != null) || (GetCurrentAction() != null))
        {
          detailColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
          WpfUtil.SetVisibility(true, detailPanel);
        }
        else
        {
          detailColumn.Width = new System.Windows.GridLength(0);
          WpfUtil.SetVisibility(false, detailPanel);
        }
        WpfUtil.SetVisibility(((GetCurrentSystem() != null) || (GetCurrentAction() != null)), actionsSplitter);
      }
      else
      {
        // Make the get actions required panel visible and the rest invisible.
        // The capability selection UI could be empty because there are no capabilities defined
        // or because the filter removed the selection of discovered capabilities.
        WpfUtil.SetVisibility(true, emptyPanel);
        // The actions list and its header are not in this list, so on an empty result they keep
        // their last visibility behind the help panel.
        WpfUtil.SetVisibility(false, listBorder, capabilityList, 
          systemsBorder, systemsList, 
          detailPanel, listSplitter, actionsSplitter);
      }
    } // UpdateControlVisibilities



    private string GetCapabilityFilter()
    {
      // The filter is trimmed, so "  csv " searches for "csv".
      return searchBox.Text.Trim();
    }
    private void SetCapabilityFilter(string theFilter)
    {
      searchBox.Text = theFilter;
    }

    // Some of the properties we expose in code are derived values, based upon the 
    // capability, system and actions selected (which are selected in the UI).

    /// <summary>
    /// Returns the currently selected capability or null if no capability
    /// has been selected.
    /// </summary>
    private ActionCapability? GetCurrentCapability()
    {
      return (capabilityList.SelectedItem as CapabilityListItem)?.Capability;
    }

    /// <summary>
    /// Returns the currently selected System or null if no System
    /// has been selected.
    /// </summary>
    private KnownSystem? GetCurrentSystem()
    {
      return (systemsList.SelectedItem as CapabilityListItem)?.System;
    }

    /// <summary>
    /// Returns the currently selected action or null if no action
    /// has been selected.
    /// </summary>
    private ActionListItem GetCurrentAction()
    {
      return actionsList.SelectedItem as ActionListItem;
    }

    public void FocusSearch()
    {
      searchBox.Focus();
    }
  } // CapabilityBrowserView
} // namespace
