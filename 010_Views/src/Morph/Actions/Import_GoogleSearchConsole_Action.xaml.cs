/*
 * Edits an action that imports data from Google Search Console. ShowPropertiesOverride loads the
 * action's connector, date range, site URL and dimension checkboxes into the controls.
 * GetPropertyChangesOverride reports the values that differ, and Apply writes the edited values
 * back to the action. The connector is resolved when properties are shown and again on each
 * selection change, and the site picker's loader fetches sites through it. Site fetches share one
 * cancellation source, which is cancelled before each new fetch and on dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Client.Resources;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.GoogleSearchConsole;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

internal partial class ImportGoogleSearchConsoleActionControl : ActionEditorBase
{
    /// <summary>
    /// Maps each dimension checkbox to the tag stored in the action's Dimensions collection.
    /// </summary>
    private readonly Dictionary<CheckBox, string> _checkBoxes;
    /// <summary>
    /// Token source for the latest site-list fetch; it stays null until the first fetch and is
    /// replaced by each later one.
    /// </summary>
    private CancellationTokenSource _ctsSites;

    public ImportGoogleSearchConsoleActionControl()
    {
        InitializeComponent();

        _checkBoxes = new Dictionary<CheckBox, string>
        {
            [chkDate] = ConstantCbTag.date,
            [chkQuery] = ConstantCbTag.query,
            [chkPage] = ConstantCbTag.page,
            [chkCountry] = ConstantCbTag.country,
            [chkDevice] = ConstantCbTag.device,
            [chkSearchAppearance] = ConstantCbTag.searchAppearance
        };

        ctlSiteUrl.HideListOption();
        ctlSiteUrl.SetParameterKind(HelperKind.Pick);
        ctlSiteUrl.SetTitle(ConstantMessages.MsgPickSite);
        ctlSiteUrl.SetPattern(ConstantTooltips.SiteUrl);
        // The picker fills its list from GetListOfSites, which returns either the sites or an
        // error, never both.
        ctlSiteUrl.SetDataLoader(GetListOfSites);
        ctlSiteUrl.SetPickAction(CancelGetListOfSites);
    }

    public GoogleSearchConsoleDataConnector DataConnector { get; private set; }

    public ImportGoogleSearchConsoleAction CastedAction => (ImportGoogleSearchConsoleAction)Action;

    public override void ShowPropertiesOverride()
    {
        ConnectorSelection.AutoSelectConnector<GoogleSearchConsoleDataConnector>(CastedAction.DataConnectorDefinition, false);
        // Detached while the controls are loaded so that a selection change raised during
        // initialization doesn't run the handler.
        ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
        // A clone is passed so edits in the control leave the action's definition untouched until
        // Apply.
        ctlDataConnector.Initialize(ConstantMessages.MsgDataSource, GetProject(), CastedAction.DataConnectorDefinition.Clone());
        ctlDateRange.Initialize(CastedAction.FromDate, CastedAction.ToDate, GetFirstInput());
        SiteUrl = CastedAction.SiteUrl.Clone();
        foreach (var pair in _checkBoxes)
        {
            pair.Key.IsChecked = CastedAction.Dimensions.Contains(pair.Value);
        }

        ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
        SetAvailabilityOfControls();
        // The site loader does nothing while DataConnector is null, so it must be resolved here
        // before sites can be fetched.
        DataConnector = GetDataConnector();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        ctlDateRange.GetPropertyChanges(propertyChanges);

        if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
        {
            propertyChanges.AddItem(ConstantActionPropertyNames.DataConnectorDefinition, CastedAction.DataConnectorDefinition, DataConnectorDefinition);
        }

        if (!SiteUrl.Equals(CastedAction.SiteUrl))
        {
            propertyChanges.AddItem(ConstantActionPropertyNames.SiteUrl, CastedAction.SiteUrl, SiteUrl);
        }

        // SequenceEqual is order-sensitive, so the same tags in a different order still count as a
        // change.
        if (!Dimensions.SequenceEqual(CastedAction.Dimensions))
        {
            propertyChanges.AddItem(ConstantActionPropertyNames.Dimensions, CastedAction.Dimensions, Dimensions);
        }
    }

    public override void Apply()
    {
        ctlDateRange.Apply();
        CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
        CastedAction.SiteUrl = SiteUrl;
        CastedAction.Dimensions = Dimensions;
    }

    private void SetAvailabilityOfControls()
    {
        // IsChecked is nullable, and negating null gives null. An indeterminate box therefore
        // becomes false through GetValueOrDefault and disables the other boxes, just as a checked
        // one does.
        var notChecked = !chkSearchAppearance.IsChecked;
        WpfUtil.EnableControls(notChecked.GetValueOrDefault(), chkPage, chkCountry, chkDate, chkDevice, chkQuery);
    }

    private GoogleSearchConsoleDataConnector GetDataConnector()
    {
        try
        {
            var connector = ctlDataConnector.GetDataConnector<GoogleSearchConsoleDataConnector>();
            lblMessage.Text = string.Empty;
            return connector;
        }
        catch (Exception e)
        {
            // On failure the error is shown and null is returned, which leaves the site picker
            // unable to fetch.
            lblMessage.ShowError(e, null, string.Empty);
            return null;
        }
        finally
        {
            // Runs on success and failure alike, so control availability is refreshed either way.
            SetAvailabilityOfControls();
        }
    }

    private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
    {
        DataConnector = GetDataConnector();
        RaisePropertyChanged(EventArgs.Empty);
    }

    public override void Dispose()
    {
        base.Dispose();
        // Stops a site fetch that may still be running after the control is gone.
        CancelGetListOfSites();
    }

    private void ctlDataConnector_LayoutChanged(object sender, EventArgs e) { Container.Resize(); }

    private void chkSearchAppearance_OnChecked(object sender, RoutedEventArgs e) { SetAvailabilityOfControls(); }

    private DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

    private StringCollection Dimensions
    {
        get
        {
            // For example, with date and query checked and search appearance unchecked, the result
            // holds the date and query tags. With search appearance checked, the result holds only
            // its tag, whatever else is checked.
            if (!chkSearchAppearance.IsChecked.GetValueOrDefault())
            {
                return new StringCollection(_checkBoxes.Where(b => b.Key.IsChecked.GetValueOrDefault()).Select(b => b.Value));
            }

            return new StringCollection(_checkBoxes.Where(pair => pair.Key == chkSearchAppearance).Select(pair => pair.Value));
        }
    }

    private TypifiedText SiteUrl
    {
        get => ctlSiteUrl.TypifiedText;
        set => ctlSiteUrl.SetValueWithColumns(value, GetFirstInput());
    }

    private async Task<Tuple<IEnumerable, Exception>> GetListOfSites()
    {
        try
        {
            if (DataConnector != null)
            {
                // Cancels the previous fetch, so only the newest request owns _ctsSites.
                CancelGetListOfSites();

                _ctsSites = new CancellationTokenSource();
                var list = await new GoogleSearchConsoleCommandDriver(DataConnector).ListSitesAsync(_ctsSites.Token);
                if (CollectionUtil.IsListNullOrEmpty(list))
                {
                    // A null or empty list is thrown so it reaches the general catch and gets the
                    // same failure prefix.
                    throw new Exception(ConstantErrorMessages.ErrorNoSiteFound);
                }

                return new Tuple<IEnumerable, Exception>(list, null);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            // Clears any busy cursor override before the error is returned.
            Mouse.OverrideCursor = null;
            return new Tuple<IEnumerable, Exception>(null, new Exception(ConstantMessages.MsgFailedToFetchListOfSites + e.Message.AppendIfNotEndsWith(".", false)));
        }

        // Reached when the fetch was cancelled or no connector is selected; both items are null.
        return new Tuple<IEnumerable, Exception>(null, null);
    }

    private void CancelGetListOfSites()
    {
        // Null-conditional because no fetch may have started yet.
        _ctsSites?.Cancel();
    }
}
