using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Export;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class ExportActions
{
    internal static ActionResult ExportExcel(EvaluationContext v, ExportExcelAction ad)
    {
        Dataset dataset = ad.FirstInput.Dataset;
        string path = AppendExtensionIfMissing(ad.FileName.GetTypifiedPathValue(v.Model.Project, v.Model.Parameters, true, ad.FirstInput), ".xlsx");
        ExcelExportDriverOptions options = new ExcelExportDriverOptions(ad);
        ExcelExportDriver dataDriver = new ExcelExportDriver(path, options, dataset, v.CancellationToken);
        string[] array = dataDriver.Export();
        return new ActionResult(dataset.Fields, array, new Warning[0], null);
    }
}
