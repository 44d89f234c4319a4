using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using static Morph.Global;

namespace CharInput
{
    /// <summary>
    ///     Interaction logic for ComputationItemControl.xaml
    /// </summary>
    internal sealed partial class ComputationItemControl
    {
        private ComputationItem computationItem;
        private static Func<string, bool> resultIdFilter;
        private readonly DispatcherTimer elapsedTimer;
        private ViewState viewState;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ComputationItemControl" /> class.
        /// </summary>
        /// <param name="d">The computation item.</param>
        public ComputationItemControl(ComputationItem d)
        {
            InitializeComponent();

            // The tick updates the elapsed text only while the view is running, so a tick that
            // fires after the state has changed does nothing.
            elapsedTimer = TimerFactory.jbz(500, false, (s, e) =>
            {
                if (GetViewState() == ViewState.Running)
                {
                    UpdateElapsed();
                }
            });
            Unloaded += (s, e) => elapsedTimer.Stop();
            Loaded += (s, e) =>
            {
                if (GetViewState() == ViewState.Running && !elapsedTimer.IsEnabled)
                {
                    elapsedTimer.Start();
                }
            };

            // The item has to be set before the header and view state are applied, because both
            // read it through GetComputationItem.
            SetComputationItem(d);
            UpdateHeader();
            ApplyViewState();
        }

        /// <summary>
        ///     Gets the computation item.
        /// </summary>
        /// <returns>The computation item.</returns>
        public ComputationItem GetComputationItem()
        {
            return computationItem;
        }

        /// <summary>
        ///     Sets the computation item.
        /// </summary>
        /// <param name="d">The computation item.</param>
        private void SetComputationItem(ComputationItem d)
        {
            computationItem = d;
        }

        /// <summary>
        ///     Gets the delegate that decides whether a dataset result ID is marked.
        /// </summary>
        /// <returns>The result ID filter.</returns>
        public static Func<string, bool> GetResultIdFilter()
        {
            return resultIdFilter;
        }

        /// <summary>
        ///     Sets the delegate that decides whether a dataset result ID is marked.
        /// </summary>
        /// <param name="d">The result ID filter.</param>
        public static void SetResultIdFilter(Func<string, bool> d)
        {
            resultIdFilter = d;
        }

        /// <summary>
        ///     Raises the <see cref="E:System.Windows.UIElement.MouseLeftButtonUp" /> routed event.
        /// </summary>
        /// <param name="d">The data for the event.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs d)
        {
            // While running, a click opens the result. When successful, a click selects the
            // dataset or follows the URL. In the error state, a click does nothing beyond the base
            // handler.
            if (GetViewState() == ViewState.Running)
            {
                OpenComputationResult();
            }
            else if (GetViewState() == ViewState.Success)
            {
                Select();
            }

            base.OnMouseLeftButtonUp(d);
        }

        /// <summary>
        ///     Raises the <see cref="E:System.Windows.UIElement.MouseEnter" /> routed event.
        /// </summary>
        /// <param name="d">The data for the event.</param>
        protected override void OnMouseEnter(MouseEventArgs d)
        {
            // On hover, the action row replaces the finish text, and the warning panel takes the
            // hover background so the two blend together.
            WpfUtil.SetVisibility(true, hoverGrid, hoverBorder);
            WpfUtil.SetVisibility(false, finishedText);
            warningPanel.Background = (Brush)FindResource(ResourceIds.joj(33435891));
            base.OnMouseEnter(d);
        }

        /// <summary>
        ///     Raises the <see cref="E:System.Windows.UIElement.MouseLeave" /> routed event.
        /// </summary>
        /// <param name="d">The data for the event.</param>
        protected override void OnMouseLeave(MouseEventArgs d)
        {
            // This restores the layout from before the hover; the warning panel goes back to
            // transparent no matter what state the card is in.
            WpfUtil.SetVisibility(false, hoverGrid, hoverBorder);
            WpfUtil.SetVisibility(true, finishedText);
            warningPanel.Background = Brushes.Transparent;
            base.OnMouseLeave(d);
        }

        /// <summary>
        ///     Updates the icon and the title.
        /// </summary>
        private void UpdateHeader()
        {
            iconImage.Source = IconLoader.nev(GetComputationItem().Icon);
            titleText.Text = GetComputationItem().DisplayName;
        }

        /// <summary>
        ///     Updates the view from the state of the computation.
        /// </summary>
        public void ApplyViewState()
        {
            // Each finished state stops the timer before changing the view state, so no tick can
            // run after the card has left the running view. The order of the type checks matters
            // only if one state type derives from another; the first match wins.
            if (GetComputationItem().State is FailedComputationState failedState)
            {
                {
                    //Error
                    elapsedTimer.Stop();
                    SetViewState(ViewState.Error);
                    statusText.Text = string.Format(ResourceIds.joj(33435922), failedState.Errors.Length);
                    finishedText.Text = GetFinishedText();
                }
            }
            else if (GetComputationItem().State is DatasetSuccessComputationState datasetState)
            {
                {
                    //Success
                    elapsedTimer.Stop();
                    SetViewState(ViewState.Success);
                    statusText.Text = string.Format(ResourceIds.joj(33435959), datasetState.RowCount);
                    finishedText.Text = GetFinishedText();
                }
            }
            else if (GetComputationItem().State is ScalarSuccessComputationState)
            {
                {
                    //Success
                    elapsedTimer.Stop();
                    // Scalar results show one of two fixed texts, chosen by the result type of the
                    // source catalog item; no row count is involved.
                    statusText.Text = GetCatalogEventSource().CatalogItemResultType == CatalogResultType.Html
                        ? ResourceIds.joj(33436015)
                        : ResourceIds.joj(33435995);
                    finishedText.Text = GetFinishedText();
                    SetViewState(ViewState.Success);
                }
            }
            else if (GetComputationItem().State is EmptySuccessComputationState)
            {
                {
                    //Success
                    elapsedTimer.Stop();
                    statusText.Text = ResourceIds.joj(33436043);
                    finishedText.Text = GetFinishedText();
                    SetViewState(ViewState.Success);
                }
            }
            else if (GetComputationItem().State is StartingComputationState || GetComputationItem().State is RunningComputationState)
            {
                SetViewState(ViewState.Running);
                if (!elapsedTimer.IsEnabled)
                {
                    elapsedTimer.Start();
                }
            }
        }

        /// <summary>
        ///     Refreshes the computation, if it is running.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnRefreshIfRunningClick(object d, RoutedEventArgs e)
        {
            RefreshIfRunning();
        }

        /// <summary>
        ///     Opens the computation result.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnOpenResultClick(object d, RoutedEventArgs e)
        {
            OpenComputationResult();
        }

        /// <summary>
        ///     Handles the click event of the open item in the context menu.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnOpenMenuItemClick(object d, RoutedEventArgs e)
        {
            OpenComputationResult();
        }

        /// <summary>
        ///     Opens the catalog item of this computation.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private async void OnOpenCatalogItemClick(object d, RoutedEventArgs e)
        {
            CatalogItem catalogItem = await CatalogService.ilt(GetCatalogEventSource().CatalogItemId, true, true, false, false, Window.GetWindow(this));

            if (catalogItem != null)
            {
                ComputationOpener.aasi(catalogItem,
                                       GetComputationItem(),
                                       false,
                                       string.Empty,
                                       null,
                                       null,
                                       Window.GetWindow(this));
            }
        }

        /// <summary>
        ///     Selects this computation item.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnSelectClick(object d, RoutedEventArgs e)
        {
            Select();
        }

        /// <summary>
        ///     Refreshes the computation.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnRefreshClick(object d, RoutedEventArgs e)
        {
            RefreshComputation();
        }

        /// <summary>
        ///     Handles the click event of the refresh item in the context menu.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnRefreshMenuItemClick(object d, RoutedEventArgs e)
        {
            RefreshComputation();
        }

        /// <summary>
        ///     Opens the computation result.
        /// </summary>
        /// <param name="d">The <see cref="object" /> instance containing the event data.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnViewResultClick(object d, RoutedEventArgs e)
        {
            OpenComputationResult();
        }

        /// <summary>
        ///     Opens the catalog item without the computation.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnOpenCatalogItemDefaultClick(object d, RoutedEventArgs e)
        {
            OpenCatalogItemDefault();
        }

        /// <summary>
        ///     Opens the details of the computation.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnShowDetailsClick(object d, RoutedEventArgs e)
        {
            OpenComputationDetails();
        }

        /// <summary>
        ///     Handles the MouseLeftButtonDown event of the warning icon.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnWarningIconMouseLeftButtonDown(object d, MouseButtonEventArgs e)
        {
            OpenComputationDetails();
        }

        /// <summary>
        ///     Handles the MouseEnter event.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OnHoverMouseEnter(object d, MouseEventArgs e)
        {
            UpdateHoverState(true);
        }

        /// <summary>
        ///     Handles the MouseLeave event.
        /// </summary>
        /// <param name="d">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OnHoverMouseLeave(object d, MouseEventArgs e)
        {
            UpdateHoverState(false);
        }

        /// <summary>
        ///     Opens the result of this computation.
        /// </summary>
        private async void OpenComputationResult()
        {
            Tuple<CatalogItem, ComputationItem> pair = await LoadItemPair();

            // If the catalog item cannot be loaded, the action is silently dropped.
            if (pair.Item1 != null)
            {
                ComputationOpener.aasi(pair.Item1,
                                       pair.Item2,
                                       false,
                                       string.Empty,
                                       null,
                                       null,
                                       Window.GetWindow(this));
            }
        }

        /// <summary>
        ///     Opens the details of this computation.
        /// </summary>
        private async void OpenComputationDetails()
        {
            Tuple<CatalogItem, ComputationItem> pair = await LoadItemPair();

            if (pair.Item1 != null)
            {
                ComputationOpener.aasj(pair.Item1,
                                       pair.Item2,
                                       Window.GetWindow(this));
            }
        }

        /// <summary>
        ///     Opens the catalog item without a computation.
        /// </summary>
        private async void OpenCatalogItemDefault()
        {
            CatalogItem catalogItem = await CatalogService.ilt(GetCatalogEventSource().CatalogItemId, true, true, false, false, Window.GetWindow(this));

            if (catalogItem != null)
            {
                ComputationOpener.aasi(catalogItem,
                                       null,
                                       false,
                                       string.Empty,
                                       null,
                                       null,
                                       Window.GetWindow(this));
            }
        }

        /// <summary>
        ///     Loads the catalog item and the computation.
        /// </summary>
        /// <returns>The catalog item and the computation.</returns>
        private async Task<Tuple<CatalogItem, ComputationItem>> LoadItemPair()
        {
            // Both lookups run one after the other, and each may show UI against the owning
            // window. Only a missing catalog item stops the open; the computation may still be
            // null.
            CatalogItem catalogItem = await CatalogService.ilt(GetCatalogEventSource().CatalogItemId, true, true, false, false, Window.GetWindow(this));
            ComputationItem computation = await CatalogService.imq(GetComputationItem().ComputationId, Window.GetWindow(this));

            return new Tuple<CatalogItem, ComputationItem>(catalogItem, computation);
        }

        /// <summary>
        ///     Updates the elapsed time.
        /// </summary>
        private void UpdateElapsed()
        {
            // DateTime.Now is local time, so this subtraction assumes StartTimestamp is local too;
            // a UTC start time would shift the displayed elapsed value by the machine's offset.
            TimeSpan timeSpan = DateTime.Now - GetComputationItem().StartTimestamp;
            elapsedText.Text = FormatElapsed(timeSpan.TotalSeconds);
        }

        /// <summary>
        ///     Updates the links based on the state and the result type.
        /// </summary>
        private void UpdateLinksVisibility()
        {
            //Computation
            WpfUtil.SetVisibility(viewState == ViewState.Running, loadingSpinner, loadingBar, elapsedText);

            //Catalog success
            WpfUtil.SetVisibility(viewState == ViewState.Success && CatalogResultBase.IsFile(GetCatalogEventSource().CatalogItemResultType), fileLinks);

            // URL results share the dataset links, and file and workflow results each have their
            // own. A result type that matches none of these shows no links on success.
            WpfUtil.SetVisibility(viewState == ViewState.Success
                                  && (CatalogResultBase.IsDataset(GetCatalogEventSource().CatalogItemResultType) || CatalogResultBase.IsUrl(GetCatalogEventSource().CatalogItemResultType)), datasetLinks);

            WpfUtil.SetVisibility(viewState == ViewState.Success && CatalogResultBase.IsWorkflow(GetCatalogEventSource().CatalogItemResultType), workflowLinks);

            //Error
            WpfUtil.SetVisibility(viewState == ViewState.Error, errorLinks, errorDetailsLinks);
        }

        /// <summary>
        ///     Updates the UI for the state.
        /// </summary>
        private void UpdateAppearance()
        {
            // Error gets its own palette. Running and success share one, and differ only in the
            // preview image, which is empty while running.
            if (viewState == ViewState.Error)
            {
                //Error
                headerBorder.Background = (Brush)FindResource(ResourceIds.joj(33436069));
                headerBorder.BorderBrush = (Brush)FindResource(ResourceIds.joj(33436104));
                hoverGrid.Background = (Brush)FindResource(ResourceIds.joj(33436069));
                hoverBorder.Background = (Brush)FindResource(ResourceIds.joj(33436069));
                previewImage.Source = ImageLoader.lhw(ResourceIds.joj(33447322));
            }
            else
            {
                //Running or Success
                headerBorder.Background = (Brush)FindResource(ResourceIds.joj(33464561));
                headerBorder.BorderBrush = (Brush)FindResource(ResourceIds.joj(33464521));
                hoverGrid.Background = (Brush)FindResource(ResourceIds.joj(33435891));
                hoverBorder.Background = (Brush)FindResource(ResourceIds.joj(33435891));
                if (viewState == ViewState.Success)
                {
                    previewImage.Source = ImageLoader.lhw(ResourceIds.joj(33436147));
                }
                else
                {
                    previewImage.Source = null;
                }
            }

            if (viewState == ViewState.Success && CatalogResultBase.IsDataset(GetCatalogEventSource().CatalogItemResultType))
            {
                // If no filter has been set, the badge stays hidden. The filter is static, so one
                // delegate is shared by every card.
                WpfUtil.SetVisibility(GetResultIdFilter()?.Invoke(GetDatasetResultId()) ?? false, recentBadge);
            }
            else
            {
                WpfUtil.SetVisibility(false, recentBadge);
            }

            //Computation
            WpfUtil.SetVisibility(viewState == ViewState.Running, actionPanel);
            // The action panel and preview image occupy the same grid cell, so exactly one of them
            // is visible for any given state.
            WpfUtil.SetVisibility(viewState != ViewState.Running, previewImage);
            if (viewState == ViewState.Running)
            {
                // The action panel is started only while running and stopped otherwise, matching
                // when it is visible.
                actionPanel.tic();
            }
            else
            {
                actionPanel.tid();
            }

            //Warnings
            WpfUtil.SetVisibility(GetComputationItem().TotalWarnings > 0, warningPanel);
            warningLink.LinkText = GetComputationItem().TotalWarnings.ToString();

            //Misc
            WpfUtil.SetVisibility(false, hoverButton);
        }

        /// <summary>
        ///     Updates the UI based on whether mouse is over.
        /// </summary>
        /// <param name="isMouseOver">The is mouse over.</param>
        private void UpdateHoverState(bool isMouseOver)
        {
            WpfUtil.SetVisibility(isMouseOver, hoverButton);
            // These overlays share one cell, so the action panel and the preview are hidden while
            // the hover button shows, and each reappears only in the state it belongs to.
            WpfUtil.SetVisibility(!isMouseOver && viewState == ViewState.Running, actionPanel);
            WpfUtil.SetVisibility(!isMouseOver && viewState != ViewState.Running, previewImage);
        }

        /// <summary>
        ///     Refreshes the computation, if it is running.
        /// </summary>
        private void RefreshIfRunning()
        {
            // This checks the local view state, which reflects the last ApplyViewState call and
            // not a fresh read of the item's state.
            if (IsRunning())
            {
                RefreshComputation();
            }
        }

        /// <summary>
        ///     Refreshes the computation.
        /// </summary>
        private async void RefreshComputation()
        {
            // The computation ID is passed on without checking the view state; RefreshIfRunning is
            // the guarded path.
            await CatalogService.imp(GetComputationItem().ComputationId, Window.GetWindow(this));
        }

        /// <summary>
        ///     Selects this computation item.
        /// </summary>
        private void Select()
        {
            if (CatalogResultBase.IsDataset(GetCatalogEventSource().CatalogItemResultType))
            {
                ExplorerAppControl.nyp(GetComputationItem(), string.Empty);
                // Selecting may change which result IDs the shared filter marks, so the appearance
                // is recomputed to refresh the badge.
                UpdateAppearance();
            }
            else if (CatalogResultBase.IsUrl(GetCatalogEventSource().CatalogItemResultType))
            {
                OpenUrl();
            }
        }

        /// <summary>
        ///     Goes to the web page that this points to.
        /// </summary>
        private async void OpenUrl()
        {
            await CatalogService.ily(GetComputationItem(), Window.GetWindow(this));
        }

        /// <summary>
        ///     Gets the catalog event source.
        /// </summary>
        /// <returns>The catalog event source.</returns>
        public CatalogEventSource GetCatalogEventSource()
        {
            // This is null when the event source is not a catalog event source; the callers here
            // dereference the result without checking.
            return GetComputationItem().EventSource as CatalogEventSource;
        }

        /// <summary>
        ///     Gets the result ID, if the state is success.
        /// </summary>
        /// <returns>The result ID.</returns>
        public string GetDatasetResultId()
        {
            if (GetComputationItem().State is DatasetSuccessComputationState datasetState)
            {
                return datasetState.ResultId;
            }

            // Callers get an empty string for every non-dataset state, never null, so the filter
            // delegate always receives a non-null argument.
            return string.Empty;
        }

        /// <summary>
        ///     Gets whether the computation is running.
        /// </summary>
        /// <returns>Whether the computation is running.</returns>
        private bool IsRunning()
        {
            return viewState == ViewState.Running;
        }

        /// <summary>
        ///     Gets the finish time text.
        /// </summary>
        /// <returns>The finish time text.</returns>
        private string GetFinishedText()
        {
            // States without a finish time, or with a null finish time, give an empty string, so
            // the finished label is simply blank.
            if (GetComputationItem().State is IComputationStateWithFinishTime finishState)
            {
                if (finishState.FinishTimestamp.HasValue)
                {
                    var v = finishState.FinishTimestamp.Value;
                    // Only the calendar date is compared, so a finish just before midnight counts
                    // as yesterday as soon as the local date changes, even if only minutes have
                    // passed.
                    if (v.Date == DateTime.Now.Date)
                    {
                        return ResourceIds.joj(33436135) + v.ToShortTimeString();
                    }

                    // Anything older than yesterday falls through to the format that includes the
                    // short date as well as the time.
                    if (v.Date == DateTime.Now.Date.AddDays(-1))
                    {
                        return ResourceIds.joj(33437207) + v.ToShortTimeString();
                    }

                    return ResourceIds.joj(33437187) + v.ToShortDateString() + ResourceIds.joj(33433089) + v.ToShortTimeString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        ///     Gets the view state.
        /// </summary>
        /// <returns>The view state.</returns>
        private ViewState GetViewState()
        {
            return viewState;
        }

        /// <summary>
        ///     Sets the view state.
        /// </summary>
        /// <param name="d">The view state.</param>
        private void SetViewState(ViewState d)
        {
            // The field has to be assigned before the two update methods run, because both of them
            // read viewState directly.
            viewState = d;
            UpdateAppearance();
            UpdateLinksVisibility();
        }

        /// <summary>
        ///     Formats the time spent.
        /// </summary>
        /// <param name="d">The time in seconds.</param>
        /// <returns>The string.</returns>
        public static string FormatElapsed(double d)
        {
            // The minute and second parts are computed before the range checks, so they are only
            // meaningful once d is at least 60. For 125.4 seconds, d0 is 2 and d1 is 5; for 179.6
            // seconds, d1 rounds to 60 rather than rolling over into a third minute.
            var d0 = Math.Floor(d / 60);
            var d1 = Math.Round(d % 60);
            // Anything under one second, including zero and negative values from a start time in
            // the future, returns the fixed short text rather than a formatted number.
            if (d < 1)
            {
                return ResourceIds.joj(33437241);
            }

            // Values from 1 up to but not including 60 show only rounded seconds, so 59.6 is
            // displayed as 60 seconds in this branch.
            if (d < 60)
            {
                return string.Format(ResourceIds.joj(33437231), Math.Round(d));
            }

            // A whole number of minutes, such as 120 seconds, gives d1 of 0 and uses the
            // minutes-only format; everything else at or above 60 seconds shows both minutes and
            // seconds.
            if (d1 == 0)
            {
                return string.Format(ResourceIds.joj(33437266), d0);
            }

            return string.Format(ResourceIds.joj(33437218), d0, d1);
        }
    }
}
