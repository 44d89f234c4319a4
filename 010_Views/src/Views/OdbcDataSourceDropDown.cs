/*
 * Offers a filterable multi-select drop-down of ODBC data sources. The constructor configures
 * header, item, search, group and selection properties by name. LoadDataSources merges user and
 * system sources, sorts them by type then name, and resolves the selection from the list matching
 * the requested type.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors.ODBC;
using Morph.CSContracts.Localization;

namespace Views
{
    internal sealed class OdbcDataSourceDropDown : FilterableDropDown<OdbcDataSource>
    {
        public OdbcDataSourceDropDown()
        {
            SetItemHeader(ResourceStrings.ResolveString(548613903));
            // Item header and item property resolve the same string.
            SetItemProperty(ResourceStrings.ResolveString(548613903));
            SetSearchProperty(ResourceStrings.ResolveString(548613150));
            SetGroupHeader(ResourceStrings.ResolveString(548482986));
            SetGroupProperty(ResourceStrings.ResolveString(548654243));
            SetSelectedProperty(ResourceStrings.ResolveString(548570402));
            SetHeaderText(Localize(ResourceStrings.ResolveString(548482986)));
            SetIsMultiSelect(true);
        }

        public void LoadDataSources(OdbcDataSourceType b, string d)
        {
            List<OdbcDataSource> list = new List<OdbcDataSource>();
            OdbcDataSourceType type = OdbcDataSourceType.System;
            OdbcDataSourceType type2 = OdbcDataSourceType.User;
            OdbcDataSourceListMissable odbcDataSourceListMissable = new OdbcDataSourceListMissable(type);
            OdbcDataSourceListMissable odbcDataSourceListMissable2 = new OdbcDataSourceListMissable(type2);
            // User sources are added before system ones, but the sort below discards that
            // insertion order.
            foreach (OdbcDataSource value in odbcDataSourceListMissable2.Values)
            {
                list.Add(value);
            }

            foreach (OdbcDataSource value2 in odbcDataSourceListMissable.Values)
            {
                list.Add(value2);
            }

            list = list.OrderBy((OdbcDataSource source) => source.TypeName).ThenBy((OdbcDataSource source) => source.Name).ToList();
            // Only the User type uses the user list; every other type resolves against the system
            // list.
            OdbcDataSource selected = (b == type2) ? odbcDataSourceListMissable2.ResolveSelectedValue(b, d) : odbcDataSourceListMissable.ResolveSelectedValue(b, d);
            SetItems(list, selected, new OdbcDataSourceComparer(), false, 0);
        }

        private string Localize(string b)
        {
            return Localizer.Localize(this, b);
        }
    }
}
