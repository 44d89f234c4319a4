/*
 * Shows catalog search hits grouped by directory. BuildResults flattens the hits of all results,
 * keeps at most 100 of them and toggles OverflowNotice to match. It then adds one CatalogGroupView
 * per DirectoryId to ResultsPanel. Each group's activated and changed events are re-raised as this
 * control's DirectoryActivated and DirectoryChanged.
 */
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ActionViews
{
  internal sealed partial class CatalogResultsView : UserControl
  {
    public CatalogResultsView()
    {
      this.InitializeComponent();
    }

    public void ShowResults(List<CatalogSearchResult> b) => this.BuildResults(b);

    private void BuildResults(List<CatalogSearchResult> b)
    {
      // The panel is cleared on each call, so repeated ShowResults calls replace the shown groups
      // instead of appending to them.
      this.ResultsPanel.Children.Clear();
      // Only a null or empty list shows the "none matched" text. A non-empty list whose results
      // contain no hits leaves the panel empty.
      if (CollectionUtil.IsListNullOrEmpty((IList) b))
      {
        WpfUtil.SetVisibility(false, this.OverflowNotice);
        this.ResultsPanel.Children.Add((UIElement) ControlFactory.ixh("outputCatalogDataItemsNoneMatched", new Thickness?(new Thickness(0.0, 10.0, 0.0, 10.0)), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null));
      }
      else
      {
        List<CatalogSearchHit> list = new List<CatalogSearchHit>();
        foreach (CatalogSearchResult catalogSearchResult in b)
          list.AddRange((IEnumerable<CatalogSearchHit>) catalogSearchResult.SearchHits);
        // The cap applies to the combined hit count, not to each result. For example, results with
        // 60, 30 and 20 hits total 110: all of the first two are kept, plus the first 10 of the
        // third.
        if (list.Count > 100)
        {
          list = new List<CatalogSearchHit>((IEnumerable<CatalogSearchHit>) list.Take<CatalogSearchHit>(100));
          WpfUtil.SetVisibility(true, this.OverflowNotice);
        }
        else
          WpfUtil.SetVisibility(false, this.OverflowNotice);
        // Groups keep the order in which each DirectoryId first appears. Hits from different
        // results that share a directory are merged, and hits with a null DirectoryId form one
        // group.
        foreach (IGrouping<Guid?, CatalogSearchHit> group in list.GroupBy<CatalogSearchHit, Guid?>((Func<CatalogSearchHit, Guid?>) (h => h.DirectoryId)))
        {
          CatalogGroupView dataItemsControl = new CatalogGroupView();
          dataItemsControl.aorm(group.Key);
          // The group's path is taken from its first hit.
          dataItemsControl.aork(group.First<CatalogSearchHit>().DirectoryPath);
          dataItemsControl.aoro(group.ToList<CatalogSearchHit>());
          this.ResultsPanel.Children.Add((UIElement) dataItemsControl);
          dataItemsControl.aorp(new ObjectEventHandler<Guid>(this.OnGroupDirectoryActivated));
          dataItemsControl.aorr(new ObjectEventHandler<Guid?>(this.OnGroupDirectoryChanged));
        }
      }
    }

    public event ObjectEventHandler<Guid> DirectoryActivated;

    public event ObjectEventHandler<Guid?> DirectoryChanged;

    protected void RaiseDirectoryActivated(ObjectEventArgs<Guid> b)
    {
      // Copying the handler to a local keeps the null check and the invocation on the same
      // delegate instance.
      ObjectEventHandler<Guid> objectEventHandler = this.DirectoryActivated;
      if (objectEventHandler == null)
        return;
      objectEventHandler((object) this, b);
    }

    protected void RaiseDirectoryChanged(ObjectEventArgs<Guid?> b)
    {
      ObjectEventHandler<Guid?> objectEventHandler = this.DirectoryChanged;
      if (objectEventHandler == null)
        return;
      objectEventHandler((object) this, b);
    }

    /// <summary>
    /// The group's arguments are passed on unchanged, but the sender becomes this view.
    /// </summary>
    private void OnGroupDirectoryActivated(object b, ObjectEventArgs<Guid> d) => this.RaiseDirectoryActivated(d);

    private void OnGroupDirectoryChanged(object b, ObjectEventArgs<Guid?> d) => this.RaiseDirectoryChanged(d);
  }
}
