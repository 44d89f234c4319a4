using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.SharePoint.SharePointHelpers
{
    /// <summary>
    /// Represents configuration options for importing SharePoint list data through the driver pipeline.
    /// </summary>
    /// <remarks>Use this struct to specify the target list, view, and import behavior when retrieving data
    /// from SharePoint. Instances can be constructed from import actions or use factory methods for common import
    /// scenarios.</remarks>
    public struct SharePointListImportDriverOptions
    {
        /// <summary>
        /// Gets or sets the display title of the SharePoint list to import data from.
        /// </summary>
        public string ListTitle;

        /// <summary>
        /// Gets or sets the title of the SharePoint view to use when importing list items.
        /// </summary>
        public string? ViewTitle;

        /// <summary>
        /// Gets or sets the mode used when importing data from a SharePoint list.
        /// </summary>
        public ImportSharePointListMode Mode;

        /// <summary>
        /// Gets or sets the collection of column names to include when retrieving data from the SharePoint list.
        /// </summary>
        /// <remarks>If no column names are specified, all columns from the SharePoint list will be
        /// included in the result. Specify column names to limit the import to selected columns.</remarks>
        public List<string>? ColumnNames;

        /// <summary>
        /// Gets or sets a value indicating whether to import the row identifiers from the source system.
        /// </summary>
        public bool ImportId;

        /// <summary>
        /// Initializes a new instance of the SharePointListImportDriverOptions structure using the specified import
        /// action and parameters.
        /// </summary>
        /// <param name="tran">The import action that specifies the SharePoint list, view, import mode, column titles, and row ID inclusion
        /// settings for the import operation.</param>
        /// <param name="parameters">The parameter collection used to resolve dynamic or parameterized values for the import action.</param>
        /// <exception cref="Exception">Thrown if the ListTitle property of the import action is null or empty.</exception>
        public SharePointListImportDriverOptions(ImportSharePointListAction tran, ParameterCollection parameters)
        {
            ListTitle = tran.ListTitle.GetTextValue(parameters, tran.FirstInput!);
            ViewTitle = tran.ViewTitle.GetTextValue(parameters, tran.FirstInput!);
            ImportId = false;
            Mode = tran.Mode;
            // The column titles are copied into a new list, so later changes to the action do not
            // alter these options.
            ColumnNames = [.. tran.ColumnTitles];

            // The list title is checked only after all fields are assigned, as a struct
            // constructor must set every field before it returns.
            if (string.IsNullOrEmpty(ListTitle))
                throw new Exception("List title must be set");

            // Row ids come from the action; the earlier false only satisfies definite assignment.
            ImportId = tran.IncludeRowIdsColumn;

            // A view title is required only in view mode; in other modes a null or empty view
            // title is accepted.
            if (Mode == ImportSharePointListMode.SelectedView && string.IsNullOrEmpty(ViewTitle))
                throw new Exception("View title must be set");
        }

        /// <summary>
        /// Creates a new instance of <see cref="SharePointListImportDriverOptions"/> configured for looking up items in a
        /// SharePoint list by specifying the list title and column names.
        /// </summary>
        /// <remarks>Use this method to create import options tailored for lookup operations, where only
        /// specific columns and row identifiers are needed. The returned options have the lookup mode set and
        /// row identifier import enabled.</remarks>
        /// <param name="listTitle">The title of the SharePoint list to which the lookup options will apply.</param>
        /// <param name="columnNames">A list of column names to import from the SharePoint list. If null, an empty list is used.</param>
        /// <returns>A <see cref="SharePointListImportDriverOptions"/> instance configured for lookup mode with the specified list
        /// title and columns.</returns>
        public static SharePointListImportDriverOptions CreateForLookup(string listTitle, List<string>? columnNames)
        {
            // Lookup mode always imports row ids, and a null column list becomes empty rather than
            // null, unlike the other factories where null means every column.
            return new() 
            {
                ListTitle = listTitle,
                ViewTitle = null,
                Mode = ImportSharePointListMode.SelectedColumns,
                ColumnNames = columnNames ?? [],
                ImportId = true
            };
        }

        /// <summary>
        /// Creates a new instance of <see cref="SharePointListImportDriverOptions"/> configured with default settings for the
        /// specified SharePoint list title.
        /// </summary>
        /// <remarks>Use this method to quickly obtain a configuration suitable for importing all items from a
        /// SharePoint list using default behavior. The returned instance can be further customized if necessary. This
        /// method performs no validation of the list title beyond ensuring it is a non-empty string.</remarks>
        /// <param name="listTitle">The title of the SharePoint list to import. Cannot be null or empty.</param>
        /// <returns>A <see cref="SharePointListImportDriverOptions"/> instance with default import options for the specified list
        /// title.</returns>
        public static SharePointListImportDriverOptions CreateDefault(string listTitle)
        {
            // Unlike CreateForLookup, this checks the title, so an empty title fails here instead
            // of at import.
            StringUtil.EnsureNonEmptyStringArgument(listTitle, nameof(listTitle));
            return new() 
            {  
                ListTitle = listTitle, 
                ViewTitle = null,
                Mode = ImportSharePointListMode.DefaultView,
                ColumnNames = null,
                ImportId = false
            };
        }

        /// <summary>
        /// Creates a new instance of the SharePointListImportDriverOptions structure for the specified list and view.
        /// </summary>
        /// <remarks>Use this method to configure import operations for a specific view within a SharePoint
        /// list. All column names will be included in the import; to specify a subset of columns, set the 'ColumnNames' property explicitly on the returned
        /// options object.</remarks>
        /// <param name="listTitle">The title of the SharePoint list to import. Cannot be null or empty.</param>
        /// <param name="viewTitlte">The title of the view within the SharePoint list to import. Cannot be null or empty.</param>
        /// <returns>A SharePointListImportDriverOptions instance configured to import the specified view from the given list.</returns>
        public static SharePointListImportDriverOptions CreateForView(string listTitle, string viewTitlte)
        {
            // Both titles are checked, matching the constructor's rule that view mode needs a view
            // title.
            StringUtil.EnsureNonEmptyStringArgument(listTitle, nameof(listTitle));
            StringUtil.EnsureNonEmptyStringArgument(viewTitlte, nameof(viewTitlte));
            return new()
            {
                ListTitle = listTitle,
                ViewTitle = viewTitlte,
                Mode = ImportSharePointListMode.SelectedView,
                ColumnNames = null,
                ImportId = false
            };
        }
    }
}
