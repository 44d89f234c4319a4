using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Parquet;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class ExportActions
{
    internal static ActionResult ExportParquet(EvaluationContext v, ExportApacheParquetAction ad)
    {
        Project projectInfo = v.Model.Project;
        Dataset item = ad.FirstInput.Dataset;
        string fileName = AppendExtensionIfMissing(ad.FileName.GetTypifiedPathValue(projectInfo,  v.Model.Parameters, true, ad.FirstInput), ".parquet");
        ParquetExportToFileOptions options = new ParquetExportToFileOptions(ad);
        ParquetExportDriver dataDriver = new ParquetExportDriver(item, options);
        var customPropertiesArray = ad.Metadata.ToArray().Select(nameTextPair =>
                                                                     new Tuple<string, string>(nameTextPair.Name,
                                                                                               nameTextPair.Text.GetTextValue(
                                                                                                   v.Model.Parameters,
                                                                                                   ad.FirstInput,
                                                                                                   false))).ToArray();
        // Metadata names must be unique; a repeated name throws instead of letting a later value
        // overwrite an earlier one.
        if (customPropertiesArray.Length > 0)
        {
            var customPropertiesDictionary = new Dictionary<string, string>();
            foreach (Tuple<string, string> keyValuePair in customPropertiesArray)
            {
                string key = keyValuePair.Item1;
                string value = keyValuePair.Item2;
                if(customPropertiesDictionary.ContainsKey(key))
                    throw new Exception("Parquet custom metadata failure: property already exists");
                customPropertiesDictionary.Add(key, value);
            }
            dataDriver.Metadata = customPropertiesDictionary;
        }
        // Column setup comes after the metadata is assigned and before the file is written.
        dataDriver.SetupExportColumns(ad.Columns, item.Fields);
        string[] array = dataDriver.ExportToFile(fileName, v.CancellationToken);
        return new ActionResult(item.Fields, array, new Warning[0], null);
    }
}
