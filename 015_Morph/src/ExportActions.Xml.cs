using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Xml;
using Morph.Engine;
using Morph.FSContracts;
using System;

internal static partial class ExportActions
{
    internal static Field[] ExportXml(EvaluationContext v, ExportXmlAction ad)
    {
        Tuple<Dataset, Field[], int> properties = ad.Properties;
        Field[] item = properties.Item2;
        Project projectInfo = v.Model.Project;
        string directoryPath = AppendExtensionIfMissing(ad.FileName.GetTypifiedPathValue(projectInfo,  ad.Module.Parameters, true, ad.FirstInput), ".xml");
        XmlExportDriverOptions settings = new XmlExportDriverOptions(ad);
        XmlExportDriver xmlExportDriver = new XmlExportDriver(directoryPath,  ad.FirstInput.Dataset, settings, v.CancellationToken);
        // The project path is only passed on when the project has been saved to a file.
        if (!String.IsNullOrEmpty(projectInfo.FilePath))
            xmlExportDriver.ProjectPath = projectInfo.FilePath;
        xmlExportDriver.Export();
        return item;
    }
}
