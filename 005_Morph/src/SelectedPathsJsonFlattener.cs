using System.Collections.Generic;
using System.Threading;

using Morph.DataDrivers.Json.Parsers;

using Newtonsoft.Json.Linq;

/// <summary>
/// Dense parser for a selection of child paths: like JsonFlattener, each row carries the values of
/// the objects above it, but only the selected paths become columns. A selected path that a node
/// lacks (or where a scalar stands in for its subtree) gets a null entry.
/// </summary>
internal sealed class SelectedPathsJsonFlattener : JsonParserBase {
	private readonly PathIndex pathIndex;

	/// <param name="selectedChildPaths">Child paths to be imported; PathIndex throws when it is null or empty.</param>
	public SelectedPathsJsonFlattener(List<string>? selectedChildPaths) {
		pathIndex = new PathIndex(selectedChildPaths);
	}

	protected override void _ProcessJTokens(IList<JToken> tokens, CancellationToken cancellationToken) {
		// Starts from the root node under the empty path, with no inherited values.
		ProcessTokens(new Dictionary<string, JValue?>(), tokens, pathIndex.GetNode(string.Empty), cancellationToken);
	}

	/// <summary>
	/// node is the node of the tokens themselves (for array items, the suffixed node of the array).
	/// </summary>
	private void ProcessTokens(Dictionary<string, JValue?> values, IList<JToken> tokens, FileGroup node, CancellationToken cancellationToken) {
		string path = node.GetBaseName();
		if (tokens.Count == 0 && tokens is JArray) {
			// An empty array still registers its column when it is selected.
			if (node.CheckFlagged()) {
				columnBuilder.DeclareColumn(path, false);
			}
			return;
		}
		for (int i = 0; i < tokens.Count; i++) {
			cancellationToken.ThrowIfCancellationRequested();
			switch (tokens[i]) {
				case JValue value:
					if (node.CheckFlagged()) {
						if (node.HasItems()) {
							columnBuilder.AddRowWithValueAndNulls(values, value, path, node.GetAllItems());
						} else {
							columnBuilder.AddRowWithValue(values, value, path);
						}
					} else if (node.HasItems()) {
						columnBuilder.AddRowWithNulls(values, node.GetAllItems());
					}
					break;
				case JObject obj:
					ProcessObject(values, obj, node, cancellationToken);
					break;
				case JArray arr:
					if (node.HasSpecialItems()) {
						ProcessTokens(values, arr, pathIndex.GetNode(node.GetSuffixedName()), cancellationToken);
					}
					break;
			}
		}
	}

	/// <summary>
	/// The object's selected values are added to a copy of the inherited ones; its selected arrays
	/// then add the rows. A row of its own is added only when its arrays added none, so the values
	/// are not repeated in a row beside the array rows.
	/// </summary>
	private void ProcessObject(Dictionary<string, JValue?> values, JObject obj, FileGroup node, CancellationToken cancellationToken) {
		Dictionary<string, JValue?> rowValues = new Dictionary<string, JValue?>(values);
		List<(JArray, FileGroup)> arrays = new List<(JArray, FileGroup)>();
		CollectProperties(rowValues, arrays, obj, node, cancellationToken);
		int rowsBefore = columnBuilder.GetRowIndex();
		foreach ((JArray array, FileGroup arrayNode) in arrays) {
			ProcessTokens(rowValues, array, arrayNode, cancellationToken);
		}
		if (rowsBefore == columnBuilder.GetRowIndex() && rowValues.Count != values.Count) {
			columnBuilder.AddRow(rowValues);
		}
	}

	/// <summary>
	/// A missing property adds null; an object or array under a selected path adds a JSON null
	/// value, as in HierarchicalJsonParser.
	/// </summary>
	private void CollectProperties(Dictionary<string, JValue?> rowValues, List<(JArray, FileGroup)> arrays, JObject obj, FileGroup node, CancellationToken cancellationToken) {
		foreach ((string _, FileGroup childNode, JProperty jChild) in pathIndex.MapChildren(node, obj)) {
			cancellationToken.ThrowIfCancellationRequested();
			string childPath = childNode.GetBaseName();
			switch (jChild?.Value) {
				case JValue value:
					if (childNode.CheckFlagged()) {
						rowValues[childPath] = value;
					}
					AddNulls(rowValues, childNode.GetAllItems());
					break;
				case JObject child:
					if (childNode.CheckFlagged()) {
						rowValues[childPath] = JValue.CreateNull();
					}
					CollectProperties(rowValues, arrays, child, childNode, cancellationToken);
					AddNulls(rowValues, childNode.GetSpecialItems());
					break;
				case JArray array:
					if (childNode.CheckFlagged()) {
						rowValues[childPath] = JValue.CreateNull();
					}
					AddNulls(rowValues, childNode.GetPlainItems());
					if (childNode.HasSpecialItems()) {
						arrays.Add((array, pathIndex.GetNode(childNode.GetSuffixedName())));
					}
					break;
				default:
					if (childNode.CheckFlagged()) {
						rowValues[childPath] = null;
					}
					AddNulls(rowValues, childNode.GetAllItems());
					break;
			}
		}
	}

	private static void AddNulls(Dictionary<string, JValue?> rowValues, List<string> paths) {
		foreach (string path in paths) {
			rowValues.TryAdd(path, null);
		}
	}
}
