using System;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.Tableau
{
    /// <summary>
    /// Settings for exporting to a local file; only valid when the action is in file mode.
    /// </summary>
    public struct TableauExportDriverFileOptions
    {
        /// <summary>Path to save the file to.</summary>
        public string FileName;
        /// <summary>Whether to create Hyper or TDE file.</summary>
        public bool UseHyper;
        /// <summary>How to behave checking that the destination file already exists.</summary>
        public FileExistsOptionWithRename FileExistsOption;

        public TableauExportDriverFileOptions(string fileName, ExportTableauAction action)
        {
            // Rejects actions not in file mode so file and server options cannot be mixed.
            if (action.Mode != TableauExportMode.File)
                throw new ArgumentException("Incompatible options: expected server mode, actual file mode", nameof(action));
            FileName = fileName;
            UseHyper = action.UseHyper;
            FileExistsOption = action.FileExistsOption;
        }
    }

    /// <summary>
    /// Settings for publishing a data source to a Tableau server; only valid when the action is in
    /// server mode.
    /// </summary>
    public struct TableauExportDriverServerOptions
    {
        /// <summary>Server to upload the data to.</summary>
        public TableauDataConnectorBase ServerConnection;
        /// <summary>Server project to publish the data to.</summary>
        public string ProjectName;
        /// <summary>Name of the datasource being created or updated on the server.</summary>
        public string DataSourceName;
        /// <summary>Datasource description. Used only when creating a new datasource.</summary>
        public string DataSourceDescription;
        /// <summary>What to do if a datasource with 'DataSourceName' already exists on the Tableau Server.</summary>
        public TableauDataSourceExistsOption DataSourceExistsOption;

        public TableauExportDriverServerOptions(TableauDataConnectorBase connector, ExportTableauAction action, ParameterCollection parametes, string about)
        {
            if (action.Mode != TableauExportMode.Server)
                throw new ArgumentException("Incompatible options: expected server mode, actual file mode", nameof(action));
            // The description must be supplied, though it only takes effect when the data source
            // is newly created.
            if (about == null)
                throw new ArgumentNullException("Data source description parameter must not be null");
            ServerConnection = connector;
            // Project and data source names are resolved against the parameters and the first
            // input at construction time, so later parameter changes are not reflected.
            ProjectName = action.ProjectName.GetTextValue(parametes, action.FirstInput, false);
            DataSourceName = action.DataSource.GetTextValue(parametes, action.FirstInput, false);
            DataSourceDescription = about;
            DataSourceExistsOption = action.DataSourceExistsOption;
        }
    }
}
