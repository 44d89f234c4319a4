using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class ExportActions
{
    internal static Field[] ExportPlainText(EvaluationContext v, ExportPlainTextAction ad)
    {
        Dataset dataset = ad.FirstInput.Dataset;
        string path = AppendExtensionIfMissing(ad.FileName.GetTypifiedPathValue(v.Model.Project, v.Model.Parameters, true, ad.FirstInput), ".txt");
        PlainTextExportDriverOptions settings = new PlainTextExportDriverOptions(ad);
        PlainTextExportDriver dataDriver = new PlainTextExportDriver(path, dataset, settings);
        dataDriver.RunExport(v.CancellationToken);
        return dataset.Fields;
    }
}
