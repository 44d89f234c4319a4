using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Database
{
	/// <summary>
	/// Encapsulates a set of DataTypesMapItems
	/// </summary>
	public class DataTypesMap
	{
		private string _version = string.Empty;
		/// <summary>
		/// Keyed by (database type, driver name). Tuple compares its strings with the default
		/// ordinal comparison, so lookups are case-sensitive: "SQLite" and "sqlite" are different
		/// keys.
		/// </summary>
		private Dictionary<Tuple<string, string>, DataTypesMapItem> _dataTypesMaps = new Dictionary<Tuple<string, string>, DataTypesMapItem>();

		public DataTypesMap()
		{
			Version = string.Empty;
		}

		/// <summary>
		/// Returns string name for text-type-columns for a specified database and driver, or null
		/// </summary>
		/// <param name="databaseName"></param>
		/// <param name="driverName"></param>
		/// <returns></returns>
		public string GetTypeText(string databaseName, string driverName)
		{
			var key = new Tuple<string, string>(databaseName, driverName);
			// A combination that was never loaded gives null, not KeyNotFoundException. The other
			// getters follow the same rule.
			if (_dataTypesMaps.ContainsKey(key))
				return _dataTypesMaps[key].TypeText;
			else
				return null;
		}

		/// <summary>
		/// Returns string name for number-type-columns for a specified database and driver, or null
		/// </summary>
		/// <param name="databaseName"></param>
		/// <param name="driverName"></param>
		/// <returns></returns>
		public string GetTypeNumber(string databaseName, string driverName)
		{
			var key = new Tuple<string, string>(databaseName, driverName);
			if (_dataTypesMaps.ContainsKey(key))
				return _dataTypesMaps[key].TypeNumber;
			else
				return null;
		}

		/// <summary>
		/// Returns string name for date-type-columns for a specified database and driver, or null
		/// </summary>
		/// <param name="databaseName"></param>
		/// <param name="driverName"></param>
		/// <returns></returns>
		public string GetTypeDate(string databaseName, string driverName)
		{
			var key = new Tuple<string, string>(databaseName, driverName);
			if (_dataTypesMaps.ContainsKey(key))
				return _dataTypesMaps[key].TypeDate;
			else
				return null;
		}

		/// <summary>
		/// Returns a well-defined DataTypesMapItem with all types specified or null if the combination of databaseName and driverName wasn't found 
		/// </summary>
		/// <param name="databaseName"></param>
		/// <param name="driverName"></param>
		/// <returns></returns>
		public DataTypesMapItem GetTypes(string databaseName, string driverName)
		{
			var key = new Tuple<string, string>(databaseName, driverName);
			if (_dataTypesMaps.ContainsKey(key))
				return _dataTypesMaps[key];
			else
				return null;
		}

		public DataTypesMapItem GetTypes(DbDataConnectorBase connector)
		{
			// The first key part comes from the connector type's display name, so it must equal a
			// databaseType attribute in the map file for a match.
			return GetTypes(ContractsUtil.GetDisplayName(connector.GetType()), connector.DriverName);
		}

		/// <summary>
		/// Returns string name for specified database, driver and columnType
		/// </summary>
		/// <param name="databaseName"></param>
		/// <param name="driverName"></param>
		/// <param name="columnType"></param>
		/// <returns></returns>
		public string GetTypeNameByColumnType(string databaseName, string driverName, ColumnType columnType)
		{
			// Types other than Text, Number and Date give an empty string. A known type with
			// no mapped combination gives null, so callers see two different "no type" results.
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
		/// Builds DataTypesMap from a specific location on disk or from the default folder. If smth goes wrong, it throws an exception
		/// </summary>
		/// <param name="filePath">File name</param>
		/// <param name="defaultFolder">Default folder specified if filePath is null</param>
		public void ReadFile(string filePath, string defaultFolder)
		{
			// A missing explicit file quietly falls back to DataTypesMaps.xml in defaultFolder.
			// For example, an absent "maps\custom.xml" becomes
			// "<defaultFolder>\DataTypesMaps.xml". Path.Combine throws if defaultFolder is null.
			if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
			{	// Look for the file in the default folder
				filePath = Path.Combine(defaultFolder, "DataTypesMaps.xml");
			}
			if (!File.Exists(filePath))
				throw new Exception($"Failed to load DataTypesMaps because file {filePath} doesn't exist");
			ReadFile(filePath);
		}

		/// <summary>
		/// Reads content of specified UTF16 file into DataTypesMaps
		/// </summary>
		/// <param name="fileName"></param>
		public void ReadFile(string fileName)
		{
			// XDocument.Load works out the encoding from the byte order mark or the XML
			// declaration, so UTF-16 and UTF-8 files both load.
			var xdoc = XDocument.Load(fileName);
			parseXDocument(xdoc);
		}

		/// <summary>
		/// Reads data types map from a stream.
		/// </summary>
		public void ReadStream(Stream stream)
		{
			var xdoc = XDocument.Load(stream);
			parseXDocument(xdoc);
		}

		/// <summary>
		/// Reads data types map from a stream.
		/// </summary>
		public async Task ReadStreamAsync(Stream stream, CancellationToken cancellationToken = default)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			// Async must be true; without it the reader's async methods, which LoadAsync uses,
			// throw InvalidOperationException.
			var settings = new XmlReaderSettings { Async = true };
			// CloseInput is left at its default of false, so disposing the reader leaves the
			// stream open. The caller still owns the stream.
			using var reader = XmlReader.Create(stream, settings);
			var xdoc = await XDocument.LoadAsync(reader, LoadOptions.None, cancellationToken).ConfigureAwait(false);
			parseXDocument(xdoc);
		}

		private void parseXDocument(XDocument xdoc)
		{
			if (xdoc == null)
				throw new ArgumentNullException(nameof(xdoc));
			// If the root element has another name, xroot is null and loading fails below instead
			// of giving an empty map.
			var xroot = xdoc.Element("DataTypesMaps");
			Version = XmlUtil.GetXAttributeValue(xroot, "version", true);
			// A re-read replaces all earlier entries. If a later entry throws, the map keeps only
			// the entries read before it.
			_dataTypesMaps.Clear();
			foreach (var xMap in xroot.Elements("DataTypesMap"))
			{
				var map = new DataTypesMapItem
				{
					DatabaseType = XmlUtil.GetXAttributeValue(xMap, "databaseType", true),
					DriverName = XmlUtil.GetXAttributeValue(xMap, "driverName", true),
					TypeText = XmlUtil.GetXAttributeValue(xMap, "typeText", true),
					TypeNumber = XmlUtil.GetXAttributeValue(xMap, "typeNumber", true),
					TypeDate = XmlUtil.GetXAttributeValue(xMap, "typeDateTime", true)
				};
				// A duplicate (databaseType, driverName) pair makes Dictionary.Add throw
				// ArgumentException. Note that the typeDateTime attribute fills TypeDate.
				_dataTypesMaps.Add(new Tuple<string, string>(map.DatabaseType, map.DriverName), map);
			}
		}

		/// <summary>
		/// Sets or gets a string, specifying a version of DataTypesMap
		/// </summary>
		public string Version
		{
			get => _version;
			set => _version = value;
		}
	}

	/// <summary>
	/// Write-once process-wide holder: StoreDataTypesMap succeeds only on its first call, and
	/// GetDataTypesMap works only after that call.
	/// </summary>
	public static class DataTypesMapStorage
	{
		private static bool _dataTypesMapStored = false;
		private static DataTypesMap _dataTypesMap;

		public static bool IsDataTypesMapStored
		{
			get => _dataTypesMapStored;
		}

		private static void setDataTypesMapStored(bool value)
		{
			_dataTypesMapStored = value;
		}

		public static void StoreDataTypesMap(DataTypesMap dataTypesMap = null)
		{
			// A second call throws even if the first one stored null.
			if(IsDataTypesMapStored)
				throw new Exception("DataTypesMap is already stored!");
			_dataTypesMap = dataTypesMap;
			setDataTypesMapStored(true);
		}

		public static DataTypesMap GetDataTypesMap()
		{
			// Reading before anything is stored throws. A stored null is returned as null.
			if(!IsDataTypesMapStored)
				throw new Exception("DataTypesMap is not stored!");
			return _dataTypesMap;
		}
	}
}
