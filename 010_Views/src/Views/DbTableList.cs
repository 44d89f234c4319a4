/*
 * Lists the tables of one database source, and keeps the chosen tables in the application settings
 * under a connector configuration found by data source name and the isDataSet flag. LoadTables
 * records that key, sorts the tables and passes them to the base list; the overrides FilterTables
 * and SaveTables then use the same key to read and rewrite the saved table list. FilterTables
 * keeps only tables already present in the configuration, and SaveTables creates the configuration
 * if it is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;

namespace Views
{
    internal sealed class DbTableList : ListBase<DbTable>
    {
        #region Private variables

        /// <summary>
        /// Together with isDataSet, this is the key used to look up the connector configuration; it
        /// is set by LoadTables.
        /// </summary>
        private string dataSourceName;

        private bool isDataSet;

        #endregion Private variables

        #region Public methods

        /// <summary>
        /// All labels come from StringTable; the item name, the items name and the selection name
        /// share one id.
        /// </summary>
        public DbTableList()
        {
            SetCaption(StringTable.Get(-891085410));
            SetEmptyText(StringTable.Get(-891077147));
            SetFilterText(StringTable.Get(-891077174));
            SetItemName(StringTable.Get(-891085422));
            SetItemsName(StringTable.Get(-891085422));
            SetAddText(StringTable.Get(-891085721));
            SetRemoveText(StringTable.Get(-891085706));
            SetClearText(StringTable.Get(-891085754));
            SetSelectionName(StringTable.Get(-891085422));
        }

        /// <summary>
        /// The single table is both the whole list and the selection.
        /// </summary>
        public void SelectTable(string dataSourceName, bool isDataSet, string tableName)
        {
            DbTable table = new DbTable(tableName);
            LoadTables(dataSourceName, isDataSet, new List<DbTable>() { table }, table);
        }

        public void SelectTables(string dataSourceName, bool isDataSet, List<DbTable> tables, string selectedTableName)
        {
            // A null or empty name means no table is selected.
            LoadTables(dataSourceName, isDataSet, tables, !string.IsNullOrEmpty(selectedTableName) ? new DbTable(selectedTableName) : null);
        }

        public void LoadTables(string dataSourceName, bool isDataSet, List<DbTable> tables, DbTable selectedTable)
        {
            this.dataSourceName = dataSourceName;
            this.isDataSet = isDataSet;
            ClearItems();
            // The key is stored and old items are cleared before the tables are sorted by schema,
            // then by name.
            tables = tables.OrderBy(t => t.Schema).ThenBy(t => t.Name).ToList();
            // The selected table may be a new DbTable built from a name, so DbTableComparer is
            // passed in to match it to an item in the list.
            SetItems(tables, selectedTable, new DbTableComparer(), true);
        }

        /// <summary>
        /// Returns the full name of the selected table, or an empty string when none is selected.
        /// </summary>
        public string GetSelectedTableName()
        {
            if (GetSelectedItem() != null)
            {
                return GetSelectedItem().FullName;
            }

            return string.Empty;
        }

        public void SetSelectedTable(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                SetSelectedItem(null);
                return;
            }

            SetSelectedItem(new DbTable(tableName));
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Returns an empty list when no configuration exists for the current key; tables are
        /// matched to the configuration by full name.
        /// </summary>
        protected override List<DbTable> FilterTables(List<DbTable> tables)
        {
            List<DbTable> result = new List<DbTable>();
            DataConnectorConfiguration configuration = AppContext.GetSettings().DataConnectorConfigurations.Find(dataSourceName, isDataSet);
            if (configuration != null)
            {
                foreach (DbTable table in tables)
                {
                    if (configuration.GetTables().FindByName(table.FullName) != null)
                    {
                        result.Add(table);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the saved list with only the first count tables, creating and registering a
        /// configuration for this key if none exists.
        /// </summary>
        protected override void SaveTables(List<DbTable> tables, int count)
        {
            DataConnectorConfiguration configuration = AppContext.GetSettings().DataConnectorConfigurations.Find(dataSourceName, isDataSet);
            if (configuration == null)
            {
                configuration = new DataConnectorConfiguration(dataSourceName, isDataSet);
                AppContext.GetSettings().DataConnectorConfigurations.Add(configuration);
            }

            configuration.GetTables().Clear();
            for (int index = 0; index <= count - 1; index++)
            {
                configuration.GetTables().Add(tables[index]);
            }
        }

        #endregion Protected methods
    }
}
