/*
 * Picker that lists ODBC data sources from both the user and the system lists in one grouped,
 * sorted list, with one source optionally preselected. The constructor sets display, search,
 * description, group and sort member paths from looked-up strings, then enables groups.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors.ODBC;
using System.Collections.Generic;
using System.Linq;

namespace Editors
{
    internal sealed class OdbcSourcePicker : ListPickerBase<OdbcDataSource>
    {
        public OdbcSourcePicker()
        {
            this.SetDisplayMemberPath(ResourceLookup.GetString(167708711));
            this.SetSearchMemberPath(ResourceLookup.GetString(167708711));
            this.SetDescriptionMemberPath(ResourceLookup.GetString(167710304));
            this.SetGroupMemberPath(ResourceLookup.GetString(167655077));
            this.SetGroupHeaderFormat(ResourceLookup.GetString(167655061));
            this.SetEmptyText(ResourceLookup.GetString(167764895));
            this.SetSortMemberPath(ResourceLookup.GetString(167655077));
            this.SetShowGroups(true);
        }

        public void LoadSources(OdbcDataSourceType type, string selectedName)
        {
            // Both lists are always read; the type argument only chooses which list resolves the
            // selected name.
            var userSources = new OdbcDataSourceListMissable(OdbcDataSourceType.User);
            var systemSources = new OdbcDataSourceListMissable(OdbcDataSourceType.System);

            var sources = new List<OdbcDataSource>();
            foreach (var source in systemSources.Values)
            {
                sources.Add(source);
            }
            foreach (var source in userSources.Values)
            {
                sources.Add(source);
            }

            // LINQ's OrderBy is stable, so two sources with the same TypeName and Name keep their
            // insertion order, which puts the system entry before the user entry.
            sources = sources
                .OrderBy(source => source.TypeName)
                .ThenBy(source => source.Name)
                .ToList();

            // Any type other than System resolves the selection from the user list.
            var selected = type == OdbcDataSourceType.System
                ? systemSources.ResolveSelectedValue(type, selectedName)
                : userSources.ResolveSelectedValue(type, selectedName);

            this.SetItems(sources, selected, new OdbcDataSourceComparer(), false, 0);
        }
    }
}
