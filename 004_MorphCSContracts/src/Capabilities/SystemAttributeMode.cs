namespace Morph.CSContracts.Capabilities;

/// <summary>
/// Defines how to apply a list of defined databases/folders/files to the final list of databases/folders/files
/// </summary>
public enum SystemAttributeMode
{
	/// <summary>
	/// If mode is Include, only the listed items must be included into the scope of the scan:
	/// For database server: For each listed schema, only the tables from this schemas must be retrieved. For each listed database, only the schemas from this databases must be retrieved 
	/// For folder: Similarly. For each listed folder, only this folders must be retrieved
	/// For files: Similarly. For each listed files, SSTA agent must list this files
	/// </summary>
	Include = 0,

	/// <summary>
	/// If mode is Exclude, listed items must be excluded from the scope of the scan:
	/// For database server: For each listed schema, only the tables WITHOUT this schemas must be retrieved. For each listed database, only the schemas WITHOUT this databases must be retrieved
	/// For folder: Similarly. For each listed folder, SSTA agent must not list this folders
	/// For files: Similarly. For each listed files, SSTA agent must not list this files
	/// </summary>
	Exclude = 1,

	/// <summary>
	/// Unable to include all databases and all schemas into the catalog level item
	/// Available only for database servers
	/// If the scope of ALL databases and schemas cannot be defined as "include * except", retrieve existing databases
	/// until the end of the list or a few seconds or minute, whichever comes first.
	/// If the end of the database list has been reached within the period, combine it with a list of databases to exclude, with the mode of "All databases except"
	/// </summary>
	AllDatabasesExcept = 2,

	/// <summary>
	/// If mode is AllDatabases, the scope of ALL databases and schemas must be retrieved and added to catalog level item entity
	/// </summary>
	AllDatabases = 3,

	/// <summary>
	/// Mode 4 has no summary and is not covered by the AllDatabases notes above; it keeps the next
	/// number after AllDatabases, so existing stored values stay stable.
	/// </summary>
	AllEmailServicesExcept = 4,

	// The names the capability discovery (005 CapabilityQueryService) reads for the modes above
	In = Include,
	NotIn = Exclude,
	AllDB = AllDatabases,
	NotInAll = AllDatabasesExcept,
	AllEmail = AllEmailServicesExcept,
}
