/*
 * Provides a WPF control for choosing a server user in one of three modes: a user picked from the
 * server, an email address taken from a parameter, or a Windows login taken from a dataset column.
 * The User dependency property holds a ServerUserDefinition, and every change to it goes through
 * ApplyUser, which keeps the same object in _user, sets the mode selector and shows the matching
 * input. The child controls' handlers then write straight into that shared object's Type,
 * ParameterName, ColumnName, UserId and UserDisplayName, and raise the control's events. Both
 * server lookups share one CancellationTokenSource, so starting a lookup cancels the one before
 * it.
 */
using Microsoft.FSharp.Core;
using Morph.Controls;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.MorphServer;
using Morph.Parameters;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Exception = System.Exception;

namespace AnalysisPanels
{
    internal sealed class UserPicker : UserControl
    {
        /// <summary>
        /// Offers the three user types as texts; UpdateRadioSelectionText picks among them by the
        /// enum's integer value, so their order must follow ServerUserDefinitionType.
        /// </summary>
        private readonly OptionSelector optAnonymous;
        private readonly UserSearchBox textUserDisplayName;
        private readonly ParameterComboBox comboParameterNames;
        private readonly ColumnComboBox boxColumnNames;
        private readonly ImageButton btnLookup;
        /// <summary>
        /// Column names from the last SetMetaDataset call, which feed the column combo in
        /// Windows-login mode.
        /// </summary>
        private IEnumerable<string>? _datasetColumnNames;
        /// <summary>
        /// Replaced on every lookup, after the previous one is cancelled, so only the newest
        /// request keeps a live token.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// UserId whose display name was last resolved from the server; it stops ApplyUser from
        /// repeating the same lookup.
        /// </summary>
        private string? _lastLookupUserId;
        /// <summary>
        /// Same reference as User once ApplyUser has run, so the handlers' in-place edits reach
        /// whoever bound User without the property being set again.
        /// </summary>
        private ServerUserDefinition? _user = ServerUserDefinition.None;

        /// <summary>
        /// Localized once; OptAnonymous_SelectionChanged finds the mode by comparing the selected
        /// text with these exact strings.
        /// </summary>
        private static readonly string RadioUserText = Localizer.Localize("User");
        private static readonly string RadioEmailText = Localizer.Localize("Email address");
        private static readonly string RadioNtLoginText = Localizer.Localize("Windows login");

        /// <summary>
        /// Binds two-way by default with a null default; the change callback hands every new value
        /// to ApplyUser.
        /// </summary>
        public static readonly DependencyProperty UserProperty = DependencyProperty.Register(
            nameof(User), 
            typeof(ServerUserDefinition), 
            typeof(UserPicker),
            new FrameworkPropertyMetadata(defaultValue: null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                UserPropertyChangedCallback));

        private static void UserPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((UserPicker)d).ApplyUser((ServerUserDefinition)e.NewValue); }

        public ServerUserDefinition User
        {
            get => (ServerUserDefinition) GetValue(UserProperty);
            set => SetValue(UserProperty, value);
        }

        /// <summary>
        /// Kept private; outside code subscribes through the Add/Remove methods further down.
        /// </summary>
        private event EventHandler? NewUserLookupComplete;

        private event EventHandler? SelectionChanged;

        private event EventHandler? TypeChanged;

        public UserPicker()
        {
            // The star column holds all three inputs in the same cell, and only one is shown at a
            // time; the clear button and the mode selector take the two auto-sized columns.
            var root = new Grid();
            WpfUtil.AddGridColumns(root,
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto,
                GridLength.Auto);

            textUserDisplayName = ControlFactory.CreateUserSearchBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true);
            // The search box calls SearchAndUpdateIdentityFromServer and shows the string it
            // returns.
            textUserDisplayName.ConfigureSearch(IconLoader.Load(ResourceStrings.GetString(930962502)), "Display name", SearchAndUpdateIdentityFromServer);
            WpfUtil.AddToGrid(textUserDisplayName, root, 0, 0);

            comboParameterNames = new ParameterComboBox()
            {
                Height = 24
            };
            comboParameterNames.SelectionChanged += ComboParameterNames_SelectionChanged;
            WpfUtil.AddToGrid(comboParameterNames, root, 0, 0);

            boxColumnNames = new ColumnComboBox()
            {
                Height = 24
            };
            boxColumnNames.SelectionChanged += ColumnNameBox_SelectionChanged;
            WpfUtil.AddToGrid(boxColumnNames, root, 0, 0);

            btnLookup = new ImageButton()
            {
                Image = IconLoader.Load(ResourceStrings.GetString(931001148)),
                ToolTip = Localizer.Localize("Clear"),
                Width = 24,
                Height = 24
            };
            btnLookup.Click += btnLookup_Click;
            WpfUtil.AddToGrid(btnLookup, root, 1, 0);

            optAnonymous = new OptionSelector()
            {
                Width = 24,
                Height = 24,
                ToolTip = Localizer.Localize("Select login type"),
                ColumnDef = $"{RadioUserText}|||{RadioEmailText}|||{RadioNtLoginText}",
            };
            optAnonymous.SelectionChanged += OptAnonymous_SelectionChanged;
            WpfUtil.AddToGrid(optAnonymous, root, 2, 0);

            Content = root;
        }

        /// <summary>
        /// Setting User rather than _user sends the reset through the property callback into
        /// ApplyUser.
        /// </summary>
        private void btnLookup_Click(object sender, RoutedEventArgs e) { User = ServerUserDefinition.None; }

        /// <summary>
        /// A selected text that matches none of the three leaves Type as it is, but the inputs are
        /// still refreshed and the mode event still fires.
        /// </summary>
        private void OptAnonymous_SelectionChanged(object? sender, EventArgs e)
        {
            if (_user == null || optAnonymous == null)
            {
                return;
            }
            if (optAnonymous.SelectedOptionText == RadioUserText)
            {
                _user.Type = ServerUserDefinitionType.NoneOrAnonymous;
            }
            else if (optAnonymous.SelectedOptionText == RadioEmailText)
            {
                _user.Type = ServerUserDefinitionType.EmailAddress;
            }
            else if (optAnonymous.SelectedOptionText == RadioNtLoginText)
            {
                _user.Type = ServerUserDefinitionType.NtLogin;
            }

            UpdateVisibilities();
            OnModeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Stores the chosen parameter in the shared user object before telling subscribers.
        /// </summary>
        private void ComboParameterNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _user.ParameterName = comboParameterNames.SelectedValue;
            OnSelectionChanged(e);
        }

        private void ColumnNameBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _user.ColumnName = boxColumnNames.SelectedValue;
            OnSelectionChanged(e);
        }

        private void UpdateRadioSelectionText()
        {
            if (_user == null || optAnonymous == null)
            {
                return;
            }

            // Detaching the handler keeps this programmatic change from running
            // OptAnonymous_SelectionChanged and raising a mode event that the user never caused.
            optAnonymous.SelectionChanged -= OptAnonymous_SelectionChanged;
            optAnonymous.SelectedOptionText = HelperUtil.Choose((int)_user.Type, RadioUserText, RadioEmailText, RadioNtLoginText);
            optAnonymous.SelectionChanged += OptAnonymous_SelectionChanged;
        }

        /// <summary>
        /// Shows only the input for the current type; the email and Windows-login branches also
        /// reload their combos from the stored values.
        /// </summary>
        private void UpdateVisibilities()
        {
            if (_user == null)
            {
                return;
            }

            if (_user.Type == ServerUserDefinitionType.NoneOrAnonymous)
            {
                WpfUtil.SetVisibility(true, textUserDisplayName);
                WpfUtil.SetVisibility(false, comboParameterNames, boxColumnNames);
            }
            else if (_user.Type == ServerUserDefinitionType.EmailAddress)
            {
                WpfUtil.SetVisibility(true, comboParameterNames);
                WpfUtil.SetVisibility(false, textUserDisplayName, boxColumnNames);
                SyncParameterOptions();
            }
            else if (_user.Type == ServerUserDefinitionType.NtLogin)
            {
                WpfUtil.SetVisibility(true, boxColumnNames);
                WpfUtil.SetVisibility(false, textUserDisplayName, comboParameterNames);
                SyncColumnOptions();
            }
        }

        private void SyncParameterOptions()
        {
            // With the handler detached, loading the stored name does not write back into _user or
            // raise SelectionChanged.
            comboParameterNames.SelectionChanged -= ComboParameterNames_SelectionChanged;
            comboParameterNames.Initialize(_user.ParameterName);
            comboParameterNames.SelectionChanged += ComboParameterNames_SelectionChanged;
        }

        private void SyncColumnOptions()
        {
            // Same detach-and-reattach as SyncParameterOptions, so refilling the column list
            // raises no selection event.
            boxColumnNames.SelectionChanged -= ColumnNameBox_SelectionChanged;
            boxColumnNames.RefreshColumnNamesAndSelect(_datasetColumnNames, _user?.ColumnName, false);
            boxColumnNames.SelectionChanged += ColumnNameBox_SelectionChanged;
        }

        /// <summary>
        /// Evaluate this control state, starting from the selected user type.
        /// </summary>
        public bool ValidateSelection(string validationHeader, Action action)
        {
            // With no user definition there is nothing to validate, so validation fails.
            if (_user == null)
            {
                return false;
            }

            // Only the input that is visible for the current type is checked; the action is passed
            // through to that check.
            switch (_user.Type)
            {
                case ServerUserDefinitionType.NoneOrAnonymous:
                    return ValidationHelper.ValidateText(textUserDisplayName, validationHeader, false, action, false);
                case ServerUserDefinitionType.EmailAddress:
                    return comboParameterNames.ValidateRequired("Email address", action);
                case ServerUserDefinitionType.NtLogin:
                    return boxColumnNames.ValidateRequired(ResourceStrings.GetString(930970501), action);
                default:
                    throw new InvalidOperationException("Invalid server user type.");
            }
        }

        /// <summary>
        /// Tell the child relevant child component to request focus. Should only be called if <see cref="ValidateSelection"/> returns false.
        /// </summary>
        public void FocusActiveInput()
        {
            if (_user == null)
            {
                return;
            }

            // Any type other than the first two falls through to the column box.
            if (_user.Type == ServerUserDefinitionType.NoneOrAnonymous)
            {
                textUserDisplayName.Focus();
            }
            else if (_user.Type == ServerUserDefinitionType.EmailAddress)
            {
                comboParameterNames.Focus();
            }
            else
            {
                boxColumnNames.Focus();
            }
        }

        public string ParameterName
        {
            // Reads and writes the combo's new-parameter name, not _user.ParameterName.
            get => comboParameterNames.NewParameterName;
            set => comboParameterNames.NewParameterName = value;
        }

        public void SetUserSearchEnabled(bool enabled)
        {
            textUserDisplayName.SetSearchEnabled(enabled);
        }

        /// <summary>
        /// Update UI on this control to reflect the new state being shown.  This could have been triggered
        /// by the user or by some other user control.
        /// </summary>
        public void SetUserWithMetaDataset(ServerUserDefinition? newUser, MetaDataset dataset)
        {
            // User is set first because SetMetaDataset reads _user to decide which column name to
            // pass as excludeColumnName.
            User = newUser;
            SetMetaDataset(dataset);
        }

        /// <summary>
        /// Updates the internal state of this control to reflect the columns of some new dataset but does not alter what is being shown by the displayed
        /// controls; columns available for selection may or may not change but the selected index will not.
        /// </summary>
        public void SetMetaDataset(MetaDataset dataset)
        {
            // In Windows-login mode with ColumnName "Login", "Login" is passed as
            // excludeColumnName; in the other modes null is passed.
            _datasetColumnNames = MetaDataset.GetKnownColumnNames(dataset, excludeColumnName: _user != null && _user.Type == ServerUserDefinitionType.NtLogin ? _user.ColumnName : null);
            SyncColumnOptions();
        }

        /// <summary>
        /// Lookup display name from server.
        /// </summary>
        private async void SearchAndUpdateUserDisplayName()
        {
            // Skips the request when there is no id, or when this id was already resolved; calling
            // ApplyUser again for the same user therefore sends nothing.
            if (string.IsNullOrWhiteSpace(_user.UserId) || _lastLookupUserId == _user.UserId)
            {
                return;
            }

            try
            {
                // Cancels any earlier lookup from either search method before the new token is
                // created.
                CancelPendingLookups();
                _cancellationTokenSource = new CancellationTokenSource();
                var connection = await ConnectionService.GetInstance().GetOrOpenConnectionAsync(ConnectionKeyProvider.GetServerInputKey(), _cancellationTokenSource.Token);
                var searchResults = await connection.ApiClient.LookupUser(connection.ApiSession, _user.UserId, _cancellationTokenSource.Token);

                // On an error or empty result the text set by ApplyUser stays, and
                // _lastLookupUserId is not set, so the next ApplyUser tries again.
                if (searchResults.IsError || searchResults.ResultValue == null)
                {
                    return;
                }

                _user.UserDisplayName = searchResults.ResultValue.UserName;
                textUserDisplayName.Text = _user.UserDisplayName;
                // Recorded only after a successful lookup.
                _lastLookupUserId = _user.UserId;
                OnUserResolved(EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                // User unlikely to see/know.
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lookup user selection from server.
        /// </summary>
        private async Task<string?> SearchAndUpdateIdentityFromServer(string searchText)
        {
            // Returns the display name for the search box to show, or null when nothing was
            // chosen, in which case _user is left unchanged.
            CancelPendingLookups();
            _cancellationTokenSource = new CancellationTokenSource();

            var connection = await ConnectionService.GetInstance().GetOrOpenConnectionAsync(ConnectionKeyProvider.GetServerInputKey(), _cancellationTokenSource.Token);
            // Requests the whole user list with an empty search string; the choice itself is made
            // in the dialog below.
            var searchResults = await connection.ApiClient.SearchUsers(connection.ApiSession, string.Empty, _cancellationTokenSource.Token);

            if (searchResults.IsError)
            {
                Loggers.App.Error("Failed:  Search Users:  {Message}", searchResults.ErrorValue?.Message);
                // A missing session counts as anonymous.
                var isAnonymous = connection.ApiSession?.IsAnonymous ?? true;
                var isLegacyConnection = connection.ApiSession is LegacyApiSession;

                // The cases are tested in order, so a forbidden error on a session that is both
                // anonymous and legacy gets the anonymous message.
                switch (searchResults.ErrorValue) 
                {
                    case null:
                        DialogHelper.ShowInformation(Localizer.Localize("Invalid Page Response"));
                        break;

                    case MorphApiForbiddenException when isAnonymous:
                        DialogHelper.ShowInformation(Localizer.Localize(ResourceStrings.GetString(930988145)));
                        break;

                    case MorphApiForbiddenException when isLegacyConnection:
                        DialogHelper.ShowInformation(Localizer.Localize(ResourceStrings.GetString(930988971)));
                        break;

                    default:
                        DialogHelper.ShowInformation(Localizer.Localize("Unknown Error") + searchResults.ErrorValue.Message);
                        break;
                }

                return null;
            }

            // Passed by reference as the preselection; when the user confirms, the dialog can
            // replace it with the chosen UserItem.
            var selected = (object) _user.UserDisplayName;

            var users = searchResults.ResultValue.Select(t => new UserItem(t)).ToList();

            if (users.Count == 0)
            {
                DialogHelper.ShowInformation(Localizer.Localize("There are no users on this server."));
                return null;
            }

            // A cancelled dialog returns null and leaves _user as it was.
            if (!UserPickerDialog.ShowSelectList(users, ref selected, "Use selected \"{DisplayName}\"", "Choose User", Window.GetWindow(this)))
            {
                return null;
            }

            var chosen = selected as UserItem;
            if (chosen == null)
            {
                return null; // Earlier tests might in theory have allowed some other object type through.
            }

            // _lastLookupUserId is not updated here, so a later ApplyUser with this id still runs
            // one display-name lookup.
            _user.UserId = chosen.GetUser().UserId;
            _user.UserDisplayName = chosen.GetUser().UserName;
            OnSelectionChanged(EventArgs.Empty);

            return _user.UserDisplayName;
        }

        public void CancelPendingLookups() { _cancellationTokenSource?.Cancel(); }

        public void ApplyUser(ServerUserDefinition? newUser)
        {
            // Keeps the reference itself rather than a copy, so later edits by the handlers change
            // the caller's object.
            _user = newUser;
            if (_user != null)
            {
                // Mode and visibility are set first, so the combos are refilled from stored values
                // before their selection is assigned below.
                UpdateRadioSelectionText();
                UpdateVisibilities();
                switch (_user.Type)
                {
                    case ServerUserDefinitionType.NoneOrAnonymous:
                        textUserDisplayName.Text = _user.UserDisplayName;
                        // Runs without being awaited; the box first shows the stored name and is
                        // overwritten if the server resolves UserId.
                        SearchAndUpdateUserDisplayName();
                        break;
                    case ServerUserDefinitionType.EmailAddress:
                        comboParameterNames.SelectedValue = _user.ParameterName;
                        break;
                    case ServerUserDefinitionType.NtLogin:
                        boxColumnNames.SelectedValue = _user.ColumnName;
                        break;
                }
                return;
            }

            // _user is already null here, so if this raises the selector's event, its handler
            // returns at once; then all inputs are cleared and hidden.
            optAnonymous.SelectedOptionIndex = 0;
            textUserDisplayName.Text = string.Empty;
            comboParameterNames.Clear(false);
            boxColumnNames.ClearColumns();
            WpfUtil.SetVisibility(false, textUserDisplayName, comboParameterNames, boxColumnNames);
        }

        /// <summary>
        /// These pairs expose the private events, since outside code cannot reach them directly.
        /// </summary>
        public void AddUserResolvedHandler(EventHandler handler) { NewUserLookupComplete += handler; }

        public void RemoveUserResolvedHandler(EventHandler handler) { NewUserLookupComplete -= handler; }

        public void AddSelectionChangedHandler(EventHandler handler) { SelectionChanged += handler; }

        public void RemoveSelectionChangedHandler(EventHandler handler) { SelectionChanged -= handler; }

        public void AddModeChangedHandler(EventHandler handler) { TypeChanged += handler; }

        public void RemoveModeChangedHandler(EventHandler handler) { TypeChanged -= handler; }

        protected void OnUserResolved(EventArgs e) { NewUserLookupComplete?.Invoke(this, e); }

        protected void OnSelectionChanged(EventArgs e) { SelectionChanged?.Invoke(this, e); }

        protected void OnModeChanged(EventArgs e) { TypeChanged?.Invoke(this, e); }
        
        /// <summary>
        /// Wraps a server user for the selection dialog, whose "{DisplayName}" text reads the
        /// property below.
        /// </summary>
        public sealed class UserItem
        {
            private readonly DiscoveredServerUser _discoveredServerUser;

            public UserItem(DiscoveredServerUser discoveredServerUser) => _discoveredServerUser = discoveredServerUser ?? throw new ArgumentNullException(nameof(discoveredServerUser));

            /// <summary>
            /// UserName "u1" with FullName "A B" gives "u1 [A B]"; with a blank FullName it gives
            /// just "u1".
            /// </summary>
            public string DisplayName => string.IsNullOrWhiteSpace(GetUser().FullName) ? GetUser().UserName : $"{GetUser().UserName} [{GetUser().FullName}]";

            public DiscoveredServerUser GetUser() => _discoveredServerUser;
        }
    }
}
