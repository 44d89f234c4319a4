/*
 * Shows a modal picker that loads the Google Analytics accounts reachable through a connector and
 * lets the user drill down from account to property to view. SelectAccount creates the window,
 * stores the connector and shows it as a dialog. When the window loads, it fetches the accounts
 * asynchronously, binds them and selects the first one. Each selection change then fills the next
 * list down and selects its first entry. OK closes the dialog only when the view selection passes
 * validation, and the caller then receives the view id and a readable path, or null if the dialog
 * was cancelled.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.Analytics;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Editors
{
    /// <summary>
    /// Interaction logic for GoogleApiAccountPropertySelectorWindow.xaml
    /// </summary>
    internal sealed partial class GoogleAnalyticsViewPicker : DialogWindowBase
    {
        /// <summary>
        /// Read by GetAccounts when the window loads, so SetConnector has to be called before the
        /// dialog is shown.
        /// </summary>
        private GoogleAnalyticsDataConnector connector;

        /// <summary>
        /// Belongs to the account fetch currently in flight; CancelGetAccounts cancels it before a
        /// new fetch replaces it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Stays null while loading or after a failed fetch, and DisplayAccounts then binds null,
        /// which leaves the account list empty.
        /// </summary>
        private IList<GaAccount> gaAccounts;

        public GoogleAnalyticsViewPicker()
        {
            InitializeComponent();

            // The await resumes on the window's dispatcher thread, so DisplayAccounts can touch
            // the controls directly once the fetch has finished or failed.
            Loaded += async (e, s) => 
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                await GetAccounts();

                DisplayAccounts();
            };
        }

        public GoogleAnalyticsDataConnector GetConnector()
        {
            return connector;
        }

        public void SetConnector(GoogleAnalyticsDataConnector connector)
        {
            this.connector = connector;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Switches to manual sizing once initialisation is done, so the window keeps its set
            // size instead of growing to fit the lists.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }

        private void AccountBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebinding the properties and selecting the first one can in turn refresh the views,
            // so a single account change updates both lists below it.
            DisplayProperties();
        }

        private void PropertyBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DisplayViews();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // If validation fails the method returns with DialogResult unset, so the dialog stays
            // open.
            if (!this.ViewBox.ValidateSelection(ResourceLookup.GetString(167726915), null))
            {
                return;
            }

            // Setting DialogResult on a modal WPF window closes it, and ShowDialog in
            // SelectAccount then returns true.
            DialogResult = true;
        }

        private async Task GetAccounts()
        {
            CancelGetAccounts();

            var tokenSource = new CancellationTokenSource();

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Cleared first so that a failed fetch leaves no accounts from an earlier call.
                gaAccounts = null;

                this.cancellationTokenSource = tokenSource;
                
                // The token is read back from the field just assigned, so CancelGetAccounts
                // affects this request.
                gaAccounts = await new Morph.DataDrivers.GoogleApi.Analytics.GoogleAnalyticsDriver(GetConnector()).GetAllAccounts(cancellationTokenSource.Token);

                Mouse.OverrideCursor = null;
            }
            catch (OperationCanceledException) when (tokenSource.IsCancellationRequested)
            {

            }
            catch (Exception ex)
            {
                // A cancelled fetch is swallowed silently only when this call's own token
                // requested it; any other failure resets the cursor and reports the message to the
                // user.
                Mouse.OverrideCursor = null;

                MessageService.Show("Error getting account summaries: " + ex.Message, this);
            }
        }

        private void DisplayAccounts()
        {
            this.AccountBox.ItemsSource = gaAccounts;

            if (!CollectionUtil.IsGenericListNullOrEmpty(gaAccounts))
            {
                // Selecting index 0 raises the account selection change, which starts the property
                // and view cascade.
                this.AccountBox.SelectedIndex = 0;
            }
        }

        private void DisplayProperties()
        {
            GaAccount selectedAccount = this.AccountBox.SelectedItem as GaAccount;

            if (selectedAccount == null)
            {
                this.PropertyBox.ItemsSource = null;

                return;
            }

            this.PropertyBox.ItemsSource = selectedAccount.Properties;

            bool hasProperties = !CollectionUtil.IsListNullOrEmpty(selectedAccount.Properties);

            if (hasProperties)
            {
                this.PropertyBox.SelectedIndex = 0;
            }

            // With no properties, the property and view controls are hidden, the not-found text is
            // shown and OK is disabled.
            WpfUtil.SetVisibility(hasProperties, this.AccountLabel, this.PropertyBox, this.PropertyLabel, this.ViewBox);
            WpfUtil.SetVisibility(!hasProperties, this.txtPropertiesNotFound);

            WpfUtil.EnableControls(hasProperties, this.OkButton);
        }

        private void DisplayViews()
        {
            GaProperty selectedProperty = this.PropertyBox.SelectedItem as GaProperty;

            if (selectedProperty == null)
            {
                this.ViewBox.ItemsSource = null;

                return;
            }

            this.ViewBox.ItemsSource = selectedProperty.Views;

            if (!CollectionUtil.IsListNullOrEmpty(selectedProperty.Views))
            {
                this.ViewBox.SelectedIndex = 0;
            }
        }

        private void CancelGetAccounts()
        {
            this.cancellationTokenSource?.Cancel();
        }

        private string GetSelectedViewId()
        {
            // Returns null when no view is selected or when the selected value is not a string.
            return this.ViewBox.SelectedValue as string;
        }

        private string GetSelectedViewSummary()
        {
            GaAccount selectedAccount = this.AccountBox.SelectedItem as GaAccount;

            if (selectedAccount == null)
            {
                return string.Empty;
            }

            GaProperty selectedProperty = this.PropertyBox.SelectedItem as GaProperty;

            if (selectedProperty == null)
            {
                return string.Empty;
            }

            GaView selectedView = this.ViewBox.SelectedItem as GaView;

            if (selectedView == null)
            {
                return string.Empty;
            }

            // For example, account "A", property "P" and view "V" give "A -> P -> V"; if any of
            // the three levels is unselected, the result is empty.
            return selectedAccount.Name + " -> " + selectedProperty.Name + " -> " + selectedView.Name;
        }

        public static Tuple<string, string> SelectAccount(GoogleAnalyticsDataConnector connector, Window owner)
        {
            bool True = true;

            var window = new GoogleAnalyticsViewPicker();
            window.SetConnector(connector);

            if (owner != null)
            {
                window.Owner = owner;
            }

            // ShowDialog blocks until the window closes and returns a nullable bool, which is
            // compared with true below.
            var res = window.ShowDialog();

            if (res == True)
            {
                // Item1 is the selected view id and Item2 is the readable account, property and
                // view path.
                return new Tuple<string, string>(window.GetSelectedViewId(), window.GetSelectedViewSummary());
            }
            else
            {
                return null;
            }
        }
    }
}
