/*
 * Lists ODBC data sources of both connection types in one sorted column list and marks the one
 * that matches a given type and value. SelectDataSource loads both source sets, merges and orders
 * them, resolves the selection against the set of the requested type, and passes the result to the
 * base list.
 */
namespace Views {
    using Morph.CSContracts.DataConnectors.ODBC;
    using Morph.CSContracts;
    using System.Collections.Generic;
    using System.Linq;
    
    
    
    internal sealed class OdbcDataSourceSelector : ColumnListBase<OdbcDataSource> {
        
        public OdbcDataSourceSelector() {
            // Configures the base list with looked-up resource strings. The first two calls
            // receive the same string.
            bds(ResourceStrings.Lookup(1419670717));
            bdu(ResourceStrings.Lookup(1419670717));
            bdw(ResourceStrings.Lookup(1419670872));
            bdo(ResourceStrings.Lookup(1419678065));
            bdq(ResourceStrings.Lookup(1419677953));
            bea(ResourceStrings.Lookup(1419660081));
            bfb(ResourceStrings.Lookup(1419678065));
            bez(true);
        }
        
        public void SelectDataSource(OdbcDataSourceType type, string value) {
            OdbcDataSourceListMissable sqlSources = new OdbcDataSourceListMissable(OdbcDataSourceType.SQL_CONNECT);
            OdbcDataSourceListMissable extSources = new OdbcDataSourceListMissable(OdbcDataSourceType.EXT_CONNECT);
            List<OdbcDataSource> sources = new List<OdbcDataSource>();
            OdbcDataSource selected;
            foreach (OdbcDataSource source in extSources.Values) {
                sources.Add(source);
            }
            foreach (OdbcDataSource source in sqlSources.Values) {
                sources.Add(source);
            }
            // OrderBy is stable, so sources with the same TypeName and Name keep the merge order,
            // with EXT_CONNECT sources before SQL_CONNECT ones.
            sources = sources.OrderBy(s => s.TypeName).ThenBy(s => s.Name).ToList();
            // Any type other than EXT_CONNECT resolves against the SQL_CONNECT set.
            selected = ((type == OdbcDataSourceType.EXT_CONNECT) 
                        ? extSources.ResolveSelectedValue(type, value) 
                        : sqlSources.ResolveSelectedValue(type, value));
            bee(sources, selected, new OdbcDataSourceComparer(), false, 0);
        }
    }
}
