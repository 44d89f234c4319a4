/*
 * Provides a text box whose action button lets the user pick a SharePoint column title from a
 * list. PickColumnTitleAsync calls LoadColumnTitlesAsync, which evaluates the list URL against the
 * module parameters and the meta dataset. It then fetches the titles through the list driver under
 * a blocking, cancellable dialog and returns them sorted, and the chosen title becomes the
 * action's result. The button is enabled only while a list URL with a value and a driver are both
 * set, so SetListUrl and SetListDriver recompute it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Morph.CSContracts;
using Morph.DataDrivers.SharePoint;
using Morph.FSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class MappingRow : ActionTextBox
    {
        /// <summary>
        /// Replaced on each load; CancelLoading cancels the current one.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        private bool excludeAttachments;
        private bool columnQueryOption;
        private TypifiedText listUrl;
        private SharePointListDriver listDriver;
        private MetaDataset metaDataset;
        public MappingRow()
        {
            ConfigureAsyncAction(ResourceLoader.GetImage("✒ Please enter the name of the Column"), "› &Column name:", new Func<String, Task<String>>(PickColumnTitleAsync));
            UpdateActionEnabled();
        }
        public bool GetExcludeAttachments()
        {
            return excludeAttachments;
        }
        public void SetExcludeAttachments(bool b)
        {
            excludeAttachments = b;
        }
        public bool GetColumnQueryOption()
        {
            return columnQueryOption;
        }
        public void SetColumnQueryOption(bool b)
        {
            columnQueryOption = b;
        }
        private async Task<String> PickColumnTitleAsync(String b)
        {
            // ConfigureAwait(true) resumes on the UI thread, which the picker dialog and
            // Window.GetWindow below need.
            List<String> titles = await LoadColumnTitlesAsync().ConfigureAwait(true);
            if (!CollectionUtil.IsListNullOrEmpty(titles))
            {
                Object value = b;
                // The current text is passed by ref as the initial value; after a confirmed pick
                // it holds the chosen item.
                if (ItemPickerDialog.ShowPicker(titles, ref value, null, "› &Column name:", Window.GetWindow(this)))
                {
                    return value.ToString();
                }
            }
            // Reached when no titles were loaded or the picker was not confirmed.
            return String.Empty;
        }
        private async Task<List<String>> LoadColumnTitlesAsync()
        {
            if (GetListDriver() == null || GetListUrl() == null) return null;
            String url = EvaluateListUrl();
            if (String.IsNullOrEmpty(url)) return null;
            try
            {
                // Cancels a load that is still in flight before its token source is replaced.
                CancelLoading();
                cancellationSource = new CancellationTokenSource();
                Mouse.OverrideCursor = Cursors.Wait;
                DialogLauncher.ShowBlockingDialog("One moment please. Retrieving column names...", cancellationSource, null, 200);
                // The driver receives the same token that the blocking dialog holds, so cancelling
                // the dialog can end this await with OperationCanceledException, which is handled
                // below without a message.
                String[] columnTitles = await GetListDriver().GetColumnTitlesAsync(url, cancellationSource.Token, GetColumnQueryOption()).ConfigureAwait(true);
                DialogLauncher.OnDialogClosed();
                Mouse.OverrideCursor = null;
                if (CollectionUtil.IsListNullOrEmpty(columnTitles))
                {
                    MessageDialogs.ShowError("✒ Please enter a valid column name for a field in the specified list or library.", this);
                }
                else
                {
                    List<String> titles = columnTitles.ToList();
                    // With ExcludeAttachments set, one "Attachments" entry is dropped; for example
                    // [Title, Attachments, Author] becomes [Author, Title] after the sort.
                    if (GetExcludeAttachments() && titles.Contains("Attachments"))
                    {
                        titles.Remove("Attachments");
                    }
                    titles.Sort();
                    return titles;
                }
            }
            catch (OperationCanceledException) { DialogLauncher.OnDialogClosed(); Mouse.OverrideCursor = null; }
            catch (Exception x) { DialogLauncher.OnDialogClosed(); Mouse.OverrideCursor = null; MessageDialogs.ShowError("❗ Error retrieving column names: " + x.Message, this); }
            // Null covers an empty result, a cancel and an error, and is returned after the cursor
            // and the dialog have been reset.
            return null;
        }
        private String EvaluateListUrl()
        {
            try
            {
                // A failed evaluation shows its message and falls through to String.Empty, which
                // LoadColumnTitlesAsync treats as no URL.
                if (GetListUrl() != null) return GetListUrl().GetTextValue(Morph.Global.Module.Parameters, GetMetaDataset(), false);
            }
            catch (Exception x)
            {
                MessageDialogs.ShowError("❗ Error evaluating URL: " + x.Message, this);
            }
            return String.Empty;
        }
        public void CancelLoading()
        {
            if (cancellationSource != null) cancellationSource.Cancel();
        }
        private void UpdateActionEnabled()
        {
            // A URL object without a value keeps the button disabled just like a missing one.
            SetActionEnabled(listUrl != null && listUrl.HasValue && listDriver != null);
        }
        public TypifiedText GetListUrl()
        {
            return listUrl;
        }
        public void SetListUrl(TypifiedText b)
        {
            listUrl = b;
            UpdateActionEnabled();
        }
        public SharePointListDriver GetListDriver()
        {
            return listDriver;
        }
        public void SetListDriver(SharePointListDriver b)
        {
            listDriver = b;
            UpdateActionEnabled();
        }
        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }
        public void SetMetaDataset(MetaDataset b)
        {
            metaDataset = b;
        }
    }
}
