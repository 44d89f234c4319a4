using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Qvd;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class ExportActions
{
    internal static Field[] ExportQlikView(EvaluationContext v, ExportQlikViewAction ad)
    {
        Project projectInfo = v.Model.Project;
        Dataset dataset = ad.FirstInput.Dataset;
        string fileName = AppendExtensionIfMissing(ad.FileName.GetTypifiedPathValue(projectInfo, v.Model.Parameters, true, ad.FirstInput), ".qvd");
        QvdExportDriverOptions options = new QvdExportDriverOptions(ad, v.Model.Parameters);
        QvdExportDriver dataDriver = new QvdExportDriver(fileName, options, dataset, v.CancellationToken);
        dataDriver.Export();
        return dataset.Fields;
    }
}
