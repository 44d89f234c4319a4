/*
 * Reads table and column metadata from a ServiceNow instance through its Table API and turns it
 * into descriptors and name-resolution maps. Every REST read goes through LoadPagedRecordsAsync,
 * which pulls JSON rows page by page using the injected request service and URL builder. Table
 * lookups start at FindTableAsync, which matches by technical name and then by label.
 * LoadHierarchyAsync then follows super_class links up to the root, and that ordered list of table
 * names drives the field and label loaders. Column-name resolution is built once per table into
 * FieldResolution objects and checked later by the static TryResolveFieldName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renmerix.CSContracts;
using Renmerix.DataDrivers.Integrators;
using Renmerix.DataDrivers.ServiceNow;
using Renmerix.DataDrivers.ServiceNow.Dto;
using Newtonsoft.Json.Linq;

internal sealed partial class ServiceNowTableService {
	private readonly IntegratorRequestService requestService;
	/// <summary>
	/// Turns a resource path and its query parameters into the request URL used by every paged
	/// read.
	/// </summary>
	private readonly Func<string, IEnumerable<(string, string)>, string> buildUrl;

	internal ServiceNowTableService(IntegratorRequestService requestService, Func<string, IEnumerable<(string, string)>, string> buildUrl) {
		this.requestService = requestService;
		this.buildUrl = buildUrl;
	}
	/// <summary>
	/// Only the lowercase "%2f" sequence is turned back into a slash. A null value passes through
	/// as null.
	/// </summary>
	private static string NormalizeQueryValue(string value) {
		return value?.Replace("%2f", "/");
	}
	internal async Task<ServiceNowTableDescriptor> LoadTableDescriptorAsync(string tableName, CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		if (string.IsNullOrWhiteSpace(tableName)) {
			throw new ArgumentException("Table name cannot be empty.", "tableName");
		}
		// The first hierarchy entry is the table that FindTableAsync matched, so index 0 below is
		// the requested table and not one of its parents.
		List<ServiceNowTableDefinition> hierarchy = await LoadHierarchyAsync(tableName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		string[] hierarchyNames = hierarchy.Select((ServiceNowTableDefinition definition) => definition.Name).ToArray();
		List<ServiceNowTableDescriptor.FieldDescriptor> fields = await LoadFieldDescriptorsAsync(hierarchyNames, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		ServiceNowTableDescriptor serviceNowTableDescriptor = new ServiceNowTableDescriptor(hierarchy[0].Name, hierarchy[0].Label) {
			Hierarchy = hierarchyNames
		};
		foreach (var field in fields) {
			// KnownFields is assigned by name, so if two hierarchy levels yield the same field
			// name, the later one replaces the earlier entry there.
			serviceNowTableDescriptor.FieldNames.Add(field.Name);
			serviceNowTableDescriptor.KnownFields[field.Name] = field;
		}
		return serviceNowTableDescriptor;
	}
	internal async Task<List<ServiceNowTableDefinition>> GetAllTableDefinitionsAsync(CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		return await LoadAllTablesAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}
	internal async Task<List<string>> GetTableNamesAsync(CancellationToken cancellationToken) {
		List<ServiceNowTableDefinition> definitions = await GetAllTableDefinitionsAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		return definitions.Select((ServiceNowTableDefinition definition) => definition.Name).ToList();
	}
	/// <summary>
	/// Accepts either a technical name or a display label. The technical name is tried first and
	/// the label only as a fallback, so a name match always wins.
	/// </summary>
	private async Task<ServiceNowTableDefinition> FindTableAsync(string tableName, CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		if (string.IsNullOrWhiteSpace(tableName)) {
			throw new ArgumentException("Table name cannot be empty.", "tableName");
		}
		string searchName = tableName.Trim();
		string queryValue = NormalizeQueryValue(searchName);
		// The server-side filter narrows the rows, and the in-memory comparison then keeps only a
		// case-insensitive exact name match.
		ServiceNowTableDefinition match = (await LoadDistinctTablesAsync("name=" + queryValue, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).FirstOrDefault((ServiceNowTableDefinition definition) => string.Equals(definition.Name, searchName, StringComparison.OrdinalIgnoreCase));
		if (match != null) {
			return match;
		}
		ServiceNowTableDefinition[] labelMatches = (await LoadDistinctTablesAsync("label=" + queryValue, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).Where((ServiceNowTableDefinition definition) => string.Equals(definition.Label, searchName, StringComparison.OrdinalIgnoreCase)).ToArray();
		// Exactly one label match is accepted. For example, if two tables are both labelled "Task
		// Log", the search is ambiguous and the next branch throws instead of picking one.
		if (labelMatches.Length == 1) {
			return labelMatches[0];
		}
		if (labelMatches.Length > 1) {
			throw new InvalidOperationException("Several ServiceNow tables match label '" + searchName + "'. Please specify a technical table name.");
		}
		throw new InvalidOperationException("ServiceNow table '" + searchName + "' was not found or is not accessible with the current credentials.");
	}
	internal async Task<string> ResolveTableNameAsync(string tableName, CancellationToken cancellationToken) {
		return (await FindTableAsync(tableName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).Name;
	}
	/// <summary>
	/// Label falls back to the technical name when it is blank, so later sorting and matching
	/// always see a non-empty label for named rows.
	/// </summary>
	private static ServiceNowTableDefinition ToTableDefinition(JToken row) {
		string name = row.Value<string>("name");
		string label = row.Value<string>("label");
		return new ServiceNowTableDefinition {
			SysId = row.Value<string>("sys_id"),
			Name = name,
			SuperClassSysId = row.Value<string>("super_class"),
			Label = string.IsNullOrWhiteSpace(label) ? name : label
		};
	}
	private async Task<List<ServiceNowTableDefinition>> LoadAllTablesAsync(CancellationToken cancellationToken) {
		// The field list omits super_class, so definitions from this query have no
		// SuperClassSysId. The large page size keeps the number of round trips small.
		List<JToken> rows = await LoadPagedRecordsAsync("/sys_db_object", "name,label,sys_id", "super_class=null", cancellationToken, 10000).ConfigureAwait(continueOnCapturedContext: false);
		return rows.Select(ToTableDefinition)
			.Where((ServiceNowTableDefinition definition) => !string.IsNullOrWhiteSpace(definition.Name))
			.GroupBy((ServiceNowTableDefinition definition) => definition.Name, StringComparer.OrdinalIgnoreCase)
			.Select((IGrouping<string, ServiceNowTableDefinition> group) => group.First())
			.OrderBy((ServiceNowTableDefinition definition) => definition.Label)
			.ThenBy((ServiceNowTableDefinition definition) => definition.Name)
			.ToList();
	}
	/// <summary>
	/// Result order runs from the requested table up to its root ancestor. For example, if A's
	/// super_class points to B and B has none, the result is [A, B].
	/// </summary>
	private async Task<List<ServiceNowTableDefinition>> LoadHierarchyAsync(string tableName, CancellationToken cancellationToken) {
		List<ServiceNowTableDefinition> hierarchy = new List<ServiceNowTableDefinition>();
		HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		ServiceNowTableDefinition current = await FindTableAsync(tableName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		while (current != null) {
			cancellationToken.ThrowIfCancellationRequested();
			// SysId is the preferred cycle key, and the name is used only when a row has no
			// sys_id.
			string key = (string.IsNullOrWhiteSpace(current.SysId) ? current.Name : current.SysId);
			if (!visited.Add(key)) {
				throw new InvalidOperationException("ServiceNow table inheritance contains a cycle at '" + current.Name + "'.");
			}
			hierarchy.Add(current);
			if (string.IsNullOrWhiteSpace(current.SuperClassSysId)) {
				break;
			}
			// The query uses the normalized value, but the match below compares against the raw
			// SuperClassSysId.
			string superClass = NormalizeQueryValue(current.SuperClassSysId);
			List<ServiceNowTableDefinition> parents = await LoadDistinctTablesAsync("sys_id=" + superClass, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			ServiceNowTableDefinition parent = parents.FirstOrDefault((ServiceNowTableDefinition definition) => string.Equals(definition.SysId, current.SuperClassSysId, StringComparison.OrdinalIgnoreCase));
			if (parent == null) {
				throw new InvalidOperationException("ServiceNow parent table '" + current.SuperClassSysId + "' for '" + current.Name + "' was not found.");
			}
			// Only the row whose sys_id matches the parent reference is used. LoadDistinctTablesAsync
			// has already dropped rows without a name and rows whose name repeats.
			current = parent;
		}
		return hierarchy;
	}
	/// <summary>
	/// The same name-based de-duplication as LoadAllTablesAsync is applied, with a small page size
	/// because these queries target one name, label or sys_id.
	/// </summary>
	private async Task<List<ServiceNowTableDefinition>> LoadDistinctTablesAsync(string query, CancellationToken cancellationToken) {
		List<JToken> rows = await LoadPagedRecordsAsync("/sys_db_object", "name,label,sys_id,super_class", query, cancellationToken, 100).ConfigureAwait(continueOnCapturedContext: false);
		return rows.Select(ToTableDefinition)
			.Where((ServiceNowTableDefinition definition) => !string.IsNullOrWhiteSpace(definition.Name))
			.GroupBy((ServiceNowTableDefinition definition) => definition.Name, StringComparer.OrdinalIgnoreCase)
			.Select((IGrouping<string, ServiceNowTableDefinition> group) => group.First())
			.ToList();
	}
	internal async Task<Dictionary<string, FieldResolution>> GetFieldMetadataAsync(ServiceNowTableDescriptor descriptor, IEnumerable<string> names, CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		// Blank names are dropped and duplicates are removed ignoring case. When nothing remains,
		// no request is made and an empty case-insensitive map is returned.
		string[] requestedNames = names.Where((string name) => !string.IsNullOrWhiteSpace(name)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
		Dictionary<string, FieldResolution> empty = new Dictionary<string, FieldResolution>(StringComparer.OrdinalIgnoreCase);
		if (requestedNames.Length == 0) {
			return empty;
		}
		return await LoadFieldResolutionsAsync(descriptor.Hierarchy, requestedNames, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}
	/// <summary>
	/// Builds one FieldResolution per record TableName. Owners are visited in hierarchy order, so
	/// the requested table's rows are processed before its parents' rows.
	/// </summary>
	private async Task<Dictionary<string, FieldResolution>> LoadFieldResolutionsAsync(IReadOnlyCollection<string> tableNames, IReadOnlyCollection<string> names, CancellationToken cancellationToken) {
		Dictionary<string, FieldResolution> dictionary = new Dictionary<string, FieldResolution>(StringComparer.OrdinalIgnoreCase);
		List<ColumnRecord> records = await LoadColumnRecordsAsync(tableNames, names, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		// ToLookup returns an empty sequence for an owner with no records, so tables without rows
		// are skipped silently.
		ILookup<string, ColumnRecord> byOwner = records.ToLookup((ColumnRecord record) => record.Owner, StringComparer.OrdinalIgnoreCase);
		foreach (string owner in tableNames) {
			foreach (IGrouping<string, ColumnRecord> grouping in byOwner[owner].GroupBy((ColumnRecord record) => record.TableName, StringComparer.OrdinalIgnoreCase)) {
				if (!dictionary.TryGetValue(grouping.Key, out var resolution)) {
					resolution = new FieldResolution();
					dictionary[grouping.Key] = resolution;
				}
				foreach (ColumnRecord item in grouping) {
					if (item.ColumnName != null) {
						resolution.GetExactNames().Add(item.ColumnName);
					}
				}
				// Rows with the same label, compared ignoring case, are grouped together, and each
				// label becomes either an alias for a single column or an ambiguous name.
				foreach (IGrouping<string, ColumnRecord> labelGroup in grouping.Where((ColumnRecord record) => !string.IsNullOrWhiteSpace(record.ColumnLabel)).GroupBy((ColumnRecord record) => record.ColumnLabel, StringComparer.OrdinalIgnoreCase)) {
					// The first owner to define a label settles it. A later parent table cannot
					// override an alias or clear an ambiguity set by a closer table.
					if (!resolution.GetAliases().ContainsKey(labelGroup.Key) && !resolution.GetAmbiguousNames().Contains(labelGroup.Key)) {
						string[] columns = labelGroup.Select((ColumnRecord record) => record.ColumnName).Distinct(StringComparer.Ordinal).ToArray();
						// For example, if label "Number" covers only column "number", it becomes
						// an alias. If it covers "number" and "u_number", it is marked ambiguous.
						if (columns.Length == 1) {
							resolution.GetAliases()[labelGroup.Key] = columns[0];
						}
						else {
							resolution.GetAmbiguousNames().Add(labelGroup.Key);
						}
					}
				}
			}
		}
		return dictionary;
	}
	/// <summary>
	/// The checks run in a fixed order: exact name, then ambiguity, then alias. An exact column
	/// name therefore resolves even if it also matches an ambiguous label. On failure, resolvedName
	/// keeps the input name.
	/// </summary>
	internal static bool TryResolveFieldName(string tableName, string fieldName, IReadOnlyDictionary<string, FieldResolution> resolutions, out string resolvedName, out string error) {
		resolvedName = fieldName;
		error = null;
		if (!resolutions.TryGetValue(tableName, out var resolution)) {
			error = "Table '" + tableName + "' is not allowed for this SQL pool.";
			return false;
		}
		// Exact names use an ordinal comparer, so "Number" does not match column "number" here. It
		// can still resolve through the case-insensitive alias map.
		if (resolution.GetExactNames().Contains(fieldName)) {
			return true;
		}
		if (resolution.GetAmbiguousNames().Contains(fieldName)) {
			error = $"Ambiguous column name '{fieldName}' found in table '{tableName}'. Use a unique name.";
			return false;
		}
		if (resolution.GetAliases().TryGetValue(fieldName, out var alias)) {
			resolvedName = alias;
			return true;
		}
		error = $"Column '{fieldName}' not found in table '{tableName}'.";
		return false;
	}
	private async Task<ILookup<string, ServiceNowTableDescriptor.FieldDescriptor>> LoadFieldLookupAsync(IReadOnlyCollection<string> tableNames, CancellationToken cancellationToken) {
		// The lookup is keyed by the dictionary row's table name, so callers can read fields per
		// hierarchy level. Rows with an empty element are excluded both in the query and in the
		// filter below.
		List<JToken> rows = await LoadPagedRecordsAsync("/sys_dictionary", "name,element,internal_type,max_length,mandatory,array,label", "name.IN" + string.Join(",", tableNames) + "^elementISNOTEMPTY", cancellationToken, 1000);
		return rows.Select(ParseFieldEntry)
			.Where((Pair<string, ServiceNowTableDescriptor.FieldDescriptor> entry) => !string.IsNullOrWhiteSpace(entry.Second().Name))
			.ToLookup((Pair<string, ServiceNowTableDescriptor.FieldDescriptor> entry) => entry.First(), (Pair<string, ServiceNowTableDescriptor.FieldDescriptor> entry) => entry.Second(), StringComparer.OrdinalIgnoreCase);
	}
	/// <summary>
	/// Returns the owning table name paired with the parsed field descriptor.
	/// </summary>
	private static Pair<string, ServiceNowTableDescriptor.FieldDescriptor> ParseFieldEntry(JToken row) {
		string element = row.Value<string>("element");
		JToken typeToken = row["internal_type"];
		string typeName = null;
		// internal_type can arrive either as an object carrying a "value" member or as a plain
		// scalar, and both shapes are read here.
		if (typeToken is JObject typeObject) {
			typeName = typeObject.Value<string>("value");
		}
		else if (typeToken is JValue typeValue) {
			typeName = typeValue.Value<string>();
		}
		ServiceNowTableDescriptor.FieldType fieldType = ServiceNowTableDescriptor.ParseFieldType(typeName);
		string maxLength = row.Value<string>("max_length");
		// A max_length of "4000" is treated the same as no length, so only other explicit lengths
		// set hasMaxLength.
		bool hasMaxLength = !string.IsNullOrWhiteSpace(maxLength) && !string.Equals(maxLength, "4000", StringComparison.OrdinalIgnoreCase);
		JToken mandatoryToken = row["mandatory"];
		// bool.TryParse accepts "true" or "false" in any letter case. A missing or unparsable
		// value counts as not mandatory.
		bool mandatory = mandatoryToken != null && bool.TryParse(mandatoryToken.ToString(), out var parsed) && parsed;
		string label = row.Value<string>("label");
		return new Pair<string, ServiceNowTableDescriptor.FieldDescriptor>(row.Value<string>("name"), new ServiceNowTableDescriptor.FieldDescriptor(fieldType, hasMaxLength, mandatory, label) {
			Name = element,
			Label = string.IsNullOrWhiteSpace(label) ? element : label,
			TypeName = typeName
		});
	}
	private async Task<List<ColumnRecord>> LoadColumnRecordsAsync(IReadOnlyCollection<string> tableNames, IReadOnlyCollection<string> names, CancellationToken cancellationToken) {
		// Rows are kept when they match either the hierarchy tables or the requested names. Rows
		// without a table name or a label are dropped, because resolution is keyed by table and
		// aliases are built from labels.
		return (await LoadPagedRecordsAsync("/sys_relationship", "id,name,related_table,related_field,element,value,label", "related_table.IN" + string.Join(",", tableNames) + "^ORrelated_table.IN" + string.Join(",", names), cancellationToken, 1000)).Select((JToken row) => new ColumnRecord(row.Value<string>("name"), row.Value<string>("element"), row.Value<string>("value"), row.Value<string>("label"))).Where((ColumnRecord record) => !string.IsNullOrWhiteSpace(record.TableName) && !string.IsNullOrWhiteSpace(record.ColumnLabel)).ToList();
	}
	/// <summary>
	/// Keeps requesting pages until an empty page or a missing "result" array comes back, so a
	/// short page is followed by one more request. For example, with a page size of 100 and 250
	/// rows, offsets 0, 100, 200 and 300 are fetched.
	/// </summary>
	private async Task<List<JToken>> LoadPagedRecordsAsync(string path, string fields, string query, CancellationToken cancellationToken, int pageSize) {
		List<JToken> list = new List<JToken>();
		int offset = 0;
		while (true) {
			List<(string, string)> parameters = new List<(string, string)>
			{
				("sysparm_query", query + "^ORDERBYsys_id"),
				("sysparm_fields", fields),
				("sysparm_limit", pageSize.ToString()),
				("sysparm_offset", offset.ToString()),
				("sysparm_display_value", "false"),
				("sysparm_exclude_reference_link", "true"),
				("sysparm_suppress_pagination_header", "true")
			};
			JArray page = (await requestService.GetRequest(buildUrl(path, parameters)).ExecuteGetJToken(cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).SelectToken("result") as JArray;
			if (page == null || page.Count == 0) {
				break;
			}
			list.AddRange(page);
			// The offset grows by the requested page size, not by the number of rows actually
			// returned.
			offset += pageSize;
		}
		return list;
	}
	private async Task<Dictionary<string, string>> LoadColumnLabelsAsync(IReadOnlyCollection<string> tableNames, CancellationToken cancellationToken) {
		// Only English documentation rows are read, and rows missing a table, column or label are
		// discarded.
		ILookup<string, ColumnValue> valuesByTable = (await LoadPagedRecordsAsync("/sys_documentation", "name,element,label", "name.IN" + string.Join(",", tableNames) + "^language=en", cancellationToken, 1000))
			.Select((JToken row) => new ColumnValue(row.Value<string>("name"), row.Value<string>("element"), row.Value<string>("label")))
			.Where((ColumnValue value) => !string.IsNullOrWhiteSpace(value.Key) && !string.IsNullOrWhiteSpace(value.ColumnName) && !string.IsNullOrWhiteSpace(value.Label))
			.ToLookup((ColumnValue value) => value.Key, StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> labels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (string tableName in tableNames) {
			foreach (ColumnValue value in valuesByTable[tableName]) {
				// TryAdd keeps the first label seen for a column. Since tables are visited in the
				// given order, the requested table's label wins over a parent's label for the same
				// column.
				labels.TryAdd(value.ColumnName, value.Label);
			}
		}
		return labels;
	}
	internal async Task<List<string>> GetFieldNamesAsync(string tableName, CancellationToken cancellationToken) {
		List<string> names = (await LoadTableDescriptorAsync(tableName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).FieldNames.ToList();
		// sys_id is guaranteed to appear in the result, placed first when the descriptor did not
		// already list it.
		if (!names.Contains("sys_id", StringComparer.OrdinalIgnoreCase)) {
			names.Insert(0, "sys_id");
		}
		return names;
	}
	internal static bool TryResolveColumn(string columnName, ServiceNowTableDescriptor descriptor, ExportDbColumnMappingMode mappingMode, out string fieldName, out string error) {
		fieldName = null;
		error = null;
		// sys_id is accepted in any case and always returned in lowercase, without consulting the
		// descriptor.
		if (string.Equals(columnName, "sys_id", StringComparison.OrdinalIgnoreCase)) {
			fieldName = "sys_id";
			return true;
		}
		ServiceNowTableDescriptor.FieldDescriptor fieldDescriptor;
		bool ambiguous;
		// The index-based mapping mode is passed to the descriptor's lookup as a flag.
		if (descriptor.TryResolveField(columnName, mappingMode == ExportDbColumnMappingMode.ByIndex, out fieldDescriptor, out ambiguous)) {
			fieldName = fieldDescriptor.Name;
			return true;
		}
		if (ambiguous) {
			error = $"Column '{columnName}' in table '{descriptor.TableName}' is ambiguous because multiple parent fields have that label/name. Use a unique field name for export mapping.";
			return false;
		}
		error = $"Column '{columnName}' not found in table '{descriptor.TableName}'.";
		return false;
	}

	/// <summary>
	/// Positional record built from sys_relationship rows: Owner from "name", TableName from
	/// "element", ColumnName from "value" and ColumnLabel from "label".
	/// </summary>
	private sealed record ColumnRecord(string Owner, string TableName, string ColumnName, string ColumnLabel);

	/// <summary>
	/// Per-table name map filled by LoadFieldResolutionsAsync and read by TryResolveFieldName. The
	/// getters return the live collections, and those two methods mutate and read them in place.
	/// </summary>
	internal sealed class FieldResolution {
		/// <summary>
		/// Exact names are case-sensitive, while aliases and ambiguous labels are compared ignoring
		/// case.
		/// </summary>
		private readonly HashSet<string> exactNames = new HashSet<string>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> ambiguousNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public HashSet<string> GetExactNames() {
			return exactNames;
		}
		public Dictionary<string, string> GetAliases() {
			return aliases;
		}
		public HashSet<string> GetAmbiguousNames() {
			return ambiguousNames;
		}
	}

	/// <summary>
	/// Documentation row from sys_documentation: Key holds the table name, followed by the column
	/// name and its label.
	/// </summary>
	private sealed record ColumnValue(string Key, string ColumnName, string Label);
}
