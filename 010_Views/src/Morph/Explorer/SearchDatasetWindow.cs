/*
 * Points a search window at whichever tab is selected in a catalog browser panel, supplying that
 * tab's dataset and grid, both looked up again on each access.
 */
using Morph.CSContracts.Configuration;
using Morph.FSContracts;
using Views;

namespace Morph.Explorer
{
	internal class SearchDatasetWindow : SearchWindow2
	{
		public SearchDatasetWindow ( LocationAndSize locationAndSize )
			: base ( locationAndSize )
		{
		}

		private CatalogBrowserPanel _datasetViewer;

		/// <summary>
		/// Until this is called, both overrides return null; it then refreshes the info messages
		/// for the new panel.
		/// </summary>
		public void Update ( CatalogBrowserPanel datasetViewer )
		{
			_datasetViewer = datasetViewer;
			UpdateInfoMessages ();
		}

		protected override IDataset GetDataset ( ) =>
			_datasetViewer?.GetSelectedTab ()?.GetDatasetInterface ();

		/// <summary>
		/// Null when there is no panel, selected tab or secondary adapter.
		/// </summary>
		protected override GridHostControl DataGrid => _datasetViewer?.GetSelectedTab ()?.GetSecondaryAdapter ()?.Grid;
	}
}
