using Morph.CSContracts;
using Morph.CSContracts.DataConnectors.ODBC;
using Morph.Wpf.Common;
using System.Collections.Generic;
using System.Linq;
using LocalizationExtensions = Morph.CSContracts.Localization.Localizer;

namespace Views
{
    /// <summary>
    /// Lists 32- and 64-bit ODBC sources together in one picker; the constructor's short-named
    /// calls are kept as they stand.
    /// </summary>
    internal sealed class OdbcDataSourcePicker : ListEditorBase<OdbcDataSource>
    {
        public OdbcDataSourcePicker()
        {
            lib("cboDataSource");
            lid("cboDataSource");
            lif("DataSources");
            lhx("ODBC data source");
            lhz("Name");
            lij("TypeName");
            ljn(Localize("ODBC data source"));
            ljl(true);
        }

        /// <summary>
        /// Combines the ODBC and ODBC64 data sources.
        /// </summary>
        /// <param name="odbcSourceType">The ODBC source type.</param>
        /// <param name="objectTypeName">Name of the object type.</param>
        public void PopulateDataSources(OdbcDataSourceType odbcSourceType, string objectTypeName)
        {
            // Always combine ODBC and ODBC64 regardless of selection
            OdbcDataSourceListMissable odbcDataSources = new OdbcDataSourceListMissable(OdbcDataSourceType.ODBC);
            OdbcDataSourceListMissable odbc64DataSources = new OdbcDataSourceListMissable(OdbcDataSourceType.ODBC64);

            // The 64-bit sources are added first, but the sort below decides the final order, so
            // the add order does not show in the list.
            List<OdbcDataSource> combinedDataSources = new List<OdbcDataSource>();

            // Add ODBC64 sources first
            foreach (OdbcDataSource dataSource in odbc64DataSources.Values)
            {
                combinedDataSources.Add(dataSource);
            }

            // Add ODBC sources
            foreach (OdbcDataSource dataSource in odbcDataSources.Values)
            {
                combinedDataSources.Add(dataSource);
            }

            // Sort by type name and then by name
            combinedDataSources = combinedDataSources
                .OrderBy(d => d.TypeName)
                .ThenBy(d => d.Name)
                .ToList();

            // Find the matching data source to select
            OdbcDataSource initiallySelectedValue = odbcSourceType == OdbcDataSourceType.ODBC64
                ? odbc64DataSources.ResolveSelectedValue(odbcSourceType, objectTypeName)
                : odbcDataSources.ResolveSelectedValue(odbcSourceType, objectTypeName);

            // The initial selection is looked up only in the list matching the requested source
            // type, so a same-named source of the other bitness is never preselected.
            liq(combinedDataSources, initiallySelectedValue, new OdbcDataSourceComparer(), false, 0);
        }

        private string Localize(string value)
        {
            return LocalizationExtensions.Localize(this, value);
        }
    }
}
