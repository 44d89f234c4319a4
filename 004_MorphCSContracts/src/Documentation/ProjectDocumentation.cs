using System;
using System.Globalization;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation;

/// <summary>
/// Builds the document of a whole project, which DocumentGenerator then formats and writes.
/// </summary>
public static class ProjectDocumentation
{
    /// <summary>
    /// One section per module of the run sequence, in run order, naming the module (its anchor is the target of
    /// module-name links) and listing its tables; each followed by the sections its tables give, in the order
    /// the run sequence lists them; then the section of the project's own data connectors and the one of the shared
    /// connectors its actions use. Appendices the actions add go to the document's appendices. The document is
    /// titled with the project's name and carries the time it was generated as a meta tag.
    /// </summary>
    public static Document GenerateDocumentation(this Project proj, DataConnectorCollection sharedDataConnectors,
        FSharpList<Tuple<Module, Morph.CSContracts.Table[]>> runSequence)
    {
        var doc = new Document { Title = proj.Name };
        doc.MetaTags.Add(new Meta(Meta.GeneratedOn, DateTime.Now.ToString("s", CultureInfo.InvariantCulture)));

        foreach (var (module, tables) in runSequence)
        {
            var moduleSection = new Section { LinkName = EncodedStrings.Decode(14774127) + module.Name };
            moduleSection.Title.AddModuleName(module.Name, false);
            if (!string.IsNullOrEmpty(module.Note))
            {
                moduleSection.SetAnnotation(module.Note);
            }
            var tableList = new Paragraph();
            foreach (var table in tables)
            {
                if (!tableList.IsEmpty)
                {
                    tableList.AddText(", ");
                }
                tableList.AddTableName(table.Name);
            }
            if (!tableList.IsEmpty)
            {
                moduleSection.Items.Add(tableList);
            }
            doc.Sections.Add(moduleSection);

            foreach (var table in tables)
            {
                doc.Sections.Add(table.GenerateDocumentation(doc.Appendices, sharedDataConnectors));
            }
        }

        doc.Sections.Add(proj.DataConnectors.GenerateDocumentation(proj));
        if (sharedDataConnectors != null)
        {
            doc.Sections.Add(sharedDataConnectors.GenerateDocumentation(proj));
        }
        return doc;
    }
}
