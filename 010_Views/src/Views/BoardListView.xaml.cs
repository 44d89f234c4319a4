/*
 * Lists the boards returned by the repository and switches between that list and a status text
 * according to connection state, the last load error and whether any boards came back.
 * LoadBoardsAsync clears the stored error, shows the loader over the list and status text, and
 * awaits the repository's pair of result and exception. It then replaces the bound collection or
 * records the error, and finishes with RefreshView. RefreshView reads both _errorMessage and
 * boards, so those two must be set before it runs. Clicking an item whose Tag holds a Board raises
 * BoardSelected with that board.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for BoardListView.xaml
/// </summary>
public sealed partial class BoardListView : UserControl
{
    public event ObjectEventHandler<Board> BoardSelected;
    public ObservableCollection<Board> boards = new();

    #region Fields

    readonly BoardService _repository = new();
    string _errorMessage = string.Empty;
    #endregion

    #region Ctor

    public BoardListView()
    {
        InitializeComponent();
        // No load has run yet, so boards is empty and the status text is shown in place of the
        // list.
        RefreshView();
    }
    #endregion

    void BoardLink_Click(object sender, RoutedEventArgs e)
    {
        //raise an event that a board has been selected so that it can be opened
        if (sender is FrameworkElement element && element.Tag is Board board)
        {
            OnBoardSelected(board);
        }
    }

    #region Methods

    public void RefreshView()
    {
        // The disconnected case comes first and wins over both a stored error and an empty list.
        if (ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
        {
            statusText.Text = ResourceStrings.ResolveString(548475918);
            WpfUtil.SetVisibility(true, statusText);
            WpfUtil.SetVisibility(false, boardsList);
            return;
        }
        if (string.IsNullOrEmpty(_errorMessage))
        {
            // Null and empty both count as not found, so zero boards hides the list and shows the
            // status text.
            bool found = !CollectionUtil.IsListNullOrEmpty(boards);
            statusText.Text = ResourceStrings.ResolveString(548476021);
            WpfUtil.SetVisibility(found, boardsList);
            WpfUtil.SetVisibility(!found, statusText);
        }
        else
        {
            statusText.Text = _errorMessage;
            WpfUtil.SetVisibility(true, statusText);
            WpfUtil.SetVisibility(false, boardsList);
        }
    }

    public async Task LoadBoardsAsync()
    {
        try
        {
            _errorMessage = string.Empty;
            loaderPanel.ShowAfterDelay(string.Empty, 50, [boardsList, statusText], null);

            (List<Board> boardList, Exception exception) = await _repository.LoadBoardsAsync();

            if (exception != null)
            {
                // A returned exception is thrown so it takes the same catch path as one thrown by
                // the call itself.
                throw exception;
            }

            // The field gets a new collection object, which is why ItemsSource is reassigned on
            // the next line.
            boards = !CollectionUtil.IsListNullOrEmpty(boardList) ? new ObservableCollection<Board>(boardList) : [];

            boardsList.ItemsSource = boards;
            loaderPanel.Hide(false);
            RefreshView();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // RefreshView shows this message in place of the list unless the connection is down.
            _errorMessage = ex.Message;
            boardsList.ItemsSource = null;
            loaderPanel.Hide(false);
            RefreshView();
        }
    }

    void OnBoardSelected(Board board)
    {
        BoardSelected?.Invoke(this, new ObjectEventArgs<Board>(board));
    }

    #endregion
}
