/*
 * Describes SQL dialect classes and finds the one that fits a connector or an ODBC data source.
 * SqlDialectType wraps a Type that implements ISqlDialect. SqlDialectTypesRegistry builds, on
 * first use, a static map from each such class's simple name to its wrapper by scanning the
 * exported types of the executing assembly. Lookups go through that map by class name, by display
 * name, by a connector's type name, or by an ODBC driver's DLL file name and then its driver name.
 * Methods ending in Unsafe return null when nothing matches, while GetByClassName returns a
 * placeholder object instead.
 */
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.ODBC;

namespace Morph.CSContracts.DataConnectors.SqlDialectsType
{
    /// <summary>
    /// Checks the type at construction, so Type always implements ISqlDialect; DisplayName is read
    /// once at that point and kept.
    /// </summary>
    public class SqlDialectType : ISqlDialectType
    {
        public SqlDialectType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!typeof(ISqlDialect).IsAssignableFrom(type))
            {
                throw new ArgumentException(
                    $"The type [{type.Name}] does not implement the required interface {nameof(ISqlDialect)}, "
                        + $"and is not supported as an input to this constructor.",
                    nameof(type));
            }

            Type = type;
            DisplayName = type.GetDisplayName();
        }

        public string DisplayName { get; }

        public Type Type { get; }

        public string FullName => Type.FullName;

        public string ClassName => Type.Name;

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class SqlDialectTypesRegistry
    {
        /// <summary>
        /// Stays null until Load runs. IsLoaded tests this field, and each lookup calls Load before
        /// reading the map.
        /// </summary>
        private static Dictionary<string, SqlDialectType> _sqlDialectTypes;

        public SqlDialectTypesRegistry() { }

        /// <summary>
        /// Throws unless the executing assembly's full name starts with Morph. Any exported type
        /// assignable to ISqlDialect is kept, because the filter does not skip interfaces or
        /// abstract classes.
        /// </summary>
        private static List<Type> GetSqlDialects()
        {
            var assembly = Assembly.GetExecutingAssembly();

            if (!assembly.FullName.StartsWith("Morph"))
            {
                throw new InvalidOperationException("Expectation: This method is supposed to be entirely performed when accessed from within the Morph library only.");
            }

            var types = assembly.GetExportedTypes()
                .Where(t => typeof(ISqlDialect).IsAssignableFrom(t))
                .ToList();

            return types;
        }

        /// <summary>
        /// Keys the map by Type.Name, the simple class name, so two dialect classes with the same
        /// name in different namespaces make ToDictionary throw. The default key comparer is
        /// case-sensitive.
        /// </summary>
        private static Dictionary<string, SqlDialectType> GetSqlDialectTypes()
        {
            return GetSqlDialects()
                .ConvertAll(t => new SqlDialectType(t))
                .ToDictionary(sqlType => sqlType.ClassName, sqlType => sqlType);
        }

        /// <summary>
        /// Builds the map only when it is not there yet; later calls reuse the existing one.
        /// </summary>
        public static void Load()
        {
            if (!IsLoaded())
            {
                _sqlDialectTypes = GetSqlDialectTypes();
            }
        }

        public static bool IsLoaded()
        {
            return _sqlDialectTypes != null;
        }

        /// <summary>
        /// Returns a new list on each call, in the dictionary's enumeration order.
        /// </summary>
        public static List<SqlDialectType> GetAll()
        {
            if (!IsLoaded())
            {
                Load();
            }
            return _sqlDialectTypes.Values.ToList();
        }

        /// <summary>
        /// Never returns null. A blank name gives NullSqlDialectType and an unknown name gives
        /// MissingSqlDialectType carrying that name, and both throw when Type is read.
        /// </summary>
        public static ISqlDialectType GetByClassName(string className)
        {
            if (string.IsNullOrWhiteSpace(className))
            {
                return new NullSqlDialectType();
            }

            var r = GetByClassNameUnsafe(className);

            if (r == null)
            {
                return new MissingSqlDialectType(className);
            }

            return r;
        }

        /// <summary>
        /// Returns null for a blank or unknown name. Matching is exact and case-sensitive on the
        /// simple class name.
        /// </summary>
        public static SqlDialectType GetByClassNameUnsafe(string className)
        {
            if (string.IsNullOrWhiteSpace(className))
            {
                return null;
            }

            Load();
            SqlDialectType result = null;
            if (_sqlDialectTypes.ContainsKey(className))
            {
                result = _sqlDialectTypes[className];
            }
            return result;
        }

        /// <summary>
        /// Takes the first value with an equal DisplayName. With no match, FirstOrDefault yields a
        /// default key-value pair whose Value is null, so the method returns null.
        /// </summary>
        public static SqlDialectType GetByDisplayNameUnsafe(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return null;
            }

            Load();
            return _sqlDialectTypes
                .FirstOrDefault(kvp => kvp.Value.DisplayName == displayName).Value;
        }

        public static SqlDialectType GetByConnectorUnsafe(DbDataConnectorBase connector)
        {
            // The type name must be at least one word character followed by DataConnector,
            // matched case-insensitively. For example, MySqlDataConnector gives MySql and so
            // MySqlDialect. A name with no prefix throws.
            var prettyNameRegExMatch = Regex.Match(connector.GetType().Name, @"(?i)^([\w]+)DataConnector$");

            if (!prettyNameRegExMatch.Success)
            {
                throw new InvalidOperationException($"Error when attempting to examing the name of the connector [{connector.GetType().Name}]");
            }

            // Groups[1] is the captured prefix, and concatenation uses its text. For example, a
            // type named SqlDataConnector gives SqlDialect, which returns null unless a class of
            // exactly that name is registered.
            var className = prettyNameRegExMatch.Groups[1] + "Dialect";

            return GetByClassNameUnsafe(className);
        }

        /// <summary>
        /// Tries the DLL file name first and falls back to the driver name only when that gives
        /// nothing. A class name found by either step is still looked up, so null can also mean
        /// that the named dialect is not registered.
        /// </summary>
        public static SqlDialectType ResloveSqlDialectType(OdbcDataSource odbc)
        {
            string className = ResolveSqlDialectTypeByDriverDllFileName(odbc);

            if (className == null)
            {
                className = ResolveSqlDialectTypeByKnownDriverNamePrefixes(odbc);
            }

            if (className == null) return null;

            return GetByClassNameUnsafe(className);
        }

        private static string ResolveSqlDialectTypeByKnownDriverNamePrefixes(OdbcDataSource odbc)
        {
            var knownDriverNamePrefixes = new Dictionary<string, string>
            {
                { "Easysoft ODBC-MySQL", "MySqlSqlDialect" },
                { "Easysoft ODBC-PostgreSQL", "PostgreSqlSqlDialect" },
                { "Easysoft ODBC-PostgreSQL Unicode", "PostgreSqlSqlDialect" },
                { "Easysoft ODBC-PostgreSQL Unicode(x64)", "PostgreSqlSqlDialect" },
                { "Easysoft ODBC-PostgreSQL(x64)", "PostgreSqlSqlDialect" },
                { "Easysoft ODBC-SQL Server", "SqlSqlDialect" },
                { "Easysoft SQL Server", "SqlSqlDialect" },
                { "SQL Server", "SqlSqlDialect" },
                { "SQL Server Native Client 11.0", "SqlSqlDialect" },
                { "SQL Server Native Client 13.1", "SqlSqlDialect" },
                { "Easysoft ODBC-Snowflake", "SnowflakeSqlDialect" },
                { "Easysoft ODBC-Snowflake on snowflake vobv.ODBC", "SnowflakeSqlDialect" },
                { "Easysoft ODBC-Snowflake(x64)", "SnowflakeSqlDialect" },
                { "Snowflake", "SnowflakeSqlDialect" },
                { "Snowflake64", "SnowflakeSqlDialect" },
                { "SnowflakeDSIIDriver", "SnowflakeSqlDialect" },
                { "MariaDBX64", "MariaDbSqlDialect" },
                { "MySQL ODBC 5.3 Unicode Driver", "MySqlSqlDialect" },
                { "NetezzaSQL", "NetezzaSqlDialect" },
                { "NetezzaSQL64", "NetezzaSqlDialect" },
                { "OceanBase1.0ODBCDriver-x64", "OceanBaseSqlDialect" },
                { "PostgreSQLODBCDriver(ANSI x64)", "PostgreSqlSqlDialect" },
                { "PostgreSQL35W", "PostgreSqlSqlDialect" },
                { "PostgreSQL30", "PostgreSqlSqlDialect" },
                { "PostgreSQL Unicode(x64)", "PostgreSqlSqlDialect" },
                { "Teradata", "TeradataSqlDialect" },
                { "TeradataOdbcDriver", "TeradataSqlDialect" },
                { "TeradataOdbcDriver(x64)", "TeradataSqlDialect" },
            };
            // Every key that is a prefix of the driver name must name the same dialect. Zero
            // matches, or matches naming different dialects, give null.
            var matches = knownDriverNamePrefixes
                .Where(kvp => { return odbc.DriverName.StartsWith(kvp.Key); })
                .Select(kvp => kvp.Value)
                .Distinct();

            // Example: a driver name equal to the longest SQL Server native client key also starts
            // with the plain SQL Server key, and both keys map to SqlSqlDialect, so Distinct
            // leaves one value and the name resolves. StartsWith here is case-sensitive and uses
            // the current culture.
            if (matches.Count() != 1)
            {
                return null;
            }

            return matches.First();
        }

        private static string ResolveSqlDialectTypeByDriverDllFileName(OdbcDataSource odbc)
        {
            // An empty or missing DLL file name skips this table, so resolution moves on to the
            // driver-name prefixes.
            if (string.IsNullOrEmpty(odbc.DllFileName)) return null;

            var knownDllFileNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "MyODBC-unicode.DLL", "MySqlSqlDialect" },
                { "IODBCaw.dll", "SybaseSqlDialect" },
                { "writeodbcw.dll", "SybaseSqlDialect" },
                { "writeodbc.dll", "SybaseSqlDialect" },
                { "edbodbc.dll", "TeradataSqlDialect" },
                { "ncodbcw_x64.dll", "NetezzaSqlDialect" },
                { "nzodbc.dll", "NetezzaSqlDialect" },
                { "PsqlOdbcW.dll", "PostgreSqlSqlDialect" },
                { "PsqlOdbc.dll", "PostgreSqlSqlDialect" },
                { "OceanBase1.0ODBCDriver-x64.dll", "OceanBaseSqlDialect" },
                { "psqlODBC_x64.dll", "PostgreSqlSqlDialect" },
                { "ImpalaODBC64.dll", "ClouderaImpalaSqlDialect" },
                { "redshiftodbcx64.dll", "AmazonRedshiftSqlDialect" },
                { "snowflake_odbc_w.dll", "SnowflakeSqlDialect" },
                { "MaxDBODBC.dll", "SapMaxDBSqlDialect" },
                { "libswish.dll", "SologaticSqlDialect" },
                { "DBXODBCw.dll", "SqlSqlDialect" },
                { "sqlncli11.dll", "SqlSqlDialect" },
                { "sqlsrv32.dll", "SqlSqlDialect" },
                { "SBAgentX64.dll", "OracleSqlDialect" },
            };
            // Matching is on the whole string and ignores case, so the value must be the bare file
            // name, and one that includes a directory does not match. Keys are unique under the
            // dictionary's case-insensitive comparer, so at most one entry matches and Count != 1
            // means none did.
            var match = knownDllFileNames
                .Where(kvp => odbc.DllFileName.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase));

            if (match.Count() != 1)
            {
                return null;
            }

            return match.First().Value;
        }
    }
}
