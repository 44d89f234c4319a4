/*
 * Hosts the action search results and the extended-search switch by wrapping a single
 * AddActionButtonsControl, forwarding its item-state events and turning its search-option toggles
 * into configuration changes. Each call to Refresh cancels the search in flight, waits on a
 * one-slot semaphore, pauses 300 ms and then runs RefreshCore. RefreshCore rebuilds the button
 * list in three steps: primary hits, then secondary and external hits, then a link that counts
 * matching hidden actions. Clicking that link opens the hidden-actions dialog through the
 * enclosing AddActionControl.
 */
using Serilog;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Workflow.ActionCatalog
{
    internal class AddActionSearchResultsControl : UserControl
    {
        #region Properties

        /// <summary>
        /// The only child of this control; every button, hint and focus request goes through it.
        /// </summary>
        private readonly AddActionButtonsControl _actionButtonsControl;

        #endregion

        #region Constructors

        public AddActionSearchResultsControl()
        {
            _actionButtonsControl = new AddActionButtonsControl();
            _actionButtonsControl.ItemStateChanged += (s, e) => OnItemStateChanged(e);
            // The extended-search block and the help-me-choose entry are added once, here, before
            // any results. The later Clear calls in RefreshCore are assumed to leave them in
            // place.
            _actionButtonsControl.AddExtendedSearchBlock();
            _actionButtonsControl.AddHelpMeChoose();
            _actionButtonsControl.EnablingExtendedSearch += actionButtonsControl_EnablingExtendedSearch;
            _actionButtonsControl.SearchOptionsChanged += actionButtonsControl_SearchOptionsChanged;
            Content = _actionButtonsControl;
        }

        private void actionButtonsControl_SearchOptionsChanged(object sender, ObjectEventArgs<bool> e)
        {
            var useExtendedSearch = e.Object;
            // The choice is stored in the global configuration before listeners hear of it.
            // RefreshCore reads this flag on the next refresh.
            Global.Configuration.UseExtendedSearch = useExtendedSearch;
            OnSearchOptionsChanged(useExtendedSearch);

            _actionButtonsControl.ShowExtendedSearch(useExtendedSearch);
            if (!useExtendedSearch)
            {
                // Turning extended search off also empties its block, so stale extended results do
                // not stay on screen.
                _actionButtonsControl.ClearExtendedSearch();
            }
        }

        private void actionButtonsControl_EnablingExtendedSearch(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Enabling extended search is vetoed unless the user gives third-party consent, asked
            // with this control's window as owner.
            if (!Global.GetUserThirdPartyConsent(Window.GetWindow(this)))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Resolved on each use by searching this control's parents. It is null when the control is
        /// not placed inside an AddActionControl.
        /// </summary>
        private AddActionControl AddActionControl => WpfUtil.FindParentByType<AddActionControl>(this);

        /// <summary>
        /// One slot, so only one debounce-and-render pass runs at a time. A newer Refresh waits
        /// here until the older pass has stopped.
        /// </summary>
        private readonly SemaphoreSlim _debounceSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Token source of the newest Refresh. Cancelling it stops the pending delay or render loop
        /// of the search it belongs to.
        /// </summary>
        private System.Threading.CancellationTokenSource _pendingSearch = new System.Threading.CancellationTokenSource();
        private const int DebounceDelayMs = 300;
        /// <summary>
        /// After every 10 buttons the render loops pause briefly so the UI can draw between
        /// batches.
        /// </summary>
        private const int YieldThreshold = 10;

        private async System.Threading.Tasks.Task RefreshCore(string filter, System.Threading.CancellationToken token)
        {
            int count = 0;
            _actionButtonsControl.Clear();
            // A null filter gives a null length, which compares false, so only non-null filters of
            // 0 or 1 characters stop here. The list has already been cleared at that point.
            if (filter?.Length < 2)
            {
                return;
            }

            var searchResult = await ActionSearchCoordinator.GetInstance().SearchAsync(filter, token);
            if (searchResult == null)
            {
                return;
            }

            var primaryResults = await searchResult.GetPrimaryResults().Task;
            token.ThrowIfCancellationRequested();
            // With no primary hits and extended search off, nothing more is shown, not even the
            // hidden-actions hint.
            if (!primaryResults.Any() && !Global.Configuration.UseExtendedSearch)
            {
                return;
            }

            var resultButtonSetup = default(AddActionButtonsControl.ActionButtonDescriptor);
            resultButtonSetup.SetSize(1f);
            resultButtonSetup.SetMode(AddActionButtonsControl.ActionButtonDescriptor.DescriptionMode.Primary);
            foreach (var resultItem in primaryResults)
            {
                _actionButtonsControl.AddActionButton(resultItem.GetHelpTopic(), resultButtonSetup);
                count++;
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // The count runs across both loops. For example, 7 primary and 3 secondary buttons
                // trigger a pause after the third secondary button, at a count of 10.
                if (count >= YieldThreshold && count % YieldThreshold == 0)
                {
                    await System.Threading.Tasks.Task.Delay(1, token);
                }
            }

            var secondaryResults = await searchResult.GetSecondaryResults().Task;
            var externalResults = await searchResult.GetExternalResults().Task;
            foreach (var resultItem in secondaryResults.Concat(externalResults))
            {
                var buttonSetup = default(AddActionButtonsControl.ActionButtonDescriptor);
                // Extended buttons are sized by their own score, while primary buttons use a fixed
                // size of 1.
                buttonSetup.SetSize(resultItem.GetScore());
                buttonSetup.SetMode(resultItem.GetSource() == ActionSearchCoordinator.SearchResultItem.SearchItemKind.Secondary
                    ? AddActionButtonsControl.ActionButtonDescriptor.DescriptionMode.Secondary
                    : AddActionButtonsControl.ActionButtonDescriptor.DescriptionMode.External);
                _actionButtonsControl.AddExtendedActionButton(resultItem.GetHelpTopic(), buttonSetup);

                count++;
                if (token.IsCancellationRequested)
                {
                    return;
                }
                if (count >= YieldThreshold && count % YieldThreshold == 0)
                {
                    await System.Threading.Tasks.Task.Delay(1, token);
                }
            }

            // add hint for hidden actions
            var hiddenMappings = Global.Configuration
                .ActionCatalog
                .GetCurrentMappings()
                .Where(b => IsMatch(b, filter)); // hidden filter

            // Hidden mappings are matched with the same IsMatch rule that the hidden-actions
            // dialog uses.
            var countHidden = hiddenMappings.Count();
            if (countHidden > 0)
            {
                var many = string.Empty;
                // The wording depends on whether any result buttons were added: "hidden ... match"
                // when they were, "We've found" when the list is otherwise empty.
                if (_actionButtonsControl.HasActionButtons)
                {
                    many = (countHidden == 1)
                    ? string.Format(Localizer.Localize("{0} hidden action matches your terms"), 1)
                    : string.Format(Localizer.Localize("{0} hidden actions match your terms"), countHidden);
                }
                else
                {
                    many = (countHidden == 1)
                    ? string.Format(Localizer.Localize("We've found {0} action that matches your terms"), 1)
                    : string.Format(Localizer.Localize("We've found {0} actions that match your terms"), countHidden);
                }

                var lbl = ControlFactory.CreateLinkTextBlock(
                    many,
                    new Thickness(10),
                    null,
                    HorizontalAlignment.Left,
                    VerticalAlignment.Center,
                    null,
                    null,
                    false,
                    false,
                    null);
                lbl.Clicked += (s, e) =>
                {
                    // The filter is handed to the dialog so that it opens already narrowed to
                    // these matches. Nothing happens when no AddActionControl parent is found.
                    AddActionControl?.ShowHiddenActionsDialog(filter);
                };
                _actionButtonsControl.AddControl(lbl);
            }

        }

        public bool FocusFirstActionButton()
        {
            return _actionButtonsControl.FocusFirstActionButton();
        }

        public bool ShowDescriptions
        {
            get => _actionButtonsControl.ShowDescriptions;
            set => _actionButtonsControl.ShowDescriptions = value;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A null, empty or whitespace filter matches every mapping. Otherwise the filter must
        /// occur, ignoring case, in DisplayName or, failing that, in MiniHelp. For example, "mail"
        /// matches a DisplayName of "Send Mail".
        /// </summary>
        public static bool IsMatch(ActionInfo mapping, string filter)
        {
            var found = false;
            if (!string.IsNullOrWhiteSpace(filter))
            {
                found = StringUtil.StringContainsCaseInsensitive(mapping.DisplayName, filter);
                if (!found)
                {
                    found = StringUtil.StringContainsCaseInsensitive(mapping.MiniHelp, filter);
                }

                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Events

        public event ObjectEventHandler<Tuple<string, ActionItemState>> ItemStateChanged;
        public event ObjectEventHandler<bool> SearchOptionsChanged;

        /// <summary>
        /// Re-raises the inner buttons control's item-state change with this control as the sender.
        /// </summary>
        protected void OnItemStateChanged(ObjectEventArgs<Tuple<string, ActionItemState>> e)
        {
            ItemStateChanged?.Invoke(this, e);
        }

        protected virtual void OnSearchOptionsChanged(bool useExtendedSearch)
        {
            SearchOptionsChanged?.Invoke(this, new ObjectEventArgs<bool>(useExtendedSearch));
        }

        #endregion

        /// <summary>
        /// An async void handler, so every failure is caught and logged here instead of reaching
        /// the caller.
        /// </summary>
        public async void Refresh(string filter)
        {
            try
            {
                // The old search is cancelled before waiting on the semaphore, so a running pass
                // exits early and frees the slot.
                _pendingSearch.Cancel();
                var previous = _pendingSearch;
                var cts = new System.Threading.CancellationTokenSource();
                _pendingSearch = cts;
                await _debounceSemaphore.WaitAsync();
                try
                {
                    // The previous token source is disposed only after the semaphore is acquired,
                    // when the search that used it has stopped.
                    previous.Dispose();

                    // Further typing within 300 ms cancels this delay, and only the last filter is
                    // searched.
                    await System.Threading.Tasks.Task.Delay(DebounceDelayMs, cts.Token);
                    await RefreshCore(filter, cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // superseded by a newer refresh, ignore
                }
                finally
                {
                    _debounceSemaphore.Release();
                }
            }
            catch (Exception ex)
            {
                Loggers.App.Error(ex, "Could not refresh search results.");
            }
        }
    }
}
