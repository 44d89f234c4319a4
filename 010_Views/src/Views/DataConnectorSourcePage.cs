/*
 * Lets the user pick the data source for a query in one of three modes (a recent connector, an
 * existing connector or a new connector), then opens the query window for that choice. The
 * constructor fills the connector combo and the recent list, then picks the starting mode from
 * what is available. The mode is held only in the three radio buttons: SetSourceMode checks one,
 * GetSourceMode reads them back, and TryApply acts on the result. Recent entries that no longer
 * resolve to a database connector are reported and dropped from both the recent store and the
 * list.
 */
namespace Views;

using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;

internal sealed partial class DataConnectorSourcePage : ActionPageBase
{
    #region Constructors
    /// <summary>
    /// The starting mode is Recent when the recent list has entries, else Existing when at least
    /// one connector exists, else New. For example, no recent entries and three connectors gives
    /// Existing with the first connector selected.
    /// </summary>
    public DataConnectorSourcePage()
    {
        InitializeComponent();

        ConnectorCombo.HideCommands();
        ConnectorCombo.Initialize(LocalizedText.Get(-1438925326), null, null, false, false);
        if (ConnectorCombo.GetDataConnectors().Count > 0)
            ConnectorCombo.SelectIndex(0);
        // This must run before the mode choice below, because that choice reads the list's item
        // count.
        FillRecentList();
        if (RecentList.Items.Count > 0)
            SetSourceMode(ConnectorMode.Recent);
        else if (ConnectorCombo.GetDataConnectors().Count > 0)
            SetSourceMode(ConnectorMode.Existing);
        else
            SetSourceMode(ConnectorMode.New);
        // This runs last so the enabled states match the chosen mode and the list contents.
        UpdateControls();
    }

    #endregion

    #region Event Handlers

    private void Radio_Checked(object b, RoutedEventArgs d)
    {
        UpdateControls();
    }

    /// <summary>
    /// Activating a recent entry switches to Recent mode, and OnAccepted is raised only when the
    /// entry actually opens.
    /// </summary>
    private void RecentList_ItemActivated(object b, ObjectEventArgs d)
    {
        SetSourceMode(ConnectorMode.Recent);
        if (TryOpenRecent())
            OnAccepted(EventArgs.Empty);
    }

    /// <summary>
    /// Selecting in either list switches the radios to that list's mode, so a selection always
    /// implies its mode.
    /// </summary>
    private void RecentList_SelectionChanged(object b, SelectionChangedEventArgs d) => SetSourceMode(ConnectorMode.Recent);
    private void ConnectorCombo_SelectionChanged(object b, SelectionChangedEventArgs d) => SetSourceMode(ConnectorMode.Existing);

    #endregion

    #region Connection & Population

    private void FillRecentList()
    {
        RecentList.Items.Clear();
        if (Morph.Global.RecentDataConnectorsManager.RecentItems.Count > 0)
            foreach (string b in Morph.Global.RecentDataConnectorsManager.RecentItems)
                RecentList.Items.Add(b);
    }

    #endregion

    #region Implementation

    /// <summary>
    /// RecentRadio is enabled only while the list has entries, and each list control is enabled
    /// only while its own mode is selected. Rerun this after the mode or the list contents change.
    /// </summary>
    private void UpdateControls()
    {
        Morph.Wpf.Common.Utils.WpfUtil.EnableControls(RecentList.HasItems, RecentRadio);
        Morph.Wpf.Common.Utils.WpfUtil.EnableControls(GetSourceMode() == ConnectorMode.Recent, RecentList);
        Morph.Wpf.Common.Utils.WpfUtil.EnableControls(GetSourceMode() == ConnectorMode.Existing, ConnectorCombo);
    }
    #endregion

    #region Public Interface

    /// <summary>
    /// Recent returns false when nothing is selected or the entry no longer resolves, while
    /// Existing and New always return true. Existing passes the selected connector's name, which is
    /// null when nothing is selected.
    /// </summary>
    public bool TryApply()
    {
        bool b = false;

        switch (GetSourceMode())
        {
            case ConnectorMode.Recent:
                b = TryOpenRecent();
                break;
            case ConnectorMode.Existing:
                OpenQueryWindow(ConnectorCombo.GetSelectedDataConnector()?.Name);
                b = true;
                break;
            case ConnectorMode.New:
                OpenAddConnectorQueryWindow();
                b = true;
                break;
        }

        return b;
    }

    /// <summary>
    /// The radios are read in a fixed order, so New is returned both when NewRadio is checked and
    /// when no radio is checked.
    /// </summary>
    public ConnectorMode GetSourceMode()
    {
        if (RecentRadio.IsChecked.GetValueOrDefault())
            return ConnectorMode.Recent;
        if (ExistingRadio.IsChecked.GetValueOrDefault())
            return ConnectorMode.Existing;

        return ConnectorMode.New;
    }

    public void SetSourceMode(ConnectorMode b)
    {
        switch (b)
        {
            case ConnectorMode.Recent:
                RecentRadio.IsChecked = true;
                break;
            case ConnectorMode.Existing:
                ExistingRadio.IsChecked = true;
                break;
            case ConnectorMode.New:
                NewRadio.IsChecked = true;
                break;
        }
    }

    public override string GetHeaderText() => LocalizedText.Get(-1438953870);

    #endregion

    #region Implementation

    /// <summary>
    /// This fails with its own error when nothing is selected. When the lookup below rejects the
    /// entry it returns false with no further message, because the lookup has already reported the
    /// error.
    /// </summary>
    private bool TryOpenRecent()
    {
        string? b = RecentList.SelectedItem as string;

        if (string.IsNullOrEmpty(b))
        {
            ErrorReporter.ShowError(LocalizedText.Get(-1438954054), this);
            return false;
        }

        if (FindDbDataConnector(b) != null)
        {
            Morph.Queries.QueryWindow.ShowQueryWindow(b, true, false, null);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the connector only if the key exists and the connector is a database connector. A
    /// missing or non-database entry gets a formatted error, is removed from the recent store and
    /// the list, and the controls are refreshed. For example, a recent entry whose connector was
    /// deleted disappears after one failed open. Returns null without a message when no collection
    /// is available.
    /// </summary>
    private DataConnectorBase? FindDbDataConnector(string b)
    {
        DataConnectorCollection? e = Morph.DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection();

        if (e != null)
        {
            DataConnectorBase? d = e.FindByKey(b);

            // This stays empty when the connector is found and valid. Any message set below means
            // the entry is reported and dropped.
            string s = string.Empty;

            if (d == null)
                s = string.Format(Localizer.Localize(LocalizedText.Get(-1438954014)), b);
            else if (d is not DbDataConnectorBase)
                s = string.Format(Localizer.Localize(LocalizedText.Get(-1438953929)), b);

            if (!string.IsNullOrEmpty(s))
            {
                ErrorReporter.ShowError(s, Window.GetWindow(this));
                Morph.Global.RecentDataConnectorsManager.Remove(b);
                RecentList.Items.Remove(b);
                UpdateControls();
                return null;
            }

            return d;
        }

        return null;
    }

    public static void OpenQueryWindow(string b) => Morph.Queries.QueryWindow.ShowQueryWindow(b, true, false, null);

    private static void OpenAddConnectorQueryWindow() => Morph.Queries.QueryWindow.ShowQueryWindowInAddConnectorMode(string.Empty, null);

    #endregion
}
