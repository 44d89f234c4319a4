/*
 * Dataset window whose dataset and grid come from a content panel handed in through Update. Both
 * lookups walk the panel's Grid with null-conditional access, so they yield null before any panel
 * is set.
 */
using System.Diagnostics.CodeAnalysis;

using App;
using Morph.Controls;
using Morph.CSContracts.Configuration;
using Morph.FSContracts;

namespace Morph.DatasetView
{
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    internal class SearchDatasetWindow : DatasetWindowBase
    {
        private ContentPanel _datasetViewer;

        public SearchDatasetWindow(LocationAndSize locationAndSize)
            : base(locationAndSize)
        {
        }

        /// <summary>
        /// Assigns the panel before calling the parameterless Update.
        /// </summary>
        public void Update(ContentPanel datasetViewer)
        {
            _datasetViewer = datasetViewer;
            Update();
        }

        protected override IDataset GetDataset()
        {
            return _datasetViewer?.Grid?.Dataset?.Data;
        }

        protected override DatasetDataGrid DataGrid
        {
            get { return _datasetViewer?.Grid?.Control.DataGrid; }
        }
    }
}
