/*
 * Loads the system or user ODBC data sources once, at construction, and offers lookups by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;

namespace Morph.CSContracts.DataConnectors.ODBC
{
    [SupportedOSPlatform("windows")]
    public class OdbcDataSourceList
    {
        public OdbcDataSourceList(OdbcDataSourceType type)
        {
            Type = type;
            // Only System reads the system sources; any other type reads the user sources.
            List = type == OdbcDataSourceType.System ? OdbcDataSourceProvider.GetSystemDataSources() : OdbcDataSourceProvider.GetUserDataSources();
        }

        public OdbcDataSourceType Type { get; }

        public List<OdbcDataSource> List { get; }

        public IEnumerable<string> Names => List.Select(x => x.Name);

        public OdbcDataSource GetByName(string name)
        {
            // SingleOrDefault returns null when nothing matches and throws if two sources share
            // the name.
            return List.SingleOrDefault(item => item.Name == name);
        }

        public OdbcDataSource GetByTypeAndName(OdbcDataSourceType type, string name)
        {
            // A type other than this list's own gives null without searching.
            if (type != Type)
                return null;

            return GetByName(name);
        }
    }
}
