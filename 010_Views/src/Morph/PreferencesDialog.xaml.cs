using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Network;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph;

/// <summary>
///     Dialog to edit application preferences
/// </summary>
internal partial class PreferencesDialog : DialogWindowBase
{
    #region Members

    /// <summary>
    /// Working copy of the SSL settings, cloned in ShowPreferences so that the security settings
    /// dialog edits this copy and not the live configuration until Apply runs.
    /// </summary>
    private SslSettings _sslManagerConfiguration;

    #endregion

    #region Constructor

    /// <summary>
    ///     Initializes a new instance of the <see cref="PreferencesDialog" /> class.
    /// </summary>
    public PreferencesDialog()
    {
        InitializeComponent();
    }

    #endregion

    #region Event callbacks

    /// <inheritdoc />
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        // The height follows the content while the width comes from the saved location.
        // ReadSettings runs after base initialization so that it can override the position.
        SizeToContent = SizeToContent.Height;
        ReadSettings();
    }

    /// <inheritdoc />
    protected override void OnClosing(CancelEventArgs e)
    {
        // This runs on every close, including Cancel and the window close button, so the dialog
        // position is saved even when preferences are not applied.
        SaveSettings();
        base.OnClosing(e);
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        ShowPreferences();
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Gets a handle to the preferences in Global.Configuration
    /// </summary>
    private static DisplayOptions Preferences => Global.Configuration.Preferences;

    /// <summary>
    ///     Gets or sets the value of auto run projects
    /// </summary>
    private bool AutoRunProjects
    {
        get => rsAutoRunProjects.SelectedIndex == 0;
        set => rsAutoRunProjects.SelectedIndex = value ? 0 : 1;
    }

    /// <summary>
    ///     Gets or sets the value of auto run queries
    /// </summary>
    private bool AutoRunQueries
    {
        get => rsAutoRunQueries.SelectedIndex == 0;
        set => rsAutoRunQueries.SelectedIndex = value ? 0 : 1;
    }

    /// <summary>
    ///     Gets/sets the Default decimal text separator.
    /// </summary>
    private DecimalSeparator DefaultDecimalSeparator
    {
        get => cboDefaultDecimalSeparator.SelectedEnumValue<DecimalSeparator>();
        set => cboDefaultDecimalSeparator.Initialize(value);
    }

    /// <summary>
    ///     Gets or sets the value of empty cell background
    /// </summary>
    private CellBackground EmptyCellBackground
    {
        get => cboEmptyCellBackground.SelectedEnumValue<CellBackground>();
        set => cboEmptyCellBackground.Initialize(value);
    }

    /// <summary>
    ///     Gets or sets the value of auto profile column
    /// </summary>
    private bool AutoProfileColumn
    {
        get => chkAutoProfileColumn.IsChecked!.Value;
        set => chkAutoProfileColumn.IsChecked = value;
    }

    /// <summary>
    ///     Gets or sets the value of collect trace log
    /// </summary>
    private bool CollectTraceLog
    {
        get => chkTraceLog.IsChecked!.Value;
        set => chkTraceLog.IsChecked = value;
    }

    /// <summary>
    ///     Gets or sets a value indicating whether to use legacy CSV parser
    /// </summary>
    private bool UseLegacyCsvParser
    {
        get => chkUseLegacyCsvParser.IsChecked!.Value;
        set => chkUseLegacyCsvParser.IsChecked = value;
    }

    /// <summary>
    ///     Gets or sets a value indicating whether consent for third-party services is given
    /// </summary>
    private bool ThirdPartyServicesConsentGiven
    {
        get => chkThirdPartyServicesConsent.IsChecked!.Value;
        set => chkThirdPartyServicesConsent.IsChecked = value;
    }

    /// <summary>
    ///     Gets or sets the value of auto calculate full dataset insights
    /// </summary>
    private bool AutoCalculateFullDatasetInsights
    {
        get => rsAutoCalculateFullDatasetInsights.SelectedIndex == 0;
        set => rsAutoCalculateFullDatasetInsights.SelectedIndex = value ? 0 : 1;
    }

    private Language Language
    {
        get => cboLanguage.SelectedEnumValue<Language>();
        set => cboLanguage.Initialize(value);
    }

    #endregion

    #region Private methods

    private void ReadSettings()
    {
        ConfigurationUtil.ReadWindowLocation(this, Global.Configuration.PreferencesDialogLocation);
    }

    private void SaveSettings()
    {
        ConfigurationUtil.SaveWindowLocation(this, Global.Configuration.PreferencesDialogLocation);
    }

    /// <summary>
    ///     Show the preferences.
    /// </summary>
    private void ShowPreferences()
    {
        try
        {
            // The getter names do not match the settings they fill, for example auto-run projects
            // is read from GetAutoFitRows. Apply writes back through the matching setters, so both
            // lists must be changed together.
            AutoRunProjects = Preferences.GetAutoFitRows();
            AutoRunQueries = Preferences.GetAutoFitColumns();
            DefaultDecimalSeparator = Preferences.GetNumberSeparator();
            EmptyCellBackground = Preferences.GetGridColor();
            AutoProfileColumn = Preferences.GetShowHeaders();
            // The checkbox properties use IsChecked!.Value, so every checkbox must receive a value
            // here. An unset or three-state checkbox would throw when Apply reads it.
            UseLegacyCsvParser = Preferences.GetHighlightTotals();
            CollectTraceLog = Preferences.GetShowTotals();
            AutoCalculateFullDatasetInsights = Preferences.GetShowEmptyCells();
            ThirdPartyServicesConsentGiven = Global.Configuration.ThirdPartyServicesConsentGiven;
            // If loading fails before this line, the copy stays null; the dialog is then closed,
            // so neither the security settings button nor Apply works with it.
            _sslManagerConfiguration = ToSslSettings(Global.Configuration.SslManagerConfiguration);
        }
        catch (Exception ex)
        {
            // A failure here leaves the remaining controls at their defaults, so the dialog is
            // closed to keep those defaults from being saved.
            Global.HandleException(ex, LocalizeText("Could not load your preferences. This might be caused by a corrupt configuration file."));
            Close();
        }
    }

    /// <summary>
    ///     The editable copy of the configuration's SSL settings that the security settings dialog works on
    ///     (its flags in the order SSL 3.0, TLS 1.0, TLS 1.1, as SslSettings.ToManagerConfiguration reads them back)
    /// </summary>
    private static SslSettings ToSslSettings(SslManagerConfiguration configuration)
    {
        var settings = new SslSettings();
        settings.GetTlsFlags().SetFirstFlag(configuration.SslProtocols.AllowSsl30);
        settings.GetTlsFlags().SetSecondFlag(configuration.SslProtocols.AllowTls10);
        settings.GetTlsFlags().SetThirdFlag(configuration.SslProtocols.AllowTls11);
        settings.SetCertificateHandling(configuration.InvalidCertificateHandling);
        if(configuration.CertificatesWhilelist != null)
        {
            settings.SetCustomEntries(new KeyValuePairList(configuration.CertificatesWhilelist.Entries.Select(entry => new Morph.CSContracts.KeyValuePair(entry.Host, entry.FingerprintSha256))));
        }
        return settings;
    }

    #endregion

    #region Public methods

    /// <summary>
    ///     Shows the preferences dialog
    /// </summary>
    public static bool ShowPreferencesDialog(Window owner = null)
    {
        // A closed dialog without OK gives a null DialogResult, which becomes false.
        return new PreferencesDialog{Owner = owner}.ShowDialog().GetValueOrDefault();
    }
    /// <summary>
    ///     Applies the changes made to the preferences
    /// </summary>
    public async void Apply()
    {
        try
        {
            // store changed values
            var autoProfileColumnChanged = Preferences.GetShowHeaders() != AutoProfileColumn;
            var emptyCellBackgroundChanged = Preferences.GetGridColor() != EmptyCellBackground;

            // first the things we need to change.
            Preferences.SetAutoFitRows(AutoRunProjects);
            Preferences.SetAutoFitColumns(AutoRunQueries);
            Preferences.SetNumberSeparator(DefaultDecimalSeparator);
            Preferences.SetGridColor(EmptyCellBackground);
            Preferences.SetShowHeaders(AutoProfileColumn);
            Preferences.SetShowTotals(CollectTraceLog);
            Preferences.SetHighlightTotals(UseLegacyCsvParser);
            Preferences.SetShowEmptyCells(AutoCalculateFullDatasetInsights);
            // The live configuration is replaced only when the edited copy differs, and the slower
            // SSL reload further down is triggered only in that case.
            var hasSslManagerConfigurationChanged = !ToSslSettings(Global.Configuration.SslManagerConfiguration).IsEquivalentTo(_sslManagerConfiguration);
            if(hasSslManagerConfigurationChanged)
            {
                Global.Configuration.SslManagerConfiguration = _sslManagerConfiguration.ToManagerConfiguration();
            }

            Global.Configuration.ThirdPartyServicesConsentGiven = ThirdPartyServicesConsentGiven;
            // Saving and applying happen before the change notifications below, so listeners that
            // read Global.Configuration see the new values.
            Global.SaveConfiguration();
            Global.ApplyPreferences();
            if(autoProfileColumnChanged)
            {
                Global.WorkArea.ColumnBar.HandleAutoProfileColumnChanged(AutoProfileColumn);
                Global.ExplorerAppControl.CatalogBrowser.SetAutoProfileColumn(AutoProfileColumn);
            }

            // if the empty cell background has changed, refresh the table controls.
            if(emptyCellBackgroundChanged && Global.MainWindow.AppMode == 0)
            {
                Global.WorkArea.RefreshTableControls();
            }

            if(hasSslManagerConfigurationChanged)
            {
                // Apply is async void, so the await hands control back to the click handler.
                // DialogResult is set only after the reload finishes. An exception thrown here
                // still reaches the catch block below.
                await Global.UpdateSslManagerConfiguration();
                LauncherClient.ReloadSecuritySettings();
            }

            // The list editors are updated after the configuration is saved. If any earlier step
            // throws, they keep their old separator and parser mode.
            DecimalListEditor.SetDecimalSeparator(DefaultDecimalSeparator);
            DecimalListEditor.SetLegacyImportEnabled(UseLegacyCsvParser);
            PasteListEditor.SetUseLegacyClipboardParser(UseLegacyCsvParser);
            // o.k. now close the dialog
            DialogResult = true;
        }
        catch(Exception ex)
        {
            Global.HandleException(ex, LocalizeText("An error occurred while saving your preferences"));
        }
    }

    #endregion

    #region Event callbacks

    private void btnResetDialogPositions_Click(object sender, RoutedEventArgs e)
    {
        if(MessageDialogs.ConfirmYesNo(LocalizeText("Are you sure you want to reset all dialog window positions?"), this))
        {
            Global.ResetWindowLocationsAndSizes(false);
        }
    }
    
    private void btnResetQuickTutorial_Click(object sender, RoutedEventArgs e)
    {
        if(MessageDialogs.ConfirmYesNo(LocalizeText("Are you sure you want to reset the quick tutorial? You will see it again on the next start of Morph."), this))
        {
            Global.Configuration.QuickTutorialConfiguration.Reset();
        }
    }

    private void btnSecuritySettings_Click(object sender, RoutedEventArgs e)
    {
        SecuritySettingsDialog.ShowSecuritySettingsDialog(_sslManagerConfiguration, this);
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        Apply();
    }

    #endregion
}
