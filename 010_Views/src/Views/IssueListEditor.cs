/*
 * Edits a list-issues command. BuildEditor binds the board picker and three include toggles to the
 * command's values, then starts a board load. ApplyParameter records each differing control value
 * as an old/new pair, and ResetEditor writes all four values into the command. Boards load
 * asynchronously from a BoardService, both on build and whenever the picker invokes the pick
 * action set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Commands;


namespace Views
{
  internal sealed partial class IssueListEditor : CommandControlBase
  {
    private readonly BoardService boardService = new BoardService();

    /// <summary>
    /// Counts load starts; each load keeps its own number and compares it with this field when it
    /// ends.
    /// </summary>
    private int loadGeneration;

    public IssueListEditor(IssueCommandListIssues command) : base(command)
    {
      InitializeComponent();
      BoardPicker.SetPickAction(gettingInputBoards);
    }

    public IssueCommandListIssues GetIssueCommand() => (IssueCommandListIssues)GetCommand();

    public override void BuildEditor()
    {
      // The picker is bound to the result of Clone, not to the command's own Board object,
      // together with the editor's dataset.
      comboInputBoardSetSelectValueKey(GetIssueCommand().Board.Clone());
      SetIsActive(GetIssueCommand().IncludeActive);
      SetIsSnoozed(GetIssueCommand().IncludeSnoozed);
      SetIsArchived(GetIssueCommand().IncludeArchived);

      ReleaseEditor();
    }

    public override void ApplyParameter(NamedItemCollection propertyChanges)
    {
      if (!comboInputBoardSelectedValue().Equals(GetIssueCommand().Board))
        propertyChanges.AddItem(GetIssueCommand(), nameof(IssueCommandListIssues.Board), GetIssueCommand().Board, comboInputBoardSelectedValue());

      if (IsActiveChecked != GetIssueCommand().IncludeActive)
        propertyChanges.AddItem(GetIssueCommand(), nameof(IssueCommandListIssues.IncludeActive), GetIssueCommand().IncludeActive, IsActiveChecked);

      if (IsSnoozedChecked != GetIssueCommand().IncludeSnoozed)
        propertyChanges.AddItem(GetIssueCommand(), nameof(IssueCommandListIssues.IncludeSnoozed), GetIssueCommand().IncludeSnoozed, IsSnoozedChecked);

      if (IsArchivedChecked != GetIssueCommand().IncludeArchived)
        propertyChanges.AddItem(GetIssueCommand(), nameof(IssueCommandListIssues.IncludeArchived), GetIssueCommand().IncludeArchived, IsArchivedChecked);
    }

    public override void ResetEditor()
    {
      GetIssueCommand().Board = comboInputBoardSelectedValue();
      GetIssueCommand().IncludeActive = IsActiveChecked;
      GetIssueCommand().IncludeSnoozed = IsSnoozedChecked;
      GetIssueCommand().IncludeArchived = IsArchivedChecked;
    }

    public override void OnAttached()
    {
    }

    public override void ReleaseEditor()
    {
      gettingInputBoards();
    }

    private bool IsActiveChecked => IncludeActiveToggle.IsChecked.Value;

    private void SetIsActive( bool b ) => IncludeActiveToggle.IsChecked = b;

    private bool IsSnoozedChecked => IncludeSnoozedToggle.IsChecked.Value;

    private void SetIsSnoozed( bool b ) => IncludeSnoozedToggle.IsChecked = b;

    private bool IsArchivedChecked => IncludeArchivedToggle.IsChecked.Value;

    private void SetIsArchived( bool b ) => IncludeArchivedToggle.IsChecked = b;


    private TypifiedNamedValue comboInputBoardSelectedValue() => BoardPicker.TypifiedNamedValue;

    private void comboInputBoardSetSelectValueKey( TypifiedNamedValue column ) => BoardPicker.Bind(column, GetDataset());


    private async void gettingInputBoards()
    {
      // Example: a second pick while the first load awaits raises the counter to 2. The first
      // load's finally then sees 1 != 2 and leaves the picker active for the second load.
      int generation = ++loadGeneration;
      BoardPicker.ActivatePicker();
      OnAttached();
      // Any load still running in the service is asked to cancel before this one starts. If that
      // load then throws OperationCanceledException, the exception is swallowed and the pages stay
      // as they are.
      cancelLoading();

      try
      {
        Tuple<List<Board>, Exception> result = await boardService.LoadBoardsAsync();
        if (result.Item2 != null)
          throw result.Item2;

        // Each board becomes a label and key pair; a board with code "B1" and name "Sales" shows
        // as "B1-Sales" with key "B1".
        BoardPicker.SetPages(result.Item1.Select(b => new Tuple<string, string>($"{b.BoardCode}-{b.DisplayName}", b.BoardCode)).ToList());
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception)
      {
        // A failed load, including an exception returned in the result's second item, clears the
        // picker's pages.
        BoardPicker.SetPages(null);
      }
      finally
      {
        // Runs on success, failure and cancellation; the picker is deactivated only when the
        // latest load ends.
        if (generation == loadGeneration)
        {
          BoardPicker.DeactivatePicker();
          OnAttached();
        }
      }
    }
    private void cancelLoading() => boardService?.CancelLoading();
  }
}
