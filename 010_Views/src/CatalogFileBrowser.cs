/*
 * Fills a catalog browser folder on demand with the catalog records beneath it. BrowseOverride
 * reads the CatalogDirectory stored in the folder's Tag and passes its id to
 * CatalogOperations.ListRecordsAsync. It adds each returned directory as a child Folder. When
 * AllowFiles is set, it also adds each CatalogItem as a File, subject to the computed-only flag
 * and the optional result-type predicate. Both filter settings are read at browse time, so they
 * must be set before a folder is browsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;

internal sealed class CatalogFileBrowser : FileBrowserBase
{
    /// <summary>
    /// Passed through to every ListRecordsAsync call.
    /// </summary>
    private readonly Window owner;
    private bool computedOnly;
    /// <summary>
    /// When null, no result-type filtering is applied.
    /// </summary>
    private ResultPicker.ResultFilter resultTypeFilter;

    public CatalogFileBrowser(bool allowFiles, Window owner) : base(allowFiles, null)
    {
        this.owner = owner;
    }

    public bool IsComputedOnly()
    {
        return this.computedOnly;
    }

    public void SetComputedOnly(bool value)
    {
        this.computedOnly = value;
    }

    public ResultPicker.ResultFilter GetResultTypeFilter()
    {
        return this.resultTypeFilter;
    }

    public void SetResultTypeFilter(ResultPicker.ResultFilter value)
    {
        this.resultTypeFilter = value;
    }

    public override Folder GetRootFolder()
    {
        // The root folder has no Tag, so browsing it sends a null directory id.
        return new Folder(this) { DisplayName = ResourceStrings.ResolveString(548612952) };
    }

    public override async Task BrowseOverride(Folder folder, CancellationToken cancellationToken)
    {
        CatalogDirectory directory = folder.Tag as CatalogDirectory;
        // A folder whose Tag is not a CatalogDirectory, such as the root, is listed with a null
        // id.
        Guid? directoryId = directory == null ? null : directory.Id;

        using (BusyCursorScope.Begin())
        {
            List<CatalogItemBase> items = await CatalogOperations.ListRecordsAsync(
                directoryId, this.owner, null, null, null, cancellationToken);

            // A null or empty result leaves the folder unchanged.
            if (CollectionUtil.IsListNullOrEmpty(items))
            {
                return;
            }

            foreach (CatalogDirectory subDirectory in items.OfType<CatalogDirectory>().ToList())
            {
                folder.Folders.Add(new Folder(this) { Name = subDirectory.Name, Tag = subDirectory });
            }

            if (this.AllowFiles)
            {
                foreach (CatalogItem item in items.OfType<CatalogItem>().ToList())
                {
                    // With computed-only set, an item whose IsComputed is false is skipped before
                    // the type filter is even consulted.
                    if (this.IsComputedOnly() && !item.IsComputed)
                    {
                        continue;
                    }

                    if (this.GetResultTypeFilter() == null || this.GetResultTypeFilter().Invoke(item.ResultType))
                    {
                        folder.Files.Add(new File(this) { Name = item.Name, Tag = item });
                    }
                }
            }
        }
    }
}
