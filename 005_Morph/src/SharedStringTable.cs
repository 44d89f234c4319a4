using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Export.Xlsx;
using Morph.FSContracts;

/// <summary>
/// Represents an in-memory shared strings table stored 
/// in the "xl/sharedStrings.xml" file inside an .xlsx archive.
/// </summary>
internal sealed class SharedStringTable
{
  #region Instance Fields

  private readonly string sharedStringsFile;
  private readonly string sharedStringsNameSpace;
  private readonly string sstNodeName;
  private readonly string textNodeName;
  private readonly string uniqueNodeName;
  /// <summary>
  /// Reader element names are atomized in this table, so they can be compared with ReferenceEquals.
  /// The reader must be given this same NameTable, or every reference comparison fails.
  /// </summary>
  private readonly NameTable nameTable = new NameTable();
  /// <summary>
  /// Rule: each value is the item's position in sharedStrings. Raw XML items take a position in the
  /// list but have no entry here.
  /// </summary>
  private Dictionary<string, int> sharedStringsIndexByValue = new Dictionary<string, int>();
  private List<SharedStringItem> sharedStrings = new List<SharedStringItem>();

  #endregion

  #region Construction

  /// <summary>
  /// Private constructor.
  /// </summary>
  /// <param name="file">
  /// Full path to the file, where the shared strings table is (or, if it does not the exist, then should be) stored.
  /// </param>
  private SharedStringTable(string file, string sharedStringsNameSpace)
  {
    this.sharedStringsFile = file;
    this.sharedStringsNameSpace = sharedStringsNameSpace;
    // Names are added after this assignment, so they are atomized in the same table that LoadAsync
    // hands to the reader.
    this.nameTable = new NameTable();
    this.sstNodeName = this.nameTable.Add(XlsxConstants.ElementSst);
    this.textNodeName = this.nameTable.Add(XlsxConstants.ElementText);
    this.uniqueNodeName = this.nameTable.Add(XlsxConstants.ElementUniqueValue);
  }

  #endregion

  #region Instance Methods

  /// <summary>
  /// Index of shared strings by their actual values. It's set by <see cref="LoadAsync"/> 
  /// method and gets cleared by the next call to <see cref="LoadAsync"/> method. 
  /// This dictionary is meant to be used after <see cref="LoadAsync"/> to look up 
  /// indices of shared strings, which already exist. If you need to add more strings, use <see cref="AddString"/>.
  /// </summary>
  public IReadOnlyDictionary<string, int> GetIndexMap()
  {
    return this.sharedStringsIndexByValue;
  }

  /// <summary>
  /// Returns <c>true</c> if there is at least one shared strings.
  /// </summary>
  public bool HasItems()
  {
    return this.sharedStrings.Count > 0;
  }

  /// <summary>
  /// Loads or creates a new shared strings file.
  /// </summary>
  /// <param name="info">Saving dataset info.</param>
  /// <param name="ct">Cancellation token.</param>
  public static SharedStringTable OpenOrCreate(TableManager info, CancellationToken ct)
  {
    ct.ThrowIfCancellationRequested();
    // Existence is checked on the same path that Load and CreateEmpty later open or write.
    bool exists = System.IO.File.Exists(info.Source.GetFullPath());
    if (!exists)
    {
      return SharedStringTable.CreateEmpty(info);
    }
    else
    {
      return SharedStringTable.Load(info, ct);
    }
  }

  /// <summary>
  /// Constructs a new table from the existing shared strings file.
  /// </summary>
  /// <param name="info">Saving dataset info.</param>
  /// <param name="ct">Cancellation token.</param>
  /// <exception cref="ArgumentNullException">
  /// Thrown, if the <paramref name="info"/> argument is null.
  /// </exception>
  public static SharedStringTable Load(TableManager info, CancellationToken ct)
  {
    if (info == null)
    {
      throw new ArgumentNullException("info");
    }
    return SharedStringTable.Load(info.Source.GetFullPath(), info.Namespaces.SharedStringsTableNamespace, ct);
  }

  /// <summary>
  /// Constructs a new table from the specified file.
  /// </summary>
  /// <param name="file">
  /// Full path to the file, where the shared strings table is stored.
  /// </param>
  public static SharedStringTable Load(
    string file, string sharedStringsNameSpace, CancellationToken ct)
  {
    StringUtil.EnsureNonEmptyStringArgument(file, "file");
    var sharedStringsTable = new SharedStringTable(file, sharedStringsNameSpace);
    // Any existing items are cleared first, so the table holds only the file's contents.
    sharedStringsTable.LoadAsync(ct);
    return sharedStringsTable;
  }

  /// <summary>
  /// Constructs a new table for storying strings in the specified file. 
  /// </summary>
  /// <param name="info">Saving dataset info</param>
  /// <exception cref="ArgumentNullException">
  /// Thrown, if the <paramref name="info"/> argument is null.
  /// </exception>
  public static SharedStringTable CreateEmpty(TableManager info)
  {
    if (info == null)
    {
      throw new ArgumentNullException("info");
    }
    return SharedStringTable.CreateEmpty(info.Source.GetFullPath(), info.Namespaces.SharedStringsTableNamespace);
  }

  /// <summary>
  /// Constructs a new table for storying strings in the specified file. 
  /// If the file does not exists, then the <see cref="Save"/> method  
  /// will create it when called.
  /// </summary>
  /// <param name="file">
  ///  Full path to the file, where the shared strings table is stored.
  ///  If the file does not exists, then the <see cref="Save"/> method  
  ///  will create it when called.
  ///</param>
  public static SharedStringTable CreateEmpty(
    string file, 
    string sharedStringsNameSpace)
  {
    if (file == null)
    {
      throw new ArgumentNullException("file");
    }
    if (sharedStringsNameSpace == null)
    {
      throw new ArgumentNullException("namespace");
    }
    return new SharedStringTable(file, sharedStringsNameSpace);
  }

  /// <summary>
  /// Loads the shared strings from XML file.
  /// </summary>
  void LoadAsync(CancellationToken ct)
  {
    ct.ThrowIfCancellationRequested();

    // Clear existing strings
    sharedStringsIndexByValue.Clear();
    sharedStrings.Clear();

    using (var stream = new System.IO.FileStream(
      sharedStringsFile,
      System.IO.FileMode.Open,
      System.IO.FileAccess.Read,
      System.IO.FileShare.Read,
      bufferSize: 1 << 17, // 128 KiB, 1 << 17  Provides a larger buffer for better throughput on big files.
      options: System.IO.FileOptions.SequentialScan))
    {
      var settings = new XmlReaderSettings
      {
        IgnoreComments = true,
        DtdProcessing = DtdProcessing.Prohibit,
        NameTable = this.nameTable
      };

      using (var reader = System.Xml.XmlReader.Create(stream, settings))
      {
        // On return, Read and MoveToContent step past the sst start tag and any whitespace to its
        // first child.
        if (!reader.MoveTo(this.sstNodeName))
        {
          throw new InvalidOperationException("Invalid XML: missing <sst> element");
        }
        reader.Read();
        reader.MoveToContent();

        // Every si is counted, rich text included, because cells refer to shared strings by their
        // position in the file.
        int index = 0;
        while (!reader.EOF)
        {
          ct.ThrowIfCancellationRequested();
          // Reading stops at the closing sst tag. Nothing after it is read.
          if (reader.NodeType == System.Xml.XmlNodeType.EndElement && ReferenceEquals(reader.LocalName, this.sstNodeName))
          {
            return;
          }

          // Expect <si>
          if (reader.NodeType != System.Xml.XmlNodeType.Element || !ReferenceEquals(reader.LocalName, this.uniqueNodeName))
          {
            // Any node other than si is skipped, so unknown elements do not shift the indices.
            reader.Read();
            reader.MoveToContent();
            continue;
          }

          // Parse one <si>
          var s = this.ReadUniqueValue(reader);
          this.sharedStrings.Add(s);
          if (!s.IsRawXml())
          {
            // TryAdd keeps the first index when the same text appears twice. The duplicate still
            // stays in the list, so later indices do not shift.
            sharedStringsIndexByValue.TryAdd(s.GetText(), index);
          }
          index++;

          // ReadUniqueValue left reader after </si>
          reader.MoveToContent();
        }
      }
    }
  }

  /// <summary>
  /// Reads one &lt;si&gt; element.
  /// </summary>
  private SharedStringItem ReadUniqueValue(System.Xml.XmlReader xml)
  {
    var sb = new StringBuilder();
    XmlNodeType nodeType;

    string textContent = string.Empty;
    bool justText = true;
    // This is the depth of si. The loop ends only at the si end tag at this depth, so nested end
    // tags cannot stop it early.
    int depth = xml.Depth;
    if (xml.IsEmptyElement)
    {
      xml.Read();
      return new SharedStringItem(string.Empty, isRawXml: false);
    }
    xml.Read(); // go to first child
    while (!(
      xml.Depth == depth && xml.NodeType == XmlNodeType.EndElement && ReferenceEquals(xml.LocalName, this.uniqueNodeName)))
    {
      nodeType = xml.NodeType;
      switch (nodeType)
      {
        case XmlNodeType.Element:
          // Any child other than t marks the entry as rich text, and then the whole inner XML is
          // kept as is.
          if (!ReferenceEquals(xml.LocalName, this.textNodeName))
          {
            // Rich text
            justText = false;
          }
          // Name includes any prefix, so the markup is written back as it was read.
          sb.Append('<').Append(xml.Name);
          if (xml.HasAttributes)
          {
            while (xml.MoveToNextAttribute())
              sb.Append(' ').Append(xml.Name).Append("=\"").Append(System.Security.SecurityElement.Escape(xml.Value)).Append('"');
            xml.MoveToElement();
          }
          if (xml.IsEmptyElement)
          {
            sb.Append("/>");
          }
          else
          {
            sb.Append('>');
          }

          break;

        case XmlNodeType.EndElement:
          sb.Append("</").Append(xml.Name).Append('>');
          break;

        case XmlNodeType.Text:
        case XmlNodeType.CDATA:
        case XmlNodeType.Whitespace:
        case XmlNodeType.SignificantWhitespace:
          // With si at depth d, t is at d+1 and its text at d+2. Text inside a run's t sits at d+3
          // and is not taken. If there are several t elements, the last one wins.
          if (xml.Depth == depth + 2) // Direct text child of <t>
          {
            textContent = xml.Value;
          }
          // The reader has decoded the value, so it is escaped again for the raw markup
          string val = System.Security.SecurityElement.Escape(xml.Value);
          sb.Append(val);
          break;
      }

      xml.Read();
    }

    // Move past </si>
    xml.Read();

    // A plain item keeps only the text of t. Its markup is rebuilt on save.
    if (!justText)
    {
      return new SharedStringItem(sb.ToString(), isRawXml: true);
    }
    else
    {
      return new SharedStringItem(textContent, isRawXml: false);
    }
  }

  /// <summary>
  /// Tries to adds a new shared string and returns <c>true</c> upon success.
  /// Returns <c>false</c> if argument <paramref name="s"/> matches an already existing shared string.
  /// </summary>
  /// <param name="s">Shared string to add.</param>
  /// <returns></returns>
  public bool AddString(string s)
  {
    // 32767 characters is the Excel limit for the text of one cell.
    if (s.Length > 32767)
    {
      throw new ArgumentException(
        Translator.DataDrivers_ExcelStringLengthExceedsTextLimit,
        "s");
    }
    else if (sharedStringsIndexByValue.ContainsKey(s))
    {
      return false;
    }
    else
    {
      // The index is the list count before the add, which keeps the dictionary aligned with list
      // positions.
      this.sharedStringsIndexByValue.Add(s, this.sharedStrings.Count);
      this.sharedStrings.Add(new SharedStringItem(s, isRawXml: false));
      return true;
    }
  }

  /// <summary>
  /// Adds the non-numeric field names and the text values of the dataset as shared strings.
  /// </summary>
  /// <param name="ds">Dataset.</param>
  /// <param name="ct">Cancellation token.</param>
  public void AddDatasetStrings(
    Dataset ds, CancellationToken ct)
  {
    ct.ThrowIfCancellationRequested();
    // New values to be added to the shared strings table.
    foreach (string fn in ds.FieldNames)
    {
      Field f = ds.GetField(fn);
      ColumnBase c = f.Column;
      // Numeric field names are not added as shared strings.
      if (!NumberUtil.IsTextNumeric(fn, false))
      {
        this.AddString(fn);
      }
      Cell[] vocab = null;
      if (c is CompressedColumn)
      {
        vocab = ((CompressedColumn)c).GetUniqueValues(ct);
      }
      else if (c is ConstantColumn)
      {
        vocab = c.GetVocabulary();
      }
      else
      {
        // Only compressed and constant columns are supported. Any other column type stops the
        // whole add.
        throw new SystemFailureException("Unknown executionColumn type");
      }
      foreach (Cell cell in vocab)
      {
        ct.ThrowIfCancellationRequested();
        if (cell.IsText)
        {
          var text = (Cell.Text)cell;
          // This is checked here as well, so the error names the field and the cell instead of the
          // generic argument failure in AddString.
          if (text.Item.Length > 32767)
          {
            throw new FieldNameException(fn, cell);
          }
          this.AddString(text.Item);
        }
      }
    }
  }

  /// <summary>
  /// Saves this shared strings to the external XML file.
  /// </summary>
  /// <param name="ct">Cancellation token.</param>
  /// <exception cref="System.OperationCanceledException">
  /// If the cancellation token has been triggered.
  /// </exception>
  public void Save(CancellationToken ct)
  {
    // The data is written to a temp file and moved over the target only at the end. A failure or
    // cancellation while writing leaves the existing file untouched, though the temp file may
    // remain.
    string tempFile = this.sharedStringsFile + ".tmp";

    using (System.IO.FileStream stream = new System.IO.FileStream(
      tempFile,
      System.IO.FileMode.Create,
      System.IO.FileAccess.Write,
      System.IO.FileShare.None,
      bufferSize: 128 * 1024,
      options: System.IO.FileOptions.SequentialScan))
    {
      using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings
      {
        Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false),
        Indent = false
      }))
      {
        w.WriteStartDocument();
        w.WriteStartElement(this.sstNodeName, this.sharedStringsNameSpace);
        // count and uniqueCount both get the item count, duplicates loaded from the file included.
        w.WriteAttributes(
          (XlsxConstants.AttributeCount, this.sharedStrings.Count.ToString(CultureInfo.InvariantCulture)),
          (XlsxConstants.AttributeUniqueCount, this.sharedStrings.Count.ToString(CultureInfo.InvariantCulture))
          );

        foreach (SharedStringItem sharedString in this.sharedStrings)
        {
          ct.ThrowIfCancellationRequested();

          w.WriteStartElement(this.uniqueNodeName);

          if (!sharedString.IsRawXml())
          {
            w.WriteStartElement(this.textNodeName, this.sharedStringsNameSpace);

            // xml:space="preserve" keeps leading and trailing spaces when the text is read back.
            // Only the space character is checked.
            if (sharedString.GetText().StartsWith(" ") || sharedString.GetText().EndsWith(" "))
            {
              w.WriteAttributeString("xml", XlsxConstants.AttributeXmlSpace, null, XlsxConstants.AttributeXmlSpaceValue);
            }

            w.WriteString(sharedString.GetText());
            w.WriteEndElement();
          }
          else
          {
            // Raw items are the inner markup rebuilt by ReadUniqueValue and are written verbatim
            // inside si.
            w.WriteRaw(sharedString.GetText());
          }

          w.WriteEndElement();
        }

        w.WriteEndElement(); // sst
        w.WriteEndDocument();
      }
    }

    // Only replace original file after successful save
    if (this.HasItems())
    {
      // With no items, the existing file is neither replaced nor deleted, and the temp file is
      // removed.
      System.IO.File.Move(tempFile, this.sharedStringsFile, overwrite: true);
    }
    else
    {
      System.IO.File.Delete(tempFile);
    }
  }

  #endregion

  #region Nested Types

  /// <summary>
  /// One shared string: either plain text or the raw XML of a rich text entry.
  /// </summary>
  private sealed class SharedStringItem
  {
    private readonly string text;
    private readonly bool isRawXml;

    public SharedStringItem(string text, bool isRawXml)
    {
      this.text = text;
      this.isRawXml = isRawXml;
    }

    public string GetText()
    {
      return this.text;
    }

    public bool IsRawXml()
    {
      return this.isRawXml;
    }
  }

  #endregion
}
