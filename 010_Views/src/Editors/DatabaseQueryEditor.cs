/*
 * Edits the query held by a DatabaseQueryResult through a working copy. SaveQueryState clones the
 * result's query into _query, the Edit button lets the user change that copy, and
 * RestoreQueryState writes the copy back to the result. Validate and EditQuery both read _query,
 * so SaveQueryState has to run before them.
 */
namespace Editors
{
	using System.Windows;

	internal sealed partial class DatabaseQueryEditor : QueryEditorBase
	{
		#region Private Fields

		private Morph.CSContracts.Queries.Query _query;

		#endregion Private Fields

		#region Public Constructors

		public DatabaseQueryEditor(Morph.CSContracts.Catalog.CatalogItem ci, Morph.CSContracts.Catalog.Results.CatalogResultBase cr)
		: base(ci, cr)
		{
			InitializeComponent();
		}

		#endregion Public Constructors

		#region Public Methods

		public Morph.CSContracts.Catalog.Results.DatabaseQueryResult GetResult() => (Morph.CSContracts.Catalog.Results.DatabaseQueryResult)diq();

		public override void SaveQueryState() => _query = GetResult().Query.Clone();

		public override void RestoreQueryState() => GetResult().Query = _query;

		public override bool Validate(System.Action logic = null)
		{
			if (_query.IsEmpty())
			{
				buttonEdit.Focus(); // Attirer l'attention sur le bouton de saisie
				DialogHelper.msj(LocalizedStrings.mal(977472718), this);
				return false;
			}
			return true;
		}

		#endregion Public Methods

		#region Private Methods

		private void OnEditClick(object sender, RoutedEventArgs e)
		{
			EditQuery();
		}

		private void EditQuery()
		{
			BackgroundRunner.eis(() =>
			{
				var oldQuery = _query.Clone();
				if (!Morph.Queries.QueryWindow.ShowQueryDialog(ref _query, null, null, Window.GetWindow(this)))
				{
					// Because _query goes by ref, the dialog may have replaced it; on cancel the
					// clone taken beforehand is put back.
					_query = oldQuery; // Restauration
				}
			}, true, null);
		}

		#endregion Private Methods
	}
}
