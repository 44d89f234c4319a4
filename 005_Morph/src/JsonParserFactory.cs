/*
 * Both public overloads read the same three options and defer to one private selector.
 */
using System.Collections.Generic;
using Morph.DataDrivers.Json.Parsers;
using Morph.DataDrivers.Json;


/// <summary>
/// Creates the JSON parser that matches the driver options.
/// </summary>
internal static class JsonParserFactory {
	public static JsonParserBase CreateParser(
		JsonParseDriverOptions options) {
		return	CreateParser(
			options.IsDenseParse,
			options.LoadAllPaths,
			options.SelectedChildPaths);
	}
	public static JsonParserBase CreateParser(
		JsonImportDriverOptions options) {
		return CreateParser(
			options.IsDenseParse,
			options.LoadAllPaths,
			options.SelectedChildPaths);
	}
	/// <summary>
	/// IsDenseParse picks a flattener over a record or hierarchical parser. When LoadAllPaths is
	/// true, selectedChildPaths is ignored; HierarchicalJsonParser rejects a null or empty list.
	/// </summary>
	private static JsonParserBase CreateParser(
		bool isDenseParse,
		bool loadAllPaths,
		List<string>? selectedChildPaths) {
		if (isDenseParse)
		{
			if (loadAllPaths)
			{
				return new JsonFlattener();
			}
			return new SelectedPathsJsonFlattener(
				selectedChildPaths);
		}
		if (loadAllPaths)
		{
			return new JsonRecordParser();
		}
		return new HierarchicalJsonParser(
			selectedChildPaths);
	}
}
