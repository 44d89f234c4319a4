/*
 * Lists the ODBC data sources (DSNs) defined in the Windows registry. System entries come from the
 * local-machine hive and user entries from the current-user hive. In each hive, the "ODBC Data
 * Sources" key under Software\ODBC\ODBC.INI names each DSN and its driver, and a sibling key named
 * after the DSN supplies the description and database path. A missing key at any level yields an
 * empty or partial list instead of an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;

namespace Morph.CSContracts.DataConnectors.ODBC;

[SupportedOSPlatform("windows")]
public static class OdbcDataSourceProvider
{
    public static List<OdbcDataSource> GetSystemDataSources()
    {
        return GetDataSourcesList(Registry.LocalMachine, OdbcDataSourceType.System);
    }

    public static List<OdbcDataSource> GetUserDataSources()
    {
        return GetDataSourcesList(Registry.CurrentUser, OdbcDataSourceType.User);
    }

    /// <summary>
    /// User entries come first. A DSN defined in both hives appears twice, once tagged User and
    /// once System, because nothing merges them.
    /// </summary>
    public static List<OdbcDataSource> GetAllDataSources()
    {
        var list = new List<OdbcDataSource>();
        list.AddRange(GetUserDataSources());
        list.AddRange(GetSystemDataSources());

		return list;
    }

    private static List<OdbcDataSource> GetDataSourcesList(RegistryKey rootKey, OdbcDataSourceType dataSourceType)
    {
        var results = new List<OdbcDataSource>();
        if (rootKey == null)
        {
            return results;
        }

        // OpenSubKey returns null for a key that does not exist, so each level checks for null and
        // returns whatever was collected so far.
        using (RegistryKey odbcSubKey = rootKey.OpenSubKey("Software\\ODBC\\ODBC.INI"))
        {
            if (odbcSubKey == null)
            {
                return results;
            }

			using (var dataSourcesSubKey = odbcSubKey.OpenSubKey("ODBC Data Sources"))
			{
				if (dataSourcesSubKey == null)
				{
					return results;
				}

				// Each value name here is a DSN and its data is the driver name. The empty-string
				// default keeps ToString from running on null when a value has no data.
				foreach (string dataSourceKey in dataSourcesSubKey.GetValueNames())
				{
					string dataSourceDriver = dataSourcesSubKey.GetValue(dataSourceKey, string.Empty).ToString();
					string dataSourceName = null;
					string dataSourcePath = null;

					// open data source subkey
					using (RegistryKey dataSourceSubKey = odbcSubKey.OpenSubKey(dataSourceKey))
					{
						if (dataSourceSubKey != null)
						{
							dataSourcePath = GetRegDataSourcePath(dataSourceSubKey);
							dataSourceName = GetRegDataSourceRealName(dataSourceSubKey);
							try
							{
								dataSourceSubKey.Close();
							}
							catch
							{
							}

							// A missing Description becomes an empty name, while a missing
							// Database path stays null.
							if (dataSourceName == null)
							{
								dataSourceName = string.Empty;
							}

							results.Add(new OdbcDataSource(dataSourceType, dataSourceKey, dataSourceDriver, dataSourcePath, dataSourceName));
						}
					}
				}

				try
				{
					dataSourcesSubKey.Close();
				}
				catch
				{
				}
			}

            try
            {
                odbcSubKey.Close();
            }
            catch
            {
            }
        }

        return results;
    }

    private static string GetRegDataSourceRealName(RegistryKey dataSourceKey)
    {
        object value = dataSourceKey.GetValue("Description", null);
        if (value == null)
        {
            return null;
        }

        return value.ToString();
    }

    /// <summary>
    /// Only the file name of the Database value is kept, so "C:\data\sales.mdb" yields "sales.mdb".
    /// If Path.GetFileName throws, the path is reported as null.
    /// </summary>
    private static string GetRegDataSourcePath(RegistryKey dataSourceKey)
    {
        object value = dataSourceKey.GetValue("Database", null);
        if (value == null)
        {
            return null;
        }

        string path = value.ToString();
        try
        {
            return Path.GetFileName(path);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
