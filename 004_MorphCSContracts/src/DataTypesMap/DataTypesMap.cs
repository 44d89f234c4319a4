/*
 * Loads an XML table that maps each database and driver pair to its type names for text, number
 * and date columns. ReadFile with a default folder picks a fallback file if the given path is
 * missing and then calls the single-path ReadFile. That method clears the dictionary and refills
 * it from the Type elements under the DataTypesMap root. Lookups take either a database and driver
 * pair or a connector. They return null for pairs that are not loaded, including every lookup made
 * before any file is read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;

namespace Morph.CSContracts.DataTypesMap
{
    /// <summary>
    /// Mapping between database type and Morph column type.
    /// </summary>
    public class DataTypesMap
    {
        private string version = string.Empty;
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Keys are database and driver tuples. Tuple equality compares the components, so a newly
        /// built tuple finds the stored entry, and null components are allowed.
        /// </summary>
        private Dictionary<Tuple<string, string>, DataTypesMapItem> items = new Dictionary<Tuple<string, string>, DataTypesMapItem>();

        public DataTypesMap()
        {
            Version = string.Empty;
        }

        /// <summary>
        /// An unknown pair returns null rather than throwing. The number and date lookups below
        /// follow the same rule.
        /// </summary>
        public string GetTypeText(string databaseName, string driverName)
        {
            var key = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(key))
            {
                return items[key].TypeText;
            }
            return null;
        }

        public string GetTypeNumber(string databaseName, string driverName)
        {
            var key = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(key))
            {
                return items[key].TypeNumber;
            }
            return null;
        }

        public string GetTypeDate(string databaseName, string driverName)
        {
            var key = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(key))
            {
                return items[key].TypeDate;
            }
            return null;
        }

        public DataTypesMapItem GetTypes(string databaseName, string driverName)
        {
            var key = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(key))
            {
                return items[key];
            }
            return null;
        }

        /// <summary>
        /// The database name is the display name of the connector's class, taken from
        /// GetDisplayName, and the driver is the connector's DriverName.
        /// </summary>
        public DataTypesMapItem GetTypes(DbDataConnectorBase connector)
        {
            return GetTypes(connector.GetType().GetDisplayName(), connector.DriverName);
        }

        /// <summary>
        /// Text, Number and Date pick the matching type name, which is null for an unknown pair.
        /// Every other column type gives an empty string.
        /// </summary>
        public string GetTypeNameByColumnType(string databaseName, string driverName, ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Text:
                    return GetTypeText(databaseName, driverName);
                case ColumnType.Number:
                    return GetTypeNumber(databaseName, driverName);
                case ColumnType.Date:
                    return GetTypeDate(databaseName, driverName);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// An empty or nonexistent path is replaced by the template file in defaultFolder. If that
        /// file is also absent, the exception message shows the fallback path.
        /// </summary>
        public void ReadFile(string filePath, string defaultFolder)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                filePath = Path.Combine(defaultFolder, SettingsData.DataTypesMapTemplateFileName);
            }
            if (!File.Exists(filePath))
            {
                throw new Exception(string.Format("Missing file of mapping between database types and Morph types: {0}", filePath));
            }

            ReadFile(filePath);
        }

        public void ReadFile(string fileName)
        {
            // The file is loaded before Clear, so a load failure leaves the previous entries in
            // place.
            var doc = XDocument.Load(fileName);
            var root = doc.Element("DataTypesMap");

            this.Version = root.GetXAttributeValue("Version", canBeNull: true);

            this.items.Clear();

            var nodes = root.Elements("Type");
            foreach (var node in nodes)
            {
                var item = new DataTypesMapItem()
                {
                    DatabaseType = node.GetXAttributeValue("Database", canBeNull: true),
                    DriverName = node.GetXAttributeValue("Driver", canBeNull: true),
                    TypeText = node.GetXAttributeValue("Type", canBeNull: true),
                    TypeNumber = node.GetXAttributeValue("TypeNumber", canBeNull: true),
                    TypeDate = node.GetXAttributeValue("TypeDate", canBeNull: true),

                };

                // Dictionary.Add throws on a repeated database and driver pair; by then the
                // dictionary has already been cleared, so it holds only the rows read so far.
                this.items.Add(new Tuple<string, string>(item.DatabaseType, item.DriverName), item);
            }
        }
    }

    /// <summary>
    /// One row of the map. Every attribute is read with canBeNull: true, so a row need not carry
    /// every attribute.
    /// </summary>
    public class DataTypesMapItem
    {
        private string databaseType;
        public string DatabaseType
        {
            get { return databaseType; }
            set { databaseType = value; }
        }

        private string driverName;
        public string DriverName
        {
            get { return driverName; }
            set { driverName = value; }
        }

        private string typeText;
        public string TypeText
        {
            get { return typeText; }
            set { typeText = value; }
        }
        private string typeNumber;
        public string TypeNumber
        {
            get { return typeNumber; }
            set { typeNumber = value; }
        }
        private string typeDate;
        public string TypeDate
        {
            get { return typeDate; }
            set { typeDate = value; }
        }

        public DataTypesMapItem()
        {
        }
    }
}
