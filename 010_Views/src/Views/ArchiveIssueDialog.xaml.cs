/*
 * Edits an archive-issue command through a board selector and an issue-id input bound to clones of
 * the command's values. BuildEditor binds the inputs and then starts a board load, and the
 * selector's pick action restarts the same load. ApplyParameter records values that differ from
 * the command, and ResetEditor writes the edited values into it. The issue input's async picker
 * lists the issues of the currently selected board and returns the chosen issue's slug. A
 * generation counter shared by overlapping board loads decides which load ends the picker's busy
 * state.
 */
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Binding = System.Windows.Data.Binding;

namespace Views;

internal sealed partial class ArchiveIssueDialog : CommandControlBase {

	private readonly BoardService boardService = new BoardService();
	private readonly IssueService issueService = new IssueService();
	/// <summary>
	/// Incremented when each load starts; a load compares its captured value on exit to learn
	/// whether a newer load has begun since.
	/// </summary>
	private int boardLoadGeneration;

	/// <summary>
	/// Returns the chosen issue's slug, or an empty string when no board is set, the board has no
	/// issues, or the picker is dismissed.
	/// </summary>
	private async Task<string> SelectIssue(string currentValue) {
		// Reads the board code from the selector's current value rather than the command's stored
		// Board, so a selection that has not been applied is still used.
		var boardCode = BoardSelector.TypifiedNamedValue.GetTextValue(GetCommand().Action);
		if (string.IsNullOrEmpty(boardCode))
		{
			MessageDialogs.ShowError("UI.NotSet", this);
			return string.Empty;
		}
		// Only Item1, the issue list, is inspected; a null or empty list produces the no-match
		// error.
		var response = await issueService.GetIssuesAsync(boardCode, true, true, false);
		if (CollectionUtil.IsListNullOrEmpty(response.Item1))
		{
			MessageDialogs.ShowError("UI.NoMatch", this);
			return string.Empty;
		}

		// The picker starts from the current text and replaces selectedIssue through ref when
		// confirmed; the cast below treats the confirmed value as an Issue.
		object selectedIssue = currentValue;
		if (ItemPickerDialog.ShowPicker(
			response.Item1,
			ref selectedIssue,
			"UI.ChooseTheItem",
			"UI.Issue",
			Window.GetWindow(this)))
		{
			return ((Issue)selectedIssue).Slug;
		}

		return string.Empty;
	}
	private async void LoadBoards()
	{
		// Captured before any await, so this run can tell in finally whether a later call has
		// since incremented the counter.
		int generation = ++boardLoadGeneration;
		try
		{
			BoardSelector.ActivatePicker();
			OnAttached();
			// Cancels loading on the shared service; an earlier run ending with
			// OperationCanceledException is swallowed by the first catch.
			CancelBoardLoading();

			var response = await boardService.LoadBoardsAsync();
			// An error carried in Item2 is rethrown so that the general catch clears the
			// selector's pages.
			if (response.Item2 != null)
				throw response.Item2;
			
			// Each board becomes a display/value pair: code INV with display name Invoices shows
			// as "INV (Invoices)" and yields "INV".
			BoardSelector.SetPages(
				response.Item1.Select(b => new Tuple<string, string>(
					b.BoardCode + " (" + b.DisplayName + ")", b.BoardCode))
					.ToList());
		}
		catch (OperationCanceledException) { }
		catch (Exception)
		{
			BoardSelector.SetPages(null);
		}
		finally
		{
			// Runs on every exit path; only the latest load deactivates the picker, so a cancelled
			// older load leaves it active while the newer one runs.
			if (generation == boardLoadGeneration)
			{
				BoardSelector.DeactivatePicker();
				OnAttached();
			}
		}
	}

	private void CancelBoardLoading()
	{
		boardService?.CancelLoading();
	}

	/// <summary>
	/// Returns the command object editable in this view.
	/// </summary>
	public new IssueCommandArchiveIssue GetCommand() => (IssueCommandArchiveIssue)base.GetCommand();

	/// <summary>
	/// Overrides parent implementation.
	/// </summary>
	public override void BuildEditor()
	{
		// Binds clones, so edits reach the command only when ResetEditor assigns them;
		// ReleaseEditor then starts the board load.
		BoardSelector.Bind(GetCommand().Board.Clone(), GetDataset());
		IssueIdInput.SetValueWithColumns(GetCommand().IssueId.Clone(), GetDataset());
		ReleaseEditor();
	}

	public override void ApplyParameter(NamedItemCollection note)
	{
		// Adds an entry only for a property whose edited value differs, carrying the old and the
		// new value.
		if (!BoardSelector.TypifiedNamedValue.Equals(GetCommand().Board))
			note.AddItem(GetCommand(), nameof(IssueCommandArchiveIssue.Board), GetCommand().Board, BoardSelector.TypifiedNamedValue);
		if (!IssueIdInput.TypifiedText.Equals(GetCommand().IssueId))
			note.AddItem(GetCommand(), nameof(IssueCommandArchiveIssue.IssueId), GetCommand().IssueId, IssueIdInput.TypifiedText);
	}

	public override void ResetEditor()
	{
		GetCommand().Board = BoardSelector.TypifiedNamedValue;
		GetCommand().IssueId = IssueIdInput.TypifiedText;
	}

	public override void OnAttached()
	{

	}

	public override void ReleaseEditor()
	{
		LoadBoards();
	}


	#region Constructor
	public ArchiveIssueDialog(IssueCommandArchiveIssue command) : base(command) {
    	InitializeComponent();
		// Picking from the selector reruns LoadBoards, which bumps the generation so any earlier
		// load cannot end the busy state.
		BoardSelector.SetPickAction(LoadBoards);
		IssueIdInput.SetValueWithColumns(new TypifiedText(TypifiedTextType.Text), GetDataset());
		IssueIdInput.HideListOption();
		IssueIdInput.ShowAsyncInputPicker(ResourceLoader.GetImage("/Images/select"), "UI.Select", SelectIssue);

	}
	#endregion
}
