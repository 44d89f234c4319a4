/*
 * A modal dialog that lets the user pick a Google Analytics view through three cascading combo
 * boxes: account, property, then view. PromptForView builds the window, hands it the data
 * connector and shows it. When the window loads, a driver built from that connector fetches all
 * accounts; selecting the first item in each list then fills the next list in turn. On OK,
 * PromptForView returns the selected view's table id together with a readable account ⫸ property ⫸
 * view path, or null if the dialog was not accepted.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Extensions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;

namespace Editors
{
    /// <summary>
    /// Interaction logic for GoogleAnalyticsSelectorWindow.xaml
    /// </summary>
    internal sealed partial class GoogleAnalyticsSelectorWindow : DialogWindowBase
    {
        #region Private attributes

        /// <summary>
        /// Set through SetDataConnector before the window loads, and read when the accounts driver
        /// is built.
        /// </summary>
        GoogleAnalyticsDataConnector gaDC;
        /// <summary>
        /// Source for the most recent account load; CancelInProgressTask cancels it before a new
        /// load starts.
        /// </summary>
        CancellationTokenSource taskTokenSource;
        /// <summary>
        /// Null until a load completes, and stays null if the load fails or is cancelled.
        /// </summary>
        IList<GaAccount> gaAccountsList;

        #endregion Private attributes

        #region Constructors and init

        public GoogleAnalyticsSelectorWindow()
        {
            InitializeComponent();

            // Accounts are fetched in Loaded rather than in the constructor, so the connector that
            // PromptForView sets after construction is available; DisplayGaAccounts runs only
            // after the fetch finishes or fails.
            Loaded += async (sender, e) =>
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                await PopulateGoogleAnalyticsAccountsComboBox();
                DisplayGaAccounts();
            };
        }

        #endregion Constructors and init

        #region Properties and Getters/Setters

        /// <summary>
        /// Return the AuthPackage for GA Core Reporting API v3
        /// </summary>
        /// <returns></returns>
        public GoogleAnalyticsDataConnector GetDataConnector()
        {
            return gaDC;
        }

        /// <summary>
        /// Set the AuthPackage for GA Core Reporting API v3
        /// </summary>
        /// <param name="authPackage"></param>
        public void SetDataConnector(GoogleAnalyticsDataConnector authPackage)
        {
            this.gaDC = authPackage;
        }

        #endregion Properties and Getters/Setters

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after base initialization, so it replaces any SizeToContent value set earlier.
            SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Event triggered after changing the selected GA Account
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GaAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also raised when DisplayGaAccounts selects index 0, so properties and then views are
            // filled in a chain.
            DisplayGaProperties();
        }

        private void GaProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DisplayGaViews();
        }

        /// <summary>
        /// Load the Google Analytics accounts
        /// </summary>
        private async Task PopulateGoogleAnalyticsAccountsComboBox()
        {
            // Cancelation
            CancelInProgressTask();

            // Kept in a local so the catch filter below swallows a cancellation only when this
            // load's own source was cancelled.
            var tokenSource = new CancellationTokenSource();

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Clear existing items
                gaAccountsList = null;

                taskTokenSource = tokenSource; // It needs to be recreated every time since it cannot be reused after cancelation

                // Get the GA accounts
                var gaDriver = new GoogleUniversalAnalyticsDriver(GetDataConnector());
                gaAccountsList = await gaDriver.GetAllAccounts(taskTokenSource.Token);

                Mouse.OverrideCursor = null;
            }
            catch (OperationCanceledException) when (tokenSource.IsCancellationRequested) { }
            catch (Exception ex)
            {
                // On any other failure gaAccountsList stays null, so DisplayGaAccounts then shows
                // an empty account list.
                Mouse.OverrideCursor = null;
                MessageBoxService.ShowError("Unable to load accounts. Detail: " + ex.Message, this);
            }
        }

        /// <summary>
        /// Populate the Google Analytics accounts combobox
        /// </summary>
        private void DisplayGaAccounts()
        {
            AccountList.ItemsSource = gaAccountsList;
            // Selection is set only when there are items; setting it fires
            // GaAccount_SelectionChanged.
            if (!CollectionUtil.IsGenericListNullOrEmpty(gaAccountsList))
            {
                AccountList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Populate the Google Analytics properties combobox
        /// </summary>
        private void DisplayGaProperties()
        {
            var selectedAccount = AccountList.SelectedItem as GaAccount;
            // No account is selected, for example when the account list is empty, so the property
            // list is cleared.
            if (selectedAccount == null)
            {
                PropertyList.ItemsSource = null;
                return;
            }

            //
            // Display GA properties
            //
            PropertyList.ItemsSource = selectedAccount.Properties;
            // An account with zero properties hides the property and view controls, shows
            // NoPropertiesPanel and disables OK.
            var anyGaPropertiesAvailable = !CollectionUtil.IsListNullOrEmpty(selectedAccount.Properties);
            if (anyGaPropertiesAvailable)
            {
                PropertyList.SelectedIndex = 0;
            }

            WpfUtil.SetVisibility(anyGaPropertiesAvailable, PropertyLabel, PropertyList, ViewLabel, ViewList);
            WpfUtil.SetVisibility(!anyGaPropertiesAvailable, NoPropertiesPanel);
            WpfUtil.EnableControls(anyGaPropertiesAvailable, OkButton);
        }

        /// <summary>
        /// Populate the Google Analytics views combobox
        /// </summary>
        private void DisplayGaViews()
        {
            var selectedProperty = PropertyList.SelectedItem as GaProperty;
            if (selectedProperty == null)
            {
                ViewList.ItemsSource = null;
                return;
            }

            //
            // Display GA views
            //
            ViewList.ItemsSource = selectedProperty.Views;
            // The first view is selected only when the property has views.
            if (!CollectionUtil.IsListNullOrEmpty(selectedProperty.Views))
            {
                ViewList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Cancel the in-progress task
        /// </summary>
        private void CancelInProgressTask()
        {
            // taskTokenSource is null before the first load, so the first call does nothing.
            taskTokenSource?.Cancel();
        }

        private string GetSelectedViewAsTableId()
        {
            // Return the table id
            var selectedValue = ViewList.SelectedValue;
            // Yields null when no view is selected or the selected value is not a string.
            return selectedValue as string;
        }

        private string GetSelectedViewAsString()
        {
            // Return to user friendly text representation [account name] ⫸ [property name] ⫸ [view name]

            var selectedAccount = AccountList.SelectedItem as GaAccount;
            // A missing selection at any level returns an empty string rather than a partial path.
            if (selectedAccount == null) return string.Empty;

            var selectedProperty = PropertyList.SelectedItem as GaProperty;
            if (selectedProperty == null) return string.Empty;

            var selectedView = ViewList.SelectedItem as GaView;
            if (selectedView == null) return string.Empty;

            // For example, account "A", property "P" and view "V" give A, chevron, P, chevron, V.
            return selectedAccount.Name + Strings.chevron + selectedProperty.Name + Strings.chevron + selectedView.Name;
        }

        private void BtnOkay_Click(object sender, RoutedEventArgs e)
        {
            // When Validate returns false, DialogResult is left unset and the dialog stays open.
            if (!ViewList.Validate("Please choose a view.", null)) return;

            // Setting DialogResult on a modal WPF window closes it and makes ShowDialog return
            // true.
            DialogResult = true;
        }

        public static Tuple<string, string> PromptForView(GoogleAnalyticsDataConnector gaDC, Window owner)
        {
            var w = new GoogleAnalyticsSelectorWindow();
            w.SetDataConnector(gaDC);
            // The owner is optional; with null the dialog has no owner window.
            if (owner != null)
            {
                w.Owner = owner;
            }
            var ret = w.ShowDialog(); // Both the table id and the user friendly text are returned
            // ShowDialog returns a nullable bool, so only an explicit true counts as acceptance.
            if (ret == true)
            {
                return new Tuple<string, string>(w.GetSelectedViewAsTableId(), w.GetSelectedViewAsString());
            }
            else
            {
                // Null tells the caller that no view was chosen.
                return null;
            }
        }
    }
}
