/*
 * A picker dialog that offers the titles of lists on a SharePoint site, read through a
 * SharePointListDriver. The base dialog receives QueryListTitles as its items loader. The pick
 * button is enabled only while a driver is set. Each load cancels the previous query, shows a wait
 * cursor and a busy indicator, and returns the titles sorted. It returns null when no driver is
 * set, the result is empty, the query is cancelled or an error occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SharePoint;

namespace App.Views
{
    /// <summary>
    /// Dialog that allows the user to choose a list on a SP site.
    /// </summary>
    internal sealed class SharePointListSelector : ParameterPickerDialog
    {
        private CancellationTokenSource curCancTokQueryListTitlesAsync;
        private SharePointListDriver driver;

        public SharePointListSelector()
        {
            HideChoiceMode();
            SetParameterKind(HelperKind.Pick);
            SetDialogTitle(StringResources.GetString(1620314201));
            SetItemsLoader(QueryListTitles);
            ParameterName = StringResources.GetString(1620314179);
            IsEditable = true;
        }

        /// <summary>
        /// Cancels a running query for list titles.
        /// </summary>
        public void CancelLoad()
        {
            curCancTokQueryListTitlesAsync?.Cancel();
        }

        /// <summary>
        /// Gets the driver of the SP site whose lists are offered.
        /// </summary>
        public SharePointListDriver GetListDriver()
        {
            return driver;
        }

        /// <summary>
        /// See GetListDriver.
        /// </summary>
        public void SetListDriver(SharePointListDriver v)
        {
            driver = v;
            // Without a driver, QueryListTitles returns null at once, so picking is disabled until
            // one is set.
            SetPickButtonEnabled(driver != null);
        }

        /// <summary>
        /// Asynchronously queries the selected server for the its titles of lists present on it.
        /// </summary>
        private async Task<List<string>> QueryListTitles()
        {
            if (GetListDriver() == null) return null;

            List<string> listTitles = null;

            try
            {
                // Cancels any earlier query before its token source is replaced, so only the
                // latest load keeps running.
                CancelLoad();
                curCancTokQueryListTitlesAsync = new CancellationTokenSource();
                Mouse.OverrideCursor = Cursors.Wait;
                BusyIndicator.StartCountDownAndBlockUiOnTimeout(StringResources.GetString(1620314308),
                    curCancTokQueryListTitlesAsync, null, 500);

                var tmpListTitles = await driver.GetListTitlesAsync(curCancTokQueryListTitlesAsync.Token);

                BusyIndicator.TimeOutStop();
                Mouse.OverrideCursor = null;

                // A null or empty result shows an error and returns null, because listTitles is
                // still unset at this point.
                if (CollectionUtil.IsListNullOrEmpty(tmpListTitles))
                {
                    MessageDialogs.ShowError(StringResources.GetString(1620314337), this);
                    return listTitles;
                }

                // Copies the titles into a new list and sorts it, so "Tasks", "Documents" are
                // offered as "Documents", "Tasks".
                listTitles = tmpListTitles.ToList();
                listTitles.Sort();
            }
            catch (OperationCanceledException)
            {
                // ignored
                BusyIndicator.TimeOutStop();
                // Cancellation, for example through CancelLoad, only resets the busy state and
                // shows no message; the method then returns null.
                Mouse.OverrideCursor = null;
            }
            catch (Exception exc)
            {
                BusyIndicator.TimeOutStop();
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(StringResources.GetString(1620314241) + exc.Message, this);
            }

            return listTitles;
        }
    }
}
