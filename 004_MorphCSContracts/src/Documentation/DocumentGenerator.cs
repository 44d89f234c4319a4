using System;
using System.IO;
using System.Text;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Documentation;

/// <summary>
/// A utility class that enables us to generate the contract documentation programatically.
/// </summary>
public static class DocumentGenerator
{
    /// <summary>
    /// Generates a documentation file based on the project HTML template provided.
    /// </summary>
    /// <param name="proj">The project to document.</param>
    /// <param name="runSequence">The run sequence of the project.</param>
    /// <param name="outputFileName">The filename of the generated file.</param>
    public static string GenerateHtml(Project proj, DataConnectorCollection sharedDataConnectors, 
        FSharpList<Tuple<Module, Morph.CSContracts.Table[]>> runSequence, string outputFileName = null)
    {
        return Generate(proj, sharedDataConnectors, runSequence, new HtmlDocumentFormatProvider(), outputFileName);
    }

    /// <summary>
    /// Generates a documentation file based on the document template provided.
    /// </summary>
    /// <param name="proj">The project to document.</param>
    /// <param name="runSequence">The run sequence of the project.</param>
    /// <param name="formatProvider">The format provider to generate the document.</param>
    /// <param name="outputFileName">The filename of the generated file.</param>
    public static string Generate(Project proj, DataConnectorCollection sharedDataConnectors,
        FSharpList<Tuple<Module, Morph.CSContracts.Table[]>> runSequence, IDocumentFormatProvider formatProvider,
        string outputFileName = null)
    {
        // The default output path is derived from FilePath, so FilePath is required even when
        // outputFileName is given.
        if (string.IsNullOrEmpty(proj.FilePath))
        {
            throw new DocumentationException(@"File path property not set for project.");
        }

        var doc = proj.GenerateDocumentation(sharedDataConnectors, runSequence);
        var textDoc = formatProvider.FormatDocument(doc, proj);

        // An empty outputFileName is treated like null. Example: FileName "Sales" with FilePath in
        // folder "work" gives "work/Sales-Documentation.html".
        var fileName = string.IsNullOrEmpty(outputFileName) 
            ? Path.Combine(Path.GetDirectoryName(proj.FilePath), proj.FileName + @"-Documentation.html") 
            : outputFileName;

        // FileMode.Create replaces any existing file, and FileShare.Read lets other readers open
        // it during the write. Encoding.UTF8 makes StreamWriter write a byte-order mark first.
        using (var fs = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
        using (var writer = new StreamWriter(fs, Encoding.UTF8))
        {
            writer.Write(textDoc);
        }
        return fileName;
    }
}
