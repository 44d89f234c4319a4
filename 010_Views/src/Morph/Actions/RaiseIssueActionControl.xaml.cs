using System.Windows;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.Wpf.Common.Utils;
using System.Linq;
using Views;

namespace Morph.Actions
{
	/// <summary>
	/// GUI element for editing action properties
	/// </summary>
	internal partial class RaiseIssueActionControl : ActionEditorBase
	{
		#region Private fields

		private readonly BoardService _boardsHelper = new BoardService();
		private readonly IssueService _issuesHelper = new IssueService();
		private int _boardsLoadGeneration;
		private int _issueTypesLoadGeneration;
		private int _issueStatesLoadGeneration;

		#endregion Private fields

		#region Constructors

		/// <summary>
		/// Creates a new control
		/// </summary>
		public RaiseIssueActionControl()
		{
			InitializeComponent();
			ctlBoard.SetPickAction(ShowBoards);
			ctlIssueType.SetPickAction(ShowIssueTypes);
			ctlIssueState.SetPickAction(ShowIssueStates);
			ctlSubject.HideListOption();
			ctlIdempotencyKey.HideListOption();
		}

		#endregion Constructors

		#region Public properties
		public RaiseIssueAction CastedAction { get { return (RaiseIssueAction)Action; } }

		#endregion Public properties

		#region Public methods

		public override void ShowPropertiesOverride()
		{
			// Values are cloned so editing in the controls leaves the action unchanged until
			// Apply; GetPropertyChangesOverride relies on this to compare old against new.
			Board = CastedAction.Board.Clone();
			Subject = CastedAction.Subject.Clone();
			IssueType = CastedAction.IssueType.Clone();
			Assignee = CastedAction.Assignee.Clone();
			IssueState = CastedAction.IssueState.Clone();
			IssueDescription = CastedAction.IssueDescription;
			AddFirstRowBelowDescription = CastedAction.AddFirstRowBelowDescription;
			UseDueDate = CastedAction.UseDueDate;
			DueDate = CastedAction.DueDate.Clone();
			Attachments = CastedAction.Attachments.Clone();
			AppendColumnWithIssueCode = CastedAction.AppendColumnWithIssueCode;
			RaiseAlreadyOpenIssueOption = CastedAction.RaiseAlreadyOpenIssueOption;
			IdempotencyKey = CastedAction.IdempotencyKey.Clone();
			// The three lists are loaded after the values are bound, and each load runs in the
			// background while the rest of the panel is shown.
			ShowBoards();
			ShowIssueTypes();
			ShowIssueStates();
			// Called last so message labels, due-date visibility and the key editor's enabled
			// state reflect the values just loaded.
			SetAvailabilityOfControls();
		}
		public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
		{
			if (!Board.Equals(CastedAction.Board)) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_BOARD", CastedAction.Board, Board); }
			if (!Assignee.Equals(CastedAction.Assignee)) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_ASSIGNEE", CastedAction.Assignee, Assignee); }
			if (!Subject.Equals(CastedAction.Subject)) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_NEW_ROW_NEW_ROW_TITLE", CastedAction.Subject, Subject); }
			if (!IssueType.Equals(CastedAction.IssueType)) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_ISSUE_TYPE", CastedAction.IssueType, IssueType); }
			if (!IssueState.Equals(CastedAction.IssueState)) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_ISSUE_STATE", CastedAction.IssueState, IssueState); }
			if (IssueDescription != CastedAction.IssueDescription) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_ISSUE_DESCRIPTION", CastedAction.IssueDescription, IssueDescription); }
			if (AddFirstRowBelowDescription != CastedAction.AddFirstRowBelowDescription) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_ADD_FIRST_ROW_BELOW_DESCRIPTION", CastedAction.AddFirstRowBelowDescription, AddFirstRowBelowDescription); }
			if (UseDueDate != CastedAction.UseDueDate) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PARAMETER_USE_DUE_DATE", CastedAction.UseDueDate, UseDueDate); }
			// A changed due date counts only while the due date is in use; Apply stores an empty
			// TypifiedDate otherwise.
			if (UseDueDate && !DueDate.Equals(CastedAction.DueDate)) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PARAMETER_DUE_DATE", CastedAction.DueDate, DueDate); }
			// Attachments are compared item by item with IssueAttachmentDefinitionComparer; a null
			// collection from the editor is never reported as a change.
			if (Attachments != null && !Attachments.SequenceEqual(CastedAction.Attachments, new IssueAttachmentDefinitionComparer())) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PARAMETER_PATHS", CastedAction.Attachments, Attachments); }
			if (AppendColumnWithIssueCode != CastedAction.AppendColumnWithIssueCode) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_APPEND_COLUMN_WITH_ISSUE_CODE", CastedAction.AppendColumnWithIssueCode, AppendColumnWithIssueCode); }
			if (RaiseAlreadyOpenIssueOption != CastedAction.RaiseAlreadyOpenIssueOption) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PARAMETER_RAISE_ALREADY_OPEN_ISSUE_OPTION", CastedAction.RaiseAlreadyOpenIssueOption, RaiseAlreadyOpenIssueOption); }
			// The key is compared only when updating an existing issue, since Apply writes it back
			// only in that mode; in other modes an edited key is neither reported nor saved.
			if (RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UpdateExistingIssue && !IdempotencyKey.Equals(CastedAction.IdempotencyKey)) { propertyChanges.AddItem("HS_ACTION_CONTROL_TEXT_PROPERTY_IDEMPOTENCY_KEY", CastedAction.IdempotencyKey, IdempotencyKey); }
		}

		public override void Apply()
		{
			CastedAction.Board = Board;
			CastedAction.Subject = Subject;
			CastedAction.IssueType = IssueType;
			CastedAction.IssueState = IssueState;
			// Assignee is stored as a copy so later edits in the control do not change the action
			// before the next Apply.
			CastedAction.Assignee = Assignee.Clone();
			CastedAction.IssueDescription = IssueDescription;
			CastedAction.AddFirstRowBelowDescription = AddFirstRowBelowDescription;
			CastedAction.UseDueDate = UseDueDate;
			// An unused due date is reset to an empty value so a stale date is not kept on the
			// action.
			CastedAction.DueDate = UseDueDate ? DueDate : new TypifiedDate();
			CastedAction.Attachments = Attachments;
			CastedAction.AppendColumnWithIssueCode = AppendColumnWithIssueCode;
			CastedAction.RaiseAlreadyOpenIssueOption = RaiseAlreadyOpenIssueOption;
			if (RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UpdateExistingIssue)
			{
				// In any other mode the action keeps its previous key untouched rather than having
				// it cleared.
				CastedAction.IdempotencyKey = IdempotencyKey;
			}
		}
		public override void Dispose()
		{	
			// Pending loads are cancelled before base disposal so no background result reaches the
			// controls of a closed panel.
			ctlAttachments.RefreshAttachmentRows();
			_boardsHelper.CancelLoading();
			_issuesHelper.CancelIssueStates();
			_issuesHelper.CancelIssueTypes();
			base.Dispose();
		}
		public override ActionContainer Container
        {
            get => base.Container;
            set
            {
                base.Container = value;
                // The attachments editor needs the project of the new container, so it is updated
                // each time the container is set.
                ctlAttachments.SetProject(GetProject());
            }
        }
        public override ActionBase Action
        {
            get => base.Action;
            set
            {
                base.Action = value;
				// Refreshed whenever the action is replaced, so the attachments editor offers that
				// action's input columns and module parameters.
				ctlAttachments.SetMetaDataset(Action.FirstInput);
				ctlAttachments.SetParameters(Action.Module.Parameters);
            }
        }
		#endregion Public methods

		#region Private properties

		/// <summary>
		/// Target Morph Board
		/// </summary>
		private TypifiedNamedValue Board
		{
			get => ctlBoard.TypifiedNamedValue;
			set => ctlBoard.Bind(value, GetFirstInput());
		}
		/// <summary>
		/// Subject of the new issue
		/// </summary>
		private TypifiedText Subject
		{
			get => ctlSubject.TypifiedText;
			set => ctlSubject.SetValueWithColumns(value, GetFirstInput());
		}
		/// <summary>
		/// IssueType of the new issue
		/// </summary>
		private TypifiedNamedValue IssueType
		{
			get => ctlIssueType.TypifiedNamedValue;
			set => ctlIssueType.Bind(value, GetFirstInput());
		}
		/// <summary>
		/// State of the issue
		/// </summary>
		private TypifiedNamedValue IssueState
		{
			get => ctlIssueState.TypifiedNamedValue;
			set => ctlIssueState.Bind(value, GetFirstInput());
		}
		/// <summary>
		/// Issue description
		/// </summary>
		private string IssueDescription
		{
			get => ctlDescription.Text;
			set => ctlDescription.Text = value;
		}
		/// <summary>
		/// Whether to add first row below description
		/// </summary>
		private bool AddFirstRowBelowDescription
		{
			get => chkAddFirstRowBelowDescription.IsChecked.GetValueOrDefault();
			set => chkAddFirstRowBelowDescription.IsChecked = value;
		}
		/// <summary>
		/// Whether to set a due date on the new issue
		/// </summary>
		private bool UseDueDate
		{
			get => chkUseDueDate.IsChecked.GetValueOrDefault();
			set => chkUseDueDate.IsChecked = value;
		}
		/// <summary>
		/// Due date to use when the UseDueDate property is set
		/// </summary>
		private TypifiedDate DueDate
		{
			get => ctlDueDate.TypifiedDate;
			set => ctlDueDate.SetDateAndColumns(value, GetFirstInput());
		}
		/// <summary>
		/// Attachments of the new issue.
		/// </summary>
		private IssueAttachmentDefinitionCollection Attachments
		{
			get => ctlAttachments.GetAttachments();
			set => ctlAttachments.SetAttachments(value);
		}
		/// <summary>
		/// Whether to append a column with the issue code.
		/// </summary>
		private bool AppendColumnWithIssueCode
		{
			get => chkAppendColumnWithIssueCode.IsChecked.GetValueOrDefault();
			set => chkAppendColumnWithIssueCode.IsChecked = value;
		}
		/// <summary>
		/// What to do when an issue with the same subject already is open.
		/// </summary>
		private RaiseAlreadyOpenIssueOption RaiseAlreadyOpenIssueOption
		{
			// The selected index of the radio group maps straight to the enum value, so the order
			// of the options must match the order of the enum members.
			get => (RaiseAlreadyOpenIssueOption)rsRaiseAlreadyOpenIssueOption.SelectedIndex;
			set => rsRaiseAlreadyOpenIssueOption.SelectedIndex = (int)value;
		}
		/// <summary>
		/// Key to use for idempotent issue management.
		/// </summary>
		private TypifiedText IdempotencyKey
		{
			get => ctlIdempotencyKey.TypifiedText;
			set => ctlIdempotencyKey.SetValueWithColumns(value, GetFirstInput());
		}
		/// <summary>
		/// Assignee
		/// </summary>
		private ServerUserDefinition Assignee
		{
			get => ctlAssignee.User;
			set => ctlAssignee.Load(value, GetFirstInput());
		}
		#endregion Private properties

		#region Private methods

		/// <summary>
		/// Shows boards from the server.
		/// </summary>
		private async void ShowBoards()
		{
			int generation = ++_boardsLoadGeneration;
			try
			{
				ctlBoard.ActivatePicker();
				lblBoardMessage.SetMessage(null, null, string.Empty);
				SetAvailabilityOfControls();
				// Each load first cancels any load still in flight on the same helper, so a second
				// pick, or the call from ShowPropertiesOverride, cannot leave an older result
				// landing after a newer one; the cancelled call then ends in the
				// OperationCanceledException branch below.
				CancelGetBoards(); // Cancel before last task has completed
				var res = await _boardsHelper.LoadBoardsAsync();
				// The helper reports failure through the second tuple item rather than by
				// throwing; rethrowing here sends it to the general catch, which clears the list
				// and shows the error under the board field.
				if (res.Item2 != null) { throw res.Item2; }
				// Each entry pairs a display text with the stored code, e.g. code "OPS" and name
				// "Operations" give ("OPS - Operations", "OPS").
				ctlBoard.SetPages(res.Item1.Select(b => new System.Tuple<string, string>(b.BoardCode + " - " + b.DisplayName, b.BoardCode)).ToList());
			}
			catch (System.OperationCanceledException) { } // From this model - ok to skip
			catch (System.Exception e)
			{
				ctlBoard.SetPages(null);
				lblBoardMessage.SetMessage(e, null, string.Empty);
			}
			finally
			{
				// The finally runs on success, failure and cancellation alike; only the latest load
				// ends the picker's busy state and shows or hides the message labels to match.
				if (generation == _boardsLoadGeneration)
				{
					ctlBoard.DeactivatePicker();
					SetAvailabilityOfControls();
				}
			}
		}

		/// <summary>
		/// Cancel getting boards
		/// </summary>
		private void CancelGetBoards() { _boardsHelper?.CancelLoading(); }

		/// <summary>
		/// Shows issue types from the server.
		/// </summary>
		private async void ShowIssueTypes()
		{
			int generation = ++_issueTypesLoadGeneration;
			try
			{
				ctlIssueType.ActivatePicker();
				lblIssueTypeMessage.SetMessage(null, null, string.Empty);
				SetAvailabilityOfControls();
				_issuesHelper.CancelIssueTypes();
				var res = await _issuesHelper.GetIssueTypesAsync();
				if (res.Item2 != null) { throw res.Item2; }
				ctlIssueType.SetPages(res.Item1.Select(b => new System.Tuple<string, string>(b.Id + " - " + b.Label, b.Id)).ToList());
			}
			catch (System.OperationCanceledException) { } // From this model - ok to skip
			catch (System.Exception e)
			{
				ctlIssueType.SetPages(null);
				lblIssueTypeMessage.SetMessage(e, null, string.Empty);
			}
			finally
			{
				// As in ShowBoards, only the latest load ends the picker's busy state.
				if (generation == _issueTypesLoadGeneration)
				{
					ctlIssueType.DeactivatePicker();
					SetAvailabilityOfControls();
				}
			}
		}

		/// <summary>
		/// Shows issue states for boards from the server.
		/// </summary>
		private async void ShowIssueStates()
		{
			int generation = ++_issueStatesLoadGeneration;
			try
			{
				ctlIssueState.ActivatePicker();
				lblIssueStateMessage.SetMessage(null, null, string.Empty);
				SetAvailabilityOfControls();
				_issuesHelper.CancelIssueStates();
				var res = await _issuesHelper.GetIssueStatesAsync();
				if (res.Item2 != null) { throw res.Item2; }
				ctlIssueState.SetPages(res.Item1.Select(b => new System.Tuple<string, string>(b.Id + " - " + b.Label, b.Id)).ToList());
			}
			catch (System.OperationCanceledException) { } // From this model - ok to skip
			catch (System.Exception e)
			{
				ctlIssueState.SetPages(null);
				lblIssueStateMessage.SetMessage(e, null, string.Empty);
			}
			finally
			{
				// As in ShowBoards, only the latest load ends the picker's busy state.
				if (generation == _issueStatesLoadGeneration)
				{
					ctlIssueState.DeactivatePicker();
					SetAvailabilityOfControls();
				}
			}
		}

		#region Availability

		/// <summary>
		/// Enables/disbles controls based on values
		/// </summary>
		private void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(lblBoardMessage.HasMessage(), lblBoardMessage);
			WpfUtil.SetVisibility(lblIssueStateMessage.HasMessage(), lblIssueStateMessage);
			WpfUtil.SetVisibility(lblIssueTypeMessage.HasMessage(), lblIssueTypeMessage);
			WpfUtil.SetVisibility(UseDueDate, ctlDueDate);
			// The key only matters when an existing issue is updated, so the editor is disabled in
			// every other mode.
			WpfUtil.EnableControls(RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UpdateExistingIssue, ctlIdempotencyKey);
			// Showing or hiding labels and the date editor changes the panel height, so the
			// container is asked to resize.
			Container?.Resize();
		}

		#region Eventhandlers 

		/// <summary>
		/// Sets availability of controls in DueDateTime
		/// </summary>
		private void chkUseDueDate_CheckedUnchecked(object sender, RoutedEventArgs e) { if (IsShowingProperties) { return; } SetAvailabilityOfControls(); }
		/// <summary>
		/// Sets availability of controls in idempotency key
		/// </summary>
		private void rsRaiseAlreadyOpenIssueOption_SelectionChanged(object sender, StringEventArgs e) { SetAvailabilityOfControls(); }
		/// <summary>
		/// Launches url
		/// </summary>
		private void lnkIdempotencyKey_Click(object sender, RoutedEventArgs e) { ProcessLauncher.OpenTarget("RAISE_ISSUE_ACTION_PARAMETER_IDEMPOTENCY_KEY", null); }
		#endregion Eventhandlers
		#endregion Availability

		#endregion Private methods
	}
}
