/*
 * Reads a SharePoint list through a client context built from the connector and turns its items
 * into a dataset, and also offers list, view and column title lookups for choosing what to import.
 * Each method that queries SharePoint opens its own client context and disposes it before
 * returning. LoadDatasetAsync first turns the import mode into view settings: fields, view title
 * and row limit. It then pages through items, at most 5000 per request, and appends each item as a
 * row through fillDatasetFromItems. Selected columns are matched by their sanitized titles, the
 * same form GetColumnTitlesAsync returns, so names chosen from that list resolve in
 * loadFieldsAsync.
 */
namespace Morph.DataDrivers.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;
    using Morph.DataServices;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// SharePoint List import driver
    /// </summary>
    public class SharePointListImportDriver
    {
        /// <summary>
        /// Creates instance based on SharePoint connector
        /// </summary>
        /// <param name="connector">Connector containing configuration of the driver</param>
        /// <param name="options">Options of SharePoint List import</param>
        public SharePointListImportDriver(SharePointDataConnector connector, SharePointListImportDriverOptions options)
        {
            if (connector == null)
            {
                throw new ArgumentNullException(
                    "SharePointListImportDriver says SharePointDataConnector object cannot be null.");
            }

            this.connector = connector;
            this.options = options;
            // ListTitle and ViewTitle are settable copies that drive the title lookups.
            // LoadDatasetAsync reads options.ListTitle directly, so changing ListTitle later
            // affects the lookups but not the load.
            this.ListTitle = options.ListTitle;
            this.ViewTitle = options.ViewTitle;
        }

        /// <summary>
        /// Creates instance based on SharePoint connector
        /// </summary>
        /// <param name="connector">Connector containing configuration of the driver</param>
        /// <param name="listTitle">List title</param>
        /// <param name="viewTitle">Optional view title</param>
        public SharePointListImportDriver(SharePointDataConnector connector, string listTitle, string viewTitle) : this(connector, SharePointListImportDriverOptions.CreateForView(listTitle, viewTitle)) { }

        /// <summary>
        /// List title
        /// </summary>
        public string ListTitle { get; set; }

        /// <summary>
        /// View title
        /// </summary>
        public string ViewTitle { get; set; }

        /// <summary>
        /// Gets possible list titles
        /// </summary>
        /// <param name="cancellationToken">A token to cancel the task.</param>
        public async Task<string[]> GetListTitlesAsync(CancellationToken cancellationToken)
        {
            // Cancellation is checked before any client context is created, so a cancelled call
            // makes no request.
            cancellationToken.ThrowIfCancellationRequested();

            using (var ctx = SharePointUtil.CreateClientContext(this.connector, cancellationToken))
            {
                var lists = await SharePointRestHelper.GetListsAsync(ctx, false);
                return lists.Select(l => l.Title).ToArray();
            }
        }

        /// <summary>
        /// Gets possible view titles
        /// </summary>
        /// <param name="cancellationToken">A token to cancel the task.</param>
        public async Task<string[]> GetViewTitlesAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Without a list title there is nothing to query, so an empty array is returned
            // without contacting the server.
            if (string.IsNullOrEmpty(this.ListTitle))
            {
                return new string[0];
            }

            using (var ctx = SharePointUtil.CreateClientContext(this.connector, cancellationToken))
            {
                var views = await SharePointRestHelper.GetViewsAsync(ctx, this.ListTitle);
                return views.Select(l => l.Title).ToArray();
            }
        }

        /// <summary>
        /// Gets possible column titles
        /// </summary>
        /// <param name="cancellationToken">A token to cancel the task.</param>
        public async Task<string[]> GetColumnTitlesAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (string.IsNullOrEmpty(this.ListTitle))
            {
                return new string[0];
            }

            using (var ctx = SharePointUtil.CreateClientContext(this.connector, cancellationToken))
            {
                // The raw titles are read first, and a cancellation that arrives during the
                // request is checked before sanitizing.
                var fields = (await SharePointRestHelper.GetListFieldsAsync(ctx, ListTitle, false)).Select(l => l.Title).ToArray();
                cancellationToken.ThrowIfCancellationRequested();
                // Titles are sanitized the same way loadFieldsAsync keys its lookup, so names
                // returned here can be passed back as ColumnNames for the SelectedColumns mode.
                return Sanitizer.sanitizeColumnNames(fields).ToArray();
            }
        }

        /// <summary>
        /// Maps requested sanitized column names back to the list's Field objects, keeping the
        /// requested order; duplicates in columnTitles yield the same Field twice.
        /// </summary>
        private async Task<IEnumerable<Field>> loadFieldsAsync(ClientContext ctx, string listTitle, List<string> columnTitles)
        {
            var allFields = await SharePointRestHelper.GetListFieldsAsync(ctx, listTitle, false);

            var allFieldNames = allFields.Select(l => l.Title);
            var allFieldsArray = allFields.ToArray();
            var allSanitizedNames = Sanitizer.sanitizeColumnNames(allFieldNames).ToArray();
            var fieldsBySanitizedName = new Dictionary<string, Field>();
            // Raw fields and sanitized names are paired by position, so this relies on the
            // sanitized sequence keeping the order and count of the titles passed in.
            for (var i = 0; i < allSanitizedNames.Length; i++)
            {
                // Indexer assignment rather than Add, so a repeated sanitized name keeps the later
                // field instead of throwing.
                fieldsBySanitizedName[allSanitizedNames[i]] = allFieldsArray[i];
            }

            // All unknown names are collected before failing, so one exception reports every
            // missing column rather than only the first.
            var missing = columnTitles.Where(n => !fieldsBySanitizedName.ContainsKey(n)).ToList();
            if (missing.Count > 0)
            {
                throw new Exception(MessagesUtil.ItemNamesWithBe(missing, "is", "are", l => StringUtil.InDoubleQuotes(l)) + " no column(s) with " + StringUtil.InQuotes(listTitle) + " title.");
            }
            // Every name is known to be present here, so the lookup cannot fail; the Select runs
            // lazily when the caller enumerates it.
            return columnTitles.Select(l => fieldsBySanitizedName[l]);
        }

        /// <summary>
        /// Page size is capped at 5000 per request. With a limit of 12000: after 0 processed the
        /// remainder of 12000 gives 5000; after 10000 it gives 2000; after 12000 it gives 0, which
        /// stops the loop. When the limit is ignored the size is always 5000.
        /// </summary>
        internal static int getItemsPerPageCount(uint limitToLoad, bool ignoresLimit, int itemsProcessed) => ignoresLimit ? 5000 : (limitToLoad - itemsProcessed) > 5000 ? 5000 : (int)(limitToLoad - itemsProcessed);

        private readonly SharePointDataConnector connector;
        private readonly SharePointListImportDriverOptions options;

        /// <summary>
        /// Loads list of the items.
        /// </summary>
        /// <param name="cancellationToken">A token to cancel the task.</param>
        public async Task<Morph.FSContracts.Field[]> LoadDatasetAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (var ctx = SharePointUtil.CreateClientContext(this.connector, cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                SharePointRestHelper.ImportSharePointListModeOptions modeOptions;
                // The mode decides where fields, view title and row limit come from: the default
                // view, a named view, or the explicit column list.
                if (options.Mode == ImportSharePointListMode.DefaultView)
                {
                    modeOptions = await SharePointRestHelper.ReadListViewSettings(ctx, options.ListTitle);
                }
                else if (options.Mode == ImportSharePointListMode.SelectedView)
                {
                    modeOptions = await SharePointRestHelper.ReadListViewSettings(ctx, options.ListTitle, options.ViewTitle);
                }
                else if (options.Mode == ImportSharePointListMode.SelectedColumns)
                {
                    var fields = await this.loadFieldsAsync(ctx, this.options.ListTitle, this.options.ColumnNames);

                    // For selected columns the settings are built directly from the requested
                    // fields, with an empty view title, recursive scope and int.MaxValue as the
                    // limit, instead of being read from a view.
                    modeOptions = new SharePointRestHelper.ImportSharePointListModeOptions(fields, string.Empty, ViewScope.Recursive, int.MaxValue, false);
                }
                else
                {
                    // Any other mode value is rejected before a dataset is created.
                    throw new UnsupportedEnumValueException(options.Mode);
                }

                var allFields = modeOptions.getViewFields();

                // Dataset columns are named by InternalName, the same keys later used to read each
                // item's FieldValues.
                var dataset = new DatasetHelper(allFields.Select(l => l.InternalName));
                try
                {
                    var columnNames = allFields.Select(l => l.InternalName).ToArray();

                    var itemsProccessed = 0;
                    var itemsPerPage = 0;
                    // A null position requests the first page; each later request continues from
                    // the position the previous page returned.
                    ListItemCollectionPosition nextPage = null;
                    do
                    {
                        // A false getLoadWithLimit means the limit is ignored and every page asks
                        // for the full 5000.
                        itemsPerPage = getItemsPerPageCount(modeOptions.getLimitToLoad(), !modeOptions.getLoadWithLimit(), itemsProccessed);
                        // Zero means the limit is already reached, so no request with a row limit
                        // of 0 is sent.
                        if (itemsPerPage == 0)
                        {
                            break;
                        }

                        var loadOptions = new SharePointRestHelper.ReadListItemsOptions()
                        {
                            scope = ViewScope.Recursive,
                            columns = columnNames,
                            viewTitle = modeOptions.getViewTitle(),
                            nextPage = nextPage,
                            rowLimit = itemsPerPage
                        };

                        // Every page uses the same column list, view title and recursive scope;
                        // only the position and row limit change.
                        var items = await SharePointRestHelper.ReadListItemsAsync(ctx, options.ListTitle, loadOptions);

                        this.fillDatasetFromItems(dataset, items, columnNames);
                        itemsProccessed += items.Count;
                        // SharePoint returns no position after the last page, which ends the loop
                        // even when the limit is not reached.
                        nextPage = items.ListItemCollectionPosition;
                    }
                    while (nextPage != null && itemsPerPage != 0);

                    // The result is computed from the dataset before the finally block disposes
                    // it.
                    return dataset.isEmpty(cancellationToken);
                }
                finally
                {
                    // Disposal runs whether loading succeeds, throws or is cancelled.
                    dataset.Dispose();
                }
            }
        }

        /// <summary>
        /// Flattens SharePoint field values into plain row values in column order and appends one
        /// row per item.
        /// </summary>
        private void fillDatasetFromItems(DatasetHelper dataset, ListItemCollection listItemCollection, string[] columns)
        {
            object value;
            // One buffer is reused for every item. Each slot up to columns.Length is rewritten on
            // every pass, so no value from a previous row is left behind.
            var rowValues = new object[dataset.getColumnCount()];
            foreach (ListItem item in listItemCollection)
            {
                Dictionary<string, object> fields = item.FieldValues;
                for (int j = 0; j < columns.Length; j++)
                {
                    // Retrieving values
                    var columnName = columns[j];
                    // A column absent from an item's FieldValues becomes null rather than
                    // throwing.
                    value = fields.ContainsKey(columnName) ? fields[columnName] : null;

                    if (value != null)
                    {
                        if (value is string[] arrayOfStrings)
                        {
                            // Multi-choice values are joined, so {"A", "B"} becomes "A; B".
                            rowValues[j] = string.Join("; ", arrayOfStrings);
                        }
                        else if (value is FieldLookupValue fieldLookupValue)
                        {
                            // A lookup keeps only its display text, not its id.
                            rowValues[j] = fieldLookupValue.LookupValue == null ? null : fieldLookupValue.LookupValue;
                        }
                        else if (value is FieldLookupValue[] arrayOfFieldLookupValue)
                        {
                            // Multiple lookups are joined the same way, so lookups showing "X" and
                            // "Y" give "X; Y".
                            rowValues[j] = string.Join("; ", arrayOfFieldLookupValue.Select(l => l.LookupValue));
                        }
                        else if (value is FieldUrlValue urlValue)
                        {
                            // https://docs.microsoft.com/en-us/dotnet/api/microsoft.sharepoint.client.fieldurlvalue
                            if (!string.IsNullOrEmpty(urlValue.Url) && !string.IsNullOrEmpty(urlValue.Description) && urlValue.Description != urlValue.Url)
                            {
                                // Both parts differ, so both are kept: Url "a/b" and Description
                                // "Docs" give "a/b (Docs)".
                                rowValues[j] = urlValue.Url + " (" + urlValue.Description + ")";
                            }
                            else if (string.IsNullOrEmpty(urlValue.Url) && !string.IsNullOrEmpty(urlValue.Description))
                            {
                                // A link with only a description keeps the description.
                                rowValues[j] = urlValue.Description;
                            }
                            else
                            {
                                // In the remaining cases the Url is kept as is, including when the
                                // description is empty or equals the Url.
                                rowValues[j] = urlValue.Url;
                            }
                        }
                        else
                        {
                            // Any other type, such as numbers, dates and booleans, is stored
                            // unchanged.
                            rowValues[j] = value;
                        }
                    }
                    else
                    {
                        // Null values are stored explicitly so the slot does not keep an earlier
                        // item's value.
                        rowValues[j] = null;
                    }
                }
                // Adding a row with the values
                dataset.addRow(rowValues, false, false, false);
            }
        }
    }
}
