/*
 * A WPF modal dialog that lets the user pick a catalog item, either by browsing a tree or by
 * running a text search. The static entry points create the dialog with a starting path and a list
 * of allowed result types, show it, and return the item stored in Tag when it closes with a true
 * result. On load, the tree either attaches a browser at its root or navigates to the starting
 * path. A search swaps the tree for a results list until the search is cleared or a folder is
 * chosen from the results. Two flags, _hasShownInfo and _hasFailed, decide which view is visible,
 * and SetVisibility is re-run after every change to them.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Logging;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Threading;

namespace Views {
    internal sealed partial class CatalogPickerDialog : DialogWindowBase {
        
        #region Fields

        /// <summary>
        /// Lasts as long as the dialog: its token is handed to the tree in the constructor and
        /// cancelled in OnClosing, so tree work stops when the dialog closes.
        /// </summary>
        private readonly CancellationTokenSource _runCancellationTokenSource = new();
        /// <summary>
        /// Covers only the current search; each new search or clear cancels it, so a superseded
        /// search ends in OperationCanceledException instead of overwriting newer results.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True while the search results list is shown in place of the tree.
        /// </summary>
        private bool _hasShownInfo;
        /// <summary>
        /// True after an error; the status text is then shown and both the tree and the results
        /// list are hidden until the retry button clears it.
        /// </summary>
        private bool _hasFailed;
        private string _path = string.Empty;
        /// <summary>
        /// When empty, IsChosenResultType returns false for every type, while the search applies no
        /// type filter at all.
        /// </summary>
        private List<CatalogResultType> _resultTypes = [];
        /// <summary>
        /// Created in LoadTree and reused when a folder is picked from the search results, so
        /// LoadTree must run before those handlers can navigate.
        /// </summary>
        private CatalogFileBrowser _catalogFolderDialog;

        #endregion

        #region Constructors

        public CatalogPickerDialog() {
            InitializeComponent();
            SearchInput.SetPlaceholder(ResourceStrings.ResolveString(548659040));
            CatalogTree.SetFolderIconKey(ResourceStrings.ResolveString(548617762));
            CatalogTree.SetFileIconKey(ResourceStrings.ResolveString(548657239));
            CatalogTree.Focus();
            // Set before OnLoaded starts loading, so every tree operation can be cancelled when
            // the dialog closes.
            CatalogTree.SetCancellationToken(_runCancellationTokenSource.Token);
            // The status text area's retry button calls OnDialogFailedRetry to leave the failure
            // state.
            StatusText.AddRowButton(ResourceStrings.ResolveString(548651664), 75, 10, HorizontalAlignment.Center, OnDialogFailedRetry);
        }

        #endregion

        #region Methods

        #region Getters and Setters

        public string GetSelectedPath() {
            return _path;
        }

        public void SetSelectedPath(string path) {
            _path = path;
        }

        public List<CatalogResultType> GetResultTypes() {
            return _resultTypes;
        }

        public void SetResultTypes(List<CatalogResultType> resultTypes) {
            _resultTypes = resultTypes;
        }

        #endregion

        #region Private

        /// <summary>
        /// SetVisibility runs first, so the tree is shown and Select is disabled before the
        /// asynchronous load begins.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            SetVisibility();
            LoadTree();
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Manual sizing plus a resize grip lets the user resize the dialog rather than having
            // it follow its content.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(CancelEventArgs e) {
            _runCancellationTokenSource?.Cancel();
            base.OnClosing(e);
        }

        /// <summary>
        /// Because this is async void, every exception must be caught here; it goes to
        /// ErrorHandling with an empty title. With no starting path the browser is attached at its
        /// root; otherwise the tree navigates to the stored path.
        /// </summary>
        private async void LoadTree() {
            try {
                _catalogFolderDialog = new CatalogFileBrowser(true, Owner);
                _catalogFolderDialog.SetComputedOnly(false);
                _catalogFolderDialog.SetResultTypeFilter(new ResultPicker.ResultFilter(IsChosenResultType));

                if (string.IsNullOrEmpty(GetSelectedPath())) {
                    await CatalogTree.AttachBrowserAsync(_catalogFolderDialog);
                } else {
                    await CatalogTree.SelectPathAsync(_catalogFolderDialog, GetSelectedPath(), false);
                }

                SetVisibility();
            } catch (Exception exception) {
                ErrorHandling(exception, string.Empty);
            }
        }

        /// <summary>
        /// Failure wins, then results; otherwise the tree is shown. For example, with _hasShownInfo
        /// true and _hasFailed false the results list is visible, the tree is hidden and Select is
        /// disabled. Select is enabled only when the selected node's Tag is a CatalogItem and the
        /// tree is the visible view.
        /// </summary>
        private void SetVisibility() {
            WpfUtil.SetVisibility(_hasFailed, StatusText);
            WpfUtil.SetVisibility(_hasShownInfo && !_hasFailed, ResultsList);
            WpfUtil.SetVisibility(!_hasShownInfo && !_hasFailed, CatalogTree);
            WpfUtil.EnableControls(CatalogTree.GetSelectedItem()?.Tag is CatalogItem && !_hasShownInfo && !_hasFailed, SelectButton);
            WpfUtil.EnableControls(!string.IsNullOrEmpty(GetSearchTerm()), SearchButton, ClearButton);
        }

        /// <summary>
        /// Logs the error, shows it with the title lowercased between two resource strings, then
        /// switches to the failure state; title must not be null because ToLower is called on it.
        /// </summary>
        private void ErrorHandling(Exception ex, string title) {
            Loggers.App.Error(ex, title);
            StatusText.ShowError(ex, null, ResourceStrings.ResolveString(548666658) + title.ToLower() + ResourceStrings.ResolveString(548617795));
            _hasFailed = true;
            SetVisibility();
        }

        private void TvwFileSystem_OnRefreshCompleted(object? sender, EventArgs e) {
            SetVisibility();
        }

        private void TvwFileSystem_OnOnError(object? sender, ExceptionEventArgs2 e) {
            ErrorHandling(e.GetException(), e.GetDetails());
        }

        /// <summary>
        /// Only clears the flag and does not reload anything, so the view returns to whichever of
        /// tree or results was shown before the error.
        /// </summary>
        private void OnDialogFailedRetry(object sender, RoutedEventArgs e) {
            _hasFailed = false;
            SetVisibility();
        }

        /// <summary>
        /// Path and Tag are taken from the selected item only when the tree reports a selected
        /// file. Otherwise both are cleared, an error message is shown and the dialog stays open;
        /// setting DialogResult to true closes it.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e) {
            if (CatalogTree.GetSelectedFile() != null) {
                SetSelectedPath(CatalogTree.GetSelectedItem()!.FullPath);
                Tag = CatalogTree.GetSelectedItem()!.Tag;
            } else {
                SetSelectedPath(null!);
                Tag = null!;
            }

            if (Tag != null) {
                DialogResult = true;
            } else {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548666631), this);
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e) {
            BtnTxtSearch_OnClick();
        }

        /// <summary>
        /// Cancels any running search and hides the busy overlay before swapping the results list
        /// back for the tree.
        /// </summary>
        private void BtnClear_OnClick(object sender, RoutedEventArgs e) {
            _cts?.Cancel();
            HideBusy();
            SearchInput.Clear();

            if (_hasShownInfo) {
                _hasShownInfo = false;
                WpfUtil.SetVisibility(false, ResultsList);
                WpfUtil.SetVisibility(true, CatalogTree);
                SetVisibility();
            }
        }

        private void TxtSearch_OnTextChanged(object sender, TextChangedEventArgs e) {
            SetVisibility();
        }

        private void TxtSearch_OnKeyUp(object sender, KeyEventArgs e) {
            // Enter runs the same search as the button, and Handled stops further handling of the
            // key.
            if (e.Key == Key.Enter) {
                BtnTxtSearch_OnClick();
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Returns to the tree view first. A directory id is resolved to its full path and selected
        /// in the tree; a null id attaches the browser at its root.
        /// </summary>
        private async void ResultsList_OnFolderSelected(object sender, ObjectEventArgs<Guid?> e) {
            _hasShownInfo = false;
            SetVisibility();

            try {
                if (e.Object.HasValue) {
                    CatalogDirectory directory = await CatalogOperations.GetDirectoryAsync(e.Object.Value, this, null, null, null, null);
                    await CatalogTree.SelectPathAsync(_catalogFolderDialog, directory.FullPath, true);
                } else {
                    await CatalogTree.AttachBrowserAsync(_catalogFolderDialog);
                }
            } catch (Exception exception) {
                ErrorHandling(exception, ResourceStrings.ResolveString(548659015));
            }
        }

        private async void ResultsList_OnItemSelected(object sender, ObjectEventArgs<Guid> e) {
            try {
                // On success the fetched item becomes Tag and the dialog closes with true;
                // otherwise an error is shown and the dialog stays open.
                CatalogItem? remote = await CatalogOperations.GetItemWithCallbacksAsync(e.Object, null, null, null, null);

                if (remote != null!) {
                    Tag = remote;
                    DialogResult = true;
                } else {
                    MessageDialogs.ShowError(ResourceStrings.ResolveString(548666458), this);
                }
            } catch (Exception exception) {
                ErrorHandling(exception, ResourceStrings.ResolveString(548666458));
            }
        }

        private async void BtnTxtSearch_OnClick() {
            try {
                // A blank or whitespace term resets the dialog through SetupSearch instead of
                // searching.
                if (string.IsNullOrWhiteSpace(GetSearchTerm())) {
                    SetupSearch();
                } else {
                    _cts?.Cancel();
                    ShowBusy(string.Empty);
                    // A local copy is kept so that the check after the await tests this search's
                    // token even if _cts has since been replaced by a newer search.
                    CancellationTokenSource cts = _cts = new CancellationTokenSource();
                    List<CatalogSearchResult> searchResults = await CatalogOperations.SearchRecordsAsync(GetSearchTerm()!, null, this, cts);
                    // A cancel from a newer search or from Clear lands in the empty catch, so the
                    // results of a superseded search are dropped.
                    cts.Token.ThrowIfCancellationRequested();

                    List<CatalogSearchResult> filteredResults = new List<CatalogSearchResult>();

                    // The type filter runs only when types were given; results with no type are
                    // then dropped.
                    if (GetResultTypes().Count > 0) {
                        searchResults = searchResults.Where(FilterHasChosenResultTypes).ToList();
                    }

                    foreach (CatalogSearchResult result in searchResults) {
                        // Rewrites each result's hits to keep only Description matches, and lists
                        // a result only if at least one such hit remains. For example, a result
                        // matched in its description and in another field keeps one hit, while a
                        // result matched only elsewhere is left out.
                        result.SearchHits = result.SearchHits.Where(h => h.MatchedIn == CatalogSearchMatch.Description).ToList();

                        if (result.SearchHits.Count > 0) {
                            filteredResults.Add(result);
                        }
                    }

                    // Not reached when the search throws; on error and on cancel the overlay is
                    // hidden elsewhere.
                    HideBusy();
                    ResultsList.ShowResults(filteredResults);
                    _hasShownInfo = true;
                    SetVisibility();
                }
            } catch (OperationCanceledException) {
                // Obsolete or replaced (we will cancel the async search operation ourselves).
            } catch (Exception exception) {
                HideBusy();
                ErrorHandling(exception, ResourceStrings.ResolveString(548666734));
            }
        }

        /// <summary>
        /// Passed to the tree browser as its result filter; it is false for every type when the
        /// list is empty.
        /// </summary>
        private bool IsChosenResultType(CatalogResultType resultType) {
            return GetResultTypes().Count > 0 && GetResultTypes().Contains(resultType);
        }

        private bool FilterHasChosenResultTypes(CatalogSearchResult e) {
            return e.ResultType != null && _resultTypes.Contains(e.ResultType.Value);
        }

        private void SetupSearch() {
            _cts?.Cancel();
            HideBusy();
            SearchInput.Clear();
            _hasShownInfo = false;
            _hasFailed = false;
            SetVisibility();
        }

        private string? GetSearchTerm() {
            return SearchInput.Text;
        }

        private void SetSearchTerm(string searchValue) {
            SearchInput.Text = searchValue;
        }

        #endregion

        #region Public

        public void ShowBusy(string message) {
            // The overlay is shown after a delay of 50 and covers both the tree and the results
            // list.
            BusyIndicator.ShowAfterDelay(message, 50, new UIElement[] { CatalogTree, ResultsList }, null);
        }

        public void HideBusy() {
            BusyIndicator.Hide(false);
        }

        public void CancelBusy() {
            BusyIndicator.CancelPending();
        }

        /// <summary>
        /// Returns the chosen item, or null when the dialog closes without a true result or Tag is
        /// not a CatalogItem.
        /// </summary>
        public static CatalogItem? ShowPicker(string path, List<CatalogResultType> resultTypes, Window owner) {
            CatalogPickerDialog dialog = new CatalogPickerDialog();
            dialog.SetSelectedPath(path);
            dialog.SetResultTypes(resultTypes);
            dialog.Owner = owner;

            if (dialog.ShowDialog() == true) {
                return dialog.Tag as CatalogItem;
            }

            return null;
        }

        /// <summary>
        /// Starts from either the computed result types or the broader list, and adds OdsSheet when
        /// includeOds is set, before showing the picker.
        /// </summary>
        public static CatalogItem? ShowPickerWithOptions(string path, bool bLookInDbOnly, bool includeOds, Window owner) {
            List<CatalogResultType> resultTypes = [];

            if (bLookInDbOnly) {
                resultTypes.AddRange(CatalogResultBase.ComputedResultTypes);
            } else {
                resultTypes.AddRange(CatalogResultBase.AllResultTypesExceptMertics);
            }

            if (includeOds) {
                resultTypes.Add(CatalogResultType.OdsSheet);
            }

            return ShowPicker(path, resultTypes, owner);
        }

        #endregion

        #endregion
    }
}
