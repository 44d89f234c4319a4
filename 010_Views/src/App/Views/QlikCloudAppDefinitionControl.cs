/*
 * A WPF control that edits one Qlik Cloud app definition, choosing either an app from a Qlik Cloud
 * connector or a parameter name. Callers pass in the definition through SetAppDefinitionAsync and
 * the connector through ChangeDataConnector, and read both back through the getters. The icon
 * button sets the definition's Type from the icon it shows, and UpdateLayoutAsync then shows the
 * matching combo box. In app mode, the first layout pass loads the app list through
 * RefreshAppsAsync. Combo selections are written straight into the held definition and raise the
 * definition-changed event. The shared cancellation source lets a newer load, or unloading the
 * control, cancel an older one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Qlik;
using Morph.Parameters;
#pragma warning disable 1591

namespace App.Views
{
	internal sealed class QlikCloudAppDefinitionControl : UserControl, IDisposable
	{
		public QlikCloudAppDefinitionControl()
		{
            _appIconName = Localize("app.ico");
            _parameterIconName = Localize("parameters.ico");

            var grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto);

			_cboApp = new QlikAppComboBox() { Height = 24 };
			_cboApp.ApplySelectedItem += CboAppOnSelectionChanged;
			// Both combo boxes share grid cell (0,0), and only one is visible at a time, set by
			// UpdateLayoutAsync.
			WpfUtil.AddToGrid(_cboApp, grid, 0, 0, 1, 1);

            _cboParameter = new ParameterComboBox() { Height = 24, NewParameterName = Localize("Add New Parameter") };
            _cboParameter.Initialize(null);
            _cboParameter.ApplySelectedItem += CboParameterOnSelectionChanged;
            WpfUtil.AddToGrid(_cboParameter, grid, 0, 0, 1, 1);

            _progressBar = new ProgressBarControl { Focusable = false };
			_progressBar.Click += ProgressBarOnClick;
			WpfUtil.AddToGrid(_progressBar, grid, 1, 0, 1, 1);

			_buttonImage = new PlainButtonImage
			{ 
				Width = 24,
				Height = 24,
				ToolTip = Localize("Choose app type"),
				Margin = new Thickness(0),
				CssClass = _appIconName + " " + _parameterIconName
			};
			_buttonImage.Clicked += ButtonImageOnClicked;
			WpfUtil.AddToGrid(_buttonImage, grid, 2, 0, 1 , 1);

			Content = grid;
			// Unloading cancels any app list that is still loading.
			Unloaded += (sender, args) => Dispose();
		}

		public QlikCloudAppDefinition GetAppDefinition()
		{
			return _value;
		}

		private void SetAppDefinition(QlikCloudAppDefinition value)
		{
			_value = value;
		}

        public QlikCloudDataConnector GetDataConnector()
		{
			return _connector;
		}

        private void SetDataConnector(QlikCloudDataConnector value)
		{
			_connector = value;
		}

		public void Dispose()
		{
			_cts?.Cancel();
		}

		private async void ButtonImageOnClicked(object sender, EventArgs e)
		{
			if (GetAppDefinition() == null || _buttonImage == null)
				return;

			// The type follows the icon the button currently shows; if the class matches neither
			// name, the type stays as it is.
			if (_buttonImage.GetCssClass() == _appIconName)
				GetAppDefinition().Type = QlikCloudAppDefinitionType.App;
			else if (_buttonImage.GetCssClass() == _parameterIconName)
				GetAppDefinition().Type = QlikCloudAppDefinitionType.Parameter;

			await UpdateLayoutAsync();

			RaiseDefinitionChanged();
		}

		private async void ProgressBarOnClick(object sender, RoutedEventArgs e)
		{
			await RefreshAppsAsync();
		}

		private void CboAppOnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            // Assumes a definition has been set; this handler is attached in the constructor,
            // before any definition exists.
            var app = _cboApp.GetSelectedItem();
            GetAppDefinition().App = app;
			RaiseDefinitionChanged();
        }

        private void CboParameterOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetAppDefinition().ParameterName = _cboParameter.SelectedValue;
            RaiseDefinitionChanged();
        }

		protected string Localize(string text)
		{
			return Localizer.Localize(this, text);
		}

        public async Task RefreshAppsAsync()
        {
            // Detached so that filling the combo box does not write into the definition or raise
            // change events.
            _cboApp.ApplySelectedItem -= CboAppOnSelectionChanged;

            // The combo is seeded with the current app alone, so the saved choice stays visible
            // while the full list loads.
            if (QlikCloudApp.IsNullOrEmpty(GetAppDefinition().App))
                _cboApp.ClearItems();
            else
                _cboApp.SetItemSource(new List<QlikCloudApp> { GetAppDefinition().App }, GetAppDefinition().App);

            // Counts overlapping refreshes, and the selection handler is reattached only when the
            // last one ends. For example, with two refreshes in flight the count is 2; the first
            // to finish leaves 1 with no reattach, and the second leaves 0 and reattaches.
            _pendingRefreshes++;
            if (GetDataConnector() != null)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    _progressBar.Loading();
                    // Any earlier load is cancelled and replaced, so only the newest request can
                    // fill the combo box.
                    var cts = new CancellationTokenSource();
                    _cts?.Cancel();
                    _cts = cts;

                    var appDescriptors = await new QlikCloudDriver(GetDataConnector()).ListAppsEx(cts.Token);
                    // A load superseded during the await stops here, and the empty catch discards
                    // it silently.
                    cts.Token.ThrowIfCancellationRequested();
                    // Apps without a space get an empty space name.
                    var apps = from e in appDescriptors select new QlikCloudApp(e.App.Id, e.App.Name, e.Space == null ? string.Empty : e.Space.Name);

                    _cboApp.SetItemSource(
                        apps,
                        QlikCloudApp.IsNullOrEmpty(GetAppDefinition().App) ? null : GetAppDefinition().App);

                    RaiseAppsLoaded(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // The localized message wraps the original exception, which is kept as the
                    // inner exception.
                    RaiseErrorOccurred(new Exception(string.Format(Localize("Qlik Engine connect error: {0}"), ex.Message), ex));
                }
                finally
                {
                    // Runs on success, cancellation and error alike, so the wait cursor and
                    // progress state never stay on.
                    _progressBar.End();
                    Mouse.OverrideCursor = null;
                }
            }

            if (--_pendingRefreshes == 0)
                _cboApp.ApplySelectedItem += CboAppOnSelectionChanged;
        }

        private int _pendingRefreshes;

		#region event and delegates

		// Events

		public event EventHandler AppsLoaded;

		public event ErrorEventHandler ErrorOccurred;

		/// <summary>
		/// Lock-free add: the combined delegate is swapped in only if the field still holds the
		/// value read, and the loop retries if another thread changed it in between.
		/// </summary>
		public void AddDefinitionChangedHandler(EventHandler handler)
        {
			var current = _definitionChanged;
			EventHandler previous;
			do
			{
				previous = current;
				var combinedItem = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _definitionChanged, combinedItem, previous);
			}
			while ((object)current != previous);
		}

		/// <summary>
		/// The same compare-and-swap retry loop as the add method, but removing the handler.
		/// </summary>
		public void RemoveDefinitionChangedHandler(EventHandler handler)
		{
			var current = _definitionChanged;
			EventHandler previous;
			do
			{
				previous = current;
				var combinedItem = (EventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _definitionChanged, combinedItem, previous);
			}
			while ((object)current != previous);
		}

		// Raise events

		protected void RaiseDefinitionChanged(EventArgs e)
		{
			_definitionChanged?.Invoke(this, e);
		}

		protected void RaiseDefinitionChanged()
        {
            RaiseDefinitionChanged(EventArgs.Empty);
        }

		protected void RaiseAppsLoaded(EventArgs e)
		{
			AppsLoaded?.Invoke(this, e);
		}

		protected void RaiseErrorOccurred(ErrorEventArgs2 e)
		{
			ErrorOccurred?.Invoke(this, e);
		}

		protected void RaiseErrorOccurred(Exception ex)
		{
			RaiseErrorOccurred(new ErrorEventArgs2(ex));
		}

		private EventHandler _definitionChanged;
		#endregion

		/// <summary>
		/// Replaces the held definition, updates the icon and combos to match it, and raises a
		/// change only when an existing definition is replaced by a different one.
		/// </summary>
		public async Task SetAppDefinitionAsync(QlikCloudAppDefinition value)
		{
            // Forces the next app-mode layout pass to reload the app list for the new definition.
            _isFirstTime = true;

            var oldvalue = GetAppDefinition();

			SetAppDefinition(value);

            if (GetAppDefinition() == null)
			{
				// With no definition, every input is hidden.
				_buttonImage.DisplayMode = 0;
				WpfUtil.SetVisibility(false, _cboApp, _progressBar, _cboParameter);
			}
			else
			{
				// The click handler is detached while the icon is set, so any Clicked raised by
				// that change is not handled.
				_buttonImage.Clicked -= ButtonImageOnClicked;
				_buttonImage.SetCssClass(GetAppDefinition().Type == QlikCloudAppDefinitionType.App ? _appIconName : _parameterIconName);
				_buttonImage.Clicked += ButtonImageOnClicked;

				// Both selection handlers stay detached while the parameter combo is loaded with
				// the saved name, so loading it does not count as a user edit.
				_cboApp.ApplySelectedItem -= CboAppOnSelectionChanged;
				_cboParameter.ApplySelectedItem -= CboParameterOnSelectionChanged;
				_cboParameter.Initialize(GetAppDefinition().ParameterName);
				_cboApp.ApplySelectedItem += CboAppOnSelectionChanged;
				_cboParameter.ApplySelectedItem += CboParameterOnSelectionChanged;

				await UpdateLayoutAsync();
            }

            // Setting the first definition, when the old value is null, raises no change event.
            if (oldvalue != null && !oldvalue.Equals(GetAppDefinition()))
            {
                RaiseDefinitionChanged();
            }
        }

        /// <summary>
        /// When load is requested in app mode, the apps load now and the first-time flag is
        /// cleared; otherwise the flag is set so the next app-mode layout pass loads them.
        /// </summary>
        public async void ChangeDataConnector(QlikCloudDataConnector connector, bool load)
		{
			SetDataConnector(connector);
			if (load && GetAppDefinition() != null && GetAppDefinition().Type == QlikCloudAppDefinitionType.App)
			{
				await RefreshAppsAsync();
				_isFirstTime = false;
			}
			else
			{
				_isFirstTime = true;
			}
		}

		public bool HasValidSelection()
		{
			// Both branches pass the same "App" label to the validation check.
			return GetAppDefinition().Type == QlikCloudAppDefinitionType.App ? _cboApp.HasValidSelectedItem(Localize("App"), null) : _cboParameter.HasValidSelectedItem(Localize("App"), null);
		}

        private bool _isFirstTime = true;

		private async Task UpdateLayoutAsync()
        {
			if (GetAppDefinition() == null)
				return;

            if (GetAppDefinition().Type == QlikCloudAppDefinitionType.App)
            {
	            WpfUtil.SetVisibility(true, _cboApp, _progressBar);
	            WpfUtil.SetVisibility(false, _cboParameter);

	            // Apps load only once per new definition or connector, not every time app mode is
	            // shown.
	            if (_isFirstTime)
	            {
		            await RefreshAppsAsync();
		            _isFirstTime = false;
	            }
            }
            else if (GetAppDefinition().Type == QlikCloudAppDefinitionType.Parameter)
            {
	            WpfUtil.SetVisibility(true, _cboParameter);
	            WpfUtil.SetVisibility(false, _cboApp, _progressBar);
            }
		}

		private readonly QlikAppComboBox _cboApp;
        private readonly ParameterComboBox _cboParameter;

        private readonly PlainButtonImage _buttonImage;
		private readonly ProgressBarControl _progressBar;
		
		/// <summary>
		/// Holds the source of the newest load; it is cancelled by Dispose or by the next refresh.
		/// </summary>
		private CancellationTokenSource _cts;

		private readonly string _appIconName;
		private readonly string _parameterIconName;

		private QlikCloudAppDefinition _value;
		private QlikCloudDataConnector _connector;
    }
}
