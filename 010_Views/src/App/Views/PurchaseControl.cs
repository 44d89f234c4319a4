/*
 * A user control that buys the license set through SetSelectedLicense when its purchase button is
 * clicked, and reports progress through three events. The click clears any earlier error panel,
 * raises PurchaseStarted, awaits LicenseService.hyy and raises PurchaseResultReceived. On a
 * LicenseContent result it hands the value to LicenseService2.ipz, calls AppShell.ksf().xsb() and
 * ApplicationRefresher.bil(), then raises PurchaseCompleted. Any other result or exception ends in
 * ShowError, which adds a label to ContentGrid and keeps it in errorPanel so the next click can
 * remove it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Engine;
namespace App.Views
{
    /// <summary>
    /// Interaction logic for PurchaseControl.xaml
    /// </summary>
    internal sealed partial class PurchaseControl : UserControl
    {
        /// <summary>
        /// Null until SetSelectedLicense is called; while null, clicking the purchase button does
        /// nothing and raises no events.
        /// </summary>
        private LicenseItem selectedLicense;
        /// <summary>
        /// The error label currently in ContentGrid, or null when none is shown; each click removes
        /// it before trying again, so at most one is visible.
        /// </summary>
        private DatasetTitleLabel errorPanel;
        private EventHandler purchaseStarted;
        private EventHandler purchaseResultReceived;
        private EventHandler purchaseCompleted;

        public PurchaseControl()
        {
            InitializeComponent();
        }
        public LicenseItem GetSelectedLicense()
        {
            return selectedLicense;
        }
        public void SetSelectedLicense(LicenseItem value)
        {
            selectedLicense = value;
        }
        /// <summary>
        /// Declared async void, so no caller sees its exceptions; the catch blocks below turn each
        /// failure into an error panel.
        /// </summary>
        private async void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            if (selectedLicense == null)
            {
                return;
            }
            try
            {
                // Wait cursor for the whole application while the purchase runs; the finally block
                // resets it on every path, including exceptions.
                Mouse.OverrideCursor = Cursors.Wait;
                if (errorPanel != null)
                {
                    ContentGrid.Children.Remove(errorPanel);
                    errorPanel = null;
                }
                OnPurchaseStarted(EventArgs.Empty);
                var purchaseResult = await LicenseService.hyy(selectedLicense.iiw());
                // Raised once the call returns, whatever the result. If hyy throws, a catch block
                // raises it instead; if a step after this line throws, the catch raises it a
                // second time.
                OnPurchaseResultReceived(EventArgs.Empty);
                // Only a LicenseContent result counts as success; any other result shows the fixed
                // localized message without a link.
                if (purchaseResult is PurchasedLicenseResult.LicenseContent licenseContent)
                {
                    await LicenseService2.ipz(licenseContent.Value);
                    AppShell.ksf().xsb();
                    ApplicationRefresher.bil();
                    OnPurchaseCompleted(EventArgs.Empty);
                }
                else
                {
                    ShowError(Localizer.Localize("The current Trial status does not allow activation, or the configured value for the EM app key and/or EM app URL source path is broken. For a new Trial to be initiated, a trial status must be in either Expired, Discarded, or Inexistent state. The EM app key and EM app URL source path values must not be incorrect, empty, blank, or null value."), String.Empty);
                }
            }
            catch (InAppPurchaseInvoiceNotPaidApiException error)
            {
                OnPurchaseResultReceived(EventArgs.Empty);
                // PaymentUrl is an F# option whose None value is null, so the static get_IsSome is
                // used, because calling IsSome on None would throw.
                if (FSharpOption<string>.get_IsSome(error.PaymentUrl))
                {
                    // With a payment URL, the error panel gets a Purchase link that opens it.
                    ShowError(error.Message, error.PaymentUrl.Value);
                }
                else
                {
                    ShowError(error.Message, String.Empty);
                }
            }
            catch (InAppPurchaseApiException exception)
            {
                // Other purchase API errors show their own message with no link.
                OnPurchaseResultReceived(EventArgs.Empty);
                ShowError(exception.Message, String.Empty);
            }
            catch (Exception error)
            {
                OnPurchaseResultReceived(EventArgs.Empty);
                // Any other exception is wrapped in the localized activation-failure text, with
                // its message substituted for {0}.
                ShowError(String.Format(Localizer.Localize("Failed to activate online license. Please try again later.\n\nThe following errors have been found while trying to activate: {0}"), error.Message), String.Empty);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void ShowError(string description, string url)
        {
            var href = new DatasetTitleLabel() { Text = description, Margin = new Thickness(10, 0, 10, 0) };
            href.qmz();
            // The Purchase button is added only for a non-empty URL; its click hands the URL
            // captured here to ShellLauncher.ggf.
            if (!String.IsNullOrEmpty(url))
            {
                href.qmw(Localizer.Localize("Purchase"), 90, HorizontalAlignment.Left, delegate (Object sender, RoutedEventArgs se) { ShellLauncher.ggf(url, null); });
            }
            errorPanel = href;
            // Stored before being added so the next click can find and remove this same label.
            WpfUtil.AddToGrid(errorPanel, ContentGrid, 0, 2, 1, 1);
        }
        public event EventHandler PurchaseStarted
        {
            // Same lock-free loop as the other two events: rebuild the delegate from the value
            // read and retry if another thread replaced the field in between.
            add
            {
                EventHandler eventHandler = purchaseStarted;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref purchaseStarted, value2, eventHandler2);
                } while ((eventHandler != eventHandler2));
            }
            remove
            {
                EventHandler eventHandler = purchaseStarted;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref purchaseStarted, value2, eventHandler2);
                } while ((eventHandler != eventHandler2));
            }
        }
        public event EventHandler PurchaseResultReceived
        {
            add
            {
                EventHandler eventHandler = purchaseResultReceived;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref purchaseResultReceived, value2, eventHandler2);
                } while ((eventHandler != eventHandler2));
            }
            remove
            {
                EventHandler eventHandler = purchaseResultReceived;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref purchaseResultReceived, value2, eventHandler2);
                } while ((eventHandler != eventHandler2));
            }
        }
        public event EventHandler PurchaseCompleted
        {
            add
            {
                EventHandler eventHandler = purchaseCompleted;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref purchaseCompleted, value2, eventHandler2);
                } while ((eventHandler != eventHandler2));
            }
            remove
            {
                EventHandler eventHandler = purchaseCompleted;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref purchaseCompleted, value2, eventHandler2);
                } while ((eventHandler != eventHandler2));
            }
        }

        protected void OnPurchaseStarted(EventArgs e)
        {
            // Copying the field to a local means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = purchaseStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnPurchaseResultReceived(EventArgs e)
        {
            var handler = purchaseResultReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnPurchaseCompleted(EventArgs e)
        {
            var handler = purchaseCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
