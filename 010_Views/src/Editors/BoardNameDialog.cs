/*
 * A modal dialog that renames a board. Edit hands it the board, the Loaded handler copies the
 * board's DisplayName into the name box, and OK validates the box, writes the trimmed text back to
 * that same board and closes with a true result. Cancelling leaves the board untouched, since only
 * the OK handler writes to it.
 */
namespace Editors
{
	using System.Windows;
	using Board = Morph.CSContracts.Boards.Board;

	internal sealed partial class BoardNameDialog : DialogWindowBase
	{
		#region Private Fields

		private Morph.CSContracts.Boards.Board _board;

		#endregion Private Fields

		#region Public Constructors

		public BoardNameDialog() => InitializeComponent();

		#endregion Public Constructors

		#region Public Methods

		public Morph.CSContracts.Boards.Board GetBoard() => _board;

		public void SetBoard(Board value) => _board = value;

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			// Only the height follows the content; the width stays as set elsewhere.
			SizeToContent = SizeToContent.Height;
		}

		#endregion Public Methods

		#region Private Methods

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
			LoadValues();
		}

		private void LoadValues()
		{
			SetText(GetBoard().DisplayName);
		}

		private bool ValidateInput()
		{
			if (!nameBox.ValidateRequired(LocalizedStrings.mal(977496443), false, null))
			{
				return false;
			}

			return true;
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			if (!ValidateInput())
			{
				return;
			}
			GetBoard().DisplayName = GetText();
			DialogResult = true;
		}

		private string GetText() => nameBox.Text.Trim();

		private void SetText(string value) => nameBox.Text = value;

		public static bool Edit(Morph.CSContracts.Boards.Board board, Window owner)
		{
			bool expected = true;
			BoardNameDialog editor = new BoardNameDialog();
			editor.SetBoard(board);
			editor.Owner = owner;
			// ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or null)
			// yields false; only OK gives true.
			return expected == editor.ShowDialog();
		}

		#endregion Private Methods
	}
}
