using Morph.CSContracts.Util;
using System;
using Oops = Morph.CSContracts.Constants.Oops;

namespace Morph.CSContracts.DataConnectors.ODBC
{
    /// <summary>
    /// Encapsulates ODBC data source. 
    /// </summary>
    public class OdbcDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OdbcDataSource"/> class.
        /// </summary>
        /// <param name="type">
        /// Instance of the <see cref="OdbcDataSourceType"/> which designates the type of the Odbc source.
        /// </param>
        /// <param name="name">
        /// Name of the data source specifying the nature of the data.
        /// </param>
        /// <param name="driverName">
        /// Name of the ODBC drive that is used for establishing the connection.
        /// </param>
        /// <param name="dllFileName">
        /// Name of the OS file that encapsulates functionality of the ODBC driver.
        /// </param>
        /// <param name="databaseName">
        /// Name of the database inside of the source.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="name"/>, <paramref name="driverName"/> or <paramref name="databaseName"/> is <c>null</c>.
        /// </exception>
        public OdbcDataSource(OdbcDataSourceType type, string name, string driverName, string dllFileName, string databaseName)
        {
            // dllFileName is not checked and may be null.
            if (name == null)
            {
                throw new ArgumentNullException(Oops._14896508cdf39095344ecfb6b765ec42);
            }

            if (driverName == null)
            {
                throw new ArgumentNullException(Oops._14896455d74ec6688702fdd6be25015d);
            }

            if (databaseName == null)
            {
                throw new ArgumentNullException(Oops._14896468684c033106b4f7665ec4d8ed);
            }

            Type = type;
            Name = name;
            DriverName = driverName;
            DllFileName = dllFileName;
            DatabaseName = databaseName;
        }

        /// <summary>
        /// Builds an entry from a name only. Driver and database names are empty and DllFileName
        /// stays null. ResolveSelectedValue uses this for a stored name no longer found among the
        /// data sources.
        /// </summary>
        public OdbcDataSource(OdbcDataSourceType type, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            Type = type;
            Name = name;
            DriverName = string.Empty;
            DatabaseName = string.Empty;
        }

        /// <summary>
        /// Gets the type of the data source.
        /// </summary>
        public OdbcDataSourceType Type { get; private set; }

        /// <summary>
        /// Gets the name of the data source.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the driver name.
        /// </summary>
        public string DriverName { get; private set; }

        /// <summary>
        /// Gets the name of the dll.
        /// </summary>
        public string DllFileName { get; private set; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        public string DatabaseName { get; private set; }

        /// <summary>
        /// This function checks if two instances of <see cref="OdbcDataSource"/> are equal by using all the fields.
        /// </summary>
        /// <param name="other_source">
        /// Reference to the instance of another <see cref="OdbcDataSource"/>.
        /// </param>
        /// <returns>
        /// Returns <b>true</b> if the instances are equal, otherwise, returns <b>false</b>.
        /// </returns>
        public bool IsEqual(OdbcDataSource other_source)
        {
            // Compares all five properties with ordinal, case-sensitive string equality; IsMissing
            // takes no part. OdbcDataSourceComparer hashes the same five properties, so both must
            // change together.
            return other_source != null && other_source.Type == Type && other_source.Name == Name && other_source.DriverName == DriverName && other_source.DllFileName == DllFileName && other_source.DatabaseName == DatabaseName;
        }

        /// <summary>
        /// Returns only the name, without the missing marker that DisplayName adds.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        public string TypeName
        {
            get { return EnumUtil.GetEnumDescription(Type); }
        }

        /// <summary>
        /// Set from outside; nothing in this class computes it.
        /// </summary>
        public bool IsMissing { get; set; }

        public string DisplayName => ContractsUtil.FormatAsMissing(Name, IsMissing);
    }
}
