/*
 * Walks parsed JSON tokens against a PathIndex of selected paths and writes matching values into
 * the inherited columnBuilder. ProcessTokens handles a token list, and the node under its path key
 * decides whether scalars become a column and which nested paths exist. ProcessObject handles one
 * object in two passes: first it emits its selected scalar children together, then it descends
 * into nested objects and arrays. The two methods recurse into each other, and selected paths that
 * are absent from the data receive nulls.
 */
using Morph.DataDrivers.Json;
using Morph.DataDrivers.Json.Parsers;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;


/// <summary>
/// Provides Json document parsing functionality.
/// </summary>
internal sealed class HierarchicalJsonParser: JsonParserBase {
	private readonly PathIndex pathIndex;

	/// <summary>
	/// Create a new instance of the class.
	/// Select branches (child paths) to be preserved. All other children will be discarded.
	/// </summary>
	/// <param name="selectedChildPaths">Child paths to be preserved.</param>
	public HierarchicalJsonParser(
		List<string>? selectedChildPaths) {
		// PathIndex throws ArgumentNullException for null and ArgumentException for an empty list,
		// so at least one path is required despite the nullable parameter.
		pathIndex = new PathIndex(
			selectedChildPaths);
	}

	protected override void _ProcessJTokens(
		IList<JToken> jTokens,
		CancellationToken cancellationToken)
	{
		ProcessTokens(jTokens, pathIndex.GetNode(string.Empty), cancellationToken);
	}

	private void ProcessTokens(
		IList<JToken> tokens,
		FileGroup node,
		CancellationToken cancellationToken) {
		// For example, a node named items gets the key items[] for an array and items for any
		// other list. GetNode throws SystemFailureException if that key was never indexed.
		string pathKey = (tokens is JArray) ? node.GetBaseName() + "[]" : node.GetBaseName();
		var childNode = pathIndex.GetNode(pathKey);
		if (childNode.CheckFlagged())
		{
			columnBuilder.DeclarePathColumn(pathKey, false);
		}

		if (tokens is JArray) {
			// An empty array still writes a JSON null for its own path and nulls for every nested
			// path.
			if (tokens.Count == 0) {
				if (childNode.CheckFlagged()) {
					columnBuilder.AddPathJsonNull(pathKey);
				}
				if (childNode.HasItems()) {
					columnBuilder.AddPathNulls(childNode.GetAllItems());
				}
				return;
			}
		}
		for (int i = 0; i < tokens.Count; i++) {
			cancellationToken.ThrowIfCancellationRequested();
			

			switch (tokens[i]) {
				case JValue value:
					if (childNode.CheckFlagged()) {
						if (childNode.HasItems()) {
							columnBuilder.AddPathValueWithNulls(
								value, 
								pathKey, 
								childNode.GetAllItems());
						} else {
							columnBuilder.AddPathValue(value, pathKey);
						}
					} else if(childNode.HasItems()){
						columnBuilder.AddPathNulls(childNode.GetAllItems());
					}

					continue;
				// A nested object fills plain child paths by recursion and its own flagged path
				// gets a JSON null. Special paths, which this parser reaches only through arrays,
				// get nulls.
				case JObject obj:
					if (childNode.HasPlainItems()) {
						ProcessObject(obj, childNode, cancellationToken);
					} else if (childNode.CheckFlagged()) {
						columnBuilder.AddPathJsonNull(pathKey); 
					}

					if (childNode.HasSpecialItems()) {
						columnBuilder.AddPathNulls(childNode.GetSpecialItems()); 
					}
					continue;
				case JArray arr:
					if (childNode.HasPlainItems()) {
						columnBuilder.AddPathNulls(childNode.GetPlainItems());
					}
					if (childNode.HasSpecialItems()) {
						ProcessTokens(arr, childNode, cancellationToken);
					} else if (childNode.CheckFlagged()) {
						columnBuilder.AddPathJsonNull(pathKey); 
					}
					break;
			}
		}
	}
	private void ProcessObject(
		JObject obj,
		FileGroup node,
		CancellationToken cancellationToken) {
		string nodePath = node.GetBaseName();
		List<JValue> values = new List<JValue>();
		List<string> targetPaths = new List<string>();

		

		// A missing property adds a null reference, while a present object or array adds a JSON
		// null JValue. Every flagged child therefore contributes exactly one value to the single
		// AddPathValue call.
		foreach ((string _, FileGroup childNode, JProperty jChild) in pathIndex.MapChildren(node, obj)) {
			cancellationToken.ThrowIfCancellationRequested();
			if (childNode.CheckFlagged()) {
				string targetPath = childNode.GetBaseName();
				if (jChild == null) {
					values.Add(null); 
				} else if (jChild.Value is JValue value) {
					values.Add(value);
				} else {
					values.Add(JValue.CreateNull()); 
				}

				targetPaths.Add(targetPath); 
			}
		}
		if (values.Count > 0) {
			columnBuilder.AddPathValue(
				values,
				targetPaths);
		}
		// EnablePathRepeat and DisablePathRepeat bracket the nested descent so targetPaths share the scope of the children
		// processed between them.
		columnBuilder.EnablePathRepeat(targetPaths);
		foreach ((string _, FileGroup childNode, JProperty jChild) in pathIndex.MapChildren(node, obj)) {
			cancellationToken.ThrowIfCancellationRequested();
			if (childNode.HasAnyItems()) {
				if (jChild == null || jChild.Value is JValue) {
					if (childNode.HasItems()) {
						columnBuilder.AddPathNulls(childNode.GetAllItems());
					}
				} else {
					if (jChild.Value is JObject child) {
						if (childNode.HasPlainItems()) {
							ProcessObject(child, childNode, cancellationToken);
						}
						if (childNode.HasSpecialItems()) {
							columnBuilder.AddPathNulls(childNode.GetSpecialItems());
						}
					} else if(jChild.Value is JArray arr){
						if (childNode.HasPlainItems()) {
							columnBuilder.AddPathNulls(childNode.GetPlainItems());
						}
						if (childNode.HasSpecialItems()) {
							ProcessTokens(arr, childNode, cancellationToken);
						}
					}
				}
			}
		}
		columnBuilder.DisablePathRepeat(targetPaths);
	}
}
