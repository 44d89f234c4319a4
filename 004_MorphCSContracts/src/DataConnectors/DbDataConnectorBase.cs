using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Base of the connectors to a relational database reached through an ADO.NET provider. A derived connector
    /// gives its provider factory and builds its connection string; CustomProperties (key and value pairs) are added to
    /// that string last, so they can override what the connector sets. Timeouts are in seconds (0 means the
    /// provider's default).
    /// </summary>
    public abstract class DbDataConnectorBase : DataConnectorBase, IDataConnectorWithSchemas
    {
        public const int DefaultCommandTimeout = 30;

        private string databaseName = string.Empty;
        private KeyValuePairCollection customProperties = new KeyValuePairCollection();

        protected DbDataConnectorBase()
        {
        }

        public virtual string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value ?? string.Empty; }
        }

        /// <summary>
        /// Extra connection string properties.
        /// </summary>
        public KeyValuePairCollection CustomProperties
        {
            get { return customProperties; }
            set { customProperties = value ?? new KeyValuePairCollection(); }
        }

        /// <summary>
        /// Timeout of the commands that change data.
        /// </summary>
        public int CommandTimeout { get; set; } = DefaultCommandTimeout;

        /// <summary>
        /// The driver the connector reaches its database through, where the kind of database has several (an ODBC
        /// connector names its SQL dialect); empty where there is one. The data types map is keyed by it.
        /// </summary>
        public virtual string DriverName => string.Empty;

        /// <summary>
        /// Timeout of the queries that read data.
        /// </summary>
        public int SelectTimeout { get; set; } = DefaultCommandTimeout;

        /// <summary>
        /// Timeout of the commands that write an exported table.
        /// </summary>
        public int ExportTimeout { get; set; } = DefaultCommandTimeout;

        /// <summary>
        /// When set, the schemas offered are filtered by Schemas, as FilterSchemasMode says (the listed ones
        /// left out, or only they kept). Saved under the same names as the BigQuery connector's.
        /// </summary>
        public bool FilterSchemas { get; set; }

        public FilterSchemasMode FilterSchemasMode { get; set; } = FilterSchemasMode.Blacklist;

        public StringCollection Schemas { get; set; } = new StringCollection();

        public bool HasCustomProperties() => CustomProperties.Count > 0;

        /// <summary>
        /// The connectors' Clone methods start here: the copy also keeps the settings of this base (custom properties,
        /// timeouts, schemas filter), which Read and Save keep too.
        /// </summary>
        public new T Clone<T>() where T : DbDataConnectorBase, new()
        {
            var c = base.Clone<T>();
            c.DatabaseName = DatabaseName;
            c.CustomProperties = CustomProperties.Clone();
            c.CommandTimeout = CommandTimeout;
            c.SelectTimeout = SelectTimeout;
            c.ExportTimeout = ExportTimeout;
            c.FilterSchemas = FilterSchemas;
            c.FilterSchemasMode = FilterSchemasMode;
            c.Schemas = Schemas.Clone();
            return c;
        }

        public abstract string GetConnectionString();

        public abstract DbProviderFactory GetFactory();

        /// <summary>
        /// True when both connectors reach the same database with the same settings: by default, when both are of
        /// the same class and give the same connection string.
        /// </summary>
        public virtual bool AreConnectionSettingsEqual(object obj)
        {
            return obj is DbDataConnectorBase other && other.GetType() == GetType()
                && GetConnectionString() == other.GetConnectionString();
        }

        /// <summary>
        /// The names of the databases the connection settings reach; a connector that can't list them gives none.
        /// </summary>
        public virtual List<string> GetDatabaseNames()
        {
            return new List<string>();
        }

        /// <summary>
        /// A new, closed connection to the database.
        /// </summary>
        public virtual DbConnection CreateConnection()
        {
            DbConnection connection = GetFactory().CreateConnection();
            if (connection == null)
            {
                throw new InvalidOperationException("The provider of " + Name + " gives no connection.");
            }
            connection.ConnectionString = GetConnectionString();
            return connection;
        }

        /// <summary>
        /// Opens and closes a connection to the database (the connection test of the connector editors and the
        /// repository's thumbprint read); any failure is thrown to the caller as it is.
        /// </summary>
        public void TestUnsafe()
        {
            using var connection = CreateConnection();
            connection.Open();
        }

        /// <summary>
        /// Adds each CustomProperties entry to the builder, replacing a value the connector set.
        /// </summary>
        protected void AddCustomPropertiesToBuilder(DbConnectionStringBuilder builder)
        {
            AddCustomPropertiesToBuilder(builder, CustomProperties);
        }

        /// <summary>
        /// Adds each of the properties to the builder, replacing a value set before.
        /// </summary>
        public static void AddCustomPropertiesToBuilder(DbConnectionStringBuilder builder, KeyValuePairCollection customProperties)
        {
            if (customProperties == null)
            {
                return;
            }

            foreach (KeyValuePair pair in customProperties)
            {
                builder[pair.Key] = pair.Value;
            }
        }

        public override void Read(XElement data)
        {
            base.Read(data);
            CustomProperties = new KeyValuePairCollection();
            if (data.Element("CustomProperties") != null)
                CustomProperties.Read(data.Element("CustomProperties")!);
            CommandTimeout = (int?)data.Attribute("CommandTimeout") ?? DefaultCommandTimeout;
            SelectTimeout = (int?)data.Attribute("SelectTimeout") ?? DefaultCommandTimeout;
            ExportTimeout = (int?)data.Attribute("ExportTimeout") ?? DefaultCommandTimeout;
            FilterSchemas = data.GetXAttributeBoolValue(dw.alr(14719720), false);
            FilterSchemasMode = data.GetXAttributeEnumValue<FilterSchemasMode>(dw.alr(14719740), FilterSchemasMode.Blacklist);
            if (data.Element(dw.alr(14719700)) != null)
                Schemas.Read(data.Element(dw.alr(14719700))!);
        }

        public override XElement Save(string name)
        {
            XElement element = base.Save(name);
            element.Add(
                new XAttribute("CommandTimeout", CommandTimeout),
                new XAttribute("SelectTimeout", SelectTimeout),
                new XAttribute("ExportTimeout", ExportTimeout),
                XmlUtil.CreateAttribute(dw.alr(14719720), FilterSchemas),
                XmlUtil.CreateAttribute(dw.alr(14719740), FilterSchemasMode));
            if (HasCustomProperties())
                element.Add(CustomProperties.Save("CustomProperties"));
            if (!Schemas.IsListNullOrEmpty())
                element.Add(Schemas.Save(dw.alr(14719700)));
            return element;
        }
    }
}
