/*
 * Fills a ListBase list with system and user ODBC data sources. The constructor hands resource
 * strings and a flag to the base ay* calls. ApplySelection merges both source lists, sorts them by
 * two keys through delegates cached on SortCache, resolves the chosen entry from the list matching
 * the given type, and passes everything to base.ayq.
 */
namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors.ODBC;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed partial class OdbcDataSourcePicker : ListBase<OdbcDataSource>
    {
        public OdbcDataSourcePicker()
        {
            base.ayn(ResourceStrings.ade(-272417074));
            base.ayp(ResourceStrings.ade(-272417074));
            base.ayq(ResourceStrings.ade(-272417044));
            base.aym(ResourceStrings.ade(-272400357));
            base.ayo(ResourceStrings.ade(-272400373));
            base.ays(ResourceStrings.ade(-272425089));
            base.ayu(ResourceStrings.ade(-272400357));
            base.aym(true);
        }

        public void ApplySelection(OdbcDataSourceType sourceType, string selectedName)
        {
            OdbcDataSourceListMissable userSources = new OdbcDataSourceListMissable(OdbcDataSourceType.User);
            OdbcDataSourceListMissable systemSources = new OdbcDataSourceListMissable(OdbcDataSourceType.System);
            List<OdbcDataSource> sources = new List<OdbcDataSource>();
            // System sources go in before user sources; the sort below keeps this order for
            // entries whose two keys tie.
            foreach (OdbcDataSource systemSource in systemSources.Values)
            {
                sources.Add(systemSource);
            }

            foreach (OdbcDataSource userSource in userSources.Values)
            {
                sources.Add(userSource);
            }

            // Each key delegate is built on first use and stored in a static field, so later calls
            // reuse it.
            sources = sources.OrderBy(SortCache.PrimarySortKey ?? (SortCache.PrimarySortKey = new Func<OdbcDataSource, string>(SortCache.Instance.hui))).ThenBy(SortCache.SecondarySortKey ?? (SortCache.SecondarySortKey = new Func<OdbcDataSource, string>(SortCache.Instance.huj))).ToList<OdbcDataSource>();
            // Any type other than System resolves through the user list.
            OdbcDataSource ds = (sourceType == OdbcDataSourceType.System) ? systemSources.ResolveSelectedValue(sourceType, selectedName) : userSources.ResolveSelectedValue(sourceType, selectedName);
            base.ayq(sources, ds, new OdbcDataSourceComparer(), false);
        }

        [Serializable]
        private sealed partial class SortCache
        {
            /// <summary>
            /// Lists the three parameter editing modes; Normal is the default value.
            /// </summary>
            public static readonly OdbcDataSourcePicker.SortCache Instance = new OdbcDataSourcePicker.SortCache();

            public static Func<OdbcDataSource, string> PrimarySortKey;

            public static Func<OdbcDataSource, string> SecondarySortKey;

            public SortCache()
            {
            }
        }
    }
}
