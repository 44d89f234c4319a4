/*
 * Maps a pair of database kind and driver name to the type names used for text, number and date
 * columns. The map is filled from an XML file whose DataTypesMap root carries a Version attribute
 * and holds DataType elements; each element gives the pair and its three type names. Reading a
 * file replaces the previous entries. Lookups build a tuple from the two names and return null
 * when the pair is absent. A connector can also be looked up by its display name and driver name.
 */
namespace Morph.CSContracts.DataConnectors
{
    using Morph.CSContracts.Util;
    using Morph.DataServices;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;

    public class DataTypesMap
    {
        /// <summary>
        /// Keyed by (database type, driver name). Tuple compares its items by value, so a newly
        /// built tuple finds an existing entry; the string match is case-sensitive.
        /// </summary>
        Dictionary<Tuple<string, string>, DataTypesMapItem> items;
        string version = string.Empty;

        public DataTypesMap()
        {            
            Version = string.Empty;
            items = new Dictionary<Tuple<string, string>, DataTypesMapItem>();
        }

        #region props

        
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        #endregion props


        #region public

        /// <summary>
        /// Returns null, not an empty string, when the pair is not in the map.
        /// </summary>
        public string GetTypeText(string databaseName, string driverName)
        {
            Tuple<string, string> _tuple = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(_tuple))
            {
                return items[_tuple].TypeText;
            }
            return null;
        }

        public string GetTypeNumber(string databaseName, string driverName)
        {
            Tuple<string, string> _tuple = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(_tuple))
            {
                return items[_tuple].TypeNumber;
            }
            return null;
        }

        public string GetTypeDate(string databaseName, string driverName)
        {
            Tuple<string, string> _tuple = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(_tuple))
            {
                return items[_tuple].TypeDate;
            }
            return null;
        }

        /// <summary>
        /// Returns the whole entry, so a caller that needs several type names does one lookup.
        /// </summary>
        public DataTypesMapItem GetTypes(string databaseName, string driverName)
        {
            Tuple<string, string> _tuple = new Tuple<string, string>(databaseName, driverName);
            if (items.ContainsKey(_tuple))
            {
                return items[_tuple];
            }
            return null;
        }

        public DataTypesMapItem GetTypes(DbDataConnectorBase connector)
        {
            // Keys on the connector type's display name, so a DatabaseType in the XML must equal
            // that name exactly to match.
            return GetTypes(ContractsUtil.GetDisplayName(connector.GetType()), connector.DriverName);
        }

        /// <summary>
        /// Null and empty mean different things here. Null from the getters means the pair is
        /// unknown, while an empty string means the column type is not text, number or date.
        /// </summary>
        public string GetTypeNameByColumnType(string databaseName, string driverName, ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.kText:
                    return GetTypeText(databaseName, driverName);
                case ColumnType.kNumber:
                    return GetTypeNumber(databaseName, driverName);
                case ColumnType.kDate:
                    return GetTypeDate(databaseName, driverName);
                default:
                    return string.Empty;
            }
        }

        public void ReadFile(string filePath, string defaultFolder)
        {
            // Example: an empty or nonexistent path with defaultFolder cfg falls back to
            // cfg\DataTypesMap.xml. A given path that exists is used as is.
            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                filePath = Path.Combine(defaultFolder, "DataTypesMap.xml");
            }

            if (!File.Exists(filePath))
            {
                // Throws a plain Exception naming the path that was tried, which is the
                // default-folder path whenever the fallback was taken.
                throw new Exception(String.Format("Файл {0} с типами данных не существует", filePath));
            }
            else
            {
                ReadFile(filePath);
            }
        }

        public void ReadFile(string fileName)
        {
            // The file is parsed before anything is cleared, so a file that fails to load leaves
            // the previous map and version in place.
            var docDtSet = XDocument.Load(fileName);
           
            var dtSet = docDtSet.Element("DataTypesMap");
            this.Version = dtSet.GetXAttributeValue("Version");
            items.Clear();

            foreach (var xmlItem in dtSet.Elements("DataType"))
            {
                var item = new DataTypesMapItem
                {
                    DatabaseType = xmlItem.GetXAttributeValue("DatabaseType"),
                    DriverName = xmlItem.GetXAttributeValue("DriverName"),
                    TypeText = xmlItem.GetXAttributeValue("TypeText"),
                    TypeNumber = xmlItem.GetXAttributeValue("TypeNumber"),
                    TypeDate = xmlItem.GetXAttributeValue("TypeDate")
                };

                // Dictionary.Add throws on a repeated database and driver pair. By then items has
                // already been cleared and partly refilled, and Version replaced.
                items.Add(new Tuple<string, string>(item.DatabaseType, item.DriverName), item);
            }
        }

        #endregion public
    }

    /// <summary>
    /// One row of the map; each field starts as an empty string until its setter replaces it.
    /// </summary>
    public class DataTypesMapItem
    {
        string databaseType = string.Empty; 
        
        string driverName = string.Empty;
        
        string typeText = string.Empty;
        
        string typeNumber = string.Empty;
        
        string typeDate = string.Empty;


        #region Properties

        
        public string DatabaseType
        {
            get
            {
                return databaseType;
            }
            set
            {
                databaseType = value;
            }
        }
        
        public string DriverName
        {
            get
            {
                return driverName;
            }
            set
            {
                driverName = value;
            }
        }      
        
        public string TypeText
        {
            get
            {
                return typeText;
            }
            set
            {
                typeText = value;
            }
        }
        
        public string TypeNumber
        {
            get
            {
                return typeNumber;
            }
            set
            {
                typeNumber = value;
            }
        }
       
        public string TypeDate
        {
            get
            {
                return typeDate;
            }
            set
            {
                typeDate = value;
            }
        }

        #endregion Properties
    }
}
