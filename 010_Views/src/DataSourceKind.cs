/// <summary>
/// Eight ways data can enter, from importing files to pasting data.
/// </summary>
enum DataSourceKind
{
	ImportFile,
	ImportFiles,
	QueryDatabase,
	RetrieveCatalogAsset,
	OpenDatasetFromHub,
	ImportCloud,
	GenerateData,
	PasteData
}
