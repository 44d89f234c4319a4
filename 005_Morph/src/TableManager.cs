/*
 * Manages the tables of a workbook package under a WorkspacePaths by coordinating a config
 * document, an item store, per-sheet relationship files, a shared-string table and several XML
 * parts. The config and store open at construction. The editor, sheet document, record file and
 * relations document open lazily on first use, and shared strings open on the first row write.
 * Table operations change these parts, and Close then saves them in a fixed order, saving lazy
 * parts only if they were created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.DataDrivers.Excel.Common.Xml;
using Morph.FSContracts;

/// <summary>
/// Manages the tables stored in a workbook package.
/// </summary>
internal sealed partial class TableManager
{
	/// <summary> Construct an instance bound to the provided workspace. </summary>
	public TableManager(WorkspacePaths source)
	{
		// A null source is rejected before anything is opened, since the config load below reads
		// through this instance.
		if (source == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523371867));

		Source = source;
		_store = new ItemStore(this);
		_config = ConfigXmlDocument.Load(this);
		// The namespace set comes from the config's namespace name, so the config must load first;
		// the relations document opens with these namespaces.
		Namespaces = NamespaceSelector.ForNamespace(_config.GetNamespaceName());
		// These parts open only on first access to Value, and Close checks IsValueCreated so
		// untouched parts are never opened just to be saved.
		_editor = new Lazy<XmlDocumentEditor>(OpenEditor);
		_sheetDocument = new Lazy<XmlSheetDocument>(OpenSheetDocument);
		_recordFile = new Lazy<XmlRecordFile>(() => XmlRecordFile.Open(this));
		_relations = new Lazy<SheetRelationsDocument>(() => SheetRelationsDocument.OpenFromPackage(this, Namespaces));
	}

	// --------- Public methods ---------

	public string GetNamespaceUri()
	{
		return _config.GetNamespaceName();
	}

	public bool UsesStrictNamespaces()
	{
		return Namespaces is StrictNamespacesAndRelationshipTypes;
	}

	public bool SourceFileExists()
	{
		return File.Exists(Source.ConfigFilePath());
	}

	public bool BackupFileExists()
	{
		return File.Exists(Source.SchemaDirectory());
	}

	public string GetTablePath(string name)
	{
		string target = FindSheetTarget(name);
		return Source.ResolveWorkPath(target);
	}

	public bool TableExists(string name, CancellationToken ct)
	{
		// A name counts as taken if either the config or the item store knows it.
		return _config.HasAnyMatch(name) || _store.Contains(name, ct);
	}

	public void GetTableInfo(string name, out string value, out bool flag)
	{
		_config.GetValue(name, out value, out flag);
	}

	public void RemoveTable(string name)
	{
		_config.RenameFirstEntry(name);
		// The editor may be null, and the null-conditional call then skips it.
		_editor.Value?.SetBodyText(name);
	}

	public void RenameTable(string name, CancellationToken ct)
	{
		// The new sheet ID names the sheet document entry, and the relation ID is stored with the
		// name in the config.
		var (sheetId, relationId) = _relations.Value.AddSheetAndName(ct);
		_sheetDocument.Value.AddEntry(StringResolver.Lookup(-1523371944) + sheetId);
		_config.AddEntry(name, relationId);
		_editor.Value?.AppendItem(name);
		// Written last because GetTablePath resolves the name through the config entry and sheet
		// just added.
		SheetXmlExporter.WriteTemplate(this, GetTablePath(name));
	}

	public void CreateTable(NamedDatasetDefinition definition, CancellationToken ct)
	{
		if (TableExists(definition.GetName(), ct))
			throw new Exception(StringResolver.Lookup(-1523371953) + definition.GetName() + StringResolver.Lookup(-1523371998));

		_config.AddValue(definition);
		_editor.Value?.AppendRecord(definition);
	}

	public string WriteTable(string name, TableBuilder builder, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		if (TableExists(builder.GetTableName(), ct))
			throw new Exception(StringResolver.Lookup(-1523372060) + builder.GetTableName() + StringResolver.Lookup(-1523371998));

		FieldDescriptor2 descriptor = _store.AddItem(builder, ct);
		RelationshipXmlFile relations = OpenRelations(name);
		string relationId = relations.AddRelation(StringResolver.Lookup(-1523372101) + descriptor.GetName(), ct);

		// Checked before the relations file is queued and the sheet entry added, so a cancel here
		// leaves both untouched, though the store item is already added.
		ct.ThrowIfCancellationRequested();

		// Queued so Close saves it; otherwise the new relation would not be written.
		_relationFiles.Add(relations);
		_sheetDocument.Value.AddEntryFor(descriptor);
		return relationId;
	}

	public int RemoveRows(string name, CancellationToken ct)
	{
		RelationshipXmlFile relations = OpenRelations(name);
		IEnumerable<NonEmptyPair> items = relations.GetRelations().ToList();

		// items is taken as a list before the removals, so Count returns the number removed.
		if (items.Any())
		{
			foreach (NonEmptyPair item in items)
			{
				_store.RemoveFile(item);
				relations.RemoveRelation(item);
			}
		}

		return items.Count();
	}

	public bool SaveDataset(string name, Dataset dataset, ColumnMetaCollection columnMeta, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		NonEmptyPair relation = OpenRelations(name).GetSingleRelation();

		ct.ThrowIfCancellationRequested();

		// Rows are written with a header, then the store starts a segment over the dataset's range
		// including the header row.
		WriteRows(name, dataset, columnMeta, relation.Key, true, ct);
		return _store.StartSegment(relation, CellRange.FromDatasetWithHeader(dataset), dataset.FieldNames.ToArray());
	}

	public void WriteRows(string name, Dataset dataset, ColumnMetaCollection columnMeta, string relationKey, bool withHeader, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		// Shared strings open once and are reused by later writes until Close saves them.
		SharedStringTable sharedStrings = GetSharedStrings(ct);
		sharedStrings.AddDatasetStrings(dataset, ct);

		// Column indexes are built from the format-to-record map, so it must exist first.
		Dictionary<ColumnFormat, int> formatIndexes = BuildFormatIndexes(columnMeta);
		IndexCount[] columns = BuildColumnIndexes(columnMeta, formatIndexes);

		SheetXmlExporter.CreateForDataset(this, name).WriteSheet(dataset, columns, sharedStrings, relationKey, withHeader, ct);
	}

	public void UpdateTableInfo(NamedDatasetDefinition definition)
	{
		_config.UpdateValue(definition);
	}

	/// <summary> Persists all the modified parts of the package. </summary>
	public void Close(CancellationToken ct)
	{
		if (_sharedStrings != null)
		{
			// Checked before Save; the marker and shared-strings link are added only when no such
			// file existed and the table has items.
			bool backupExisted = BackupFileExists();
			_sharedStrings.Save(ct);

			if (!backupExisted && _sharedStrings.HasItems())
			{
				_sheetDocument.Value.AppendMarker();
				_relations.Value.AddSharedStringsLink(ct);
			}
		}

		_store.Flush();

		if (_relationFiles.Count > 0)
		{
			_relationFiles.ForEach(relations => relations.Save());
			// Cleared so a second Close does not save the same files again.
			_relationFiles.Clear();
		}

		if (_editor.IsValueCreated)
			_editor.Value?.Save();

		if (_sheetDocument.IsValueCreated)
			_sheetDocument.Value.Persist();

		if (_recordFile.IsValueCreated)
			_recordFile.Value.Save();

		// The config is always saved, as it is loaded at construction.
		_config.Save();

		if (_relations.IsValueCreated)
			_relations.Value.Save();
	}


	// ========================
	//      PRIVATE METHODS
	// ========================

	private SharedStringTable GetSharedStrings(CancellationToken ct)
	{
		// Creates the table once and keeps it in _sharedStrings, which Close tests to decide
		// whether strings need saving.
		return LazyInitializer.EnsureInitialized(ref _sharedStrings, () => SharedStringTable.OpenOrCreate(this, ct));
	}

	/// <summary> Retrieves the target of the sheet that holds a given table. </summary>
	private string FindSheetTarget(string name)
	{
		// Fails if the config has no entry for the name or the relations document has no sheet for
		// its relation ID; the sheet's attribute gives the target.
		if (!_config.TryGetEntry(name, out _, out string relationId, out _))
			throw new Exception(StringResolver.Lookup(-1523371880) + name + StringResolver.Lookup(-1523369548));

		XElement sheet = _relations.Value.FindSheetElement(relationId);
		if (sheet == null)
			throw new Exception(StringResolver.Lookup(-1523371898) + name + StringResolver.Lookup(-1523336470));

		return sheet.Attribute(StringResolver.Lookup(-1523382354)).Value;
	}

	private RelationshipXmlFile OpenRelations(string name)
	{
		string target = FindSheetTarget(name);
		return RelationshipXmlFile.OpenOrCreateInProject(this, target, Namespaces);
	}

	private Dictionary<ColumnFormat, int> BuildFormatIndexes(ColumnMetaCollection columnMeta)
	{
		Dictionary<ColumnFormat, int> formatMap = ColumnFormatMapper.BuildFormatMap(columnMeta);
		var recordIndexes = new Dictionary<int, int>();
		var result = new Dictionary<ColumnFormat, int>();

		// Appends one record for each distinct non-negative value, so formats sharing a value
		// share a record, and negative values map to -1. For example, A→3, B→3, C→-1 appends one
		// record r and gives A→r, B→r, C→-1.
		foreach (KeyValuePair<ColumnFormat, int> pair in formatMap)
		{
			if (pair.Value >= 0)
			{
				if (!recordIndexes.ContainsKey(pair.Value))
				{
					var holder = new CountHolder { sampleCount = pair.Value };
					recordIndexes[pair.Value] = _recordFile.Value.AppendRecord(holder);
				}

				result[pair.Key] = recordIndexes[pair.Value];
			}
			else
			{
				result[pair.Key] = -1;
			}
		}

		return result;
	}

	private XmlDocumentEditor OpenEditor()
	{
		return XmlDocumentEditor.OpenIfValid(this);
	}

	private XmlSheetDocument OpenSheetDocument()
	{
		return XmlSheetDocument.OpenFromSource(this);
	}


	// --------- Fields  ---------

	public readonly WorkspacePaths Source;
	private ItemStore _store;
	/// <summary>
	/// Relationship files changed by WriteTable, which Close saves and clears.
	/// </summary>
	private List<RelationshipXmlFile> _relationFiles = new List<RelationshipXmlFile>();
	private readonly ConfigXmlDocument _config;
	public readonly MatchCriteria Namespaces;
	private readonly Lazy<XmlDocumentEditor> _editor;
	private readonly Lazy<XmlSheetDocument> _sheetDocument;
	private readonly Lazy<XmlRecordFile> _recordFile;
	private readonly Lazy<SheetRelationsDocument> _relations;
	/// <summary>
	/// Null until the first row write; while it is null, Close skips shared strings.
	/// </summary>
	private SharedStringTable _sharedStrings;
}
