using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Exceptions;

namespace App.Views
{
    /// <summary>
    /// Implements a user control that connects to a server and selects its spaces.
    /// </summary>
    internal sealed partial class ServerLinkPanel : UserControl
    {
        private CancellationTokenSource curCancTokQuerySpacesAsync;
        private bool isServerChange;
        private bool isQuerying;
        private ServerLink serverLink;

        public ServerLinkPanel()
        {
            InitializeComponent();
            SpaceSelector.SetSpaceLoginHandler(LoginToSpaceAsync);
        }

        /// <summary>
        /// Fills the form from the server link, if any, and queries its spaces.
        /// </summary>
        public void RefreshFromLink()
        {
            if (serverLink != null)
            {
                SetHost(GetCurrentServerLink().Host);
                SetUseHttps(GetCurrentServerLink().UseHttps);
                SetPort(GetCurrentServerLink().Port);
                LoadSpaces();
            }

            UpdateControlStates();
        }

        /// <summary>
        /// Updates the optional public member serverLink to the values in the login form and returns
        /// true if the state is OK; false otherwise.
        /// </summary>
        public bool ApplyToServerLink()
        {
            // Nothing is written unless a link is loaded and the host, port and space choice all
            // pass validation, so a failed check leaves the link unchanged.
            if (serverLink != null && IsOkBasicLoginDetails(true))
            {
                serverLink.Host = GetHost();
                serverLink.UseHttps = GetUseHttps();
                serverLink.Port = GetPort();
                // After a forbidden response the spaces come from the login selector
                // (isServerChange); otherwise they come from the space list filled by the query.
                serverLink.Spaces = isServerChange ? SpaceSelector.GetQueriedSpaces() :
                    SpaceList.GetServers();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels a running query.
        /// </summary>
        public void CancelPending()
        {
            curCancTokQuerySpacesAsync?.Cancel();
        }

        private bool IsOkBasicLoginDetails(bool queryIsAlreadyActive)
        {
            if (!HostBox.IsNonEmptyStringSetMarkIfNot(StringResources.GetString(1620440656), false, null))
            {
                return false;
            }

            if (!portIuc.ArePortStringAndValueOkElseInformUser(StringResources.GetString(1620438973), null))
            {
                return false;
            }

            // Spaces are validated only when saving; the connect button checks just host and port,
            // because no spaces are known before the query.
            if (queryIsAlreadyActive)
            {
                if (!isServerChange)
                {
                    if (!SpaceList.ValidateServers())
                        return false;
                }
                else if (!SpaceSelector.IsNonEmptyQueriedSpaceSetMarkIfNot())
                {
                    return false;
                }
            }

            return true;
        }

        private async Task<bool> LoginToSpaceAsync(ServerSpace space)
        {
            try
            {
                // False keeps the connect button out of its busy look, since this login is started
                // from the space selector rather than the button.
                BeginQuery(false);
                // The new token source replaces the field, so CancelPending reaches only the most
                // recent query.
                curCancTokQuerySpacesAsync = new CancellationTokenSource();
                var spaces = new ServerSpaceCollection(new[] { space });
                await AppHost.LoginToSpacesAsync(
                    ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()), spaces, curCancTokQuerySpacesAsync.Token);
                EndQuery();
                return true;
            }
            catch (Exception exc)
            {
                EndQuery();
                MessageDialogs.ShowError(exc.Message, this);
                return false;
            }
        }

        private async void LoadSpaces()
        {
            // Reset first so that a successful query falls back to the space list mode;
            // RefreshSpaces sets it again when the server refuses the query.
            isServerChange = false;

            // Without a host or a positive port there is nothing to query; the views are emptied
            // and hidden instead of showing an error.
            if (string.IsNullOrWhiteSpace(GetHost()) || GetPort() <= 0)
            {
                WpfUtil.SetVisibility(false, ErrorView);
                SpaceList.ClearServers();
                SpaceSelector.ClearSpaces();
                return;
            }

            bool isRefreshStarted = false;
            try
            {
                try
                {
                    BeginQuery(true);
                    curCancTokQuerySpacesAsync = new CancellationTokenSource();
                    var url = ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps());
                    var spaces = await AppHost.QueryGetServerSpacesAsync(
                        url, curCancTokQuerySpacesAsync.Token);

                    // The link's stored spaces are passed in along with the queried ones, so
                    // earlier choices can be shown against what the server now offers.
                    SpaceList.SetServers(GetCurrentServerLink().Spaces, spaces);
                    WpfUtil.SetVisibility(true, SpaceList);
                    WpfUtil.SetVisibility(false, ErrorView, SpaceSelector);
                }
                catch (MorphApiForbiddenException)
                {
                    // A forbidden query switches to signing in to the link's stored spaces.
                    // RefreshSpaces is async void, so it runs on its own and ends the query state
                    // itself when it completes.
                    isRefreshStarted = true;
                    RefreshSpaces();
                }
                catch (Exception exc)
                {
                    ErrorView.SetExceptionAndShowAsMessage(exc, null);
                    WpfUtil.SetVisibility(false, SpaceList, SpaceSelector);
                    WpfUtil.SetVisibility(true, ErrorView);
                }
            }
            finally
            {
                // Runs on success and on every handled error so the controls, cursor and button
                // never stay locked in the busy state; a started RefreshSpaces ends it instead.
                if (!isRefreshStarted)
                    EndQuery();
            }
        }

        private async void RefreshSpaces()
        {
            isServerChange = true;

            try
            {
                curCancTokQuerySpacesAsync = new CancellationTokenSource();
                await AppHost.LoginToSpacesAsync(
                    ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()),
                    GetCurrentServerLink().Spaces, curCancTokQuerySpacesAsync.Token);

                SpaceSelector.SetQueriedSpaces(GetCurrentServerLink().Spaces);
                WpfUtil.SetVisibility(true, SpaceSelector);
                WpfUtil.SetVisibility(false, ErrorView, SpaceList);
            }
            catch (Exception exc)
            {
                ErrorView.SetExceptionAndShowAsMessage(exc, null);
                WpfUtil.SetVisibility(false, SpaceList, SpaceSelector);
                WpfUtil.SetVisibility(true, ErrorView);
            }
            finally
            {
                EndQuery();
            }
        }

        private void BeginQuery(bool showButtonBusy)
        {
            isQuerying = true;
            UpdateControlStates();
            Mouse.OverrideCursor = Cursors.Wait;
            if (showButtonBusy)
                ConnectBtn.ShowBusy();
        }

        private void EndQuery()
        {
            ConnectBtn.HideBusy();
            Mouse.OverrideCursor = null;
            isQuerying = false;
            UpdateControlStates();
        }

        private void UpdateControlStates()
        {
            WpfUtil.EnableControls(!isQuerying, ConnectBtn, SpaceSelector, SpaceList);
            // The connect button is set a second time here: it is enabled only when idle and host
            // and port are filled, which overrides the first line for that button.
            WpfUtil.EnableControls(!isQuerying && !string.IsNullOrWhiteSpace(GetHost()) && GetPort() > 0,
                ConnectBtn);
        }

        private void ServerChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControlStates();
        }

        private void PortChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControlStates();
        }

        private void UpdateSiteAndQueryServerSpacesAsync(object sender, RoutedEventArgs e)
        {
            if (!IsOkBasicLoginDetails(false))
            {
                return;
            }

            LoadSpaces();
        }

        /// <summary>
        /// Gets and sets the host address of the target server as a string (such as myserver.com).
        /// </summary>
        public string GetHost()
        {
            // The host is trimmed, so values that differ only by surrounding spaces compare equal
            // in HasChanges and pass the emptiness check.
            return HostBox.Text.Trim();
        }

        /// <summary>
        /// See GetHost.
        /// </summary>
        public void SetHost(string s)
        {
            HostBox.Text = s;
        }

        /// <summary>
        /// Gets and sets whether to use https (true) or http (false).
        /// </summary>
        public bool GetUseHttps()
        {
            // Throws if the check box is ever in its indeterminate (null) state.
            return HttpsBox.IsChecked.Value;
        }

        /// <summary>
        /// See GetUseHttps.
        /// </summary>
        public void SetUseHttps(bool v)
        {
            HttpsBox.IsChecked = v;
        }

        /// <summary>
        /// Gets and sets the target server's port.
        /// </summary>
        public int GetPort()
        {
            // The control's value is converted to an int; zero or a negative value counts as "no
            // port" in LoadSpaces and UpdateControlStates.
            return Convert.ToInt32(portIuc.Value);
        }

        /// <summary>
        /// See GetPort.
        /// </summary>
        public void SetPort(int v)
        {
            portIuc.Value = v;
        }

        /// <summary>
        /// Gets a collection with the queried spaces.
        /// </summary>
        public ServerSpaceCollection GetSpaces()
        {
            return SpaceList.GetServers();
        }

        /// <summary>
        /// Gets and sets the queried ServerLink.
        /// </summary>
        public ServerLink GetCurrentServerLink()
        {
            return serverLink;
        }

        /// <summary>
        /// See GetCurrentServerLink.
        /// </summary>
        public void LoadServerLink(ServerLink v)
        {
            serverLink = v;
            // Setting a link immediately fills the form and starts a space query; a null link only
            // refreshes the control states.
            RefreshFromLink();
        }

        /// <summary>
        /// Returns whether the form holds changes relative to the in-memory property serverLink.
        /// </summary>
        public bool HasChanges()
        {
            if (serverLink == null) return false;

            // Edited connection details always count as changes.
            if (GetHost() != serverLink.Host
                || GetPort() != serverLink.Port
                || GetUseHttps() != serverLink.UseHttps)
            {
                return true;
            }

            // When the connection details are unchanged and the space list is in use, only the
            // list's own edits count. Otherwise the selector decides.
            if (GetHost() == serverLink.Host
                && GetPort() == serverLink.Port
                && GetUseHttps() == serverLink.UseHttps
                && !isServerChange)
            {
                return SpaceList.HasChanges();
            }

            return SpaceSelector.HasChanges();
        }
    }
}
