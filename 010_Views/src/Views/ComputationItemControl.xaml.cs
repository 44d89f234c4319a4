/*
 * Shows one computation as a card and keeps it in step with the computation's state. The
 * constructor stores the computation, sets the icon and title, then maps the state through
 * UpdateStatusDisplay onto one of three area states. Each area-state change goes through
 * SetComputationAreaState, which repaints colours, the expand corner and warnings in UpdateStatus
 * and then picks the visible links in UpdateVisibility. A timer refreshes the elapsed time while
 * running. Clicks branch on the event source: a catalog source loads the catalog item before
 * opening dialogs, and a project file source opens the parameters window with the project path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using static Morph.Global;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for ComputationItemControl.xaml
    /// </summary>
    internal sealed partial class ComputationItemControl : UserControl
    {
        /// <summary>
        /// Set once by the constructor. Every getter and handler reads the state and event source
        /// from here, so a null computation would make PrepareControls throw on its first
        /// GetCatalogSource call.
        /// </summary>
        private ComputationItem computationItem;
        /// <summary>
        /// The predicate is static, so every item control shares it. When it is null, the expand
        /// area stays hidden, because UpdateStatus treats a missing predicate as false.
        /// </summary>
        private static Func<string, bool> filterPredicate;
        /// <summary>
        /// Readonly, so the same timer instance is stopped and started again across every Unloaded
        /// and Loaded cycle of the control.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Starts as Running. If the computation's state matches no branch of UpdateStatusDisplay,
        /// SetComputationAreaState is never called, so this initial value stays and UpdateStatus
        /// and UpdateVisibility do not run from the constructor.
        /// </summary>
        private AreaState areaState = AreaState.Running;

        public ComputationItemControl(ComputationItem computation)
        {
            InitializeComponent();

            // The timer is created stopped and is started by UpdateStatusDisplay for Starting or
            // Running states, and again on Loaded while running; Unloaded stops it. It must exist
            // before SetComputation and UpdateStatusDisplay, which call Stop or Start on it.
            timer = ControlFactory.CreateTimer(500, false, timer_OnTick);
            // Stopping on Unloaded keeps ticks from updating a control that left the visual tree.
            // The Loaded handler below restarts the timer if the card is still running.
            Unloaded += (s, e) => timer.Stop();
            Loaded += (s, e) =>
            {
                // Restarts only when the card is running and the timer is not already enabled.
                if (GetComputationAreaState() == AreaState.Running && !timer.IsEnabled)
                {
                    timer.Start();
                }
            };
            // SetComputation must come first, because PrepareControls and UpdateStatusDisplay both
            // read the computation and its event source.
            SetComputation(computation);
            PrepareControls();
            UpdateStatusDisplay();
        }

        /// <summary>
        /// Gets the computation
        /// </summary>
        public ComputationItem GetComputation()
        {
            return computationItem;
        }

        private void SetComputation(ComputationItem computation)
        {
            computationItem = computation;
        }

        /// <summary>
        /// Gets the predicate that decides for a result id whether the expand area is shown
        /// </summary>
        public static Func<string, bool> GetFilterPredicate()
        {
            return filterPredicate;
        }

        /// <summary>
        /// Sets the predicate that decides for a result id whether the expand area is shown
        /// </summary>
        public static void SetFilterPredicate(Func<string, bool> value)
        {
            filterPredicate = value;
        }

        /// <summary>
        /// A click anywhere on the card acts by area state: Running opens the computation dialog or
        /// parameters window, Success opens the result, and Failed only reaches the base handling.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (GetComputationAreaState() == AreaState.Running)
            {
                OpenComputationResult();
            }
            else if (GetComputationAreaState() == AreaState.Success)
            {
                OpenResult();
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Hover shows the details grid and footer and hides the finish time. OnMouseLeave undoes
        /// exactly these three changes.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            WpfUtil.SetVisibility(visible: true, elements: new UIElement[] { detailsGrid, footerBorder });
            WpfUtil.SetVisibility(visible: false, elements: new UIElement[] { finishTimeText });
            // Uses the same brush that UpdateStatus gives the details grid for states other than
            // Failed.
            warningsPanel.Background = (Brush)base.FindResource("menuScrollHover");
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            WpfUtil.SetVisibility(visible: false, elements: new UIElement[] { detailsGrid, footerBorder });
            WpfUtil.SetVisibility(visible: true, elements: new UIElement[] { finishTimeText });
            warningsPanel.Background = Brushes.Transparent;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// A catalog source takes its icon from the icon library and a project file source uses a
        /// fixed program image. Any other source leaves the image unset, while the title is set in
        /// every case.
        /// </summary>
        private void PrepareControls()
        {
            if (GetCatalogSource() != null)
            {
                iconImage.Source = IconLibrary.FindImage(GetComputation().Icon);
            }
            else if (GetProjectFileSource() != null)
            {
                iconImage.Source = ResourceLoader.GetImage("Program_32x32");
            }

            titleText.Text = GetComputation().DisplayName;
        }

        /// <summary>
        /// Updates the status texts and the state of the control from the computation state
        /// </summary>
        public void UpdateStatusDisplay()
        {
            // The state types are tested in a fixed order and only the first match applies.
            // Finished states stop the timer, fill the texts and move to Failed or Success, while
            // Starting and Running start the timer.
            if (GetComputation().State is FailedComputationState failed)
            {
                timer.Stop();
                SetComputationAreaState(AreaState.Failed);
                // Joins the ERROR_2 text, the number of errors and the SENTENCE_LETTER text. For
                // example, three errors put "3" between the two resource strings.
                statusText.Text = Resx.ERROR_2 + failed.Errors.Length + Resx.SENTENCE_LETTER;
                finishTimeText.Text = GetExecutionEndTime();
            }
            else if (GetComputation().State is DatasetSuccessComputationState dataset)
            {
                timer.Stop();
                SetComputationAreaState(AreaState.Success);
                // The row count is formatted with ROW_COUNT_FORMAT and placed between the
                // DATASET_3 and ROW_3 texts.
                statusText.Text = Resx.DATASET_3 + dataset.RowCount.ToString(Resx.ROW_COUNT_FORMAT) + Resx.ROW_3;
                finishTimeText.Text = GetExecutionEndTime();
            }
            else if (GetComputation().State is ScalarSuccessComputationState)
            {
                timer.Stop();
                // The status text is chosen by the catalog result type. Without a catalog source,
                // statusText keeps whatever it held before.
                if (GetCatalogSource() != null)
                {
                    statusText.Text = GetCatalogSource().CatalogItemResultType == CatalogResultType.Dataset
                        ? Resx.DATASET_4
                        : Resx.FILE_6;
                }

                finishTimeText.Text = GetExecutionEndTime();
                // The texts are set before the state change here, unlike in the Failed and Dataset
                // branches. Either order gives the same result, because neither UpdateStatus nor
                // UpdateVisibility touches statusText or finishTimeText.
                SetComputationAreaState(AreaState.Success);
            }
            else if (GetComputation().State is EmptySuccessComputationState)
            {
                timer.Stop();
                statusText.Text = Resx.NO_RESULT_7;
                finishTimeText.Text = GetExecutionEndTime();
                SetComputationAreaState(AreaState.Success);
            }
            else if (GetComputation().State is LocalSuccessComputationState local)
            {
                timer.Stop();
                // When Dataset is null, the null-conditional yields null and string concatenation
                // treats it as empty. The text then has no number between DATASET_3 and ROW_3.
                statusText.Text = Resx.DATASET_3 + local.Dataset?.Length.ToString(Resx.ROW_COUNT_FORMAT) + Resx.ROW_3;
                finishTimeText.Text = GetExecutionEndTime();
                SetComputationAreaState(AreaState.Success);
            }
            else if (GetComputation().State is StartingComputationState || GetComputation().State is RunningComputationState)
            {
                SetComputationAreaState(AreaState.Running);
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Ticks only refresh the elapsed text while the area state is Running.
        /// </summary>
        private void timer_OnTick(object sender, EventArgs e)
        {
            if (GetComputationAreaState() == AreaState.Running)
            {
                CalculateTimeSpan();
            }
        }

        /// <summary>
        /// The indicator cancels only while running, through CancelIfRunning. The spinner next to
        /// it opens the computation instead.
        /// </summary>
        private void RunningIndicator_Click(object sender, RoutedEventArgs e)
        {
            CancelIfRunning();
        }

        private void RunningSpinner_Click(object sender, RoutedEventArgs e)
        {
            OpenComputationResult();
        }

        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenComputationResult();
        }

        private void RerunMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CancelComputation();
        }

        /// <summary>
        /// Loads the catalog item with the same flag arguments as the other catalog loads. It
        /// passes the computation as held, not the refreshed one that LoadComputationPair fetches.
        /// A null item opens nothing.
        /// </summary>
        private async void FileLink_Click(object sender, RoutedEventArgs e)
        {
            if (GetCatalogSource() != null)
            {
                CatalogItem catalog = await CatalogOperations.GetItemAsync(
                    GetCatalogSource().CatalogItemId,
                    true,
                    true,
                    false,
                    false,
                    Window.GetWindow(this));
                if (catalog != null)
                {
                    ComputationDialog.OpenComputationDialog(catalog, GetComputation(), false, string.Empty, null, null, Window.GetWindow(this));
                }
            }
        }

        private void DatasetLink_Click(object sender, RoutedEventArgs e)
        {
            OpenResult();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CancelComputation();
        }

        private void FailedIcon_Click(object sender, RoutedEventArgs e)
        {
            OpenComputationResult();
        }

        private void FailedLabel_Click(object sender, RoutedEventArgs e)
        {
            OpenCatalogItemOrProject();
        }

        private void ProjectLink_Click(object sender, RoutedEventArgs e)
        {
            OpenComputationParameters();
        }

        /// <summary>
        /// Marking the event handled keeps the bubbling event from also reaching the card's
        /// OnMouseLeftButtonUp, which would open the result or dialog a second time.
        /// </summary>
        private void WarningIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            OpenComputationParameters();
        }

        /// <summary>
        /// Entering the expand image swaps in the close button. The swap is reversed by
        /// CloseButton_MouseLeave, not by leaving the image.
        /// </summary>
        private void ExpandImage_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateImgOverlay(isEntering: true);
        }

        private void CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateImgOverlay(isEntering: true);
        }

        private void CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateImgOverlay(isEntering: false);
        }

        /// <summary>
        /// Opens the computation results.
        /// If the computation does not exists then nothing happens.
        /// </summary>
        private async void OpenComputationResult()
        {
            // A catalog source awaits both the item and a refreshed computation, then opens the
            // dialog only if the item is non-null. A project file source opens the edit dialog
            // with the project path and the held computation. Any other source does nothing.
            if (GetCatalogSource() != null)
            {
                Tuple<CatalogItem, ComputationItem> result = await LoadComputationPair();
                if (result.Item1 != null)
                {
                    ComputationDialog.OpenComputationDialog(result.Item1, result.Item2, false, string.Empty, null, null, Window.GetWindow(this));
                }
            }
            else if (GetProjectFileSource() != null)
            {
                ComputationParametersWindow.ShowEditDialog(
                    GetProjectFileSource().ProjectPath,
                    GetComputation(),
                    false,
                    string.Empty,
                    null,
                    null,
                    Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Same source split as OpenComputationResult, but it opens the edit dialog for catalog
        /// items and the parameters dialog for project files.
        /// </summary>
        private async void OpenComputationParameters()
        {
            if (GetCatalogSource() != null)
            {
                Tuple<CatalogItem, ComputationItem> result = await LoadComputationPair();
                if (result.Item1 != null)
                {
                    ComputationDialog.OpenEditDialog(result.Item1, result.Item2, Window.GetWindow(this));
                }
            }
            else if (GetProjectFileSource() != null)
            {
                ComputationParametersWindow.ShowParametersDialog(GetProjectFileSource().ProjectPath, GetComputation(), Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Opens the catalog item or the project without a computation
        /// </summary>
        private async void OpenCatalogItemOrProject()
        {
            // Same dialogs as OpenComputationResult, but it passes null instead of a computation.
            // The catalog path loads only the item and no refreshed computation.
            if (GetCatalogSource() != null)
            {
                CatalogItem catalog = await CatalogOperations.GetItemAsync(
                    GetCatalogSource().CatalogItemId,
                    true,
                    true,
                    false,
                    false,
                    Window.GetWindow(this));
                if (catalog != null)
                {
                    ComputationDialog.OpenComputationDialog(catalog, null, false, string.Empty, null, null, Window.GetWindow(this));
                }
            }
            else if (GetProjectFileSource() != null)
            {
                ComputationParametersWindow.ShowEditDialog(
                    GetProjectFileSource().ProjectPath,
                    null,
                    false,
                    string.Empty,
                    null,
                    null,
                    Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Loads the catalog item first and then the computation refreshed by its id, one after the
        /// other. Without a catalog source it returns a pair of nulls, which the callers' Item1
        /// check turns into opening nothing.
        /// </summary>
        private async Task<Tuple<CatalogItem, ComputationItem>> LoadComputationPair()
        {
            if (GetCatalogSource() != null)
            {
                CatalogItem ci = await CatalogOperations.GetItemAsync(
                    GetCatalogSource().CatalogItemId,
                    true,
                    true,
                    false,
                    false,
                    Window.GetWindow(this));
                ComputationItem computation = await ComputationFormatter.UpdateComputationAsync(
                    GetComputation().ComputationId,
                    Window.GetWindow(this));
                return new Tuple<CatalogItem, ComputationItem>(ci, computation);
            }

            return new Tuple<CatalogItem, ComputationItem>(null, null);
        }

        private void CalculateTimeSpan()
        {
            // Elapsed time runs from StartTimestamp to the local current time. For example, a
            // start 95 seconds ago passes 95 to FormatDuration on that tick.
            TimeSpan ts = DateTime.Now - GetComputation().StartTimestamp;
            elapsedText.Text = ComputationFormatter.FormatDuration(ts.TotalSeconds);
        }

        /// <summary>
        /// Updates the visibility of the corresponding links
        /// </summary>
        private void UpdateVisibility()
        {
            // Running shows the running controls and Failed shows the failed icon and label. Each
            // group is hidden in the other states.
            WpfUtil.SetVisibility(
                areaState == AreaState.Running,
                new UIElement[] { runningIndicator, runningSpinner, elapsedText });
            WpfUtil.SetVisibility(
                areaState == AreaState.Failed,
                new UIElement[] { failedIcon, failedLabel });
            if (areaState == AreaState.Success)
            {
                // For catalog sources, the result type picks the links. The dataset link serves
                // both dataset and URL results, and the project link is always shown.
                if (GetCatalogSource() != null)
                {
                    WpfUtil.SetVisibility(
                        CatalogResultBase.IsFile(GetCatalogSource().CatalogItemResultType),
                        new UIElement[] { fileLink });

                    WpfUtil.SetVisibility(
                        CatalogResultBase.IsDataset(GetCatalogSource().CatalogItemResultType)
                        || CatalogResultBase.IsUrl(GetCatalogSource().CatalogItemResultType), new UIElement[] { datasetLink });
                    WpfUtil.SetVisibility(
                        true,
                        new UIElement[] { projectLink });
                    // The return skips the project-file branch below.
                    return;
                }

                // For project files, the dataset and project links are always shown and the file
                // link is hidden. A success with neither source leaves the links as they were.
                if (GetProjectFileSource() != null)
                {
                    WpfUtil.SetVisibility(
                        true,
                        new UIElement[] { datasetLink, projectLink });
                    WpfUtil.SetVisibility(
                        false,
                        new UIElement[] { fileLink });
                }
            }
            else
            {
                // Any non-success state hides all three result links.
                WpfUtil.SetVisibility(
                    false,
                    new UIElement[] { fileLink, datasetLink, projectLink });
            }
        }

        /// <summary>
        /// Failed uses the feedback brushes and a failed expand image. Other states use the normal
        /// brushes, with a success image for Success and no image for Running.
        /// </summary>
        private void UpdateStatus()
        {
            // Update the computation panel
            if (areaState == AreaState.Failed)
            {
                headerBorder.Background = (Brush)FindResource("feedbackBG");
                headerBorder.BorderBrush = (Brush)FindResource("x_9rKwblTFWD2HdL5vX");
                detailsGrid.Background = (Brush)FindResource("feedbackBG");
                footerBorder.Background = (Brush)FindResource("feedbackBG");
                expandImage.Source = ResourceLoader.GetImage("cjudHCCrtHys6_QnBXmOB9IiAls6Q");
            }
            else
            {
                headerBorder.Background = (Brush)FindResource("emptyFigurePlaceHolderBG");
                headerBorder.BorderBrush = (Brush)FindResource("bLAuvWu5mWx3NF49zO2SucQoGZU3Q");
                detailsGrid.Background = (Brush)FindResource("menuScrollHover");
                footerBorder.Background = (Brush)FindResource("menuScrollHover");
                if (areaState == AreaState.Success)
                {
                    expandImage.Source = ResourceLoader.GetImage("kDSovMLCrUaW5hprZiELQ8w");
                }
                else
                {
                    expandImage.Source = null;
                }
            }

            // The expand corner shows only if the result can be opened and the shared predicate
            // accepts the result id. For example, a project-file local success passes an empty id,
            // because GetResultId returns an id only for dataset success states.
            if (CanOpenComputation())
            {
                WpfUtil.SetVisibility(
                    GetFilterPredicate()?.Invoke(GetResultId()) ?? false,
                    new UIElement[] { expandBorder });
            }
            else
            {
                WpfUtil.SetVisibility(
                    false,
                    new UIElement[] { expandBorder });
            }

            // The indicator and the expand image are never visible together. Which one shows
            // follows the Running split.
            WpfUtil.SetVisibility(
                areaState == AreaState.Running,
                new UIElement[] { indicator });
            WpfUtil.SetVisibility(
                areaState != AreaState.Running,
                new UIElement[] { expandImage });
            // The indicator's animation is tied to the same Running check as its visibility.
            if (areaState == AreaState.Running)
            {
                indicator.StartAnimation();
            }
            else
            {
                indicator.StopAnimation();
            }

            // Update the warnings ui
            WpfUtil.SetVisibility(
                GetComputation().TotalWarnings > 0,
                new UIElement[] { warningsPanel });
            // The warning count text is set even when the panel is hidden at zero warnings.
            warningLink.LinkText = GetComputation().TotalWarnings.ToString();

            // Every repaint hides the close button, and only UpdateImgOverlay shows it again.
            WpfUtil.SetVisibility(
                false,
                new UIElement[] { closeButton });
        }

        private void UpdateImgOverlay(bool isEntering)
        {
            // While the pointer is over the corner, the close button covers both the indicator and
            // the image. On leave, the same running/not-running split as in UpdateStatus comes
            // back.
            WpfUtil.SetVisibility(
                isEntering,
                new UIElement[] { closeButton });
            WpfUtil.SetVisibility(
                !isEntering && areaState == AreaState.Running,
                new UIElement[] { indicator });
            WpfUtil.SetVisibility(
                !isEntering && areaState != AreaState.Running,
                new UIElement[] { expandImage });
        }

        /// <summary>
        /// Cancels the computation when it is running
        /// </summary>
        private void CancelIfRunning()
        {
            // Cancelling is allowed only when IsBGVisible reports the Running area state.
            if (IsBGVisible())
            {
                CancelComputation();
            }
        }

        /// <summary>
        /// Sends the cancel by computation id. The display is not changed here and only changes
        /// when UpdateStatusDisplay runs again with a new state.
        /// </summary>
        private async void CancelComputation()
        {
            await ComputationFormatter.CancelComputationAsync(GetComputation().ComputationId, Window.GetWindow(this));
        }

        /// <summary>
        /// Opens the result of the computation
        /// </summary>
        private void OpenResult()
        {
            // For catalog sources, dataset results open in the explorer and URL results open as a
            // computed URL. Other result types, such as files, open nothing. Project file results
            // always open as datasets.
            if (GetCatalogSource() != null)
            {
                if (CatalogResultBase.IsDataset(GetCatalogSource().CatalogItemResultType))
                {
                    OpenDatasetResult();
                    return;
                }

                if (CatalogResultBase.IsUrl(GetCatalogSource().CatalogItemResultType))
                {
                    OpenUrlResult();
                }
            }
            else if (GetProjectFileSource() != null)
            {
                OpenDatasetResult();
            }
        }

        private async void OpenUrlResult()
        {
            await CatalogOperations.OpenComputedUrlAsync(GetComputation(), Window.GetWindow(this));
        }

        private void OpenDatasetResult()
        {
            // Passes an empty string as the second argument, then reruns UpdateStatus so the
            // expand corner is checked again against the shared predicate.
            ExplorerAppControl.OpenComputation(GetComputation(), string.Empty);
            UpdateStatus();
        }

        /// <summary>
        /// True only in Success, and then for catalog dataset results or project file sources. URL
        /// results count here for the dataset link but not for this check.
        /// </summary>
        private bool CanOpenComputation()
        {
            if (areaState == AreaState.Success)
            {
                if (GetCatalogSource() != null)
                {
                    return CatalogResultBase.IsDataset(GetCatalogSource().CatalogItemResultType);
                }

                if (GetProjectFileSource() != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the data id to visualize
        /// </summary>
        public string GetResultId()
        {
            // Only DatasetSuccessComputationState carries a result id. Every other state,
            // including local success, yields an empty string.
            if (GetComputation().State is DatasetSuccessComputationState dataset)
            {
                return dataset.ResultId;
            }

            return String.Empty;
        }

        /// <summary>
        /// Gets the catalog source of the computation
        /// </summary>
        public CatalogEventSource GetCatalogSource()
        {
            // The as cast returns null when the event source is of another type. Both source
            // getters read EventSource again on every call.
            return GetComputation().EventSource as CatalogEventSource;
        }

        /// <summary>
        /// Gets the project file item
        /// </summary>
        public ProjectFileEventSource GetProjectFileSource()
        {
            return GetComputation().EventSource as ProjectFileEventSource;
        }

        private bool IsBGVisible()
        {
            return areaState == AreaState.Running;
        }

        private string GetExecutionEndTime()
        {
            // Finish times are compared by local calendar date. The same day gives the today text
            // with the short time, and the day before gives the yesterday text. Older dates, for
            // example two days back, give EXECUTION_TIME_1 followed by the "MMM dd, yyyy" date and
            // the short time, all in the current culture.
            if (GetComputation().State is IComputationStateWithFinishTime finish && finish.FinishTimestamp != null)
            {
                DateTime finishTime = (DateTime)finish.FinishTimestamp;
                if (finishTime.Date == DateTime.Now.Date)
                {
                    return Resx.TODAY_TIME_VISUALIZING + $" {finishTime:t}";
                }

                if (finishTime.Date == DateTime.Now.Date.AddDays(-1))
                {
                    return Resx.YESTERDAY_TIME_VISUALIZING + $" {finishTime:t}";
                }

                return Resx.EXECUTION_TIME_1 + $" {finishTime:MMM dd, yyyy}" + $" {finishTime:t}";
            }

            // States without a finish time, or with a null timestamp, leave the finish text empty.
            return string.Empty;
        }

        /// <summary>
        /// Gets the state of this control
        /// </summary>
        private AreaState GetComputationAreaState()
        {
            return areaState;
        }

        /// <summary>
        /// Sets the state of this control
        /// </summary>
        private void SetComputationAreaState(AreaState toState)
        {
            // Every state change repaints, even when the state is unchanged. UpdateStatus runs
            // before UpdateVisibility, and both read the new areaState.
            areaState = toState;
            // Order matters because UpdateVisibility's link choice depends on the same areaState
            // that UpdateStatus has just painted for.
            UpdateStatus();
            UpdateVisibility();
        }

        /// <summary>
        /// Has exactly three display states: Starting and Running computations map to Running,
        /// every success kind maps to Success, and a failed computation maps to Failed.
        /// </summary>
        private enum AreaState
        {
            Running,
            Success,
            Failed
        }
    }
}
