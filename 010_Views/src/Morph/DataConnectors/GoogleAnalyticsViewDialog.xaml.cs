/*
 * Lets the user pick a Google Analytics account, property and view in a modal dialog, and returns
 * the chosen view's ID and a display name. On load it fetches all accounts through the driver
 * built from DataConnector, then fills the account list. Selection changes cascade downward:
 * choosing an account fills its properties, and choosing a property fills its views, each
 * defaulting to the first entry. The static helper sets DataConnector before showing the window,
 * which the load handler needs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.Analytics;
using Morph.Wpf.Common.Utils;

namespace Morph.DataConnectors
{

  internal partial class GoogleAnalyticsViewDialog
  {

    #region private and internal variables

    /// <summary>
    /// Token source of the fetch in progress, so that starting a new fetch cancels the previous
    /// one.
    /// </summary>
    private System.Threading.CancellationTokenSource? _cts;
    private IList<GaAccount>? _accounts;

    #endregion

    public GoogleAnalyticsViewDialog()
    {
      InitializeComponent();
      Loaded += GoogleAnalyticsViewDialog_Loaded;
    }

    #region public properties

    /// <summary>
    /// Must be assigned before the window loads, because RetrieveData builds the driver from it.
    /// </summary>
    public GoogleAnalyticsDataConnector DataConnector { get; set; } = null!;

    #endregion

    #region overriden default methods

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      // Turns off sizing to content once the window is initialized, so the window keeps its own
      // size.
      SizeToContent = SizeToContent.Manual;
    }

    #endregion

    #region private helper

    private async void GoogleAnalyticsViewDialog_Loaded(object sender, RoutedEventArgs e)
    {
      // FillAccounts also runs after a failed or cancelled fetch. In that case _accounts is null
      // and the account list ends up empty.
      await RetrieveData();
      FillAccounts();
    }

    private void cboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      FillProperties();
    }

    private void cboProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      FillViews();
    }

    private async Task RetrieveData()
    {
      Cancel();

      var cts = new System.Threading.CancellationTokenSource();

      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        // Cleared first so that a failed fetch leaves no accounts from an earlier call.
        _accounts = null;
        _cts = cts;

        var driver = new GoogleUniversalAnalyticsDriver(DataConnector);
        var accounts = await driver.GetAllAccounts(cts.Token);
        _accounts = accounts;

        Mouse.OverrideCursor = null;
      }
      catch (OperationCanceledException) when (cts.IsCancellationRequested)
      {
        // opreation cancelled - don't do anything
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;
        // The message box is shown with this window as its owner.
        MessageDialogs.ShowError("Error retrieving Google Analytics accounts, properties and views: " + (ex.Message), this);
      }
    }

    private void FillAccounts()
    {
      cboAccount.ItemsSource = _accounts;

      if (!CollectionUtil.IsGenericListNullOrEmpty(_accounts))
      {
        // Picking the first account gives the selection-change handler something to fill the
        // properties from.
        cboAccount.SelectedIndex = 0;
      }
    }

    private void FillProperties()
    {
      GaAccount? account = cboAccount.SelectedItem as GaAccount;

      if (account == null)
      {
        cboProperty.ItemsSource = null;
        return;
      }

      cboProperty.ItemsSource = account.Properties;

      // An account with no properties hides the property and view pickers, shows lblNoProperty
      // instead, and disables OK.
      bool isVisible = !account.Properties.IsListNullOrEmpty();

      if (isVisible)
      {
        cboProperty.SelectedIndex = 0;
      }

      WpfUtil.SetVisibility(isVisible, tbProperty, cboProperty, tbView, cboView);
      WpfUtil.SetVisibility(!isVisible, lblNoProperty);
      WpfUtil.EnableControls(isVisible, btnOK);
    }

    private void FillViews()
    {
      GaProperty? property = cboProperty.SelectedItem as GaProperty;

      if (property == null)
      {
        cboView.ItemsSource = null;
        return;
      }

      cboView.ItemsSource = property.Views;

      // A property with no views leaves the view list empty, so OK validation has nothing to
      // accept.
      if (!property.Views.IsListNullOrEmpty())
      {
        cboView.SelectedIndex = 0;
      }
    }

    private void Cancel()
    {
      _cts?.Cancel();
    }

    private string? ViewId
    {
      get
      {
        // Null when nothing is selected or the selected value is not a string.
        return cboView.SelectedValue as string;
      }
    }

    private string ViewName
    {
      get
      {
        GaAccount? account = cboAccount.SelectedItem as GaAccount;

        if (account == null)
        {
          return string.Empty;
        }

        GaProperty? property = cboProperty.SelectedItem as GaProperty;

        if (property == null)
        {
          return string.Empty;
        }

        GaView? view = cboView.SelectedItem as GaView;

        if (view == null)
        {
          return string.Empty;
        }

        // For example, account "Shop", property "Web" and view "All" give "Shop -> Web -> All".
        // The result is empty if any level has no selection.
        return $"{account.Name} -> {property.Name} -> {view.Name}";
      }
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      string validation = "Specify the view";
      // On failed validation the method returns and the dialog stays open.
      if (!cboView.ValidateSelection(validation, null))
      {
        return;
      }
      // everything validated
      DialogResult = true;
    }

    #endregion

    #region public static helper

    /// <summary>
    /// Shows the google analytics view dialog.
    /// </summary>
    /// <param name="dataConnector">The data connector.</param>
    /// <param name="owner">The owner.</param>
    /// <returns>
    /// Tuple where first item is the view ID and the second item is a string with the name of the view.
    /// </returns>
    public static Tuple<string, string>? ShowGoogleAnalyticsViewDialog(GoogleAnalyticsDataConnector dataConnector, Window? owner = null)
    {
      var w = new GoogleAnalyticsViewDialog() { DataConnector = dataConnector };
      if (owner != null)
      {
        w.Owner = owner;
      }

      // ShowDialog gives false or null when the window closes without OK, and the helper then
      // returns null.
      if (w.ShowDialog() ?? false)
      {
        return new Tuple<string, string>(w.ViewId!, w.ViewName);
      }

      return null;
    }

    #endregion

  }

}
