namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Morph.DataDrivers.Salesforce;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Lets the user pick a Salesforce object from the list that the object explorer returns when the Pick button is clicked.
    /// </summary>
    internal sealed class SalesforceObjectPicker : TypifiedTextBox
    {
        private CancellationTokenSource _cts;
        private SalesforceObjectExplorer _objectExplorer;

        public SalesforceObjectPicker()
            : base()
        {
            // Default values
            Configure();
            SetPickMode(PickMode.Pick);
            SetLabelText(LibraryResources.Control_Common_Pick);
            SetFetchStringsFunction(FetchStringsAsync);
            ItemDescription = LibraryResources.Common_SalesforceObject;
            PerformInternalErrorCheck = true;
        }

        /// <summary>
        /// The function called when the user clicks the Pick button to fetch the available objects.
        /// </summary>
        private async Task<List<string>> FetchStringsAsync()
        {
            // With no explorer there is nothing to list, so null is returned without touching the
            // cursor or busy indicator.
            if (GetObjectExplorer() == null)
            {
                return null;
            }

            CancellationTokenSource requestCts = null;
            try
            {
                // If the user clicks the button again after clicking it once then cancel the original button click task.
                CancelLoad();
                // A fresh source per click, because a cancelled source cannot be reused;
                // CancelLoad above has already cancelled the previous one.
                _cts = new CancellationTokenSource();
                requestCts = _cts;

                Mouse.OverrideCursor = Cursors.Wait;
                // The busy indicator shares this source, so cancelling from it ends the same
                // await; the last argument is passed as 500.
                BusyIndicator.Show(LibraryResources.Common_TaskInProgress, _cts, null, 500);

                // Passing the token lets the busy indicator or a repeated click cancel the
                // listing; cancellation surfaces as OperationCanceledException below.
                List<string> list = await GetObjectExplorer().ListAvailableObjects(_cts.Token);
                BusyIndicator.Hide();
                Mouse.OverrideCursor = null;

                // An empty or null result is still returned after the error is shown, so the
                // caller gets the same list either way.
                if (CollectionUtil.IsListNullOrEmpty(list))
                {
                    // Let the user know. 
                    DialogHelper.ShowError(LibraryResources.Common_NoSObjectsWasReturned, this);
                }
                else
                {
                    // Sort the selections
                    list.Sort();
                }

                return list;
            }
            catch (OperationCanceledException) //Task was cancelled.
            {
                // A newer load keeps the cursor and indicator it has taken over.
                if (_cts == requestCts)
                {
                    BusyIndicator.Hide();
                    Mouse.OverrideCursor = null;
                }
                return null;
            }
            catch (Exception exception)
            {
                BusyIndicator.Hide();
                Mouse.OverrideCursor = null;
                DialogHelper.ShowError(LibraryResources.Common_UnexpectedExceptionX + exception.Message, this);
                return null;
            }
        }

        /// <summary>
        /// If not null when the button is clicked then try to cancel the task.
        /// Setting to null allows the task to complete.
        /// </summary>
        public void CancelLoad()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Returns the explorer used to list the Salesforce objects.
        /// </summary>
        public SalesforceObjectExplorer GetObjectExplorer()
        {
            return _objectExplorer;
        }

        /// <summary>
        /// Sets the explorer used to list the Salesforce objects.
        /// </summary>
        public void SetObjectExplorer(SalesforceObjectExplorer o_Explorer)
        {
            _objectExplorer = o_Explorer;
            // The immutable error check is only enabled when an explorer exists to list objects
            // against.
            SetPerformImmutableErrorCheck(_objectExplorer != null);
        }
    }
}
