using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.Engine;
using Morph.FSContracts;
using System;

internal static partial class ExportActions
{
    /// <summary>
    /// Adds the default extension only when the path has none, so an explicit extension such as
    /// "out.tsv" is kept even if it differs from the format's usual one.
    /// </summary>
    internal static string AppendExtensionIfMissing(string v, string ad)
    {
        if (String.IsNullOrEmpty(System.IO.Path.GetExtension(v)))
            return  v + ad;
        else
            return  v;
    }

    internal static Field[] ExportDelimitedText(EvaluationContext v, ExportDelimitedTextAction ad)
    {
        Dataset dataset = ad.FirstInput.Dataset;
        string path;
        var tmp2 = ad.Separator.SeparatorType;
        string text;
        switch (tmp2)
        {
            case TextSeparatorType.Tab:
                text =  ".txt";
                break;
            default:
                // Maps separators by their offset from Semicolon: offset 0 gives ".csv", offset 1
                // (the next enum member) gives ".dat", anything else ".txt". Reordering
                // TextSeparatorType changes which extension each separator gets.
                switch ((int)tmp2 - (int)TextSeparatorType.Semicolon)
                {
                    case 0:
                        text =  ".csv";
                        break;
                    case 1:
                        text =  ".dat";
                        break;
                    default:
                        text =  ".txt";
                        break;
                }
                break;
        }
        string str = text;
        string typifiedPathValue = MorphUtil.GetTypifiedPathValue(ad.FileName, v.Model.Project,  ad.Module.Parameters, true, ad.FirstInput);
        path = AppendExtensionIfMissing(typifiedPathValue, str);
        DelimitedTextExportDriverOptions options = new DelimitedTextExportDriverOptions(ad);
        DelimitedTextExportDriver dataDriver = new DelimitedTextExportDriver(path, options, dataset,  v.CancellationToken);
        dataDriver.Export();
        return dataset.Fields;
    }
}
