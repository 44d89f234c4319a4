/*
 * Builds a SchemaNode tree from a flat schema map keyed by paths, using only entries marked
 * visible. At each level, keys are grouped by their first segment. One marker prefix collects
 * attribute entries, and the empty key marks the node itself as fixed. Every other segment becomes
 * a child element, built recursively from the remaining key suffixes.
 */
using System.Collections.Generic;
using System.Linq;

sealed class XmlTreeBuilder
{
	private Morph.DataDrivers.Xml.XmlDocument document;
	private SchemaMap schemaMap;

	public XmlTreeBuilder(Morph.DataDrivers.Xml.XmlDocument document, SchemaMap schemaMap)
	{
		this.document = document;
		this.schemaMap = schemaMap;
	}

	public static SchemaNode Build(Morph.DataDrivers.Xml.XmlDocument document, SchemaMap schemaMap)
	{
		var builder = new XmlTreeBuilder(document, schemaMap);
		Dictionary<string, NodeKind> kinds = schemaMap.Where(entry => entry.Value.IsVisible)
		                                              .ToDictionary(entry => entry.Key, entry => entry.Value.Reference);
		return builder.BuildRoot(kinds);
	}

	/// <summary>
	/// Exactly one schema-map key must start with the root marker, since Single throws otherwise.
	/// If that key is visible, its kind is moved under the empty key on a copy, leaving the
	/// caller's dictionary unchanged.
	/// </summary>
	private SchemaNode BuildRoot(Dictionary<string, NodeKind> kinds)
	{
		var rootKey = schemaMap.Keys.Single(key => key.StartsWith(StringResolver.Lookup(-1523495878)));
		var rootName = rootKey.Replace(StringResolver.Lookup(-1523495878), string.Empty);
		if (kinds.ContainsKey(rootKey))
		{
			kinds = new Dictionary<string, NodeKind>(kinds);
			kinds.Add(string.Empty, kinds[rootKey]);
			kinds.Remove(rootKey);
		}

		return BuildElementNode(rootName, null, kinds);
	}

	private SchemaNode BuildElementNode(string name, string parentPath, Dictionary<string, NodeKind> kinds)
	{
		var path = Morph.DataDrivers.Xml.XmlUtils.GetElementPath(name, parentPath);
		var childrenPath = Morph.DataDrivers.Xml.XmlUtils.GetElementPathForChildren(name, parentPath);
		// For example, with separator S, the keys a, aSb and c group under a and c. The child
		// built for a then receives the empty key (from a itself) and b, so it is fixed and gets
		// its own child b.
		var groups = kinds.ToLookup(entry =>
		{
			var key = entry.Key;
			if (key.StartsWith(StringResolver.Lookup(-1523495787)))
				return StringResolver.Lookup(-1523495787);
			if (key == string.Empty)
				return string.Empty;
			var separatorIndex = key.IndexOf(StringResolver.Lookup(-1523344763));
			if (separatorIndex < 0)
				return key;
			return key.Remove(separatorIndex);
		});

		var node = new SchemaNode();
		node.SetName(name);
		node.SetXmlName(document.GetElementXName(name));
		node.SetAlias(path);
		node.SetKind(schemaMap[path].Reference);
		// Only the root, which has no parent path, is marked optional.
		node.SetIsOptional(parentPath == null);
		node.SetIsFixed(groups.Contains(string.Empty));
		node.SetAttributes(new Dictionary<string, SchemaNode>());
		node.SetElements(new Dictionary<string, SchemaNode>());

		if (groups.Contains(StringResolver.Lookup(-1523495787)))
		{
			node.SetAttributes(groups[StringResolver.Lookup(-1523495787)]
				                   .ToDictionary(entry => entry.Key, entry => BuildAttributeNode(entry.Key, childrenPath)));
		}

		foreach (var group in groups)
		{
			// Skips the attribute group, the node's own empty key and one further looked-up key.
			if (group.Key != StringResolver.Lookup(-1523495787) && group.Key != string.Empty && group.Key != StringResolver.Lookup(-1523415757))
			{
				var prefix = group.Key;
				// The extra character drops the separator that follows the prefix.
				var prefixLength = prefix.Length + 1;
				Dictionary<string, NodeKind> childKinds = group.ToDictionary(
					entry => entry.Key == prefix ? string.Empty : entry.Key.Substring(prefixLength),
					entry => entry.Value);
				var child = BuildElementNode(prefix, childrenPath, childKinds);
				node.GetElements().Add(prefix, child);
			}
		}

		return node;
	}

	private SchemaNode BuildAttributeNode(string name, string parentPath)
	{
		var path = Morph.DataDrivers.Xml.XmlUtils.GetAttributePath(name, parentPath);
		var node = new SchemaNode();
		node.SetName(name);
		node.SetXmlName(document.GetAttributeXName(name));
		node.SetAlias(path);
		node.SetKind(NodeKind.Text);
		node.SetIsFixed(true);
		node.SetIsOptional(false);
		node.SetAttributes(new Dictionary<string, SchemaNode>());
		node.SetElements(new Dictionary<string, SchemaNode>());
		return node;
	}
}
