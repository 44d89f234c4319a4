/*
 * A WPF user control lets the user choose a Qlik Cloud app either from a list fetched through a
 * data connector or by naming a parameter. A two-option selector switches between these modes.
 * List mode shows the app list and refresh button, while parameter mode shows the parameter combo
 * box, and both sit in the same grid cell. Callers supply the definition through SetAppDefinition
 * and the connector through SetDataConnector. User edits are written straight into that shared
 * definition object and reported through SelectionChanged. App loads run asynchronously with a
 * cancellation source that a newer load or Dispose cancels.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.Qlik;
using Morph.DataDrivers.Qlik.CloudDTO;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;

namespace Morph.Commands
{
    internal class QlikCloudAppSelector : UserControl, IDisposable
    {

        #region Private Fields

        /// <summary>
        /// These localized texts also serve as keys: ctlType_SelectionChanged and SetAppDefinition
        /// map between the selector's option text and the definition type by comparing against
        /// them.
        /// </summary>
        private static string StrTypeList = Localize("App");
        private static string StrTypeParameter = Localize("Parameter");

        private readonly SelectionOptionControl _ctlType;
        private readonly QlikCloudAppList _cboValue;
        private readonly ParameterComboBox _cboParameter;
        private readonly IconImageButton _btnRefresh;

        private CancellationTokenSource? _cts = null;
        /// <summary>
        /// True when the app list must be fetched the next time list mode is shown;
        /// SetAppDefinition sets it, and it is cleared once a ShowApps started from
        /// LoadValueControl or SetDataConnector finishes, whatever the outcome.
        /// </summary>
        private bool _needShowApps = true;

        #endregion

        #region Constructor

        public QlikCloudAppSelector()
        {
            var grid = new Grid();

            WpfUtil.AddGridColumns(grid, new GridLength[]
            {
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto,
                GridLength.Auto,
            });

            _cboValue = new QlikCloudAppList()
            {
                Height = 24,
            };
            _cboValue.SelectedItemChanged += cboValue_SelectionChanged;
            // The app list and the parameter combo share cell (0,0); LoadValueControl toggles
            // their visibility so only one shows.
            WpfUtil.AddToGrid(_cboValue, grid, 0, 0);

            _cboParameter = new ParameterComboBox()
            {
                Height = 24,
                NewParameterName = Localize("&Parameter Name")
            };
            _cboParameter.Initialize();
            _cboParameter.SelectionChanged += cboParameter_SelectionChanged;
            WpfUtil.AddToGrid(_cboParameter, grid, 0, 0);

            _btnRefresh = new IconImageButton()
            {
                Focusable = false,
            };

            _btnRefresh.Click += btnRefresh_Click;
            WpfUtil.AddToGrid(_btnRefresh, grid, 1, 0);

            _ctlType = new SelectionOptionControl()
            {
                Width = 24,
                Height = 24,
                ToolTip = Localize("Select how to retrieve the app"),
                Margin = new Thickness(0),
                ItemsText = StrTypeList + "," + StrTypeParameter,
            };
            _ctlType.SelectionChanged += ctlType_SelectionChanged;
            WpfUtil.AddToGrid(_ctlType, grid, 2, 0);
            
            Content = grid;
            // Unloading disposes the control, which cancels any load still in flight.
            Unloaded += control_Unloaded;
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        #endregion

        #region Public Properties

        public QlikCloudAppDefinition? AppDefinition
        {
            get;
            private set;
        }

        public QlikCloudDataConnector? DataConnector
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // A cancelled load ends in ShowApps' OperationCanceledException branch, so neither the
            // list update nor ShowAppsSuccess follows.
            _cts?.Cancel();
        }

        #endregion

        #region Events Handlers

        private async void ctlType_SelectionChanged(object? sender, EventArgs e)
        {
            // Changes are ignored while no definition is set; an option text matching neither
            // constant leaves Type as it was but still reloads and raises the event.
            if (AppDefinition != null && _ctlType != null)
            {
                if (_ctlType.SelectedOptionText == StrTypeList)
                    AppDefinition.Type = QlikCloudAppDefinitionType.List;
                else if (_ctlType.SelectedOptionText == StrTypeParameter)
                    AppDefinition.Type = QlikCloudAppDefinitionType.Parameter;

                // Switching to list mode fetches apps only when _needShowApps is still set, so
                // toggling back and forth does not refetch.
                await LoadValueControl();
                OnSelectionChanged();
            }
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await ShowApps();
        }

        private void cboValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Requires AppDefinition to be set, because this handler is attached from construction
            // onward.
            AppDefinition.App = _cboValue.GetCurrentSelection();
            OnSelectionChanged();
        }

        private void cboParameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AppDefinition.ParameterName = _cboParameter.SelectedValue;
            OnSelectionChanged();
        }

        #endregion

        #region Public Events

        public event EventHandler? SelectionChanged;
        public event EventHandler? ShowAppsSuccess;
        public event ErrorOccurredHandler ShowAppsError;

        #endregion

        #region Private Methods

        private static string Localize(string str)
        {
            return Localizer.Localize(str);
        }

        private async Task LoadValueControl()
        {
            if (AppDefinition != null)
            {
                if (AppDefinition.Type == QlikCloudAppDefinitionType.List)
                {
                    WpfUtil.SetVisibility(
                        true,
                        _cboValue, _btnRefresh);

                    WpfUtil.SetVisibility(false, _cboParameter);

                    // The flag is cleared only after the awaited load returns, so a second switch
                    // during a load can start another fetch.
                    if (_needShowApps)
                    {
                        await ShowApps();
                        _needShowApps = false;
                    }
                }
                else if (AppDefinition.Type == QlikCloudAppDefinitionType.Parameter)
                {
                    WpfUtil.SetVisibility(true, _cboParameter);
                    WpfUtil.SetVisibility(false, _cboValue, _btnRefresh);
                }
            }
        }

        #endregion

        #region Public Methods

        public async Task SetAppDefinition(QlikCloudAppDefinition appDefinition)
        {
            // Resetting the flag makes the new definition's list load on first display in list
            // mode.
            _needShowApps = true;
            var orgAppDefinition = AppDefinition;
            AppDefinition = appDefinition;

            if (AppDefinition != null)
            {
                // Handlers are detached while the controls are set programmatically, so these
                // writes neither feed back into AppDefinition nor raise SelectionChanged.
                _ctlType.SelectionChanged -= ctlType_SelectionChanged;
                _ctlType.SelectedOptionText = AppDefinition.Type == QlikCloudAppDefinitionType.List ? StrTypeList : StrTypeParameter;
                _ctlType.SelectionChanged += ctlType_SelectionChanged;

                _cboValue.SelectedItemChanged -= cboValue_SelectionChanged;
                _cboParameter.SelectionChanged -= cboParameter_SelectionChanged;
                _cboParameter.Initialize(AppDefinition.ParameterName);
                _cboValue.SelectedItemChanged += cboValue_SelectionChanged;
                _cboParameter.SelectionChanged += cboParameter_SelectionChanged;
                await LoadValueControl();
            }
            else
            {
                // With no definition, the selector falls back to its first option (App) and every
                // value control is hidden.
                _ctlType.SelectedOptionIndex = 0;
                WpfUtil.SetVisibility(false, _cboValue, _btnRefresh, _cboParameter);
            }

            // Fires only when a previous definition existed and Equals reports it differs; the
            // first assignment from null raises nothing.
            if (orgAppDefinition != null && !orgAppDefinition.Equals(AppDefinition))
                OnSelectionChanged();
        }

        /// <summary>
        /// Being async void, callers cannot await the load; when no load is started, the flag
        /// defers fetching until list mode is shown.
        /// </summary>
        public async void SetDataConnector(QlikCloudDataConnector dataConnector, bool showApps)
        {
            DataConnector = dataConnector;

            if (showApps && AppDefinition != null && AppDefinition.Type == QlikCloudAppDefinitionType.List)
            {
                await ShowApps();
                _needShowApps = false;
            }
            else
                _needShowApps = true;
        }

        /// <summary>
        /// Requires AppDefinition; any type other than List is validated as a parameter name.
        /// </summary>
        public bool Validate()
        {
            if (AppDefinition.Type == QlikCloudAppDefinitionType.List)
                return _cboValue.EnsureSelected(Localize("Value"), null);

            return _cboParameter.ValidateRequired(Localize("Value"), null);
        }

        public async Task ShowApps()
        {
            // Detached for the whole load, so filling the list does not overwrite
            // AppDefinition.App or raise SelectionChanged.
            _cboValue.SelectedItemChanged -= cboValue_SelectionChanged;

            // Seeds the list with the stored app, or empties it, before fetching, so the saved
            // choice stays visible even without a connector or when the fetch fails.
            if (QlikCloudApp.IsNullOrEmpty(AppDefinition.App))
                _cboValue.ResetState();
            else
                _cboValue.InsertSorted(new List<QlikCloudApp>() { AppDefinition.App }, AppDefinition.App);

            // Counts overlapping ShowApps calls. For example, two quick refreshes take it to 2;
            // the cancelled first one drops it to 1 without reattaching, and only the second
            // brings it to 0 and restores the handler.
            _pendingLoads++;
            if (DataConnector != null)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    _btnRefresh.ActivateIcon();

                    // Only the latest source is kept; a new load cancels the previous one, and
                    // Dispose cancels the most recent load.
                    var cts = new CancellationTokenSource();
                    _cts?.Cancel();
                    _cts = cts;
                    var driver = new QlikCloudDriver(DataConnector);

                    var apps = await driver.ListAppsEx(cts.Token);
                    // Drops results that arrive after this load was superseded or disposed, even
                    // if ListAppsEx returned normally.
                    cts.Token.ThrowIfCancellationRequested();
                    // An app without a space gets an empty space name.
                    var appsNames = apps.Select(x => new QlikCloudApp(x.App.Id, x.App.Name, x.Space == null ? string.Empty : x.Space.Name));

                    // The stored app is passed as the item to keep selected among the fetched
                    // apps.
                    _cboValue.InsertSorted(
                        appsNames,
                        QlikCloudApp.IsNullOrEmpty(AppDefinition.App) ? null : AppDefinition.App);

                    OnShowAppsSuccess(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // The message is carried into the localized text, and ex itself is passed on
                    // as the inner exception.
                    OnShowAppsError(new Exception(string.Format(Localize("The following error occurred while trying to retrieve apps: {0}"), ex.Message), ex));
                }
                finally
                {
                    // Runs on success, error and cancellation alike, so the wait cursor and busy
                    // icon are always reset.
                    _btnRefresh.DeactivateIcon();
                    Mouse.OverrideCursor = null;
                }
            }

            if (--_pendingLoads == 0)
                _cboValue.SelectedItemChanged += cboValue_SelectionChanged;
        }

        /// <summary>
        /// Read only in ShowApps; it is the counter described where it is incremented.
        /// </summary>
        private int _pendingLoads;

        #endregion

        #region EventMethods

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected virtual void OnSelectionChanged()
        {
            OnSelectionChanged(EventArgs.Empty);
        }

        protected virtual void OnShowAppsSuccess(EventArgs e)
        {
            ShowAppsSuccess?.Invoke(this, e);
        }

        protected virtual void OnShowAppsError(global::ExceptionEventArgs e)
        {
            ShowAppsError?.Invoke(this, e);
        }

        protected virtual void OnShowAppsError(Exception ex)
        {
            // Wraps the exception in the event-args type that ShowAppsError subscribers receive.
            OnShowAppsError(new global::ExceptionEventArgs(ex));
        }

        #endregion
    }
}
