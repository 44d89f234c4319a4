using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

/// <summary>
/// The file that holds the definition of a table.
/// </summary>
internal sealed class TableDefinitionFile : SourceBase
{

	/// <summary>
	/// Creates an instance of class <c>TableDefinitionFile</c>.
	/// </summary>
	/// <param name="path">The path to the definition file.</param>
	/// <param name="doc">The data model of the definition file.</param>
	private TableDefinitionFile(string path, XDocument doc)
	{
		// The constructor is the only way in, so every instance has passed the ID and table name
		// checks below.
		if (path == null) throw new ArgumentNullException("path");
		if (doc == null) throw new ArgumentNullException("doc");

		_workbookPath = path;
		_doc = doc;
		// Cached so later lookups of child elements use the same namespace as the root, whichever
		// one the file was written with.
		_nameSpace = doc.Root.Name.Namespace;

		// A missing ID attribute reads as 0, which the sanity check below rejects.
		_basedOnTemplateID = XmlUtil.GetXAttributeIntValue(doc.Root, StringResolver.Lookup(-1523344070), 0);
		_fileName = Path.GetFileName(path);
		_tableName = XmlUtil.GetXAttributeValue(doc.Root, StringResolver.Lookup(-1523381344), true, false);

		// Performing sanity checks

		if (BasedOnTemplateID == 0)
			throw new ArgumentException(StringResolver.Lookup(-1523368802), StringResolver.Lookup(-1523368900));

		// A missing name attribute yields null here and is rejected below rather than surfacing
		// later.
		if (TableName() == null)
			throw new ArgumentException(StringResolver.Lookup(-1523368909), StringResolver.Lookup(-1523369011));
	}


	private readonly int _basedOnTemplateID;

	/// <summary> The ID stored in the definition file. </summary>
	public int BasedOnTemplateID { get { return _basedOnTemplateID; } }


	private readonly string _fileName;

	/// <summary> The file name of the definition file. </summary>
	public string FileName { get { return _fileName; } }


	private readonly string _tableName;

	/// <summary>
	/// Returns the name of the table.
	/// </summary>
	/// <returns></returns>
	public string TableName()
	{
		return _tableName;
	}


	/// <summary>
	/// Builds a descriptor of the definition file.
	/// </summary>
	public FieldDescriptor2 CreateDescriptor()
	{
		// The descriptor carries only file name, ID and table name; range and columns stay in the
		// document.
		return new FieldDescriptor2(FileName, BasedOnTemplateID, TableName());
	}


	/// <summary>
	/// Builds an instance of class <c>TableDefinitionFile</c> based on the content of the provided XML file.
	/// </summary>
	/// <param name="path">The path to the definition file.</param>
	/// <returns></returns>
	public static TableDefinitionFile Open(string path)
	{
		if (path == null) throw new ArgumentNullException("path");

		// Loads the whole file eagerly; a missing or malformed file throws from here before any
		// validation runs.
		return new TableDefinitionFile(path, XDocument.Load(path));
	}


	/// <summary>
	/// Creates a definition file for a table described by the provided descriptor.
	/// </summary>
	public static TableDefinitionFile CreateForTable(TableManager manager, FieldDescriptor2 descriptor, TableBuilder builder)
	{
		if (manager == null) throw new ArgumentNullException(StringResolver.Lookup(-1523369033));
		if (descriptor == null) throw new ArgumentNullException(StringResolver.Lookup(-1523369046));

		// The descriptor's width becomes the definition ID, so it must be positive or
		// BuildDocument throws.
		return CreateNew(
			manager.Source.GetLogFilePath(descriptor.GetName()),
			descriptor.GetWidth(),
			manager.Namespaces.TableNamespace,
			builder);
	}


	/// <summary>
	/// Creates a new definition file from the provided values.
	/// </summary>
	public static TableDefinitionFile CreateNew(string path, int id, string nameSpace, TableBuilder builder)
	{
		if (path == null) throw new ArgumentNullException(StringResolver.Lookup(-1523369055));
		if (builder == null) throw new ArgumentNullException(StringResolver.Lookup(-1523369068));

		return new TableDefinitionFile(path, BuildDocument(id, nameSpace, builder));
	}


	private static XElement BuildColumnsElement(XNamespace nameSpace, TableBuilder.TableColumn[] columns)
	{
		// The count attribute is written from the array length, so it always matches the number of
		// child elements.
		var columnsElement = new XElement(nameSpace + StringResolver.Lookup(-1523369077),
			new XAttribute(StringResolver.Lookup(-1523368586), columns.Length));

		// Each column element reuses the same attribute names as the root for ID and name.
		XElement[] columnElements = Array.ConvertAll(columns, column =>
			new XElement(nameSpace + StringResolver.Lookup(-1523368762),
				new XAttribute(StringResolver.Lookup(-1523344070), column.GetIndex()),
				new XAttribute(StringResolver.Lookup(-1523381344), column.GetName())));

		columnsElement.Add(columnElements);
		return columnsElement;
	}


	private static XElement BuildParserOptionsElement(XNamespace nameSpace, ParserOptions options)
	{
		return new XElement(nameSpace + StringResolver.Lookup(-1523369098),
			new XAttribute(StringResolver.Lookup(-1523381344), options.ReadLabel()),
			new XAttribute(StringResolver.Lookup(-1523369117), Convert.ToInt32(options.ReadRequired())),
			new XAttribute(StringResolver.Lookup(-1523369139), Convert.ToInt32(options.ReadNullable())),
			new XAttribute(StringResolver.Lookup(-1523369162), Convert.ToInt32(options.ReadDefault())),
			new XAttribute(StringResolver.Lookup(-1523369181), Convert.ToInt32(options.ReadHidden())));
	}


	/// <summary> Builds a new table definition document. </summary>
	private static XDocument BuildDocument(int id, string nameSpace, TableBuilder builder)
	{
		// Zero is reserved: a loaded file with ID 0 is rejected, so a new one must not be written
		// with it.
		if (id <= 0)
			throw new ArgumentException(StringResolver.Lookup(-1523342659), StringResolver.Lookup(-1523369205));

		StringUtil.EnsureNonEmptyStringArgument(nameSpace, StringResolver.Lookup(-1523369218));

		XNamespace xNamespace = XNamespace.Get(nameSpace);

		// The table name is written under two attribute names, and the range string appears both
		// here and on the range element; UpdateDefinition keeps both range copies in step.
		var root = new XElement(xNamespace + StringResolver.Lookup(-1523369241),
			new XAttribute(StringResolver.Lookup(-1523344070), id),
			new XAttribute(StringResolver.Lookup(-1523381419), builder.GetTableName()),
			new XAttribute(StringResolver.Lookup(-1523381344), builder.GetTableName()),
			new XAttribute(StringResolver.Lookup(-1523369253), builder.GetSchema().ToRelativeString()),
			new XAttribute(StringResolver.Lookup(-1523369263), Convert.ToInt32(builder.IsFinalized())));

		var rangeElement = new XElement(xNamespace + StringResolver.Lookup(-1523369286),
			new XAttribute(StringResolver.Lookup(-1523369253), builder.GetSchema().ToRelativeString()));

		var columnsElement = BuildColumnsElement(xNamespace, builder.GetColumns());

		// Child order is range, columns, parser options.
		root.Add(rangeElement, columnsElement, BuildParserOptionsElement(xNamespace, builder.GetWriter()));

		return new XDocument(root);
	}


	private void UpdateRangeElement(CellRange range)
	{
		// Files without a range element are left as they are instead of failing.
		XElement rangeElement = _doc.Root.Element(_nameSpace + StringResolver.Lookup(-1523369286));
		if (rangeElement != null)
			rangeElement.Attribute(StringResolver.Lookup(-1523369253)).Value = range.ToRelativeString();
	}

	private void SetFieldDefinitions(string[] fields)
	{
		// Columns are numbered from 1, so fields {"a","b"} become indexes "1" and "2".
		var columns =
			fields
				.Select((p, i) => new TableBuilder.TableColumn((i + 1).ToString(), p))
				.ToArray();

		var xColumns = BuildColumnsElement(_nameSpace, columns);

		// Throws if the document has no columns element; unlike the range element it is assumed
		// present.
		_doc.Root.Element(_nameSpace + StringResolver.Lookup(-1523369077)).ReplaceWith(xColumns);
	}

	/// <summary> Determines if the table has been marked for deletion. </summary>
	public bool IsMarkedForDeletion()
	{
		// A missing mark counts as 0, meaning not marked.
		return XmlUtil.GetXAttributeIntValue(_doc.Root, StringResolver.Lookup(-1523369301), 0) > 0;
	}

	public void UpdateDefinition(CellRange range, string[] fields)
	{
		var root = _doc.Root;

		// Throws if the root lacks the range attribute.
		root.Attribute(StringResolver.Lookup(-1523369253)).Value = range.ToRelativeString();

		// Remove the deletion mark
		root.Attribute(StringResolver.Lookup(-1523369301))?.Remove();

		// Clearing the mark and rewriting range and columns happen together, so an updated
		// definition is never left marked for deletion.
		UpdateRangeElement(range);
		SetFieldDefinitions(fields);
	}

	/// <summary> Persists data of the definition to a file. </summary>
	public void Save()
	{
		// Changes stay in memory until this is called.
		XmlHelpers.SaveXml(_workbookPath, _doc);
	}


	/// <summary> The path to the definition file. </summary>
	private string _workbookPath;

	/// <summary> The data model of the definition file. </summary>
	private XDocument _doc;

	/// <summary> The namespace of the root element. </summary>
	private XNamespace _nameSpace;
}
