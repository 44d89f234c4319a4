/*
 * A WPF user control that lists alert boards from a BoardRepository and lets the user add, open
 * and remove them, raising events so a host can react. LoadBoards fetches the boards, replaces the
 * Boards collection and binds it to ListBoards, then calls RefreshView, which decides whether the
 * list, the status text and the add button are visible. The errorMessage field is shared state:
 * LoadBoards clears it when it starts and sets it on failure, and RefreshView reads it. The
 * constructor only calls RefreshView, so no boards appear until LoadBoards runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for AlertsUC.xaml
    /// </summary>
    public sealed partial class AlertsUC : UserControl
    {
        /// <summary>
        /// LoadBoards replaces this field with a new collection rather than refilling it, so a
        /// reference taken earlier by outside code stops tracking the list.
        /// </summary>
        public ObservableCollection<Board> Boards = new ObservableCollection<Board>();
        private readonly BoardRepository dataDelegate = new BoardRepository();
        private string errorMessage = string.Empty;

        public event ObjectEventHandler<Board> BoardOpened;
        public event ObjectEventHandler<Board> BoardAdded;
        public event ObjectEventHandler<Board> BoardChanged;
        public event ObjectEventHandler<Board> BoardRemoved;

        public AlertsUC()
        {
            InitializeComponent();
            RefreshView();
        }

        private void EditAlerts_Click(object sender, RoutedEventArgs e)
        {
            AddBoard();
        }

        private void ListBoardButton_Click(object sender, RoutedEventArgs e)
        {
            // A sender that is not a ColumnMessageBlock makes the cast throw; a Tag that is not a
            // Board yields null, and the click does nothing.
            Board board = ((ColumnMessageBlock)sender).Tag as Board;
            if (board != null)
            {
                RaiseBoardOpened(board);
            }
        }

        private void RemoveBoardButton_Click(object sender, RoutedEventArgs e)
        {
            Board board = ((Morph.Controls.ImageButton)sender).Tag as Board;
            if (board != null)
            {
                RemoveBoard(board);
            }
        }

        private async void AddBoard()
        {
            // A null result from the editor ends the method without contacting the repository.
            Board board = BoardEditorDialog.EditBoard(Window.GetWindow(this));
            if (board != null)
            {
                // The repository's returned board replaces the edited one; null means nothing was
                // created, so there is no reload and no event.
                board = await dataDelegate.CreateBoard(board, Window.GetWindow(this));
                if (board != null)
                {
                    // The whole list is reloaded instead of inserting the new board, and
                    // BoardAdded is raised only after the reload has finished.
                    await LoadBoards();
                    RaiseBoardAdded(board);
                }
            }
        }

        public void RefreshView()
        {
            if (ServerLinkManager.Status == ConnectionState.Connected)
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    // flag is true when there is at least one board, and it chooses between
                    // showing the list and showing the empty-list text.
                    bool flag = !CollectionUtil.IsListNullOrEmpty(Boards);
                    statusText.Text = "No alert boards to display";
                    WpfUtil.SetVisibility(flag, ListBoards);
                    WpfUtil.SetVisibility(!flag, statusText);
                    WpfUtil.SetVisibility(visibility: true, addButton);
                }
                else
                {
                    // A stored load error hides both the list and the add button, so the user sees
                    // only the message.
                    statusText.Text = errorMessage;
                    WpfUtil.SetVisibility(visibility: true, statusText);
                    WpfUtil.SetVisibility(false, ListBoards, addButton);
                }
            }
            else
            {
                // The connection check comes first, so a disconnected state hides any stored error
                // message.
                statusText.Text = "Not connected to Fulcrum Servers";
                WpfUtil.SetVisibility(visibility: true, statusText);
                WpfUtil.SetVisibility(false, ListBoards, addButton);
            }
        }

        public async System.Threading.Tasks.Task LoadBoards()
        {
            try
            {
                // Clearing the error before loading lets a successful reload show the list again
                // after an earlier failure.
                errorMessage = string.Empty;
                loadingOverlay.ShowSavingImage(string.Empty, 50, ListBoards, statusText, addButton);
                var boardGetTuple = await dataDelegate.FilterBoardsByContribute(null);
                // A failure comes back as the tuple's second item; rethrowing it sends it through
                // the general catch below, so both failure paths are handled the same way.
                if (boardGetTuple.Item2 != null)
                {
                    throw boardGetTuple.Item2;
                }

                // A null or empty result becomes an empty collection, so after a successful load
                // ItemsSource is never null.
                Boards = (!CollectionUtil.IsListNullOrEmpty(boardGetTuple.Item1)
                    ? new ObservableCollection<Board>(boardGetTuple.Item1)
                    : new ObservableCollection<Board>());
                ListBoards.ItemsSource = Boards;
                loadingOverlay.SetBusy(false);
                RefreshView();
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            catch (Exception e)
            {
                // The exception's message is stored, and RefreshView then shows it in place of the
                // list.
                errorMessage = e.Message;
                ListBoards.ItemsSource = null;
                loadingOverlay.SetBusy(false);
                RefreshView();
            }
        }

        public void RenameBoardInList(Board board)
        {
            if (!CollectionUtil.IsListNullOrEmpty(Boards))
            {
                // Boards are matched by Id, not by reference, and SingleOrDefault throws if two
                // boards share an Id.
                Board matchingBoard = Boards.SingleOrDefault(b => b.Id == board.Id);
                if (matchingBoard != null)
                {
                    // Only the display name is changed, in place; the list is not reloaded.
                    matchingBoard.DisplayName = board.DisplayName;
                }
            }
        }

        protected void RaiseBoardOpened(Board board)
        {
            // With no subscribers the null-conditional call does nothing.
            BoardOpened?.Invoke(this, new ObjectEventArgs<Board>(board));
        }

        protected void RaiseBoardAdded(Board board)
        {
            BoardAdded?.Invoke(this, new ObjectEventArgs<Board>(board));
        }

        protected void RaiseBoardChanged(Board board)
        {
            BoardChanged?.Invoke(this, new ObjectEventArgs<Board>(board));
        }

        protected void RaiseBoardRemoved(Board board)
        {
            BoardRemoved?.Invoke(this, new ObjectEventArgs<Board>(board));
        }

        private async void RemoveBoard(Board board)
        {
            if (board != null)
            {
                // The details decide which confirmation is shown: a board with any IssuesSection
                // gets the in-use warning, and any other board gets a prompt with its quoted name.
                var getDetailsTuple = await dataDelegate.GetBoardDetails(board.Id);

                if (getDetailsTuple.Item1 != null &&
                    getDetailsTuple.Item1.Sections.Any(s => s is IssuesSection))
                {
                    if (!ConfirmDialog.Show(
                            Localizer.Localize("Remove Alert Board"),
                            Localizer.Localize("This alert board is in use by Fulcrum Mobile. Are you sure you want to remove it?"),
                            Window.GetWindow(this)))
                    {
                        return;
                    }
                }
                else if (!DialogHelper.Confirm(string.Format(
                             Localizer.Localize("Are you sure you want to remove '{0}'?"),
                             StringUtil.InDoubleQuotes(board.DisplayName)), null))
                {
                    return;
                }
                
                // After the repository confirms the removal, the board is removed from the local
                // collection without a reload, the view is refreshed, and then BoardRemoved is
                // raised.
                bool wasRemoved = await dataDelegate.RemoveBoard(board, Window.GetWindow(this));
                if (wasRemoved)
                {
                    Boards.Remove(board);
                    RefreshView();

                    RaiseBoardRemoved(board);
                }
            }
        }
    }
}
