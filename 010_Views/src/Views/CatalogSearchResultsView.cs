using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>This user control lists catalog search hits grouped by their catalog directory.</summary>
internal sealed partial class CatalogSearchResultsView : UserControl
{
    /// <summary>Constructor.</summary>
    public CatalogSearchResultsView()
    {
        InitializeComponent();
    }

    /// <summary>Update the interface.</summary>
    /// <param name="searchResults">The search hit collection.</param>
    public void ShowResults(List<CatalogSearchResult> searchResults)
    {
        PopulateResults(searchResults);
    }

    /// <summary>Replace the panel's content with the search hits.</summary>
    /// <param name="searchResults">The search hits to show.</param>
    private void PopulateResults(List<CatalogSearchResult> searchResults)
    {
        ResultsPanel.Children.Clear();
        // A null or empty result list shows a help message instead of groups, and hides the
        // truncation notice.
        if (CollectionUtil.IsListNullOrEmpty(searchResults))
        {
            ResultsPanel.Children.Add(
                                      ControlFactory.CreateTextBlock(
                                                                     @"You do not currently have any recent items. Use the CATALOG INFO command element to make searchable objects from"
                                                                     +
                                                                     @" your processes. You can find these objects using the Global Catalog Search function in the Tools menu.",
                                                                     new Thickness(0, 10, 0, 10), HorizontalAlignment.Stretch, VerticalAlignment.Center,
                                                                     true, false, false, null, null));
            WpfUtil.SetVisibility(false, TruncationNoticeControl);
            return;
        }

        var catalogHits = new List<CatalogSearchHit>();
        foreach (var result in searchResults)
        {
            catalogHits.AddRange(result.SearchHits);
        }

        // At most 100 hits are shown across all directories. With 150 hits, the first 100 in
        // result order are kept and the notice is shown.
        if (catalogHits.Count > 100)
        {
            catalogHits = catalogHits.Take(100).ToList();
            WpfUtil.SetVisibility(true, TruncationNoticeControl);
        }
        else
            WpfUtil.SetVisibility(false, TruncationNoticeControl);

        // The DirectoryId and DirectoryPath are the same for all objects in the CatalogHit collection.
        // Use the first item to get this information.
        foreach (var hitGroup in catalogHits.GroupBy(ch => ch.DirectoryId))
        {
            var panel = new CatalogDirectoryGroup();
            panel.SetActionId(hitGroup.Key);
            panel.SetLinkText(hitGroup.First().DirectoryPath);
            panel.SetItemSource(hitGroup.ToList());
            ResultsPanel
               .Children.Add(panel);
            // Handlers are attached to new panels only; the cleared panels are not unsubscribed,
            // so they remain referenced by this view.
            panel.AddWantsActionSettings(OnGroupDirectoryOpened);
            panel.AddWantsActionParameters(OnGroupDirectoryChosen);
        }
    }

    /// <summary>Event with parameter <see cref="Guid"/> of Id of the catalog item whose link was clicked in a group (the page hooks it as ItemSelected).</summary>
    public event ObjectEventHandler<Guid> ItemSelected;

    /// <summary>Event with the Id of the Catalog Directory that was chosen.</summary>
    public event ObjectEventHandler<Guid?> FolderSelected;

    /// <summary>Fire the <see cref="ItemSelected"/> event.</summary>
    /// <param name="e">The event arguments.</param>
    protected void RaiseDirectoryOpened(ObjectEventArgs<Guid> e)
    {
        ItemSelected?.Invoke(this, e);
    }

    /// <summary>Fire the <see cref="FolderSelected"/> event.</summary>
    /// <param name="e">The event arguments.</param>
    protected void RaiseDirectoryChosen(ObjectEventArgs<Guid?> e) =>
        FolderSelected?.Invoke(this, e);

    /// <summary>Pass on a directory opened in one of the result groups.</summary>
    /// <param name="sender">The result group.</param>
    /// <param name="e">The event arguments.</param>
    private void OnGroupDirectoryOpened(object sender, ObjectEventArgs<Guid> e)
    {
        RaiseDirectoryOpened(e);
    }

    /// <summary>Pass on a directory chosen in one of the result groups.</summary>
    /// <param name="sender">The result group.</param>
    /// <param name="e">The event arguments.</param>
    private void OnGroupDirectoryChosen(object sender, ObjectEventArgs<Guid?> e)
    {
        RaiseDirectoryChosen(e);
    }
}
