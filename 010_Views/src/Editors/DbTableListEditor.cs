/*
 * Lets the user pick tables from a data connector and keeps that pick per connector key and
 * option. ApplyTables stores the key and option, sorts the tables and hands them to the base list.
 * FilterAllowedTables and SaveTableSelection both look up the stored configuration with
 * abo(connectorKey, connectorOption): the first keeps only the tables listed there, the second
 * rewrites that list and creates the configuration when it is missing. Key and option must be set
 * through ApplyTables before either override runs.
 */
using Morph.CSContracts.DataConnectors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Editors
{
    // Prompt für die Auswahl von Tabellen aus einer Datenquelle
    internal sealed class DbTableListEditor : ListBase<DbTable>
    {
        // Datenquelle
        private string connectorKey;
        /// <summary>
        /// Together with connectorKey it picks the configuration entry; both are replaced on every
        /// ApplyTables call.
        /// </summary>
        private bool connectorOption;

        // Konstruktor
        public DbTableListEditor()
        {
            ayn(StringTable.ade(-272425129));
            ayp(StringTable.ade(-272417074));
            ayq(StringTable.ade(-272417044));
            aym(StringTable.ade(-272425125));
            ayo(StringTable.ade(-272425125));
            ayr(StringTable.ade(-272425144));
            ays(StringTable.ade(-272425089));
            ayt(StringTable.ade(-272425105));
            ayu(StringTable.ade(-272425125));
        }

        // setzt die Tabellen der Datenquelle
        public void SetTable(string key, bool option, string tableName)
        {
            // A single name becomes a one-entry list with no preselected table.
            ApplyTables(key, option, new List<DbTable>() { new DbTable(tableName) }, null);
        }
        public void SetTables(string key, bool option, List<DbTable> tables, string selectedName)
        {
            // A null or empty selectedName means no preselection.
            ApplyTables(key, option, tables, 
                !string.IsNullOrEmpty(selectedName) ? new DbTable(selectedName) : null);
        }
        public void ApplyTables(string key, bool option, 
            List<DbTable> tables, DbTable selected)
        {
            // Setzen
            connectorKey = key;
            connectorOption = option;
            imw();

            // Liste sortieren
            tables = tables.OrderBy(table => table.Schema).ThenBy(table => table.TableName).ToList();
            // Sorted by Schema, then TableName: dbo.B, app.Z, dbo.A arrive as app.Z, dbo.A, dbo.B.
            ayq(tables, selected, new DbTableComparer(), true);
        }

        // gibt den vollständigen Tabellennamen an
        public string GetTableName()
        {
            if (imt() != null)
            {
                return imt().FullName;
            }
            // With nothing selected the result is an empty string, not null.
            return string.Empty;
        }
        public void SetTableName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // A null or empty name clears the selection instead of creating a DbTable with an
                // empty name.
                ayp((DbTable)null);
            }
            else
            {
                ayp(new DbTable(name));
            }
        }

        // filtert die Liste
        protected override List<DbTable> FilterAllowedTables(List<DbTable> tables)
        {
            // nun die Konfiguration laden
            List<DbTable> result = new List<DbTable>();
            lx config = AppContext.alg().DataConnectorConfigurations.abo(connectorKey, connectorOption);
            // Without a stored configuration the result stays empty, so no table passes the
            // filter.
            if (config != null)
            {
                // nur die Elemente übernehmen, die in der Konfiguration gewählt sind
                foreach (DbTable table in tables)
                {
                    // gewählt?
                    if (config.iyu().akn(table.FullName) != null)
                    {
                        // übernehmen
                        result.Add(table);
                    }
                }
            }
            // Kept tables keep their incoming order; a table is kept when akn on iyu() returns
            // non-null for its FullName.
            return result;
        }

        // speichert die Liste
        protected override void SaveTableSelection(List<DbTable> tables,
            int count)
        {
            // Configuration holen oder erstellen
            lx config = AppContext.alg().DataConnectorConfigurations.abo(connectorKey, connectorOption);
            if (config == null)
            {
                // The first save for this key and option creates the configuration and registers
                // it.
                config = new lx(connectorKey, connectorOption);
                AppContext.alg().DataConnectorConfigurations.Add(config);
            }

            // Liste leeren
            config.iyu().Clear();

            // gewählte Tabellen übernehmen
            for (int index = 0; index <= count - 1; index++)
            {
                // Only the first count entries are stored: count 0 leaves the list empty, and
                // count must not exceed tables.Count.
                config.iyu().Add(tables[index]);
            }
        }
    }
}
