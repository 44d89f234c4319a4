/*
 * Edits the remote folder path and column list of a GoogleDriveCommandListFolders command. The
 * constructor sets up the folder box and InitializeContent fills it. ReportChanges records each
 * field whose edited value differs from the command without changing the command, while
 * ApplyChanges copies both edited values onto it. Validate passes only when the columns grid check
 * does.
 */
namespace Editors
{
	using GoogleDriveCommandListFolders = Morph.CSContracts.Commands.GoogleDriveCommandListFolders;

	internal sealed partial class GoogleDriveFoldersEditor : CommandEditorBase
	{
		#region Public Constructors

		public GoogleDriveFoldersEditor(Morph.CSContracts.Commands.GoogleDriveCommandListFolders command)
			: base(command)
		{
			InitializeComponent();
			folderBox.oeb();
			folderBox.odk(Morph.Global.GetImageSource(LocalizedStrings.mal(977522689)), LocalizedStrings.mal(977505101), lrp);
		}

		#endregion Public Constructors

		#region Public Methods

		public Morph.CSContracts.Commands.GoogleDriveCommandListFolders GetCommand() => (GoogleDriveCommandListFolders)lrm();

		#endregion Public Methods

		#region Public Methods

		//******* Méthodes liées à la saisie

		public override void ReportChanges(ChangeTracker logic)
		{
			if (!GetFolderPath().Equals(GetCommand().RemoteFolderPath))
				logic.jxg(GetCommand(), LocalizedStrings.mal(977465192), GetCommand().RemoteFolderPath, GetFolderPath());
			// SequenceEqual compares element by element in order, so the same columns in a
			// different order count as a change.
			if (!System.Linq.Enumerable.SequenceEqual<Morph.CSContracts.FolderColumn>(GetCommand().Columns, GetColumns()))
				logic.jxg(GetCommand(), LocalizedStrings.mal(977531997), GetCommand().Columns, GetColumns());
		}

		/// <summary>
		/// Permettre la sauvegarde optionnelle des éventuelles saisies effectuées.
		/// </summary>
		public override void ApplyChanges()
		{
			GetCommand().RemoteFolderPath = GetFolderPath();
			GetCommand().Columns = GetColumns();
		}

		/// <summary>
		/// Valider la saisie. Retourner faux en cas d'anomalies.
		/// </summary>
		public override bool Validate()
		{
			if (!columnsGrid.vqp(LocalizedStrings.mal(977530134)))
			{
				return false;
			}

			return true; // Ok
		}

		public override void InitializeContent()
		{
			folderBox.odm(lrr());
		}

		private Morph.CSContracts.TypifiedText GetFolderPath() => folderBox.TypifiedText;

		private void SetFolderPath(Morph.CSContracts.TypifiedText value) => folderBox.odw(value, lro());

		#endregion Public Methods
	}
}
