using System;
using System.Linq;
using Morph.CSContracts.Util;

internal sealed class XmlSheetDocument
{
  /// <summary>
  /// Абсолютный путь к файлу с этим документом.
  /// </summary>
  private string _filePath;

  /// <summary>
  /// XML-документ из файла.
  /// </summary>
  private System.Xml.Linq.XDocument _xmlDocument;

  /// <summary>
  /// Пространство имен данного документа.
  /// </summary>
  private System.Xml.Linq.XNamespace _xmlNamespace;

  /// <summary>
  /// Менеджер пространства имен данного документа.
  /// </summary>
  private System.Xml.XmlNamespaceManager _namespaceManager;

  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="filePath">Путь к файлу.</param>
  /// <param name="xmlDoc">Документ.</param>
  private XmlSheetDocument(string filePath, System.Xml.Linq.XDocument xmlDoc)
  {
    if (filePath == null)
      throw new ArgumentNullException (StringResolver.Lookup (-1523384305));

    if (xmlDoc == null)
      throw new ArgumentNullException (StringResolver.Lookup (-1523384318));

    _filePath = filePath;
    _xmlDocument = xmlDoc;
    // Every new element takes the root's namespace, so added entries stay in the document's
    // namespace.
    _xmlNamespace = xmlDoc.Root.Name.Namespace;
    _namespaceManager = new System.Xml.XmlNamespaceManager (new System.Xml.NameTable ());
    // The XPath queries need a prefix bound to the root namespace to match its elements.
    _namespaceManager.AddNamespace (StringResolver.Lookup (-1523367943), _xmlNamespace.NamespaceName);
  }

  /// <summary>
  /// Открывает документ по корневому пути конфигурации источника драйвера.
  /// </summary>
  /// <param name="excelDriver">Драйвер.</param>
  /// <returns>Класс.</returns>
  public static XmlSheetDocument OpenFromSource(TableManager excelDriver)
  {
    if (excelDriver == null)
      throw new ArgumentNullException (StringResolver.Lookup (-1523367956));

    return Load (excelDriver.Source.RootConfigPath ());
  }

  /// <summary>
  /// Загружает документ из указанного файла.
  /// </summary>
  /// <param name="workbookFilePath">Путь к файлу.</param>
  /// <returns>Класс.</returns>
  public static XmlSheetDocument Load(string workbookFilePath)
  {
    if (workbookFilePath == null)
      throw new ArgumentNullException (StringResolver.Lookup (-1523367965));

    return new XmlSheetDocument (workbookFilePath, System.Xml.Linq.XDocument.Load (workbookFilePath));
  }

  /// <summary>
  /// Возвращает последний подходящий элемент с указанным именем.
  /// </summary>
  /// <param name="tagName">Имя тега.</param>
  /// <returns>Тег.</returns>
  private System.Xml.Linq.XElement GetEndColTag(string tagName)
  {
    return System.Xml.XPath.Extensions.XPathSelectElements (_xmlDocument.Root, StringResolver.Lookup (-1523367978) + tagName + StringResolver.Lookup (-1523368011), _namespaceManager).LastOrDefault ();
  }

  /// <summary>
  /// Добавляет новую запись в документ.
  /// </summary>
  /// <param name="colIndex">Значение записи.</param>
  public void AddEntry(string colIndex)
  {
    var newNode = new System.Xml.Linq.XElement (_xmlNamespace + StringResolver.Lookup (-1523368022), new System.Xml.Linq.XAttribute (StringResolver.Lookup (-1523368035), colIndex), new System.Xml.Linq.XAttribute (StringResolver.Lookup (-1523368052), StringResolver.Lookup (-1523368070)));
    // The new entry goes right after the last entry of the same kind, which keeps entries of one
    // kind grouped; if there is none, it is added at the end of the root.
    var tag = GetEndColTag (StringResolver.Lookup (-1523368070));
    if (tag != null)
    {
      tag.AddAfterSelf (newNode);
      return;
    }

    _xmlDocument.Root.Add (newNode);
  }

  /// <summary>
  /// Добавляет в документ запись с относительным путём к указанному описанию.
  /// </summary>
  /// <param name="descriptor">Описание.</param>
  public void AddEntryFor(FieldDescriptor2 descriptor)
  {
    var newNode = new System.Xml.Linq.XElement (
    _xmlNamespace + StringResolver.Lookup (-1523368022),
    new System.Xml.Linq.XAttribute (
    StringResolver.Lookup (-1523368035),
    WorkspacePaths.ToRelativeNixPath (descriptor)
    ),
    new System.Xml.Linq.XAttribute (
    StringResolver.Lookup (-1523368052),
    StringResolver.Lookup (-1523368150)
    )
    );
    var node = GetEndColTag (StringResolver.Lookup (-1523368150));
    if (node != null)
    {
      node.AddAfterSelf (newNode);
      return;
    }

    _xmlDocument.Root.Add (newNode);
  }

  /// <summary>
  /// Добавляет в конец документа запись-маркер.
  /// </summary>
  public void AppendMarker()
  {
    _xmlDocument.Root.Add (
    new System.Xml.Linq.XElement (
      _xmlNamespace + StringResolver.Lookup (-1523368022),
      new System.Xml.Linq.XAttribute (
      StringResolver.Lookup (-1523368035),
      StringResolver.Lookup (-1523368226)
      ),
      new System.Xml.Linq.XAttribute (
      StringResolver.Lookup (-1523368052),
      StringResolver.Lookup (-1523368254)
      )
    )
   );
  }

  /// <summary>
  /// Добавляет маркер и сохраняет текущий документ.
  /// </summary>
  public void Save()
  {
    // Save always adds another marker, so calling it twice leaves two markers; Persist writes
    // without adding one.
    AppendMarker ();
    Persist ();
  }

  /// <summary>
  /// Сохраняет текущий документ.
  /// </summary>
  public void Persist()
  {
    XmlHelpers.SaveXml (_filePath, _xmlDocument);
  }
}
