/*
 * Provides the ISqlDialectType objects that GetByClassName returns in place of null: one for a
 * class name with no registered dialect and one for no name at all. Both return their display name
 * from ToString, and both throw NotSupportedException when Type is read.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.ODBC;
using System;
using System.Reflection;

namespace Morph.CSContracts.DataConnectors.SqlDialectsType
{
    public class MissingSqlDialectType : ISqlDialectType
    {
        /// <summary>
        /// Blank names are rejected because GetByClassName sends those to NullSqlDialectType. The
        /// given name fills all three name properties.
        /// </summary>
        public MissingSqlDialectType(string missingClassName)
        {
            if (string.IsNullOrWhiteSpace(missingClassName))
            {
                throw new ArgumentException("missingClassName");
            }

            DisplayName = missingClassName;
            FullName = missingClassName;
            ClassName = missingClassName;
        }

        public string DisplayName { get; }

        public Type Type => throw new NotSupportedException($"Missing class {ClassName}");

        public string FullName { get; }

        public string ClassName { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class NullSqlDialectType : ISqlDialectType
    {
        public NullSqlDialectType()
        {
            DisplayName = "None";
            FullName = null;
            ClassName = null;
        }

        public string DisplayName { get; }

        public Type Type => throw new NotSupportedException("No SQL dialect type is set.");

        public string FullName { get; }

        public string ClassName { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
