/*
 * Shows the tables of one database connection in a column list and saves the user's choice as that
 * connection's synced tables. ApplySelection stores the connection name and force flag, calls
 * Init, sorts the given tables by schema and then name, and passes them to the base Prepare with a
 * DbTableComparer. The two overrides use the stored name and flag to find the DbTableConfiguration
 * in the loaded schedule, so ApplySelection must run before them. FilterConfiguredTables keeps
 * only the tables already synced by full name. SaveConfiguredTables replaces the synced list with
 * the first ct entities and creates the configuration if it is missing.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Views
{
    internal sealed class DbTableBlockDefinition : ColumnListBase<DbTable>
    {
        /// <summary>
        /// Set only by ApplySelection and read by both overrides for the configuration lookup;
        /// until then they are an empty name and false.
        /// </summary>
        string _ConnectionName = string.Empty;
        bool _ForceConnectionName = false;

        public DbTableBlockDefinition()
        {
            SetWindowTitle(ResourceStrings.Lookup(1419660225));
            SetListCaption(ResourceStrings.Lookup(1419670717));
            SetLoadErrorText(ResourceStrings.Lookup(1419670872));
            SetItemName(ResourceStrings.Lookup(1419660237));
            SetItemTypeName(ResourceStrings.Lookup(1419660237));
            SetLoadButtonText(ResourceStrings.Lookup(1419660248));
            SetSelectAllText(ResourceStrings.Lookup(1419660081));
            SetEmptyListText(ResourceStrings.Lookup(1419660265));
            SetColumnHeader(ResourceStrings.Lookup(1419660237));
        }

        public void SelectTable(string connectionName, bool forceConnectionName, string tableName)
        {
            // A single name becomes a one-item list that is also the selected table.
            DbTable table = new DbTable(tableName);
            ApplySelection(connectionName, forceConnectionName, new List<DbTable>() { table }, table);
        }

        public void SelectTables(string connectionName, bool forceConnectionName, List<DbTable> tables, string selectedTableName)
        {
            // A null or empty selectedTableName passes a null selection to Prepare.
            ApplySelection(connectionName, forceConnectionName, tables,
                !string.IsNullOrEmpty(selectedTableName) ? new DbTable(selectedTableName) : null);
        }

        public void ApplySelection(string connectionName, bool forceConnectionName, List<DbTable> tables, DbTable selectedTable)
        {
            _ConnectionName = connectionName;
            _ForceConnectionName = forceConnectionName;

            Init();

            // ToList builds a new sorted list, so the caller's list keeps its own order.
            tables = tables.OrderBy(dbTable => dbTable.Schema).ThenBy(dbTable => dbTable.Name).ToList();
            base.Prepare(tables, selectedTable, new DbTableComparer(), true, 0);
        }

        public string GetSelectedTableName()
        {
            // With no selection the result is an empty string, not null.
            if (GetSelectedEntity() != null)
                return GetSelectedEntity().FullName;
            else
                return string.Empty;
        }

        public void SetSelectedTableName(string value)
        {
            // A null or empty name clears the selection; any other name is wrapped in a new
            // DbTable.
            if (string.IsNullOrEmpty(value))
                base.SetSelectedEntity(null);
            else
                base.SetSelectedEntity(new DbTable(value));
        }

        /// <summary>
        /// When refreshing the list of tables, only show tables that are configured to be synced.
        /// </summary>
        protected override List<DbTable> FilterConfiguredTables(List<DbTable> entities)
        {
            List<DbTable> syncedTables = new List<DbTable>();
            DbTableConfiguration conn = AppServices.GetLoadedSchedule().DataConnectorConfigurations.GetConfiguration(_ConnectionName, _ForceConnectionName);
            // With no configuration for the connection the returned list stays empty, so no table
            // is shown.
            if (conn != null)
            {
                foreach (DbTable dbTable in entities)
                {
                    // We expect the table to be synced by its full name:
                    if (conn.GetSyncedTables().GetItemByNameExpression(dbTable.FullName) != null)
                        syncedTables.Add(dbTable);
                }
            }
            return syncedTables;
        }

        protected override void SaveConfiguredTables(List<DbTable> entities, int ct)
        {
            DbTableConfiguration conn = AppServices.GetLoadedSchedule().DataConnectorConfigurations.GetConfiguration(_ConnectionName, _ForceConnectionName);
            if (conn == null)
            {
                // A missing configuration is created and added to the schedule so that saving
                // works for a connection that has none yet.
                conn = new DbTableConfiguration(_ConnectionName, _ForceConnectionName);
                AppServices.GetLoadedSchedule().DataConnectorConfigurations.Add(conn);
            }
            // The list is cleared first, so afterwards it holds exactly entities[0] to entities[ct
            // - 1]; a ct of 0 leaves it empty, and ct must not exceed entities.Count.
            conn.GetSyncedTables().Clear();
            for (int i = 0; i <= ct - 1; i++)
            {
                conn.GetSyncedTables().Add(entities[i]);
            }
        }
    }
}
