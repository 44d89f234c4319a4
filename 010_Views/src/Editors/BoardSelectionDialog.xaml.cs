/*
 * Modal dialog that lists the display names of all loaded boards except the current one. Callers
 * use ShowBoardSelection, which stores the issues and current board before the window opens, so
 * both are set by the time OnDialogLoaded starts the asynchronous load. Closing the window asks
 * the service to cancel that load. The static method returns true only when OnOkClick has set
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;

namespace Editors {

	/// <summary>
	/// Dialog that lets the user pick another board.
	/// </summary>
	internal sealed partial class BoardSelectionDialog : DialogWindowBase {
		private List<Issue> _issues;
		private Board _board;
		private readonly BoardService _boardRepository = new BoardService();

		public BoardSelectionDialog() {
			InitializeComponent();
		}

		public List<Issue> GetIssues() {
			return _issues;
		}

		private void SetIssues(List<Issue> issues) {
			_issues = issues;
		}

		public Board GetBoard() {
			return _board;
		}

		private void SetBoard(Board board) {
			_board = board;
		}

		#region Event Handling/Execution

		private async void OnDialogLoaded(object sender, RoutedEventArgs e) {
			await LoadBoardNamesAsync();
		}

		protected override void OnClosing(CancelEventArgs e) {
			_boardRepository?.CancelLoading();
			base.OnClosing(e);
		}

		private void OnOkClick(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}

		#endregion

		private async Task LoadBoardNamesAsync() {
			Tuple<List<Board>, Exception> result = await _boardRepository.LoadBoardsAsync();
			// The list is filled only when the load reported no exception and returned a list;
			// otherwise it is left as it was.
			if (result.Item2 == null && result.Item1 != null) {
				List<string> names = result.Item1.Select(board => board.DisplayName).ToList();
				// Except also removes duplicates, so boards sharing a display name appear once;
				// e.g. names A, B, A with current board B show just A.
				BoardList.ItemsSource = names.Except(new string[] { GetBoard().DisplayName });
			}
		}

		public static bool ShowBoardSelection(List<Issue> issues, Board board, Window owner) {
			BoardSelectionDialog dialog = new BoardSelectionDialog();
			dialog.SetIssues(issues);
			dialog.SetBoard(board);
			dialog.Owner = owner;
			return dialog.ShowDialog() == true;
		}
	}
}
