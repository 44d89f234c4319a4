/*
 * Shows a modal WPF dialog where the user picks a catalog item, either by browsing a folder tree
 * or by typing a search and choosing from a results list. ShowCatalogDialog sets the start path,
 * single-select and show-all flags before showing the window, and the Loaded handler builds a
 * CatalogRequest from them. Two flags, showTip and isShowingSearchDisplay, together with the
 * search box text, drive ResetVisibilitySettings; every handler calls it after changing state. It
 * decides which of the tip, results list and browser is visible and which buttons are enabled.
 * Every caught exception goes through one handler that logs it and shows the tip, and a picked
 * item is returned through the window's Tag once DialogResult is set true.
 */
namespace Views
{
    #region — Using —

    using Morph.CSContracts;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Logging;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    #endregion

    #region — CatalogBrowserDialog —

    internal sealed partial class CatalogBrowserDialog : DialogWindowBase
    {
        #region — Vars —

        private bool isSingleSelect;
        private CatalogRequest catalogRequest;
        private bool isShowingSearchDisplay;
        private bool showTip;
        /// <summary>
        /// Holds the start path passed in, and after OK the chosen item's path; GetSearchText and
        /// SetSearchText read and write this field, not the search box.
        /// </summary>
        private string selectedCatalogFolderPath = string.Empty;
        /// <summary>
        /// When true, root-level folder results are kept; when false they are filtered out of both
        /// the browser request and text search results.
        /// </summary>
        private bool chkAroundSearchShowAllResults = true;
        /// <summary>
        /// Cancelled in OnClosing; its token is given to the browser in the constructor.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        #endregion

        // ********************************************************************************
        #region — Constructors —

        public CatalogBrowserDialog()
        {
            this.InitializeComponent();
            this.searchBox.SetWatermark(ResourceStrings.GetString(-1197663865));
            this.catalogBrowser.SetFolderImageKey(ResourceStrings.GetString(-1197613654));
            this.catalogBrowser.SetFileImageKey(ResourceStrings.GetString(-1197663711));
            this.catalogBrowser.Focus();
            this.catalogBrowser.SetCancellationToken(this.cancellationTokenSource.Token);
            ContextTip ct = this.tip;
            string msg = ResourceStrings.GetString(-1197664142);
            RoutedEventHandler handler = this.TipCanExitHandler;
            // The handler runs when the tip is dismissed; it clears showTip so the browser or
            // results list becomes visible again.
            ct.Bind(msg, 75, 10, HorizontalAlignment.Center, handler);
        }

        #endregion

        // ********************************************************************************
        #region — Properties —

        public string GetSearchText()
        {
            return this.selectedCatalogFolderPath;
        }

        public void SetSearchText(string value)
        {
            this.selectedCatalogFolderPath = value;
        }

        public bool GetSingleSelect()
        {
            return this.isSingleSelect;
        }

        public void SetSingleSelect(bool value)
        {
            this.isSingleSelect = value;
        }

        public bool GetShowAllResults()
        {
            return this.chkAroundSearchShowAllResults;
        }

        public void SetShowAllResults(bool value)
        {
            this.chkAroundSearchShowAllResults = value;
        }

        #endregion

        // ********************************************************************************
        #region — EventHandlers —

        private void CatalogBrowserDialogLoaded(object sender, RoutedEventArgs e)
        {
            // this removes minimize and restore buttons 
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            this.ResetVisibilitySettings();
            // The request is built here rather than in the constructor because ShowCatalogDialog
            // applies its setters after construction, and Loaded only fires once ShowDialog runs.
            this.InitializeBrowserAsync();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // These assignments come after base.OnInitialized, so they replace any sizing values
            // set earlier.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels before the base closing logic so in-flight browser loads observe the token
            // while the window shuts.
            this.cancellationTokenSource?.Cancel();
            base.OnClosing(e);
        }

        // -------------------------------------
        private async void InitializeBrowserAsync()
        {
            try {
                var request = new CatalogRequest(true, this.Owner);
                request.SetSingleSelect(this.GetSingleSelect());
                // A null filter leaves results unfiltered; otherwise IsAvailableResultType drops
                // RootLevelFolder results.
                request.SetResultFilter(this.GetShowAllResults() ? null : new ResultFilterDelegate(IsAvailableResultType));
                this.catalogRequest = request;

                // select catalog folder coming in
                if (string.IsNullOrEmpty(this.GetSearchText())) {
                    await this.catalogBrowser.LoadBrowserAsync(this.catalogRequest);
                }
                else {
                    await this.catalogBrowser.SelectPathAsync(this.catalogRequest, this.GetSearchText(), false);
                }
                // Runs again after loading because a selected item can now enable OK.
                this.ResetVisibilitySettings();
            }
            catch (Exception ex) {
                // The empty action is concatenated into the tip message built by the error
                // handler.
                this.HandleCatalogSearchTextBoxError(ex, string.Empty);
            }
        }

        // -------------------------------------
        private void ResetVisibilitySettings()
        {
            // The tip takes priority: while showTip is true, both the results list and browser are
            // hidden and OK is disabled, even if an item is selected.
            WpfUtil.SetVisibility(this.showTip, this.tip);
            WpfUtil.SetVisibility(this.isShowingSearchDisplay && !this.showTip, this.resultsList);
            WpfUtil.SetVisibility(!this.isShowingSearchDisplay && !this.showTip, this.catalogBrowser);
            // OK is enabled only when the browser is showing and its selected node's Tag is a
            // CatalogItem, so folder nodes without one cannot be confirmed.
            WpfUtil.EnableControls(this.catalogBrowser.GetSelectedItem()?.Tag is CatalogItem && !this.isShowingSearchDisplay && !this.showTip, this.okButton);
            // Search and clear are enabled only when the search box holds text.
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.GetSelectedItemViewStatus()), this.searchButton, this.clearButton);
        }

        private void HandleCatalogSearchTextBoxError(Exception ex, string action)
        {
            Loggers.App.Error(ex, action);
            // The message is a prefix string, then the lowercased action, then a suffix string.
            this.tip.ChangedError(ex, null, ResourceStrings.GetString(-1197664130) + action.ToLower() + ResourceStrings.GetString(-1197613813));
            this.showTip = true;
            this.ResetVisibilitySettings();
        }

        private void CatalogBrowserSelectionChanged(object sender, EventArgs e)
        {
            this.ResetVisibilitySettings();
        }

        private void CatalogBrowserError(object sender, BrowserErrorArgs e)
        {
            this.HandleCatalogSearchTextBoxError(e.GetException(), e.GetMessage());
        }

        private async void CatalogSearchTextBoxObjectSelectedAsync(object s, ObjectEventArgs<Guid?> e)
        {
            // Leaves search mode first so the browser is shown while it navigates to the picked
            // result.
            this.isShowingSearchDisplay = false;
            this.ResetVisibilitySettings();
            try {
                // A null id reloads the tree from the top; otherwise the directory id is resolved
                // to its FullPath and that path is selected.
                if (e.Object.HasValue) {
                    CatalogDirectory cd = await CatalogService.GetDirectoryAsync(e.Object.Value, this, null, null, null);
                    await this.catalogBrowser.SelectPathAsync(this.catalogRequest, cd.FullPath, true);
                }
                else {
                    await this.catalogBrowser.LoadBrowserAsync(this.catalogRequest);
                }
            }
            catch (Exception ex) {
                this.HandleCatalogSearchTextBoxError(ex, ResourceStrings.GetString(-1197663750));
            }
        }

        private async void ResultsListItemSelectedAsync(object s, ObjectEventArgs<Guid> e)
        {
            try {
                CatalogItem item = await CatalogService.GetItemAsync(e.Object, null, null, null, null);
                if (item != null) {
                    // Setting DialogResult closes the dialog, and ShowCatalogDialog returns this
                    // Tag as the chosen item; a null item keeps the dialog open with an error.
                    this.Tag = item;
                    this.DialogResult = true;
                }
                else {
                    MessageDisplay.ShowError(ResourceStrings.GetString(-1197663805), this);
                }
            }
            catch (Exception ex) {
                this.HandleCatalogSearchTextBoxError(ex, ResourceStrings.GetString(-1197663805));
            }
        }

        #endregion

        private void TipCanExitHandler(object sender, RoutedEventArgs e)
        {
            this.showTip = false;
            this.ResetVisibilitySettings();
        }

        private void CatalogSearchTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.ResetVisibilitySettings();
        }

        private void CatalogSearchTextBoxKeyPressed(object sender, KeyEventArgs e)
        {
            // watch for the return key so the user doesn't have to click the search button
            if (e.Key == Key.Return) {
                // Fire-and-forget call; marking the key handled stops the Return press from
                // reaching other handlers.
                this.SearchCatalogAsync();
                e.Handled = true;
            }
        }

        #region — Methods —

        private string GetSelectedItemViewStatus()
        {
            return this.searchBox.Text;
        }

        private void SetSelectedItemViewStatus(string status)
        {
            this.searchBox.Text = status;
        }

        public void ShowBusy(string message)
        {
            // The busy overlay covers both the browser and the results list while waiting.
            this.busyIndicator.StartWaiting(message, 50, this.catalogBrowser, this.resultsList);
        }

        public void HideBusy()
        {
            this.busyIndicator.EndWaiting(false);
        }

        public void ClearBusy()
        {
            this.busyIndicator.ClearWaiting();
        }

        // -------------------------------------
        private void SearchButtonClick(object sender, RoutedEventArgs e)
        {
            this.SearchCatalogAsync();
        }

        private async void SearchCatalogAsync()
        {
            try {
                this.ShowBusy(string.Empty);
                var values = await CatalogService.FindAsync(this.GetSelectedItemViewStatus(), null, this);
                IEnumerable<CatalogSearchResult> s = values;
                var ss = new List<CatalogSearchResult>();

                if (!this.GetShowAllResults()) {
                    // Same rule as IsAvailableResultType: with show-all off, RootLevelFolder
                    // results are dropped.
                    s = s.Where(b => !(b.ResultType == CatalogResultType.RootLevelFolder));
                }

                foreach (var r in s) {
                    // Each result's hits are replaced with only its Path matches. For example,
                    // hits [Name, Path] become [Path] and the result is kept, while hits [Name]
                    // become empty and the result is excluded.
                    r.SearchHits = r.SearchHits.Where(h => h.MatchedIn == CatalogSearchMatch.Path).ToList();

                    if (r.SearchHits.Any()) {
                        ss.Add(r);
                    }
                }

                // Busy is ended here on success. On an exception the handler ends it and shows
                // the tip instead.
                this.HideBusy();
                this.resultsList.Bind(ss);
                // Switching to search mode hides the browser and disables OK until the user leaves
                // the results list.
                this.isShowingSearchDisplay = true;
                this.ResetVisibilitySettings();
            }
            catch (Exception ex) {
                this.HideBusy();
                this.HandleCatalogSearchTextBoxError(ex, ResourceStrings.GetString(-1197663983));
            }
        }

        // -------------------------------------
        private void CatalogSearchClearButtonClickEvent(object sender, RoutedEventArgs e)
        {
            this.searchBox.Clear();
            // Clearing the box raises TextChanged, which disables search and clear; the view
            // switch back to the browser happens only when results were showing.
            if (this.isShowingSearchDisplay) {
                this.isShowingSearchDisplay = false;
                WpfUtil.SetVisibility(false, this.resultsList);
                WpfUtil.SetVisibility(true, this.catalogBrowser);
                this.ResetVisibilitySettings();
            }
        }

        // -------------------------------------
        private void CatalogOkButtonClick(object sender, RoutedEventArgs e)
        {
            // OK takes the path and Tag from the browser's selected item; if there is no selected
            // file, both are cleared and an error is shown instead of closing.
            if (this.catalogBrowser.GetSelectedFile() != null) {
                this.SetSearchText(this.catalogBrowser.GetSelectedItem().FullPath);
                this.Tag = this.catalogBrowser.GetSelectedItem().Tag;
            }
            else {
                this.SetSearchText(null);
                this.Tag = null;
            }

            if (this.Tag == null) {
                MessageDisplay.ShowError(ResourceStrings.GetString(-1197664151), this);
            }
            else {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Serves as the ResultFilterDelegate for the browser request when show-all is off.
        /// </summary>
        internal static bool IsAvailableResultType(CatalogResultType resultType)
        {
            return !(resultType == CatalogResultType.RootLevelFolder);
        }

        #endregion

        // ********************************************************************************

        //---------------------------------
        public static CatalogItem ShowCatalogDialog(string selectedCatalogFolderPath, bool isSingleSelect, bool showAllResults, Window owner)
        {
            var catalogBrowser = new CatalogBrowserDialog();
            // All three settings must be applied before ShowDialog, because the Loaded handler
            // reads them to build the request.
            catalogBrowser.SetSearchText(selectedCatalogFolderPath);
            catalogBrowser.SetSingleSelect(isSingleSelect);
            catalogBrowser.SetShowAllResults(showAllResults);
            catalogBrowser.Owner = owner;
            var browserDialog = catalogBrowser;
            // Returns the selected CatalogItem from Tag on a true result; a false result, such as
            // a cancelled dialog, returns null.
            if (browserDialog.ShowDialog().Value) {
                return browserDialog.Tag as CatalogItem;
            }
            return null;
        }
    }
    #endregion
}
