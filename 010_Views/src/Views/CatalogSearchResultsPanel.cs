using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for CatalogSearchResultsPanel.xaml
    /// </summary>
    internal sealed partial class CatalogSearchResultsPanel : UserControl
    {
        /// <summary>
        /// Upper limit on hits shown across all results combined, not per result.
        /// </summary>
        private const int MaximumNumberOfSearchHits = 100;

        private ObjectEventHandler<Guid?> selectionUpdated;

        public CatalogSearchResultsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when an object is chosen from the search results
        /// </summary> 
        public event ObjectEventHandler<Guid> DirectorySelected;
        //METHODS        

        /// <summary>
        /// This is called whenever a search was completed, to display the hits, or search results, in the UI.
        /// </summary>
        /// <param name="searchResults"></param>
        public void ShowResults(List<CatalogSearchResult> searchResults)
        {
            this.SetNewResults(searchResults);
        }
        /// <summary>
        /// Displays search results in view, grouped by the folders they are recorded in the catalog with
        /// </summary>
        /// <param name="searchResults"></param>
        private void SetNewResults(List<CatalogSearchResult> searchResults)
        {
            // Old results are removed first so a new search replaces them rather than adding to
            // them.
            this.ResultsPanel.Children.Clear();
            if (CollectionUtil.IsListNullOrEmpty(searchResults))
            {
                WpfUtil.SetVisibility(false, this.TruncatedNotice);
                this.ResultsPanel.Children.Add(ControlFactory.CreateTextBlock("No hits were found", new Thickness(0, 10, 0, 10), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null));
                return;
            }
            //Harmonize
            List<CatalogSearchHit> searchHits = new List<CatalogSearchHit>();
            // Hits from every result are joined into one list so the limit and grouping apply to
            // all of them together.
            foreach (CatalogSearchResult searchResult in searchResults)
            {
                searchHits.AddRange(searchResult.SearchHits);
            }
            //Limit number of search results
            if (searchHits.Count > MaximumNumberOfSearchHits)
            {
                // The first 100 hits in result order are kept, so with 250 hits 150 are dropped
                // and the truncation notice is shown.
                searchHits = searchHits.Take(MaximumNumberOfSearchHits).ToList();
                WpfUtil.SetVisibility(true, this.TruncatedNotice);
            }
            else
            {
                WpfUtil.SetVisibility(false, this.TruncatedNotice);
            }
            //Arrange them by folder path
            foreach (var searchHitsPerFolder in searchHits.GroupBy(sh => sh.DirectoryId))
            {
                ObjectPickerControl userControl = new ObjectPickerControl();

                userControl.SetText(searchHitsPerFolder.First().DirectoryPath);
                userControl.SetItemsSource(searchHitsPerFolder.ToList());
                this.ResultsPanel.Children.Add(userControl);

                // Only DirectorySelected is raised from picker choices; the selectionUpdated
                // listeners are not called anywhere in this panel.
                userControl.AddSelectedHandler(UserControl_DatasetSelected);
            }
        }

        public void AddSelectionListener(ObjectEventHandler<Guid?> handler)
        {
            this.selectionUpdated += handler;
        }

        public void RemoveSelectionListener(ObjectEventHandler<Guid?> handler)
        {
            this.selectionUpdated -= handler;
        }

        private void OnDirectorySelected(ObjectEventArgs<Guid> e)
        {
            this.DirectorySelected?.Invoke(this, e);
        }

        private void OnSelectionUpdated(ObjectEventArgs<Guid?> e)
        {
            this.selectionUpdated?.Invoke(this, e);
        }
        /// <summary>
        /// Forward to the next object in line, i.e. a user that wishes to know which object was selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_DatasetSelected(object sender, ObjectEventArgs<Guid> e)
        {
            this.OnDirectorySelected(e);
        }
    }
}
