/*
 * Supplies a picker's list of Salesforce object names. The constructor sets the base picker to
 * pick mode and registers LoadObjectNamesAsync as its item loader. That loader asks the explorer
 * passed to SetObjectExplorer for the available objects, then returns them sorted. A new load
 * cancels the one before it. Cursor and busy-indicator state is undone only by the load that still
 * owns the current token source.
 */
namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    using Morph.Engine;
    using Morph.DataDrivers.Salesforce;
    using System.Windows.Controls;

    internal sealed class SalesforceObjectSelector : ParameterValuePicker
    {
        private CancellationTokenSource loadingCancellation;

        private SalesforceObjectExplorer objectExplorer;

        public SalesforceObjectSelector()
        {
            base.HideChoiceMode();
            base.SetParameterKind(HelperKind.Pick);
            base.SetDialogTitle("Select the SObject to import");
            base.SetItemsLoader(new Func<Task<List<string>>>(this.LoadObjectNamesAsync));
            base.ParameterName = "http://help.product.example/hc/en-us/articles/360009955672-Import-Salesforce-Da" +
                "ta";
            base.IsEditable = true;
        }

        private async Task<List<string>> LoadObjectNamesAsync()
        {
            // With no explorer set, returns null before touching the cursor or indicator.
            // SetObjectExplorer also keeps the pick button disabled in that case.
            if (this.GetObjectExplorer() == null)
            {
                return null;
            }
            CancellationTokenSource requestCancellation = null;
            try
            {
                // Any earlier load is cancelled before its source is replaced. requestCancellation
                // keeps this call's own source so the catch block can tell whether a newer load
                // has since replaced it.
                this.CancelLoading();
                this.loadingCancellation = new CancellationTokenSource();
                requestCancellation = this.loadingCancellation;
                Mouse.OverrideCursor = Cursors.Wait;
                BusyIndicator.Show("#wait_generic", this.loadingCancellation, null, 500);
                List<string> value = await this.GetObjectExplorer().ListAvailableObjects(this.loadingCancellation.Token);
                BusyIndicator.Hide();
                Mouse.OverrideCursor = null;
                if (CollectionUtil.IsListNullOrEmpty(value))
                {
                    MessageDialogs.ShowWarning("#warn_no_objects_found", this);
                }
                else
                {
                    // Only a non-empty list is sorted. An empty list is still returned after the
                    // warning, and a null result is returned as null.
                    value.Sort();
                }
                return value;
            }
            catch (OperationCanceledException)
            {
                // A cancelled load shows no message and returns null. Cursor and indicator are
                // restored unless a newer load has taken them over.
                if (this.loadingCancellation == requestCancellation)
                {
                    BusyIndicator.Hide();
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                // Unlike cancellation, any other failure hides the indicator and restores the
                // cursor unconditionally. It then shows the exception message, and the method
                // returns null.
                BusyIndicator.Hide();
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowWarning("Error: " + ex.Message, this);
            }
            return null;
        }

        public void CancelLoading()
        {
            if (this.loadingCancellation != null)
            {
                this.loadingCancellation.Cancel();
            }
        }

        public SalesforceObjectExplorer GetObjectExplorer()
        {
            return this.objectExplorer;
        }

        public void SetObjectExplorer(SalesforceObjectExplorer e)
        {
            this.objectExplorer = e;
            // Enables the pick button exactly when an explorer is present.
            base.SetPickButtonEnabled(this.objectExplorer != null);
        }
    }
}
