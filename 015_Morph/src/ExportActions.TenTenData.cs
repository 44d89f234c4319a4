using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.TenTenData;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class ExportActions
{
    internal static Field[] ExportTenTenData(EvaluationContext v, ExportTenTenDataAction ad)
    {
        Dataset dataset = ad.FirstInput.Dataset;
        TenTenDataConnector connector = v.RequireConnector<TenTenDataConnector>(ad);
        TenTenDataExportDriverOptions options = new TenTenDataExportDriverOptions(ad, v.Model.Parameters);
        new TenTenDataExportDriver(connector, dataset, options, v.CancellationToken).Export();
        return dataset.Fields;
    }
}
