/*
 * Keeps an XML file of relation elements in memory and lets callers list, add and remove those
 * whose relationship attribute equals MatchCriteria.TableRelationship. The static factories either
 * load an existing file or build a new document with a single root element; the project variants
 * first resolve the file name through the TableManager's source. The loaded root's namespace is
 * reused for every query and for new elements, so files in another namespace still match. Changes
 * stay in the XDocument until Save writes it to the path given at creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;

internal sealed class RelationshipXmlFile {
	private string filePath;
	private XDocument document;
	private XNamespace rootNamespace;
	private readonly string relationship;
	/// <summary>
	/// Reading xml.Root needs a root element; both the loading and the creating factories supply a
	/// document that has one.
	/// </summary>
	private RelationshipXmlFile(string path, XDocument xml, MatchCriteria criteria) {
		if (path == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371235));
		}
		
		if (xml == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371248));
		}
		
		if (criteria == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371257));
		}
		
		filePath = path;
		document = xml;
		rootNamespace = xml.Root.Name.Namespace;
		relationship = criteria.TableRelationship;
	}

	public static RelationshipXmlFile OpenInProject(TableManager manager, string fileName, MatchCriteria criteria) {
		if (manager == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371270));
		}
		
		StringUtil.EnsureNonEmptyStringArgument(fileName, StringResolver.Lookup(-1523371284));
		var source = manager.Source;
		var path = source.fpd(fileName);
		return OpenFile(path, criteria);
	}

	public static RelationshipXmlFile OpenFile(string path, MatchCriteria criteria) {
		if (path == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371308));
		}
		
		return  new RelationshipXmlFile(path, XDocument.Load(path), criteria);
	}

	/// <summary>
	/// Falls back to CreateNew when no file exists at the resolved path, so the returned object may
	/// have no file on disk until Save is called.
	/// </summary>
	public static RelationshipXmlFile OpenOrCreateInProject(TableManager manager, string fileName, MatchCriteria criteria) {
		if (manager == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371317));
		}
		
		StringUtil.EnsureNonEmptyStringArgument(fileName, StringResolver.Lookup(-1523371284));
		var source = manager.Source;
		var path = source.fpd(fileName);
		if (!File.Exists(path)) {
			return CreateNew(path, criteria);
		}

		return OpenFile(path, criteria);
	}

	/// <summary>
	/// Always starts from an empty document and ignores any file already at that path.
	/// </summary>
	public static RelationshipXmlFile CreateInProject(TableManager manager, string fileName, MatchCriteria criteria) {
		if (manager == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371330));
		}
		
		StringUtil.EnsureNonEmptyStringArgument(fileName, StringResolver.Lookup(-1523371284));
		var source = manager.Source;
		var path = source.fpd(fileName);
		return CreateNew(path, criteria);
	}

	public static RelationshipXmlFile CreateNew(string path, MatchCriteria criteria) {
		if (path == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371339));
		}
		
		if (criteria == null) {
			throw new ArgumentNullException(StringResolver.Lookup(-1523371352));
		}
		
		XNamespace ns;
		ns = XNamespace.Get(StringResolver.Lookup(-1523371361));
		XDocument xml;
		xml = new XDocument(new object[]{ new XElement(ns + StringResolver.Lookup(-1523371430)) });
		return  new RelationshipXmlFile(path, xml, criteria);
	}

	/// <summary>
	/// Creates the parent directory first, so a newly created file can be saved into a folder that
	/// does not exist yet.
	/// </summary>
	public void Save() {
		string directory;
		directory = Path.GetDirectoryName(filePath);
		if (!Directory.Exists(directory)) {
			Directory.CreateDirectory(directory);
		}
		
		XmlHelpers.SaveXml(filePath, document);
	}

	/// <summary>
	/// Both the id and the table id attributes are required. A relation element missing either
	/// makes the enumeration throw when that element is reached.
	/// </summary>
	private NonEmptyPair ReadPair(XElement element) {
		string id;
		id = element.Attribute(StringResolver.Lookup(-1523382343))?.Value;
		string tableId;
		tableId = element.Attribute(StringResolver.Lookup(-1523382354))?.Value;
		if (id == null || tableId == null) {
			throw new Exception(StringResolver.Lookup(-1523371450));
		}
		
		return  new NonEmptyPair(id, tableId);
	}

	/// <summary>
	/// A lazy query: only direct children of the root with the expected element name and this
	/// instance's relationship are read, and ReadPair runs only as the sequence is enumerated.
	/// </summary>
	public IEnumerable<NonEmptyPair> GetRelations() {
		return document.Root.Elements(rootNamespace + StringResolver.Lookup(-1523383765)).Where(IsOwnRelation).Select<XElement, NonEmptyPair>(ReadPair);
	}

	public NonEmptyPair GetSingleRelation() {
		IEnumerable<NonEmptyPair> relations;
		relations = GetRelations();
		int count;
		// Counting enumerates the query, and FirstOrDefault below enumerates it again. The
		// exactly-one check ensures FirstOrDefault returns that one relation.
		count = relations.Count<NonEmptyPair>();
		if (count == 0) {
			throw new Exception(StringResolver.Lookup(-1523371496));
		}
		
		if (count > 1) {
			throw new Exception(StringResolver.Lookup(-1523371534));
		}
		
		return relations.FirstOrDefault<NonEmptyPair>();
	}

	public string ReadDocumentText(CancellationToken cancellationToken) {
		// Returns whatever XmlHelpers.NextUniqueAttributeName yields for the current document.
		// AddRelation uses this value as the new element's id.
		return XmlHelpers.NextUniqueAttributeName(document, cancellationToken);
	}

	public string AddRelation(string tableId, CancellationToken cancellationToken) {
		if (tableId == null) {
			throw new ArgumentNullException(nameof(tableId));
		}
		
		string id;
		// The id is generated before the element is added, so it is computed from the document
		// without the new relation.
		id = ReadDocumentText(cancellationToken);
		XElement element;
		element =  new XElement(rootNamespace + StringResolver.Lookup(-1523383765), new object[]{ new XAttribute(StringResolver.Lookup(-1523382343), id), new XAttribute(StringResolver.Lookup(-1523379450), relationship), new XAttribute(StringResolver.Lookup(-1523382354), tableId) });
		document.Root.Add(element);
		return id;
	}

	/// <summary>
	/// Finds elements by the relationship attribute and by an id equal to relation.Key only; the
	/// table id is not compared. Only the first match is removed, and no match throws.
	/// </summary>
	public void RemoveRelation(NonEmptyPair relation) {
		RelationshipXmlFile.RelationMatcher matcher;
		matcher =  new RelationshipXmlFile.RelationMatcher();
		matcher.Owner = this;
		matcher.Target = relation;
		var candidates = document.Root.Elements(rootNamespace + StringResolver.Lookup(-1523383765)).Where(matcher.MatchesTarget);
		XElement element;
		element = candidates.FirstOrDefault<XElement>();
		if (element == null) {
			throw new Exception(StringResolver.Lookup(-1523371609));
		}
		
		element.Remove();
	}

	private bool IsOwnRelation(XElement element) {
		// Uses XmlUtil.GetXAttributeValue with fixed flags, whereas RelationMatcher reads the
		// attribute directly.
		return XmlUtil.GetXAttributeValue(element, StringResolver.Lookup(-1523379450), true, false) == relationship;
	}

	/// <summary>
	/// Holds the owner and the target so MatchesTarget can be passed to Where. IsMatch checks the
	/// element's relationship attribute against the owner's before comparing ids.
	/// </summary>
	private sealed class RelationMatcher {
		public RelationshipXmlFile Owner;
		public NonEmptyPair Target;
		public RelationMatcher() {
		}
		internal bool IsMatch(XElement element, string id) {
			if (element?.Attribute(StringResolver.Lookup(-1523379450))?.Value == Owner.relationship) {
				return element?.Attribute(StringResolver.Lookup(-1523382343))?.Value == id;
			}

			return false;
		}

		internal bool MatchesTarget(XElement element) {
			return IsMatch(element, Target.Key);
		}
	}
}
