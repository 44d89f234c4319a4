/*
 * Collects the settings for one export from an export action and its parameters. The constructor
 * sets the default upload program path, resolves the table path text through the parameters, and
 * throws through ValidateTablePath if that path is null or invalid, before any export starts.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataDrivers.Text;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Events;

namespace Morph.DataDrivers.TenTenData
{
	public struct TenTenDataExportDriverOptions
	{
		public TenTenDataExportDriverOptions(ExportTenTenDataAction action, Morph.CSContracts.Parameters.ParameterCollection parameters)
		{
			TenUpPath = TenTenDataExportDriver.GetDefaultTenUpPath();
			Mode = action.Mode;
			TablePath = action.TableDefinition.TablePath.GetTextValue(parameters);
			TableDefinition = action.TableDefinition;

			TenTenDataExportDriver.ValidateTablePath(TablePath);
		}

		public string TenUpPath;
		public string TablePath;
		public TenTenDataTableDefinition TableDefinition;
		public TenTenDataExportMode Mode;
	}
}
