using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AngleSharp;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation;

/// <summary>
/// Wrapper class around HTML document loading and parsing utilites.
/// </summary>
public class HtmlDocumentParser
{
    public HtmlDocumentParser()
    {
    }

    /// <summary>
    /// Extracts the meta tags from a file on disk (file path to file). 
    /// Assumes the file exists. If it's an empty string returns default, empty meta tags collection.
    /// </summary>
    public List<Meta> ExtractMetaTags(string filePath)
    {
        FileSystemUtil.CheckFile(filePath, true);
        
        // FileShare.ReadWrite allows reading while another process has the file open for writing.
        using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return ExtractMetaTags(fs);
    }

    /// <summary>
    /// Extracts the meta tags from a file stream (source markup/code is html).
    /// </summary>
    public List<Meta> ExtractMetaTags(Stream stream)
    {
        // Only text up to the line containing "</head>" is parsed, so meta tags after it are
        // ignored. Without "</head>" the whole stream is read.
        string headOnly = ReadTillEndOfHead(stream);

        var meta = new List<Meta>();
        using var doco = new HtmlParser().ParseDocument(headOnly);
        var nodes = doco.Head?.QuerySelectorAll("meta");
        if (nodes != null)
        {
            foreach (var node in nodes)
            {
                var name = node.GetAttribute("name");
                var content = node.GetAttribute("content");
                // Tags with a missing or blank name or content are dropped.
                if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(content))
                    meta.Add(new Meta(name, content));
            }
        }

        return meta;
    }

    private static string ReadTillEndOfHead(Stream stream)
    {
        // A byte-order mark overrides UTF-8, and leaveOpen keeps the caller's stream open. The
        // whole line holding "</head>" is kept, including text after it.
        var sr = new StreamReader(stream, Encoding.UTF8, true, 4096, true);
        var sb2 = new StringBuilder();
        string line;
        while ((line = sr.ReadLine()) != null)
        {
            sb2.AppendLine(line);
            if (line.IndexOf("</head>", StringComparison.OrdinalIgnoreCase) >= 0)
                break;
        }
        return sb2.ToString();
    }
}
