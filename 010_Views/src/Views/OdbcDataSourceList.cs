/*
 * Shows the ODBC data sources of both the system and the user scope in one sortable list and
 * preselects one of them. SelectDataSource gathers both scopes, orders them by type name and then
 * by name, and resolves the requested entry within the scope given by type. It then hands the list
 * and that selection to the ListBase loader.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors.ODBC;

namespace Views {

    internal sealed class OdbcDataSourceList : ListBase<OdbcDataSource> {

        public OdbcDataSourceList() {
            SetTitle(ResourceStrings.Get(-891077147));
            SetHeader(ResourceStrings.Get(-891077147));
            SetDescription(ResourceStrings.Get(-891077174));
            SetFirstColumnHeader(ResourceStrings.Get(-891030466));
            SetSecondColumnHeader(ResourceStrings.Get(-891030514));
            SetEmptyText(ResourceStrings.Get(-891085706));
            SetSearchHint(ResourceStrings.Get(-891030466));
            SetSortable(true);
        }

        public void SelectDataSource(OdbcDataSourceType type, string value) {

            var userDataSources = new OdbcDataSourceListMissable(OdbcDataSourceType.User);
            var systemDataSources = new OdbcDataSourceListMissable(OdbcDataSourceType.System);
            var dataSources = new List<OdbcDataSource>();

            foreach (OdbcDataSource dataSource in systemDataSources.Values) {
                dataSources.Add(dataSource);
            }

            foreach (OdbcDataSource dataSource in userDataSources.Values) {
                dataSources.Add(dataSource);
            }

            // Ordering by TypeName first groups each scope together regardless of the order they
            // were added above. Within one type, Name sets the order.
            dataSources = dataSources.OrderBy(s => s.TypeName).ThenBy(s => s.Name).ToList();

            // Any type other than System is resolved against the user list.
            OdbcDataSource selectedDataSource = type == OdbcDataSourceType.System
                ? systemDataSources.ResolveSelectedValue(type, value)
                : userDataSources.ResolveSelectedValue(type, value);

            LoadItems(dataSources, selectedDataSource, new OdbcDataSourceComparer(), false);

        }

    }
}
