/*
 * Shows catalog search hits as a list of groups, one per directory id, and forwards the choice of
 * a directory to subscribers. ShowResults flattens the hits of every result and caps them at 100,
 * showing moreResultsBanner when hits were dropped. It then groups the hits and adds one
 * SearchResultGroup per group to a stack panel that is rebuilt from scratch on each call. Each
 * group's selection is re-raised through DirectorySelected with this control as sender. A second
 * handler list, kept by the Add/Remove methods, is raised by OnDirectoryIdChanged.
 */
using System.Linq;

namespace Views
{
    internal sealed partial class CatalogSearchResultsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backing delegate for DirectorySelected; it changes only through that event's accessors
        /// and is invoked by OnDirectorySelected.
        /// </summary>
        private Morph.CSContracts.ObjectEventHandler<System.Guid> _DoOnOpenCatalogFolder;
        /// <summary>
        /// Handler list edited by AddDirectoryIdChangedHandler and RemoveDirectoryIdChangedHandler
        /// and invoked by OnDirectoryIdChanged.
        /// </summary>
        private Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> _DoOnGoupingClick;

        public CatalogSearchResultsControl()
        {
            InitializeComponent();
        }

        public void ShowResults(System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> results)
        {
            DisplaySearchResults(results);
        }

        private void DisplaySearchResults(System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchResult> results)
        {
            // Clearing first makes each call replace, not extend, the previous results.
            resultsStackPanel.Children.Clear();
            // A null list and an empty list are treated alike and produce only the placeholder
            // row; no groups are built and the banner is hidden.
            if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(results))
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, moreResultsBanner);
                resultsStackPanel.Children.Add(ControlFactory.pre(LocalizedText.htr(-1438946335), new System.Windows.Thickness(0, 10, 0, 10),
                    System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, false, false, null, null));
                return;
            }

            System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchHit> allSearchHits =
                new System.Collections.Generic.List<Morph.CSContracts.Catalog.CatalogSearchHit>();

            // Hits are appended in result order, so the cap below keeps the earliest results'
            // hits.
            foreach (Morph.CSContracts.Catalog.CatalogSearchResult result in results)
            {
                allSearchHits.AddRange(result.SearchHits);
            }

            // Three results with 60, 30 and 20 hits give 110 hits: the first 100 are kept (all of
            // the first two results and the first 10 of the third) and the banner is shown.
            // Exactly 100 hits keeps everything and hides it.
            if (allSearchHits.Count > 100)
            {
                allSearchHits = allSearchHits.Take(100).ToList();
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, moreResultsBanner);
            }
            else
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, moreResultsBanner);
            }

            // GroupBy keeps groups in order of each directory id's first appearance, and hits
            // whose DirectoryId is null form one group of their own.
            foreach (System.Linq.IGrouping<System.Nullable<System.Guid>, Morph.CSContracts.Catalog.CatalogSearchHit> hitGroup in allSearchHits.GroupBy(hit => hit.DirectoryId))
            {
                SearchResultGroup item = new SearchResultGroup();
                // Only the first hit's DirectoryPath is used for the whole group.
                item.uxh(hitGroup.First().DirectoryPath);
                item.uxj(hitGroup.ToList());
                resultsStackPanel.Children.Add(item);
                // The lambda discards the group's sender and passes only its args to
                // OnDirectorySelected, so subscribers see this control as the sender.
                item.uxk((sender, args) => OnDirectorySelected(args));
            }
        }

        /// <summary>
        /// Both accessors use a compare-and-swap loop: read the current delegate, build the
        /// combined or reduced one, and store it with Interlocked.CompareExchange only if the field
        /// still holds the value read. If another thread changed it in between, the loop retries
        /// with the newer value, so no concurrent change is lost.
        /// </summary>
        public event Morph.CSContracts.ObjectEventHandler<System.Guid> DirectorySelected
        {
            add
            {
                Morph.CSContracts.ObjectEventHandler<System.Guid> objectEventHandler1 = _DoOnOpenCatalogFolder;
                Morph.CSContracts.ObjectEventHandler<System.Guid> objectEventHandler2;

                do
                {
                    objectEventHandler2 = objectEventHandler1;
                    Morph.CSContracts.ObjectEventHandler<System.Guid> objectEventHandler3 = (Morph.CSContracts.ObjectEventHandler<System.Guid>)System.Delegate.Combine(
                            objectEventHandler2, value);
                    objectEventHandler1 = System.Threading.Interlocked.CompareExchange(ref _DoOnOpenCatalogFolder, objectEventHandler3, objectEventHandler2);
                }
                while ((object)objectEventHandler1 != (object)objectEventHandler2);
            }

            remove
            {
                Morph.CSContracts.ObjectEventHandler<System.Guid> objectEventHandler1 = _DoOnOpenCatalogFolder;
                Morph.CSContracts.ObjectEventHandler<System.Guid> objectEventHandler2;

                do
                {
                    objectEventHandler2 = objectEventHandler1;
                    Morph.CSContracts.ObjectEventHandler<System.Guid> objectEventHandler3 = (Morph.CSContracts.ObjectEventHandler<System.Guid>)System.Delegate.Remove(
                            objectEventHandler2, value);
                    objectEventHandler1 = System.Threading.Interlocked.CompareExchange(ref _DoOnOpenCatalogFolder, objectEventHandler3, objectEventHandler2);
                }
                while ((object)objectEventHandler1 != (object)objectEventHandler2);
            }
        }

        /// <summary>
        /// Same retry loop as the DirectorySelected add accessor, applied to the directory-id
        /// handler list.
        /// </summary>
        public void AddDirectoryIdChangedHandler(Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> onGoupingClick)
        {
            Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> objectEventHandler1 = _DoOnGoupingClick;
            Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> objectEventHandler2;

            do
            {
                objectEventHandler2 = objectEventHandler1;
                Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> objectEventHandler3 = (Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>>)System.Delegate.Combine(
                        objectEventHandler2, onGoupingClick);
                objectEventHandler1 = System.Threading.Interlocked.CompareExchange(ref _DoOnGoupingClick, objectEventHandler3, objectEventHandler2);
            }
            while ((object)objectEventHandler1 != (object)objectEventHandler2);
        }

        /// <summary>
        /// Delegate.Remove returns the list unchanged when the handler is not in it, so removing an
        /// unknown handler is a no-op.
        /// </summary>
        public void RemoveDirectoryIdChangedHandler(Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> onGoupingClick)
        {
            Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> objectEventHandler1 = _DoOnGoupingClick;
            Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> objectEventHandler2;

            do
            {
                objectEventHandler2 = objectEventHandler1;
                Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>> objectEventHandler3 = (Morph.CSContracts.ObjectEventHandler<System.Nullable<System.Guid>>)System.Delegate.Remove(
                        objectEventHandler2, onGoupingClick);
                objectEventHandler1 = System.Threading.Interlocked.CompareExchange(ref _DoOnGoupingClick, objectEventHandler3, objectEventHandler2);
            }
            while ((object)objectEventHandler1 != (object)objectEventHandler2);
        }

        protected void OnDirectorySelected(Morph.CSContracts.ObjectEventArgs<System.Guid> args)
        {
            // The null-conditional call reads the field once, so raising with no subscribers does
            // nothing and an unsubscribe at the same moment cannot null it mid-call.
            _DoOnOpenCatalogFolder?.Invoke(this, args);
        }

        protected void OnDirectoryIdChanged(Morph.CSContracts.ObjectEventArgs<System.Nullable<System.Guid>> args)
        {
            // Raised with this control as sender; nothing happens when no handler has been added.
            _DoOnGoupingClick?.Invoke(this, args);
        }
    }
}
