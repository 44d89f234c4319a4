/*
 * Read-only text box that shows a server user and looks users up on the server connection for the
 * selected space. Its search action fetches the user list, shows it in a picker, stores the chosen
 * user's id and name and raises the user-selected handlers. SetUser stores a name and id and, when
 * there is an id, asynchronously fetches that user's current name, updates the text and raises the
 * user-resolved handlers. Both server paths share one cancellation source: each cancels the
 * previous source and creates a new one before its calls, and SetUser also cancels. Handlers are
 * attached through explicit add and remove methods that update the delegate fields without locks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Exceptions;

namespace Views
{
    internal sealed class UserLookupTextBox : ActionTextBox
    {
        /// <summary>
        /// Wraps a server user for the picker. DisplayName yields "u1 (F)" for user name u1 and
        /// full name F, or just "u1" when the full name is null or whitespace.
        /// </summary>
        public sealed class UserListItem
        {
            private readonly DiscoveredServerUser user;

            public UserListItem(DiscoveredServerUser user)
            {
                // A null user is rejected here, so GetUser and DisplayName never see null.
                this.user = user ?? throw new ArgumentNullException(nameof(user));
            }

            public DiscoveredServerUser GetUser()
            {
                return user;
            }

            public string DisplayName
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(GetUser().FullName))
                    {
                        return GetUser().UserName + " (" + GetUser().FullName + ")";
                    }
                    return GetUser().UserName;
                }
            }
        }

        /// <summary>
        /// Null after ClearUser. userName starts empty so that Text is never set from a null field
        /// by default.
        /// </summary>
        private string userId;
        private string userName = string.Empty;
        /// <summary>
        /// The latest lookup's source. Replacing it without disposing leaves earlier sources only
        /// cancelled.
        /// </summary>
        private System.Threading.CancellationTokenSource lookupCancellation;
        /// <summary>
        /// The id whose name was last fetched successfully. ResolveUser skips the server call while
        /// the current id equals it.
        /// </summary>
        private string resolvedUserId;
        private System.EventHandler userSelected;
        private System.EventHandler userResolved;

        public UserLookupTextBox()
        {
            // Read-only, so the text changes only through SetUser, a successful resolve or the
            // search action.
            this.IsReadOnly = true;
            SetActionEnabled(true);
            ConfigureAsyncAction(ResourceLoader.GetImage("Search-16x16.png"), "Search", SearchUsersAsync);
        }

        public string GetUserId()
        {
            return this.userId;
        }

        private void SetUserId(string userId)
        {
            this.userId = userId;
        }

        public string GetUserName()
        {
            return this.userName;
        }

        private void SetUserName(string userName)
        {
            this.userName = userName;
        }

        /// <summary>
        /// The fields are set before ResolveUser because it reads GetUserId. ResolveUser is async
        /// void and returns at its first await. Text therefore shows the passed name at once and
        /// may be replaced later by the fetched name.
        /// </summary>
        public void SetUser(string userName, string userId)
        {
            SetUserName(userName);
            SetUserId(userId);
            CancelLookup();
            if (!string.IsNullOrEmpty(userName) || !string.IsNullOrEmpty(userId))
            {
                ResolveUser();
            }
            this.Text = GetUserName();
        }

        /// <summary>
        /// Both values are empty, so no resolve is started and the text becomes empty.
        /// resolvedUserId is kept.
        /// </summary>
        public void ClearUser()
        {
            SetUser(string.Empty, null);
        }

        public bool TryExecuteAction(System.Action action)
        {
            return ValidateInput("Reminders-32x32.png", false, action, false);
        }

        public void CancelLookup()
        {
            this.lookupCancellation?.Cancel();
        }

        /// <summary>
        /// Returns the chosen user name on success and null on every error, cancel or empty-list
        /// path. searchText is not forwarded; the server is queried with an empty string. Any
        /// earlier lookup is cancelled before the new token is created.
        /// </summary>
        private async System.Threading.Tasks.Task<string> SearchUsersAsync(string searchText)
        {
            CancelLookup();
            this.lookupCancellation = new System.Threading.CancellationTokenSource();
            try
            {
                System.Collections.Generic.List<UserListItem> list = new System.Collections.Generic.List<UserListItem>();
                Morph.DataDrivers.MorphServer.IServerConnection serverConnection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), this.lookupCancellation.Token);
                Microsoft.FSharp.Core.FSharpResult<DiscoveredServerUser[], System.Exception> fSharpResult = await serverConnection.ApiClient.SearchUsers(serverConnection.ApiSession, string.Empty, this.lookupCancellation.Token);
                if (fSharpResult.IsError)
                {
                    Morph.CSContracts.Logging.Loggers.App.Error("Error while looking up user(s)", fSharpResult.ErrorValue?.Message);
                    // A missing session counts as anonymous, so it gets the log-in hint below.
                    bool isAnonymous = serverConnection.ApiSession?.IsAnonymous ?? true;
                    bool isLegacySession = serverConnection.ApiSession is Morph.Server.Sdk.Model.LegacyApiSession;
                    Exception errorValue = fSharpResult.ErrorValue;
                    // A forbidden error gets one of three messages: a log-in hint when anonymous,
                    // a permission hint for a legacy session, or the raw error text otherwise.
                    if (errorValue != null)
                    {
                        if (errorValue is MorphApiForbiddenException)
                        {
                            if (isAnonymous)
                            {
                                MessageDialogs.ShowError(Morph.CSContracts.Localization.Localizer.Localize("You are not authorized to see server users. You might need to log in first."), this);
                            }
                            else if (isLegacySession)
                            {
                                MessageDialogs.ShowError(Morph.CSContracts.Localization.Localizer.Localize("You are not authorized to see server users, because you are not connected with an account that has the ManageUsers permission on the server."), Window.GetWindow(this));
                            }
                            else
                            {
                                MessageDialogs.ShowError(Morph.CSContracts.Localization.Localizer.Localize("Error: ") + fSharpResult.ErrorValue.Message, this);
                            }
                        }
                        else
                        {
                            MessageDialogs.ShowError(Morph.CSContracts.Localization.Localizer.Localize("Error: ") + fSharpResult.ErrorValue.Message, this);
                        }
                    }
                    else
                    {
                        // Covers an error result that carries no exception.
                        MessageDialogs.ShowError(Morph.CSContracts.Localization.Localizer.Localize("Server returned no error, but also no result. This really shouldn't be possible"), this);
                    }
                    return null;
                }
                foreach (DiscoveredServerUser item in fSharpResult.ResultValue)
                {
                    list.Add(new UserListItem(item));
                }
                if (list.Count == 0)
                {
                    MessageDialogs.ShowError(Morph.CSContracts.Localization.Localizer.Localize("There are no users registered on the server."), this);
                    return null;
                }
                // The current name is passed in by reference as a preselection, and the picker may
                // replace it with the chosen item. The type test below returns null for anything
                // that is not a UserListItem, including the original string if it was left in
                // place.
                object selectedUser = this.GetUserName();
                if (!ItemPickerDialog.ShowPicker(list, ref selectedUser, "Server users", "Search", Window.GetWindow(this)))
                {
                    return null;
                }
                if (!(selectedUser is UserListItem selectedItem))
                {
                    return null;
                }
                // The id and name are both stored before the handlers run, so handlers read
                // consistent values. Text is not set here.
                SetUserId(selectedItem.GetUser().UserId);
                SetUserName(selectedItem.GetUser().UserName);
                RaiseUserSelected(System.EventArgs.Empty);
            }
            catch (System.OperationCanceledException)
            {
                return null;
            }
            catch (System.Exception ex)
            {
                MessageDialogs.ShowError(Morph.CSContracts.Localization.Localizer.Localize("Error while looking up user(s): ") + ex.Message, this);
                return null;
            }
            return GetUserName();
        }

        /// <summary>
        /// Runs only for a non-blank id that differs from resolvedUserId. Example: after id 42
        /// resolves, calling SetUser with id 42 again makes no call and keeps the passed name.
        /// Errors, cancellation and a null result leave the name and text as they are, and all
        /// exceptions are swallowed because nothing awaits this method.
        /// </summary>
        private async void ResolveUser()
        {
            if (!string.IsNullOrWhiteSpace(GetUserId()) && !(resolvedUserId == GetUserId()))
            {
                try
                {
                    CancelLookup();
                    this.lookupCancellation = new System.Threading.CancellationTokenSource();
                    Morph.DataDrivers.MorphServer.IServerConnection serverConnection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), this.lookupCancellation.Token);
                    Microsoft.FSharp.Core.FSharpResult<DiscoveredServerUser, System.Exception> fSharpResult = await serverConnection.ApiClient.LookupUser(serverConnection.ApiSession, GetUserId(), this.lookupCancellation.Token);
                    if (fSharpResult.IsError)
                    {
                        return;
                    }
                    DiscoveredServerUser resultValue = fSharpResult.ResultValue;
                    if (resultValue != null)
                    {
                        SetUserName(resultValue.UserName);
                        this.Text = GetUserName();
                        resolvedUserId = GetUserId();
                        RaiseUserResolved(System.EventArgs.Empty);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Lock-free add: take a snapshot, combine, and let CompareExchange install the result only
        /// if the field still holds the snapshot. Otherwise retry with the newer value.
        /// </summary>
        public void AddUserSelectedHandler(System.EventHandler value)
        {
            System.EventHandler eventHandler = userSelected;
            System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref userSelected, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same retry loop, using Delegate.Remove. Removing a handler that is not attached leaves
        /// the list unchanged.
        /// </summary>
        public void RemoveUserSelectedHandler(System.EventHandler value)
        {
            System.EventHandler eventHandler = this.userSelected;
            System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.userSelected, value2, eventHandler2);
            } while ((object)eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same lock-free combine-and-retry loop as AddUserSelectedHandler, applied to the resolved
        /// handlers.
        /// </summary>
        public void AddUserResolvedHandler(System.EventHandler value)
        {
            System.EventHandler eventHandler = userResolved;
            System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref userResolved, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same lock-free remove loop as RemoveUserSelectedHandler, applied to the resolved
        /// handlers.
        /// </summary>
        public void RemoveUserResolvedHandler(System.EventHandler value)
        {
            System.EventHandler eventHandler = this.userResolved;
            System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.userResolved, value2, eventHandler2);
            } while ((object)eventHandler != eventHandler2);
        }

        /// <summary>
        /// The field is read once, so with no handlers attached the call does nothing.
        /// </summary>
        protected void RaiseUserSelected(System.EventArgs e)
        {
            userSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Same single-read invoke as RaiseUserSelected, applied to the resolved handlers.
        /// </summary>
        protected void RaiseUserResolved(System.EventArgs e)
        {
            userResolved?.Invoke(this, e);
        }
    }
}
