/*
 * Edits a SharePoint list import transformation by loading its stored settings into child controls
 * and fetching live data through a SharePointListImportDriver. ShowPropertiesOverride fills the
 * controls with their change handlers detached, then ConnectAndShowData builds the driver and
 * loads the list titles. After that it loads view titles or column titles, depending on which mode
 * radio button is checked. The previous connector definition, the previous list title and two
 * validity flags let later events skip fetches whose inputs have not changed. Each fetch has its
 * own CancellationTokenSource, so starting one load or disposing the control can cancel the loads
 * still in flight.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SharePoint;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class ImportSharePointListTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// Set by Connect. ShowLists, ShowViews and ShowColumns skip the remote call while _driver
        /// is null and fall back to empty or stored values.
        /// </summary>
        SharePointDataConnector _dataConnector = null;
        SharePointListImportDriver _driver = null;
        /// <summary>
        /// IsListChanged compares against these two cached values. The definition is stored after a
        /// full reload and reset to null when connecting throws, so the next ConnectAndShowData
        /// reloads everything.
        /// </summary>
        DataConnectorDefinition _prevDataConnectorDefinition = null;
        TypifiedText _prevListTitle = null;
        /// <summary>
        /// Cleared when the connector or list title changes and set after a load in
        /// ShowViewsOrColumns. Switching back to a mode whose data is still valid therefore does
        /// not fetch again.
        /// </summary>
        bool _areViewsValid = false;
        bool _areColumnsValid = false;
        /// <summary>
        /// One source per operation, so lists, views and columns can be cancelled separately.
        /// _ctsProgress only controls the delayed progress indicator.
        /// </summary>
        CancellationTokenSource _ctsLists = null;
        CancellationTokenSource _ctsViews = null;
        CancellationTokenSource _ctsColumns = null;
        CancellationTokenSource _ctsProgress = null;

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public ImportSharePointListTransformationControl()
            : base()
        {
            InitializeComponent();
            ctlListTitle.SelectLiteralLabel();
            ctlViewTitle.SelectLiteralLabel();
        }

        /// <summary>
        /// Gets the casted Transformation.
        /// </summary>
        public ImportSharePointListTransformation CastedTransformation
        {
            get { return (ImportSharePointListTransformation)GetAction(); }
        }

        #region Base class overrides

        /// <summary>
        /// Shows the Transformation's properties.
        /// </summary>
        public async override void ShowPropertiesOverride()
        {
            // Handlers are detached while the stored values are written below; otherwise setting
            // ListTitle or Mode would start view and column loads before the driver exists. They
            // are attached again once all values are in place.
            ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
            ctlListTitle.ValueChanged -= ctlListTitle_ValueOrTypeChanged;
            ctlListTitle.Modified -= ctlListTitle_ValueOrTypeChanged;
            rbDefaultView.Checked -= rbDefaultView_Checked;
            rbSelectedView.Checked -= rbSelectedView_Checked;
            rbSelectedColumns.Checked -= rbSelectedColumns_Checked;

            // set values
            ConnectorSelection.AutoSelectConnector<SharePointDataConnector>(CastedTransformation.DataConnectorDefinition, false);
            // A clone is passed, so the transformation's own definition is not handed to the
            // selector; Apply copies the edited definition back.
            ctlDataConnector.Initialize(nameof(CastedTransformation.DataConnectorDefinition),
                GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
            // The stored constant title is offered as the only choice, so it can be shown before
            // the remote list titles arrive or when fetching them fails.
            if (CastedTransformation.ListTitle.HasValue &&
                CastedTransformation.ListTitle.Type == TypifiedTextType.Constant)
            {
                ctlListTitle.SetChoices(new List<string>() { CastedTransformation.ListTitle.Value });
            }
            ListTitle = CastedTransformation.ListTitle.Clone();
            Mode = CastedTransformation.Mode;
            ViewTitle = CastedTransformation.ViewTitle.Clone();

            // register events
            ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
            ctlListTitle.ValueChanged += ctlListTitle_ValueOrTypeChanged;
            ctlListTitle.Modified += ctlListTitle_ValueOrTypeChanged;
            rbDefaultView.Checked += rbDefaultView_Checked;
            rbSelectedView.Checked += rbSelectedView_Checked;
            rbSelectedColumns.Checked += rbSelectedColumns_Checked;

            // get lists and views, get columns
            SetVisibilityOfMessages();
            // On the first show _prevDataConnectorDefinition is null, so IsListChanged is true and
            // lists, views or columns are all loaded.
            await ConnectAndShowData();
        }

        /// <summary>
        /// Gets the property changes in this control. The key is the property name.
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
            {
                propertyChanges.Add(nameof(CastedTransformation.DataConnectorDefinition),
                    CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
            }

            if (!ListTitle.Equals(CastedTransformation.ListTitle))
            {
                propertyChanges.Add(nameof(CastedTransformation.ListTitle),
                    CastedTransformation.ListTitle, ListTitle);
            }

            if (Mode != CastedTransformation.Mode)
            {
                propertyChanges.Add(nameof(CastedTransformation.Mode),
                    CastedTransformation.Mode, Mode);
            }

            if (!ViewTitle.Equals(CastedTransformation.ViewTitle))
            {
                propertyChanges.Add(nameof(CastedTransformation.ViewTitle),
                    CastedTransformation.ViewTitle, ViewTitle);
            }

            // Columns are reported only when the column editor holds pending edits and its items
            // differ from the stored titles as sets. For example, {A, B} against {B, A} adds no
            // change.
            if (ctlColumns.HasPendingChanges() &&
                !CollectionUtil.AreSetsEqual(CastedTransformation.ColumnTitles, ctlColumns.GetItems()))
            {
                propertyChanges.Add(nameof(CastedTransformation.ColumnTitles),
                    CastedTransformation.ColumnTitles, ColumnTitles);
            }
        }

        /// <summary>
        /// Applies the values in the controls to the Transformation.
        /// </summary>
        public override void Apply()
        {
            // ViewTitle is written only in SelectedView mode and ColumnTitles only in
            // SelectedColumns mode. In the other modes the transformation keeps its earlier value
            // for that property.
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedTransformation.ListTitle = ListTitle;
            CastedTransformation.Mode = Mode;

            if (Mode == ImportSharePointListMode.SelectedView)
            {
                CastedTransformation.ViewTitle = ViewTitle;
            }
            else if (Mode == ImportSharePointListMode.SelectedColumns)
            {
                CastedTransformation.ColumnTitles = ColumnTitles;
            }
        }

        /// <summary>
        /// Validates the property values in the control.
        /// </summary>
        public override bool Validate()
        {
            // Validation stops at the first failing control. The view title is checked only in
            // SelectedView mode and the column editor only in SelectedColumns mode.
            if (!ctlDataConnector.ValidateRequired(null))
            {
                return false;
            }

            if (!ctlListTitle.Validate(nameof(ListTitle), null))
            {
                return false;
            }

            if (Mode == ImportSharePointListMode.SelectedView)
            {
                if (!ctlViewTitle.Validate(nameof(ViewTitle), null))
                {
                    return false;
                }
            }
            else if (Mode == ImportSharePointListMode.SelectedColumns)
            {
                if (!ctlColumns.Validate())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Disposes the control.
        /// </summary>
        public override void Dispose()
        {
            // Pending list, view, column and progress operations are cancelled before the base
            // class disposes the control.
            CancelAsyncOperations();
            base.Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when the selected connector is a SharePointDataConnector and a driver
        /// with default options was built from it.
        /// </summary>
        bool Connect()
        {
            try
            {
                lblMessage.Text = string.Empty;
                _dataConnector = ctlDataConnector.GetDataConnector() as SharePointDataConnector;

                if (_dataConnector != null)
                {
                    _driver = new SharePointListImportDriver(_dataConnector, default(SharePointListImportDriverOptions));
                    return true;
                }

                return false;
            }
            catch (Exception exc)
            {
                // On failure the driver, connector and cached definition are cleared; the null
                // definition makes the next ConnectAndShowData try again.
                lblMessage.ShowError(exc, null, null);
                _driver = null;
                _dataConnector = null;
                _prevDataConnectorDefinition = null;
                return false;
            }
            finally
            {
                SetVisibilityOfMessages();
            }
        }

        async Task<bool> ShowLists()
        {
            // Keeps the current constant title selectable while the remote titles load.
            if (ListTitle.HasValue && ListTitle.Type == TypifiedTextType.Constant)
            {
                ctlListTitle.SetChoices(new List<string>() { ListTitle.Value });
            }

            lblMessage.Text = string.Empty;
            SetVisibilityOfMessages();

            string[] listTitles;

            try
            {
                btnRefreshLists.StartAnimation();
                // With no driver the choices are replaced by an empty array.
                listTitles = Array.Empty<string>();

                if (_driver != null)
                {
                    _ctsLists = new CancellationTokenSource();
                    listTitles = await TaskUtil.AddCancellationAndRun(() =>
                        _driver.GetListTitlesAsync(_ctsLists.Token), _ctsLists.Token);
                }

                ctlListTitle.SetChoices(listTitles);

                // A title is filled in only when the current one is an empty constant. For
                // example, with lists ["Tasks", "Issues"] and no title, ListTitle becomes "Tasks";
                // a parameter-typed title is never replaced.
                if (!CollectionUtil.IsListNullOrEmpty(listTitles) &&
                    !ListTitle.HasValue && ListTitle.Type == TypifiedTextType.Constant)
                {
                    ListTitle = new TypifiedText(listTitles[0]);
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                // A cancelled load returns false without showing a message, because a newer
                // operation has taken over.
                return false;
            }
            catch (Exception exc)
            {
                lblMessage.Text = Res.Get(StringID.ErrorCannotGetTranslation) + exc.Message;
                return false;
            }
            finally
            {
                btnRefreshLists.StopAnimation();
                SetVisibilityOfMessages();
            }
        }

        async Task ShowViews()
        {
            if (ViewTitle.HasValue && ViewTitle.Type == TypifiedTextType.Constant)
            {
                ctlViewTitle.SetChoices(new List<string>() { ViewTitle.Value });
            }

            lblViewMessage.Text = string.Empty;
            SetVisibilityOfMessages();

            string[] viewTitles;

            try
            {
                // The title is evaluated against the project's parameters inside the try, so an
                // evaluation error is shown in the view message.
                string listTitle = ListTitle.GetTextValue(GetProject().Parameters);
                btnRefreshViews.StartAnimation();
                viewTitles = Array.Empty<string>();

                if (_driver != null)
                {
                    _driver.ListTitle = listTitle;
                    _ctsViews = new CancellationTokenSource();
                    viewTitles = await TaskUtil.AddCancellationAndRun(() =>
                        _driver.GetViewTitlesAsync(_ctsViews.Token), _ctsViews.Token);
                }

                ctlViewTitle.SetChoices(viewTitles);

                // As in ShowLists, the first view is chosen only when the view title is an empty
                // constant.
                if (!CollectionUtil.IsListNullOrEmpty(viewTitles) &&
                    !ViewTitle.HasValue && ViewTitle.Type == TypifiedTextType.Constant)
                {
                    ViewTitle = new TypifiedText(viewTitles[0]);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                lblViewMessage.Text = Res.Get(StringID.ErrorCannotGetTranslation) + exc.Message;
            }
            finally
            {
                btnRefreshViews.StopAnimation();
                SetVisibilityOfMessages();
            }
        }

        async Task ShowColumns()
        {
            lblColumnsMessage.Text = string.Empty;
            SetVisibilityOfMessages();

            // Without a connector definition or list title nothing can be fetched. The editor
            // switches to local mode with the stored column titles, and any pending progress
            // indicator is cancelled.
            if (DataConnectorDefinition.IsEmpty || !ListTitle.HasValue)
            {
                _ctsProgress?.Cancel();
                HideColumnsProgressIndicator();
                ctlColumns.SetLocalMode(true);
                ctlColumns.Load(null, CastedTransformation.ColumnTitles, false);
                return;
            }

            try
            {
                string listTitle = ListTitle.GetTextValue(GetProject().Parameters);
                string[] columnTitles = null;

                if (_driver != null)
                {
                    _driver.ListTitle = listTitle;
                    _ctsColumns = new CancellationTokenSource();
                    // The progress source is separate from the fetch source: the indicator waits
                    // 50 ms. If the fetch finishes sooner, the finally block cancels it and the
                    // indicator never appears.
                    _ctsProgress = new CancellationTokenSource();
                    ShowColumnsProgressIndicator(_ctsProgress.Token);
                    columnTitles = await TaskUtil.AddCancellationAndRun(() =>
                        _driver.GetColumnTitlesAsync(_ctsColumns.Token), _ctsColumns.Token);
                }

                // An empty result is treated like an unavailable list: a message is shown and the
                // stored titles are edited locally.
                if (CollectionUtil.IsListNullOrEmpty(columnTitles))
                {
                    lblColumnsMessage.Text = Res.Get(StringID.NoViews);
                    ctlColumns.SetLocalMode(true);
                    ctlColumns.Load(null, CastedTransformation.ColumnTitles, false);
                }
                else
                {
                    ctlColumns.SetLocalMode(false);
                    // The fetched titles become the available items, and the stored titles are
                    // passed in as the current selection.
                    ctlColumns.Load(columnTitles, CastedTransformation.ColumnTitles, false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                // The exception message gets a trailing period when it lacks one, and is placed
                // between the two resource texts.
                lblColumnsMessage.Text = Res.Get(StringID.ErrorCannotGetColumns) +
                    StringUtil.AppendIfNotEndsWith(exc.Message, ".", false) + Res.Get(StringID.SeeTheListColumnsInTheViewsTab);
                ctlColumns.SetLocalMode(true);
                ctlColumns.Load(null, CastedTransformation.ColumnTitles, false);
            }
            finally
            {
                _ctsProgress?.Cancel();
                HideColumnsProgressIndicator();
                SetVisibilityOfMessages();
            }
        }

        /// <summary>
        /// Shows the controls for the current mode and fetches only when needed. It also records
        /// the list title used, which IsListChanged compares against later.
        /// </summary>
        async Task ShowViewsOrColumns()
        {
            if (Mode == ImportSharePointListMode.SelectedView)
            {
                WpfUtil.SetVisibility(false, ctlProgress, ctlColumns);
                WpfUtil.SetVisibility(true, tbViewTitle, ctlViewTitle, btnRefreshViews);

                // Views are fetched again when no view title is set or the cached views are stale.
                if (!ViewTitle.HasValue || !_areViewsValid)
                {
                    CancelShowViewsOrColumns();
                    await ShowViews();
                    _areViewsValid = true;
                }
            }
            else if (Mode == ImportSharePointListMode.SelectedColumns)
            {
                WpfUtil.SetVisibility(false, tbViewTitle, ctlViewTitle, btnRefreshViews);

                // Columns are refetched when the editor has no pending edits or the cached columns
                // are stale. Otherwise the user's edits are kept and the editor is just shown
                // again.
                if (!ctlColumns.HasPendingChanges() || !_areColumnsValid)
                {
                    CancelShowViewsOrColumns();
                    await ShowColumns();
                    _areColumnsValid = true;
                }
                else
                {
                    WpfUtil.SetVisibility(true, ctlColumns);
                }
            }
            else
            {
                // In DefaultView mode no view or column data is needed, so pending loads are
                // cancelled and both sections are hidden.
                CancelShowViewsOrColumns();
                WpfUtil.SetVisibility(false, ctlProgress, ctlColumns);
                WpfUtil.SetVisibility(false, tbViewTitle, ctlViewTitle, btnRefreshViews);
            }

            _prevListTitle = ListTitle.Clone();
            SetVisibilityOfMessages();
        }

        async Task ConnectAndShowData()
        {
            // Runs only when the connector definition or list title differs from the cached ones.
            if (IsListChanged())
            {
                // Lists are loaded before views or columns because ShowLists may pick a default
                // ListTitle, which the view and column fetches then pass to the driver. Connect's
                // result is not checked: with no driver, each load falls back to empty data.
                Connect();
                CancelAsyncOperations();
                await ShowLists();
                await ShowViewsOrColumns();
                // The definition is cached only after both loads have finished.
                _prevDataConnectorDefinition = DataConnectorDefinition.Clone();
            }
        }

        bool IsListChanged()
        {
            // True when either cached value is missing or differs from the current selection.
            return _prevDataConnectorDefinition == null ||
                !_prevDataConnectorDefinition.Equals(DataConnectorDefinition) ||
                _prevListTitle == null ||
                !_prevListTitle.Equals(ListTitle);
        }

        void SetVisibilityOfMessages()
        {
            // Each label is visible only when it has text; the view and column labels also require
            // their own mode. The host is then told that the layout changed.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            WpfUtil.SetVisibility(Mode == ImportSharePointListMode.SelectedColumns &&
                !string.IsNullOrEmpty(lblColumnsMessage.Text), lblColumnsMessage);
            WpfUtil.SetVisibility(Mode == ImportSharePointListMode.SelectedView &&
                !string.IsNullOrEmpty(lblViewMessage.Text), lblViewMessage);
            GetContext().OnLayoutChanged();
        }

        async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            // A new connector makes both cached views and columns stale before reconnecting.
            _areViewsValid = false;
            _areColumnsValid = false;
            await ConnectAndShowData();
        }

        void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            lblMessage.Text = Res.Get(StringID.CannotGetDataConnectorsError) + e.GetException()?.Message;
            SetVisibilityOfMessages();
        }

        void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            GetContext().OnLayoutChanged();
        }

        async void btnRefreshLists_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes only the list titles and does not touch the cached connector or list
            // title.
            await ShowLists();
        }

        async void ctlListTitle_ValueOrTypeChanged(object sender, EventArgs e)
        {
            // A new list title makes views and columns stale, but the list titles themselves are
            // not fetched again.
            _areViewsValid = false;
            _areColumnsValid = false;
            await ShowViewsOrColumns();
        }

        async void rbDefaultView_Checked(object sender, RoutedEventArgs e)
        {
            // Checked fires only for the newly checked button; each mode handler defers to
            // ShowViewsOrColumns, which uses the validity flags.
            await ShowViewsOrColumns();
        }

        async void rbSelectedView_Checked(object sender, RoutedEventArgs e)
        {
            await ShowViewsOrColumns();
        }

        async void btnRefreshViews_Click(object sender, RoutedEventArgs e)
        {
            // Fetches view titles directly, bypassing the validity flags, so the user can force a
            // reload.
            await ShowViews();
        }

        async void rbSelectedColumns_Checked(object sender, RoutedEventArgs e)
        {
            await ShowViewsOrColumns();
        }

        /// <summary>
        /// Gets the data connector definition.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return ctlDataConnector.DataConnectorDefinition; }
        }

        TypifiedText ListTitle
        {
            get { return ctlListTitle.TypifiedText; }
            set { ctlListTitle.TypifiedText = value; }
        }

        ImportSharePointListMode Mode
        {
            // Returns SelectedColumns whenever neither of the first two buttons is checked.
            get
            {
                if (rbDefaultView.IsChecked.Value)
                {
                    return ImportSharePointListMode.DefaultView;
                }
                else if (rbSelectedView.IsChecked.Value)
                {
                    return ImportSharePointListMode.SelectedView;
                }
                else
                {
                    return ImportSharePointListMode.SelectedColumns;
                }
            }
            // Any value other than DefaultView or SelectedView checks the columns button.
            set
            {
                if (value == ImportSharePointListMode.DefaultView)
                {
                    rbDefaultView.IsChecked = true;
                }
                else if (value == ImportSharePointListMode.SelectedView)
                {
                    rbSelectedView.IsChecked = true;
                }
                else
                {
                    rbSelectedColumns.IsChecked = true;
                }
            }
        }

        TypifiedText ViewTitle
        {
            get { return ctlViewTitle.TypifiedText; }
            set { ctlViewTitle.TypifiedText = value; }
        }

        StringCollection ColumnTitles
        {
            // Builds a new collection from the editor's current items on each read.
            get { return new StringCollection(ctlColumns.GetItems()); }
        }

        void CancelAsyncOperations()
        {
            // Cancels every pending load; used before a full reload and on dispose.
            CancelShowLists();
            CancelShowViewsOrColumns();
        }

        void CancelShowLists()
        {
            _ctsLists?.Cancel();
        }

        void CancelShowViewsOrColumns()
        {
            _ctsViews?.Cancel();
            _ctsColumns?.Cancel();
            // Cancelling the progress source too keeps a pending indicator from appearing after
            // its load has been abandoned.
            _ctsProgress?.Cancel();
        }

        /// <summary>
        /// async void, so every exception is caught here; cancelling during the 50 ms delay ends
        /// the method without changing visibility.
        /// </summary>
        async void ShowColumnsProgressIndicator(CancellationToken token)
        {
            try
            {
                await Task.Delay(50, token);

                // Rechecked after the delay in case cancellation arrived just as the delay
                // completed.
                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, ctlProgress);
                    WpfUtil.SetVisibility(false, ctlColumns, lblColumnsMessage);
                    GetContext().OnLayoutChanged();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the column editor, which the indicator hid.
        /// </summary>
        void HideColumnsProgressIndicator()
        {
            WpfUtil.SetVisibility(false, ctlProgress);
            WpfUtil.SetVisibility(true, ctlColumns);
        }

        #endregion
    }
}
