/*
 * Read-only text box with an action button that loads every Board in the selected Space from the
 * connected Morph server, page by page, and lets the user pick one in a picker dialog, keeping the
 * chosen board's code and display name. The action callback SelectBoardAsync calls GetBoardsList,
 * which opens or reuses a connection, shows a blocking progress dialog tied to a cancellation
 * source, and raises Completed once all pages are in. CancelLoad cancels a load in progress
 * through that shared source, and each new load cancels the previous one before replacing it.
 * Completed handlers are added and removed with lock-free compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;

namespace Views
{
    internal sealed class BoardSelectorField : ActionTextBox
    {
        /// <summary>
        /// Cancellation source for the current board load, passed to the blocking dialog and to
        /// every server call of that load; it is cancelled and then replaced at the start of each
        /// new load.
        /// </summary>
        private CancellationTokenSource _ts;
        private EventHandler _completed;
        /// <summary>
        /// Both values start empty and change only when the user confirms a board in the picker, so
        /// a dismissed picker leaves the previous selection in place.
        /// </summary>
        private string _boardCode = string.Empty;
        private string _boardDisplayName = string.Empty;

        public BoardSelectorField() : base()
        {
            // Read-only so the text can only come from the picker, through the action button.
            this.IsReadOnly = true;
            this.SetActionEnabled(true);
            this.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),
                ResourceStrings.ResolveString(548475974), this.SelectBoardAsync);
        }

        public string GetSelectedBoardCode()
        {
            return this._boardCode;
        }

        private void SetSelectedBoardCode(string v)
        {
            this._boardCode = v;
        }

        public string GetSelectedBoardName()
        {
            return this._boardDisplayName;
        }

        private void SetSelectedBoardName(string v)
        {
            this._boardDisplayName = v;
        }

        /// <summary>
        /// Returns the text to show in the box: the picked board's display name, or an empty string
        /// when the picker is dismissed or no boards are listed. The current input text is passed
        /// in as the picker's preselected value.
        /// </summary>
        private async Task<string> SelectBoardAsync(string input)
        {
            List<Board> boards = await this.GetBoardsList();

            if (!CollectionUtil.IsListNullOrEmpty(boards))
            {
                object selected = input;
                if (!DataDialog.ShowPicker(boards, ref selected, "Morph.Desktop", "Please select a Board to use.",
                                          System.Windows.Window.GetWindow(this)))
                {
                    return string.Empty;
                }

                var selectedBoard = selected as Board;
                this.SetSelectedBoardCode(selectedBoard.BoardCode);
                this.SetSelectedBoardName(selectedBoard.DisplayName);
                return selectedBoard.DisplayName;
            }
            else
            {
                MessageDialogs.ShowInformation("There are no Boards in the Space you are currently logged into.", this);
                return string.Empty;
            }
        }

        public bool IsValid()
        {
            return this.ValidateInput(ResourceStrings.ResolveString(548647207), false, null, false);
        }

        /// <summary>
        /// Returns the full board list, or null after a cancellation or a failure; failures are
        /// shown to the user here rather than thrown to the caller.
        /// </summary>
        private async Task<List<Board>> GetBoardsList()
        {
            int offset = 0;
            var boards = new List<Board>();

            try
            {
                // Checked first, so without a link or a live connection no busy cursor or progress
                // dialog appears; the thrown exception goes to the general catch below and is
                // shown in an error dialog.
                if (ServerLinkManager.GetSelectedServerLink() == null
                    || ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
                {
                    throw new Exception("Please first connect to a Morph Server.");
                }

                // The busy cursor stays until the method leaves this block, on every path
                // including exceptions.
                using var busyScope = BusyCursorScope.Begin();

                // Cancels a load still running from an earlier click before its source is
                // replaced, so only the newest load keeps going.
                this.CancelLoad();
                this._ts = new CancellationTokenSource();

                DialogLauncher.ShowBlockingDialog("Getting Boards", this._ts, null, 200);

                IServerConnection connection =
                    await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(),
                        this._ts.Token);

                // Requests pages of up to 2048 boards, advancing offset by the number actually
                // returned; for example, pages of 2048 and then 300 boards are fetched at offsets
                // 0 and 2048.
                while (true)
                {
                    // Get boards.
                    var result = await connection.ApiClient.BoardsList(connection.ApiSession,
                        ServerLinkManager.GetSelectedServerLink()?.SelectedSpaceName, offset, 2048, this._ts.Token);

                    if (result.IsError)
                        throw result.ErrorValue;

                    boards.AddRange(result.ResultValue.Item1
                        .Select(b => new Board(b.Id, b.DisplayName, b.BoardCode)));

                    // The loop continues only when the server flags more data and the page was
                    // non-empty, so an empty page ends it even if the flag stays set.
                    offset += result.ResultValue.Item1.Count;

                    // if we get 2048 then likely theres more.
                    if (result.ResultValue.Item2 && result.ResultValue.Item1.Count > 0)
                        continue;

                    // The progress dialog is closed and Completed raised only after the last page;
                    // on cancellation neither happens here.
                    DialogLauncher.OnDialogClosed();
                    this.RaiseCompleted(EventArgs.Empty);

                    return boards;
                }
            }
            catch (OperationCanceledException)
            {
                // no-op
            }
            catch (Exception ex)
            {
                DialogLauncher.OnDialogClosed();
                ExceptionDialog.ShowException(ex, "Morph.Desktop", System.Windows.Window.GetWindow(this));
            }

            // Reached after a cancellation or an error.
            return null;
        }

        public void CancelLoad()
        {
            this._ts?.Cancel();
        }

        #region Change handler Events

        /// <summary>
        /// Retries until no other thread changed _completed between the read and the swap, so
        /// concurrent adds or removes are not lost.
        /// </summary>
        public void AddCompleted(EventHandler g)
        {
            EventHandler handler = this._completed;
            EventHandler original;
            do
            {
                original = handler;
                EventHandler newHandler = (EventHandler)Delegate.Combine(original, g);
                handler = Interlocked.CompareExchange(ref this._completed, newHandler, original);
            } while ((object)handler != (object)original);
        }

        public void RemoveCompleted(EventHandler g)
        {
            EventHandler handler = this._completed;
            EventHandler original;
            do
            {
                original = handler;
                EventHandler newHandler = (EventHandler)Delegate.Remove(original, g);
                handler = Interlocked.CompareExchange(ref this._completed, newHandler, original);
            } while ((object)handler != (object)original);
        }

        private void RaiseCompleted(EventArgs e)
        {
            // The field is read once by the null-conditional call, so a handler list emptied
            // concurrently does not cause a null invocation.
            this._completed?.Invoke(this, e);
        }

        #endregion
    }
}
