/*
 * Wraps a loaded ODBC source list and resolves a stored type and name into a source, even when
 * that source no longer exists on the machine.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Morph.CSContracts.DataConnectors.ODBC
{
    [SupportedOSPlatform("windows")]
    public class OdbcDataSourceListMissable
    {
        private readonly OdbcDataSourceList innerList;

        public OdbcDataSourceType Type { get; }

        public OdbcDataSourceListMissable(OdbcDataSourceType selectedDataSourceType)
        {
            Type = selectedDataSourceType;
            innerList = new OdbcDataSourceList(selectedDataSourceType);
        }

        public List<OdbcDataSource> Values => innerList.List;

        public OdbcDataSource ResolveSelectedValue(OdbcDataSourceType storedDataSourceType, string storedDataSourceName)
        {
            // An empty name, or a type different from the list's, gives null, meaning nothing is
            // selected.
            if (string.IsNullOrEmpty(storedDataSourceName))
                return null;

            if (Type != storedDataSourceType)
                return null;

            var result = innerList.GetByName(storedDataSourceName);
            if (result == null)
                return new OdbcDataSource(storedDataSourceType, storedDataSourceName);

            return result;
        }

        public bool IsMissing(OdbcDataSourceType type, string name)
        {
            // True when the type differs from the list's type or no source has that name.
            return innerList.GetByTypeAndName(type, name) == null;
        }

        public bool IsMissing(OdbcDataSource source)
        {
            return IsMissing(source.Type, source.Name);
        }
    }
}
