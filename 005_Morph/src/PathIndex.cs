/*
 * Indexes selected JSON paths as FileGroup nodes keyed by full path string, built once at
 * construction by recursing from the empty root path. Try lookups return null, strict lookups
 * throw SystemFailureException, and MapChildren pairs each child name with its node and JObject
 * property.
 */
using Morph.CSContracts.Exceptions;
using Morph.CSContracts;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;


internal sealed class PathIndex {
	private readonly HashSet<string> selectedPaths;
	private readonly Dictionary<string, FileGroup> nodes;
	public PathIndex(
		List<string> selectedChildPaths) {
		if (selectedChildPaths == null)
		{
			throw new ArgumentNullException(nameof(selectedChildPaths));
		}
		if (selectedChildPaths.Count == 0)
		{
			throw new ArgumentException("Can't be empty", nameof(selectedChildPaths));
		}
		// Duplicate paths collapse in the set; a node is flagged selected only if its exact path
		// is in it.
		this.selectedPaths = new HashSet<string>(selectedChildPaths);
		this.nodes = new Dictionary<string, FileGroup>();
		AddNode(
			string.Empty,
			selectedChildPaths);
	}
	private void AddNode(
		string path,
		List<string> childPaths) {
		bool isSelected = selectedPaths.Contains(path); //whether the path is selected
		FileGroup node = new FileGroup(path, isSelected, childPaths);
		nodes[path] = node;
		// Special items get a node under the suffixed name, and each unique plain name gets a
		// child joined onto the base name. Recursion stops when a node has neither kind of item,
		// and a path reached twice keeps the later node.
		if (node.HasSpecialItems())
		{
			AddNode(
				node.GetSuffixedName(),
				node.GetSpecialItems());
		}
		if (node.HasPlainItems())
		{
			for (int i = 0; i < node.GetUniqueNames().Count; i++)
			{
				string childPath = JsonPathHelper.Join(node.GetBaseName(), node.GetUniqueNames()[i], false);
				AddNode(childPath, node.GetPlainItems());
			}
		}
	}
	public FileGroup TryGetNode(
		string path) {
		return false == nodes.ContainsKey(path) ? null : nodes[path];
	}
	public FileGroup GetNode(
		string path) {
		FileGroup node = TryGetNode(path);
		return node == null ? throw new SystemFailureException("Please provide root node. and no root node key,"+"if you want to traverse all patrial nodes. "+" e.g\":App-T\". key=" + path + "") : node;
	}
	public FileGroup TryGetChild(
		string parentPath,
		string name) {
		string path = JsonPathHelper.Join(parentPath, name, false); //combined path is the unique key
		return TryGetNode(path);
	}
	public FileGroup GetChild(
		string parentPath,
		string name) {
		string path = JsonPathHelper.Join(parentPath, name, false); //combined path is the unique key
		return GetNode(path);
	}
	public List<string> GetChildNames(
		string path) {
		return nodes[path].GetAllItems();
	}
	

	public IEnumerable<(string, FileGroup, JProperty)> MapChildren(
		FileGroup node,
		JObject obj) {
		// ConvertAll runs eagerly, so any child without a node throws here. The name is unescaped
		// only for the property lookup, and a missing property yields null.
		return node.GetUniqueNames().ConvertAll(
			name => (
				name,
				GetChild(
					node.GetBaseName(),
					name
				),
				obj.Property(JsonPathHelper.Unescape(name))
			)
		);
	}
}
